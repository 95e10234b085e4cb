/*
 * Shows one cube trade entry as a panel of reward slots plus a footer with the cube cost and an
 * optional end time. Render creates one child slot per reward from ChildPrefab under Parent and
 * initializes each with the manager and trade definition. InitializeView instead reuses the
 * existing ChildObjects by index and passes only the reward. ToggleClickEnabled is a coroutine
 * that switches the panel's collider and tints its sprites, labels and textures to match.
 */
using UnityEngine;
using Models;
using Utility.Server;
using System.Collections.Generic;
using Utility;
using System.Collections;

namespace C.UItem.Object
{
	public class CubeCompoundObject : drataLorBehaviour
	{
		public GameObject BackgroundImage;
		public GameObject LineTop;
		public GameObject LineRight;
		public GameObject LineLeft;
		public GameObject LineBottom;
		public GameObject Parent;
		public GameObject TradeDatetime;
		public GameObject ChildPrefab;
		public List<CubeCompoundChildObject> ChildObjects;
		protected CubeTradeStructure cubeTradeStructure;
		protected ResourceManager manager;

		/// <summary>
		/// 初期化処理
		/// </summary>
		public void Initialize(CubeTradeStructure structure)
		{
			cubeTradeStructure = structure;
		}

		public void Initialize(CubeTradeStructure structure, ResourceManager manager)
		{
			cubeTradeStructure = structure;
			this.manager = manager;
		}

		/// <summary>
		/// UIビューの更新
		/// </summary>
		public void UpdateView()
		{
		}

		public void InitializeView()
		{
			var len = cubeTradeStructure.RewardDatas.Count;
			for(int i = 0; i < len; i++) {
				// Rewards beyond the number of existing slots are skipped rather than created.
				// Three rewards with two slots fill only the first two.
				if(i >= ChildObjects.Count) continue;
				var rewardObj = cubeTradeStructure.RewardDatas[i].ToRewardObject();
				var cubeChildObj = ChildObjects[i];
				cubeChildObj.Initialize(rewardObj);
				cubeChildObj.UpdateView();
			}
			RenderCubeTradeData();
		}

		public void Render()
		{
			// Each call replaces the list, so slots from an earlier call stop being tracked here,
			// and nothing here destroys them.
			ChildObjects = new List<CubeCompoundChildObject>();

			for(int i = 0; i < cubeTradeStructure.RewardDatas.Count; i++) {
				var obj = GetInstantiate(ChildPrefab);
				// Scale and local position are captured before reparenting and written back
				// afterwards, so the prefab's own values survive the parent change.
				var scale = obj.transform.localScale;
				var localPos = obj.transform.localPosition;
				obj.transform.parent = Parent.transform;
				obj.transform.localScale = scale;
				obj.transform.localPosition = localPos;
				var rewardObj = cubeTradeStructure.RewardDatas[i].ToRewardObject();
				var cubeChildObj = obj.GetComponent<CubeCompoundChildObject>();
				cubeChildObj.Initialize(rewardObj, manager, cubeTradeStructure);
				cubeChildObj.UpdateView();
				ChildObjects.Add(cubeChildObj);
			}
			RenderCubeTradeData();
		}

		public void RenderCubeTradeData()
		{
			GameObject tradeDateGo = TradeDatetime.transform.FindChild("Label").gameObject;
			// The footer gives the cube cost first. The end time is appended only when the trade
			// has a timer.
			string carbuncleNum = string.Format("[ffff99]{0}個[ffffff]で交換",cubeTradeStructure.UseCubeNum);
			var timer = cubeTradeStructure.Timer;
			if(timer != null) {
				carbuncleNum += string.Format("  [ffff99]{0}[ffffff]まで", timer.EndDt.ToDtString());
			}
			UpdateText(tradeDateGo, carbuncleNum);
		}

		public CubeTradeStructure getStructure() {
			return cubeTradeStructure;
		}

		public IEnumerator ToggleClickEnabled(bool flag)
		{
			var collider = gameObject.GetComponent<BoxCollider>();
			collider.enabled = flag;
			Color color = new Color(1, 1, 1, 1);

			// Disabled panels darken sprites and textures to 0.3 grey, and enabled ones reset them
			// to plain white.
			if(flag == false) {
				color = new Color(0.3f, 0.3f, 0.3f, 1);
			}

			var sprites = this.gameObject.GetComponentsInChildren<UISprite>();
			var lables = gameObject.GetComponentsInChildren<UILabel>();
			UITexture[] textures = gameObject.GetComponentsInChildren<UITexture>();

			// 続けていると、取得できないことがあるので、回避
			while (true) {
				textures = gameObject.GetComponentsInChildren<UITexture>();
				// Polling continues every 0.01 seconds until all three component arrays are
				// non-empty. Tinting starts only after that.
				if (textures.Length > 0 && sprites.Length > 0 && lables.Length > 0) {
					break;
				}
				yield return new WaitForSeconds(0.01f);
			}

			var spriteLength = sprites.Length;
			for(int i = 0; i < spriteLength; i++) {
				var sprite = sprites[i];
				sprite.color = color;
			}

			var lablesLength = lables.Length;
			for(int i = 0; i < lablesLength; i++) {
				var label = lables[i];
				// Labels get a 0.3 alpha when disabled and full alpha when enabled.
				label.color = new Color(1, 1, 1, flag ? 1f : 0.3f);
			}

			var texturesLength = textures.Length;
			for(int i = 0; i < texturesLength; i++) {
				var texture = textures[i];
				texture.color = color;
			}

			yield return null;
		}
	}
}
