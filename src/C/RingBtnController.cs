/*
 * Controls one button of a ring menu: it is parented under the menu, placed on a circle around the
 * menu centre and animated in and out. setParent runs once after the button is created. setting
 * runs each time the menu opens and computes ring positions, the sprite and the click target.
 * ShowBtn and hideBtn then restart the NGUI tweens. The collider is switched off when hiding and
 * back on only when the fade-in finishes.
 */
using UnityEngine;
using System;

namespace C
{
	/// <summary>
	/// リングメニュボタンのボタン部分のコントローラー
	/// </summary>
	public class RingBtnController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Total show time; each button's delay is subtracted from its duration so that all buttons
		/// finish together.
		/// </summary>
		private const float AnimeTime = 0.3f;
		private const float AnimeDelay = 0.02f;
		private int BtnId;//ボタンID
		private Vector3 BtnPosition;//ボタンの配置位置
		private Vector2 halfPosSt;//アニメーション途中のアイコン表示位置
		private Vector3 EndPosition;//メニュー非表示にした時の座標
		private Vector2 halfPosEd;//メニュー非表示時の途中経過のアイコン表示座標
		private string funcName;

		private GameObject ParentObj;

		/// <summary>
		/// 親の設定
		/// </summary>
		/// <param name="parent">親</param>
		/// <param name="id">ボタンID</param>
		public void setParent(GameObject parent, int id)
		{
			ParentObj = parent;
			name = "btn" + id;
			gameObject.transform.parent = parent.transform;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = Vector3.zero;
			// Starts hidden; ShowBtn activates it.
			gameObject.SetActive (false);
		}

		/// <summary>
		/// ボタンの配置
		/// </summary>
		/// <param name="runObj">ボタンを動かすオブジェクト</param>
		public void setting(GameObject runObj, int id, float angle, string imgName, string funcName)
		{
			//配置座標と移動座標など
			BtnId = id;
			// Angles step back by angle per id from -90 degrees. With the negative radius, id 0
			// lands straight above the centre and later ids follow clockwise. Example with angle
			// 90: id 0 gives -90 degrees, and cos 0 and sin -1 times -76 give (0, 76); id 1 gives
			// -180 degrees, which is (76, 0).
			float wkAngle = -90 - angle * id;
			Vector2 wkBase = getAngle(wkAngle, Vector3.zero, -76f);
			BtnPosition = new Vector3 (wkBase.x, wkBase.y, -100f);

			// Icon offset for showing: the ring point half a step ahead, taken 35% of the way out,
			// about 26.6 units from the centre.
			halfPosSt = getAngle (wkAngle + angle * 0.5f, Vector3.zero, -76f);
			halfPosSt = Vector2.Lerp (Vector2.zero, halfPosSt, 0.35f);

			wkBase = getAngle(wkAngle, Vector3.zero, -96f);
			EndPosition = new Vector3 (wkBase.x, wkBase.y, -100f);

			// Icon offset for hiding: half a step back at radius 128, taken 15% of the way out,
			// about 19.2 units.
			halfPosEd = getAngle (wkAngle - angle * 0.5f, Vector3.zero, -128f);
			halfPosEd = Vector2.Lerp (Vector2.zero, halfPosEd, 0.15f);

			//画像の設定
			UISprite wkSprite;
			wkSprite = gameObject.transform.GetChild (0).GetComponent<UISprite> ();
			wkSprite.spriteName = imgName;
			wkSprite.alpha = 0f;

			this.funcName = funcName;

			//ボタン処理を指定する
			UIButtonMessage msg = gameObject.GetComponent<UIButtonMessage> ();
			// Without a UIButtonMessage the click is wired through SetButtonEvent; otherwise the
			// existing component is simply pointed at the new target and method.
			if (msg == null) {
				SetButtonEvent (gameObject, "OnClick", runObj, funcName, true);
			} else {
				msg.target = runObj;
				msg.functionName = funcName;
			}
		}

