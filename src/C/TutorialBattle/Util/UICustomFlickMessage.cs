/*
 * Turns a press and release on this object's collider into flick, click or cancel messages sent to
 * a target object. Awake adds two UIButtonMessage components that call OnFlickStart on press and
 * OnFlickEnd on release. For a single touch the press records the world position and enlarges the
 * collider tenfold so the release still lands on it. The release restores the collider and
 * compares horizontal travel against CheckVectors, whose entries pair by index with functionNames.
 */
namespace C.TutorialBattle.Util {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	public class UICustomFlickMessage : drataLorBehaviour
	{
		public bool enable = true;
		/// <summary>
		/// Only x is used: a positive x matches rightward travel of at least x, a zero or negative
		/// x matches travel of at most x, and the first match in list order wins.
		/// </summary>
		public	List<Vector2>	CheckVectors;
		//処理対象となるオブジェクト
		public	GameObject		target;
		//範囲に応じた呼び出し対象関数名
		public	List<string>	functionNames;
		public	string			startFunctionName;
		// 対象から指が離れた時に呼び出される関数名
		public	string			cancelFunctionName;
		// クリック時に呼び出される関数名
		public	string			clickFunctionName;
		// フリックであると判定された
		public	bool			IsFlick;
		// クリックであると判定された
		public	bool			IsClick;
		
		public Vector3 touchPosition;
		
		/// <summary>
		/// Index 0 fires on press and index 1 on release, both aimed back at this same object.
		/// </summary>
		UIButtonMessage[] uiButtonMessages = new UIButtonMessage[2];
		
		BoxCollider collider;
		Vector3 baseColliderSize;
		
		
		public void Awake() {
			uiButtonMessages[0]				= gameObject.AddComponent<UIButtonMessage>();
			uiButtonMessages[0].trigger		= UIButtonMessage.Trigger.OnPress;
			uiButtonMessages[0].target		= gameObject;
			uiButtonMessages[0].functionName = "OnFlickStart";
			uiButtonMessages[1]				= gameObject.AddComponent<UIButtonMessage>();
			uiButtonMessages[1].trigger		= UIButtonMessage.Trigger.OnRelease;
			uiButtonMessages[1].target		= gameObject;
			uiButtonMessages[1].functionName = "OnFlickEnd";
			if (CheckVectors == null){
				CheckVectors = new List<Vector2>();
			}
			if (functionNames == null){
				functionNames = new List<string>();
			}
			
			// A BoxCollider must sit on the same object, since its size is read here without a
			// null check.
			collider = gameObject.GetComponent<BoxCollider>();
			baseColliderSize = collider.size;
		}
		
		public IEnumerator OnFlickStart() {
			Vector3 vec				= Input.mousePosition;
			touchPosition			= Camera.main.ScreenToWorldPoint(vec);
			if (enable) {
				// With two or more touches the press still counts as a click but not a flick, and
				// the collider keeps its normal size.
				if (Input.touchCount < 2) {
					IsFlick					= true;
					collider.size			= new Vector3(baseColliderSize.x * 10, baseColliderSize.y * 10, baseColliderSize.z * 10);
				}
				
				IsClick					= true;
				//指が触れた時のエフェクトの為、対象物に通知を行う (仮)
				target.SendMessage(startFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
			} else {
				target.SendMessage(startFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
			yield return null;
		}

		public void OnFlickEnd(){
			Vector3 vec				= Input.mousePosition;
			Vector3 point			= Camera.main.ScreenToWorldPoint(vec);
			// A second finger present at release cancels the flick.
			if (Input.touchCount >= 2) {
				IsFlick					= false;
			}
			collider.size			= new Vector3(baseColliderSize.x, baseColliderSize.y, baseColliderSize.z);
			if (enable) {
				// These early returns send nothing and leave IsFlick and IsClick as they were.
				if (target == null) {
					return;
				}
				
				if (CheckVectors == null || functionNames == null){
					return;
				}
				
				if (CheckVectors.Count != functionNames.Count){
					return;
				}
				
				// With CheckVectors [(1,0),(-1,0)], a release 1.5 units right of the press sends
				// functionNames[0]; a release 0.5 units right matches neither, so the click path
				// below runs.
				if (IsFlick) {
					for (int i = 0; i < CheckVectors.Count; i++){
						float disX = point.x - touchPosition.x;
						if (CheckVectors[i].x > 0) {
							if (disX < CheckVectors[i].x) 
								continue;
						} else {
							if (disX > CheckVectors[i].x) 
								continue;
						}
						invokeFlickEvent(functionNames[i]);
						return;
					}
				}
				
				// Every enabled press sets IsClick and only invokeFlickEvent clears it, so cancel
				// is sent only when no press has set IsClick since the last event.
				if (IsClick){
					invokeFlickEvent(clickFunctionName);
				} else {
					invokeFlickEvent(cancelFunctionName);
				}
			} else {
				// While disabled, every release is reported as a click, with no flick check.
				invokeFlickEvent(clickFunctionName);
			}
		}
		
		/// <summary>
		/// Clears both flags before sending, so the next press starts from a clean state.
		/// </summary>
		private void invokeFlickEvent(string functionName) {
			IsFlick = false;
			IsClick = false;
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		
	}
}
