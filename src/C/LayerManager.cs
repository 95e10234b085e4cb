/*
 * Moves registered layer objects in step with one reference position, each scaled by its own ratio
 * and pinned to its own z. Update pushes a position to every layer in insertion order, and
 * TransformVectorLayerToSurface applies the inverse ratio for a single layer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace C {
	public class LayerManager
	{
		// LayerInfoリスト
		// List<LayerInfo>はfloat [Z方向座標ズレ値(サーフェスを下げる時はマイナス値)]と、float [レイヤーZ座標相対位置]をもつ
		// ex) windowフレームで被せたいときはdistance = 0f, distanceZ = -1f, ボタンや下地等でサーフェスより手前に表示したいときは, distance = -10f, distanceZ = 10.0fなど
		private List<LayerInfo> layers;
		
		public LayerManager()
		{
			layers = new List<LayerInfo>();
		}
		
		public void AddLayer(GameObject layer, float distanceDragPanel, float distanceLayer, float zOrder)
		{
			layers.Add(new LayerInfo(layer, distanceDragPanel, distanceLayer, zOrder));
		}
		
		// OnDragの中か、scrollviewのmoveがあった場所で使われる予定
		public void Update(Vector3 position) {
			foreach (var layer in layers) {
				layer.Update(position);
			}
		}
		
		private LayerInfo FindLayerInfoByLayerObject(GameObject layerObject) {
			return layers.Find(delegate(LayerInfo layer) {
				return layer.GetLayerObject() == layerObject;
			});
		}
		
		// オブジェクトを指定したら、そのオブジェクトに対応するレイヤーのPositionRatioを用いて,Surfaceの動きに相対したレイヤーのポジションを返す
		public Vector3 TransformVectorLayerToSurface(GameObject layerObject, Vector3 vec) {
			var target = FindLayerInfoByLayerObject(layerObject);
			// Unregistered objects map to zero; if an object was added twice, the first entry is
			// used.
			if (target == null) {
				return Vector3.zero;
			}
			return target.GetReversePosition(vec);
		}
		
		private class LayerInfo
		{
			GameObject layerObject;
			float distanceReference;
			float distanceLayer;
			float zOrder;
			float positionRatio;
			
			public LayerInfo(GameObject obj, float distRef, float distLayer, float z)
			{
				layerObject = obj;
				distanceReference = distRef;
				distanceLayer = distLayer;
				zOrder = z;
				// With distRef 10 and distLayer 20 the ratio is 0.5, so Update with (100, 40, 0)
				// places the layer at (50, 20, zOrder) and GetReversePosition maps (50, 20) back
				// to (100, 40). Float division means a zero distanceLayer gives an infinite ratio
				// rather than an exception.
				positionRatio = distanceReference / distanceLayer;
			}
			
			public GameObject GetLayerObject() {
				return layerObject;
			}
			
			public void Update(Vector3 position)
			{
				Vector3 transformed = position * positionRatio;
				transformed.z = zOrder;
				layerObject.transform.localPosition = transformed;
			}
			
			public Vector3 GetReversePosition(Vector3 position) {
				Vector3 transformed = position / positionRatio;
				transformed.z = zOrder;
				return transformed;
			}
		}
	}
}
