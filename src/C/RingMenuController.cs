/*
 * Builds and runs a ring menu whose buttons depend on the object that opened it. MenuOptionSetting
 * records, for each opener, the button count, images, handler names and a circle flag, and tracks
 * the largest count. CreateMenu then pools that many RingBtnController buttons. ShowMenu moves the
 * menu to the opener, configures buttons from the stored entry through setMenuButton, and plays
 * their show tweens and the circle effects. hideMenu plays the hide tweens and can notify a
 * callback object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace C
{
	/// <summary>
	/// リングメニューのコントローラー
	/// </summary>
	public class RingMenuController : drataLorSceneBehaviour
	{
		public GameObject MenuBtnPrefab;//ボタンのプレハブ
		public GameObject ParentObject;//親のオブジェクト
		public Transform CircleObj;//円形メニュのオブジェクト
		private bool viewCircle;
		/// <summary>
		/// Largest num passed to MenuOptionSetting, taken before clamping. Only CreateMenu sizes
		/// the pool from it, so options registered after CreateMenu cannot grow the pool.
		/// </summary>
		private int maxBtnNum;//ボタンの設置数
		private List<GameObject> MenuBtns;//ボタンのオブジェクト配列
		private struct BtnData
		{
			public int num;//ボタン総数
			public bool IsCircle;//円を描くかのフラグ
			public List<string> BtnImages;//ボタン画像名
			public List<string> BtnFuncs;//ボタン処理名
		}
		/// <summary>
		/// Keyed by the opener object; registering the same object again replaces its entry.
		/// </summary>
		private Dictionary<GameObject, BtnData> MenuBtnsData = new Dictionary<GameObject, BtnData> ();
		private GameObject callbackHideFuncObject;
		private string callbackHideFuncName = string.Empty;
		/// <summary>
		/// Defaults to true; when false, hideMenu skips the callback.
		/// </summary>
		private bool callbackHideRunFlag = true;
		public bool callbackHideFlag
		{
			get{ return callbackHideRunFlag; }
			set{ callbackHideRunFlag = value;}
		}

		/// <summary>
		/// ボタン配置設定
		/// </summary>
		/// <param name="symbol">このボタンで開く用に押したオブジェクト</param>
		/// <param name="num">ボタン総数 このオブジェクトで呼び出される中身の数</param>
		/// <param name="args">ボタン画像名, ボタン処理名 を交互に並べた可変長</param>
		public void MenuOptionSetting(GameObject symbol, int num, bool isCircle, params string[] args)
		{
			if (num > maxBtnNum) {
				maxBtnNum = num;
			}

			BtnData wkData;
			wkData = new BtnData ();
			wkData.BtnImages = new List<string>();
			wkData.BtnFuncs = new List<string>();

			// args alternate an image name and a handler name. num is then capped at args.Length /
			// 2, so num 5 with four strings stores two buttons.
			for (int cnt = 0, max = args.Length; cnt < max; cnt += 2) {
				wkData.BtnImages.Add (args [cnt + 0]);
				wkData.BtnFuncs.Add (args [cnt + 1]);
			}

			if (num > args.Length / 2) {
				num = args.Length / 2;
			}

			wkData.num = num;
			wkData.IsCircle = isCircle;

			MenuBtnsData [symbol] = wkData;
		}

		/// <summary>
		/// メニュー情報
		/// </summary>
		/// <param name="go">親</param>
		public void CreateMenu(GameObject go)
		{
			// The object passed in becomes the click target of every button. The child named
			// Circle is looked up even when no buttons are made, and setMenuButton needs it to
			// exist.
			ParentObject = go;

			// With no registered options, nothing is pooled and no click handler is added.
			if (maxBtnNum > 0) {
				DupMenuBtn ();
				// Clicking the menu's own object closes it through hideMenu.
				SetButtonEvent (gameObject, "OnClick", gameObject, "hideMenu", false);
			}

			//円形メニューの取得
			CircleObj = gameObject.transform.FindChild("Circle");
		}

		/// <summary>
		/// メニュー 全体を閉じる時に実行するメソッド指定
		/// </summary>
		/// <param name="go">オブジェクト</param>
		/// <param name="funcName">メソッド名</param>
		public void setCallbackHideFunc(GameObject go, string funcName)
		{
			callbackHideFuncObject = go;
			callbackHideFuncName = funcName;
		}

		/// <summary>
		/// メニュー表示
		/// </summary>
		public void ShowMenu(GameObject go)
		{
			ShowMenu (go, go);
		}

		/// <summary>
		/// メニュー表示
		/// </summary>
		public void ShowMenu(GameObject go, GameObject posObj)
		{
			// Every pooled button is hidden first, so buttons left over from a larger earlier menu
			// do not stay visible.
			int max = MenuBtns.Count;
			for (int cnt = 0; cnt < max; cnt++) {
				MenuBtns [cnt].SetActive (false);
			}

			// setMenuButton returns the count stored for go, and this caps it at the pool size.
			max = Math.Min (setMenuButton (go), MenuBtns.Count);
			SoundManager.Instance.PlaySE("SE011");

			// The menu takes the world position of posObj, and then its local z is fixed at -100,
			// the same z the buttons use.
			gameObject.transform.position = posObj.transform.position;
			Vector3 wkPos = gameObject.transform.localPosition;
			wkPos.z = -100f;
			gameObject.transform.localPosition = wkPos;

			for (int cnt = 0; cnt < max; cnt++) {
				RingBtnController wkCon = MenuBtns [cnt].GetComponent<RingBtnController> ();
				wkCon.ShowBtn ();
			}

			//円形メニュ描画
			if (viewCircle && CircleObj != null) {
				CircleObj.localScale = Vector3.one;

				Transform childObj = CircleObj.FindChild ("UItemIndexCircle");
				if (childObj != null) {
					TweenRotation wkTRos = childObj.GetComponent<TweenRotation> ();
					wkTRos.enabled = false;
					wkTRos.Reset ();
					wkTRos.enabled = true;
				}

				NcChangeAlpha wkAlp = CircleObj.GetComponent<NcChangeAlpha> ();
				if (wkAlp != null) {
					wkAlp.enabled = false;
					// The circle fades from 0.01 to 1 when shown; hideMenu plays the reverse.
					wkAlp.m_fFromAlphaValue = 0.01f;
					wkAlp.m_fToMeshValue = 1.0f;
					wkAlp.Restart();
					wkAlp.enabled = true;
				}

				NcDuplicator wkDup = CircleObj.GetComponentInChildren<NcDuplicator> ();
				if (wkDup != null) {
					wkDup.enabled = true;
				}
			}

			gameObject.SetActive (true);
		}

		/// <summary>
		/// メニュー非表示
		/// </summary>
		public void hideMenu()
		{
			SoundManager.Instance.PlaySE("SE012");

			int max = MenuBtns.Count;
			for (int cnt = 0; cnt < max; cnt++) {
				RingBtnController wkCon = MenuBtns [cnt].GetComponent<RingBtnController> ();
				wkCon.hideBtn ();
			}

			TweenScale wkTws;
			wkTws = gameObject.GetComponent<TweenScale> ();
			wkTws.enabled = false;
			wkTws.Reset ();
			wkTws.enabled = true;

			//非表示処理 円形メニュ
			if (viewCircle && CircleObj != null) {
				wkTws = CircleObj.GetComponent<TweenScale> ();
				wkTws.enabled = false;
				wkTws.Reset ();
				wkTws.enabled = true;

				NcChangeAlpha wkAlp = CircleObj.GetComponent<NcChangeAlpha> ();
				if (wkAlp != null) {
					wkAlp.enabled = false;
					wkAlp.m_fFromAlphaValue = 1.0f;
					wkAlp.m_fToMeshValue = 0.01f;
					wkAlp.Restart();
					wkAlp.enabled = true;
				}

				NcDuplicator wkDup = CircleObj.GetComponentInChildren<NcDuplicator> ();
				if (wkDup != null) {
					wkDup.enabled = false;
				}
			}

			//非表示時コールバック
			if (callbackHideRunFlag && callbackHideFuncObject != null) {
				// SendMessage runs the named method on the callback object.
				callbackHideFuncObject.SendMessage (callbackHideFuncName);
			}
		}

		/// <summary>
		/// 非表示終了時に呼ばれる
		/// </summary>
		private void hideEnd()
		{
			gameObject.SetActive (false);
		}

		/// <summary>
		/// 必要数だけボタンを複製
		/// </summary>
		private void DupMenuBtn()
		{
			// The pool is rebuilt only when it is missing or smaller than maxBtnNum; a pool that
			// is large enough is reused as it is.
			if ((MenuBtns == null) || (MenuBtns.Count < maxBtnNum)) {
				MenuBtns = new List<GameObject> ();

				for (int cnt = 0; cnt < maxBtnNum; cnt++) {
					// Button cnt gets id cnt, which later sets its ring angle and its show delay.
					GameObject wkObj = GetInstantiate (MenuBtnPrefab);
					RingBtnController wkCon = wkObj.GetComponent<RingBtnController> ();
					wkCon.setParent (gameObject, cnt);
					wkObj.SetActive (false);
					MenuBtns.Add (wkObj);
				}
			}
		}

		/// <summary>
		/// ボタン設定
		/// </summary>
		private int setMenuButton(GameObject go)
		{
			int wkNum = 0;

			if (MenuBtnsData.ContainsKey (go)) {
				BtnData wkData;
				wkData = MenuBtnsData [go];

				// The circle is shown or hidden for this entry, and viewCircle is stored for
				// ShowMenu and hideMenu. An unknown go returns 0 and leaves both unchanged.
				CircleObj.gameObject.SetActive (wkData.IsCircle);
				viewCircle = wkData.IsCircle;

				wkNum = wkData.num;
				if (MenuBtns != null) {
					// Example: num 4 gives 90 degrees between buttons. The buttons send their
					// clicks to ParentObject.
					float wkAngle = 360.0f / wkData.num;

					Vector2 wkPos = Vector2.zero;
					int max = MenuBtns.Count < wkData.num ? MenuBtns.Count : wkData.num;
					for (int cnt = 0; cnt < max; cnt++) {
						GameObject wkObj = MenuBtns [cnt];

						RingBtnController wkCon = wkObj.GetComponent<RingBtnController> ();
						wkCon.setting (ParentObject, cnt, wkAngle, wkData.BtnImages [cnt], wkData.BtnFuncs [cnt]);
					}
				}
			}
            return wkNum;
		}

		private void onClickBtn(GameObject go)
		{
			// Plays SE011 here, and hideMenu then plays SE012.
			SoundManager.Instance.PlaySE("SE011");

			hideMenu ();
		}
	}
}