		/// <summary>
		/// メニュー表示
		/// </summary>
		public void ShowBtn()
		{
			// Example: id 3 waits 0.06 s and then runs 0.24 s, ending at 0.3 s just as id 0 does.
			float wkDelay = AnimeDelay * BtnId;
			TweenPosition wkTw;

			//ボタンの移動処理
			wkTw = gameObject.GetComponent<TweenPosition> ();
			// Each tween is disabled, reconfigured, Reset and re-enabled so that it replays from
			// its from value.
			wkTw.enabled = false;
			wkTw.from = new Vector3 (0f,0f,-100f);
			wkTw.to = BtnPosition;
			wkTw.duration = AnimeTime - wkDelay;
			wkTw.delay = wkDelay;
			wkTw.Reset ();
			wkTw.enabled = true;

			//アイコンの位置調整
			wkTw = gameObject.transform.GetChild (0).GetComponent<TweenPosition> ();
			wkTw.enabled = false;
			wkTw.from = Vector3.zero;
			wkTw.to = new Vector3 (halfPosSt.x, halfPosSt.y, 0f);
			wkTw.duration = AnimeTime - wkDelay;
			wkTw.delay = wkDelay;
			wkTw.Reset ();
			wkTw.enabled = true;

			//ボタンの表示
			TweenAlpha wkTwA = gameObject.GetComponent<TweenAlpha> ();
			wkTwA.enabled = false;
			wkTwA.from = 0f;
			wkTwA.to = 1f;
			wkTwA.duration = AnimeTime - wkDelay;
			wkTwA.delay = wkDelay;
			// BoxCallEnabled is named as the finish callback, so the collider turns on only after
			// the fade-in completes.
			wkTwA.eventReceiver = gameObject;
			wkTwA.callWhenFinished = "BoxCallEnabled";
			wkTwA.Reset ();
			wkTwA.enabled = true;

			gameObject.SetActive (true);
		}

		/// <summary>
		/// メニュー非表示
		/// </summary>
		public void hideBtn()
		{
			// The collider goes off first so a fading button can no longer be clicked.
			BoxCallDisabled ();

			TweenPosition wkTw;

			//アイコンの位置調整
			wkTw = gameObject.transform.GetChild (0).GetComponent<TweenPosition> ();
			wkTw.enabled = false;
			wkTw.from = Vector3.zero;
			wkTw.to = new Vector3 (halfPosEd.x, halfPosEd.y, 0f);
			// Hiding is quicker and has no stagger: the icon shift takes 0.15 s and the fade 0.075
			// s. The button's own position and active state are left unchanged.
			wkTw.duration = AnimeTime * 0.5f;
			wkTw.delay = 0f;
			wkTw.Reset ();
			wkTw.enabled = true;

			//ボタンの表示
			TweenAlpha wkTwA = gameObject.GetComponent<TweenAlpha> ();
			wkTwA.enabled = false;
			wkTwA.from = 1f;
			wkTwA.to = 0f;
			wkTwA.duration = AnimeTime * 0.25f;
			wkTwA.delay = 0f;
			// With no finish callback, the collider stays off after the fade-out.
			wkTwA.eventReceiver = null;
			wkTwA.callWhenFinished = string.Empty;
			wkTwA.Reset ();
			wkTwA.enabled = true;
		}

		/// <summary>
		/// 座標算出
		/// </summary>
		/// <param name="angle">角度</param>
		/// <param name="basePos">基準座標</param>
		/// <param name="range">移動距離</param>
		private Vector2 getAngle(float angle, Vector3 basePos, float range)
		{
			// Converts degrees to radians and returns the point at distance range from basePos.
			// basePos.z is ignored, and a negative range mirrors the point through the centre.
			double rad = angle * Math.PI / 180.0;
			Vector2 wkRes = Vector2.zero;
			wkRes.x = basePos.x + (float)(range * Math.Cos (rad));
			wkRes.y = basePos.y + (float)(range * Math.Sin (rad));
			return wkRes;
		}

		/// <summary>
		/// ボタン有効
		/// </summary>
		private void BoxCallEnabled()
		{
			//ボタンの有効／無効にするなら、コリジョン本体を有効にする
			BoxCollider wkBoxCollider = gameObject.GetComponent<BoxCollider> ();
			if (wkBoxCollider != null) {
				wkBoxCollider.enabled = true;
			}
		}
		
		/// <summary>
		/// ボタン無効
		/// </summary>
		private void BoxCallDisabled()
		{
			BoxCollider wkBoxCollider = gameObject.GetComponent<BoxCollider> ();
			if (wkBoxCollider != null) {
				wkBoxCollider.enabled = false;
			}
		}
	}
}
