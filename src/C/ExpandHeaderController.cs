/*
 * Shows the user's gold, coin and gem counts plus a title chosen from the current scene, and opens
 * the child gem purchase popup from a button. AfterInit finds that popup, registers
 * GemPurchaseCallback on it so the counters refresh after every purchase attempt, wires the button
 * and draws the view once. Clicks on the button are ignored while the popup is already active.
 */
using UnityEngine;
using Utility;

namespace C {
	public class ExpandHeaderController : drataLorBehaviour {
		public GameObject Gold;
		public GameObject Coin;
		public GameObject Gem;
		public GameObject Title;
		public GameObject ButtonBack;
		
		// ポップアップやメッセージの表示を呼ぶための特殊ボタン
		// あるシーンではSPのことを、あるシーンではガチャチケットのことをやる想定っぽいので
		// ボタン名は含みがないようにする
		public GameObject CallGemPurchasePopup;
		
		private Models.User user;
		private ExpandGemPurchasePopup gemPurchasePopup;
		
		public override void AfterInit() {
			user = G.Instance.User;
			// Requires a child named GemPurchasePopup carrying the popup component.
			gemPurchasePopup = gameObject.transform.FindChild ("GemPurchasePopup").gameObject.GetComponent<ExpandGemPurchasePopup> ();
			
			// こっちはゴールド購入だったりガチャーチケット購入だったりスタミナ購入だったりがあるので、使い回し可能なように共通化
			gemPurchasePopup.SetCallback (GemPurchaseCallback);
			
			SetButtonEvent (CallGemPurchasePopup, "OnClick", gameObject, "OnClickCallGemPopup", true);
			
			UpdateView();
		}
		
		private void OnClickButtonBack() {
			// Outside ExpandIndex, back always leads to ExpandIndex; from ExpandIndex it returns
			// to the previous scene, or to Mypage when none is recorded.
			if (SceneChangeManager.Instance.CurrentSceneName != "ExpandIndex") {
				G.Instance.StartCoroutine (ChangeScene ("ExpandIndex", "default"));
				return;
			}
			string sceneName = SceneChangeManager.Instance.GetBeforeSceneName ();
			if (sceneName != null) {
				G.Instance.StartCoroutine (ChangeScene (sceneName, "default"));
				return;
			}
			G.Instance.StartCoroutine (ChangeScene ("Mypage", "default"));
		}
		
		// GemPurchasePopup呼び出し用
		private void OnClickCallGemPopup() {
			GameObject PopupObj = gameObject.transform.FindChild ("GemPurchasePopup").gameObject;
			// 2重クリック対策
			if (PopupObj.activeSelf) {
				return;
			}
			
			gemPurchasePopup.Open ();
		}
		
		// gem対応アイテム購入後に呼ばれる
		public void GemPurchaseCallback() {
			UpdateView ();
		}
		
		private void UpdateView()
		{
			UpdateText (Gold, user.St.Gold.ToString());
			UpdateText (Coin, user.St.Coin.ToString());
			UpdateText (Gem, user.St.Gem.ToString());
			UpdateTitle ();
		}
		
		// ExpandHeaderを別のシーンでインスタンスを複数生成しているので
		// タイトル更新用に切り出し
		public void UpdateTitle()
		{
			Models.SceneInfoStructure SceneInfo = Models.SceneInfoStructure.Get(SceneChangeManager.Instance.CurrentSceneName);
			// Scenes without info keep whatever title is already shown.
			if (SceneInfo != null) {
				UpdateText (Title, SceneInfo.HeaderText);
			}
		}
	}
}
