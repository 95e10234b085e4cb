/*
 * Shows another player's profile, read from shared storage under "ShowFriendKey": comment, level,
 * last login, title, leader card stats, skills, abilities and leader skill, plus a card image
 * loaded from an asset bundle. AfterInit leaves at once when no profile is stored or when it is
 * the player's own, and otherwise runs UpdateView. UpdateView fills the labels and picks the
 * action buttons for the current friendship state. Each button keeps a method name and a message
 * stem, and a click shows a confirmation popup and then invokes that method through SendMessage.
 * Each request method calls the server and on success shows a popup built from viewMessage and
 * changes scene.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;


namespace C.Friend
{
	public class FriendShowController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Two skill slots, Popup/Skill1 and Popup/Skill2, exist in the popup that setSkillData
		/// fills.
		/// </summary>
		public const int MAX_ACTIVE_SKILL_COUNT = 2;

		public GameObject UIRoot;
		public GameObject Contents;
		public GameObject goBackButton;
		public GameObject goMagiaBreakList;
		public GameObject ShowSkilBtn;
		public GameObject SkillPopupArea;
		public GameObject BodyParts;
		public GameObject NoShowSkilBtn;
		public GameObject SendGiftButton;


		/** 左ボタン */
		private GameObject btnLeft;
		/** 右ボタン */
		private GameObject btnRight;
		/** 一つ */
		public GameObject btnExpandForSingle;
		/** 二つ */
		public GameObject btnExpandForDouble;


		/** コメント */
		private UILabel comment;
		/** ユーザID */
		private UILabel userId;
		/** userLevel */
		private UILabel userLevel;
		/** ニックネーム */
		private UILabel nickname;
		/** 最終ログイン */
		private UILabel userDate;
		/** 称号 */
		private UILabel userTitle;
		/** リーダーカード「レベル」 */
		private UILabel ucardLevel;
		/** カード名 */
		private UILabel ucardName;
		/** Hp */
		private UILabel ucardHp;
		/** 回復力 */
		private UILabel ucardHeal;
		/** 攻撃力 */
		private UILabel ucardPower;
		/** 防御力 */
		private UILabel ucardDefence;

		/** マギアブレイク名 */
		private UILabel magiabreakName;
		/** マギアブレイク効果 */
		private UILabel magiabreakDesc;

		/** 属性 */
		private UISprite ucardTypeIcon;
		/** フレンドステータス */
		private UISprite friendStatus;


		/** ユーザ */
		private Models.User user;
		/** フレンド */
		private Models.CachedUserStructure friend;


		/** ボタン:左メソッド*/
		private string btnLeftMethod;
		/** ボタン:右メソッド*/
		private string btnRightMethod;
		/** ボタン:左メッセージ*/
		private string btnLeftMessage;
		/** ボタン:右メッセージ*/
		private string btnRightMessage;

		/** フレンド承認/削除 メッセージ*/
		private string viewMessage;
		/** 遷移元のシーン */
		private string beforeSceneName;

		/** フレンド数　チェックフラグ */
		private bool FrendNumCheckL = false;
		/// <summary>
		/// When true, the matching button first runs checkFriendMax and stops if the friend limit
		/// is reached; setFriendObjectSettingByState sets only the left flag, for accepting or
		/// sending a request.
		/// </summary>
		private bool FrendNumCheckR = false;

		public GameObject MagiaBreakRunCardPrefab;

		/** ギフト更新API */
		public Models.UpdateGift updateGift
		{
			// Kept in shared storage under "SceneChangeDefferedApi" rather than in a field, so the
			// same object can be reached after a scene change; the "as" cast yields null when
			// nothing or another type is stored.
			get {
				return G.Instance.Storage.Get("SceneChangeDefferedApi") as Models.UpdateGift;
			}
			set {
				G.Instance.Storage.Set("SceneChangeDefferedApi", value);
			}
		}

		/* Awake... Called when an instance of a script is being loaded.*/
		public void Awake()
		{
			// The label references are resolved here, before AfterInit, because UpdateView writes
			// to them.
			initUpdateTargetRef();
		}
		
		/**
		 * Start after Awake. But changed by patch frame.
		 */
		public override void AfterInit()
		{
			user = G.Instance.User;
			// データ取得
			friend = G.Instance.Storage.Get("ShowFriendKey") as CachedUserStructure;
			// 遷移変数がない場合はフレンド一覧へ
			if (friend == null) {
				// With no stored profile the target is FriendList, unless a stored
				// FriendNextSceneName redirects it (see redirectToNextSceneWithDefault).
				redirectToNextSceneWithDefault("FriendList");
				return;
			}
			// The player's own profile is sent to InfoUser instead of being shown here.
			if(friend.Id == user.St.Id) {
				redirectToNextSceneWithDefault("InfoUser");
				return;
			}

			sceneStartAnimation();
			// A new UpdateGift is created only when storage holds none, so one left by an earlier
			// visit to this screen is reused.
			if (updateGift == null) {
				updateGift = new UpdateGift();
				updateGift.Init();
			}
			UpdateView();
		}

		/**
		 * 遷移アニメーション
		 * */
		private void sceneStartAnimation()
		{
			beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
			// Only a return from FriendGiftGive plays the slide-in, mirroring the slide-out in
			// RedirectToSendGift; other entries show the layout as it is.
			if (beforeSceneName == "FriendGiftGive") {
				MoveFromLeft(goBackButton.transform.parent.gameObject,
				             string.Empty,
				             string.Empty,
				             0,
				             0,
				             0f,
				             0.4f
					);
				
				MoveFromLeft(SendGiftButton.transform.parent.gameObject,
					string.Empty,
					string.Empty,
					0,
					0,
					0f,
					0.4f
					);

				MoveFromRight(Contents,
					string.Empty,
					string.Empty,
					0,
					0,
					0f,
					0.4f
					);
			}
		}

		/**
		 * イベント設定
		 * */
		private void initUpdateTargetRef()
		{
			// Every path below must exist under Contents, or the GetComponent call on the missing
			// child fails during Awake.
			Transform contentsTransform = UIRoot.transform.FindChild("Contents");
			comment = contentsTransform.FindChild("CommentBox/Comment").GetComponent<UILabel>();
			userId = contentsTransform.FindChild("Main/Texts/Player/Id").GetComponent<UILabel>();
			userLevel = contentsTransform.FindChild("Main/Texts/Player/UserLv").GetComponent<UILabel>();
			nickname = contentsTransform.FindChild("Main/Texts/Player/Nickname").GetComponent<UILabel>();
			userDate = contentsTransform.FindChild("Main/Texts/Player/Date").GetComponent<UILabel>();
			userTitle = contentsTransform.FindChild("Main/Texts/Player/Title").GetComponent<UILabel>();
			ucardLevel = contentsTransform.FindChild("Main/Texts/Leader/LeaderLv").GetComponent<UILabel>();
			ucardName = contentsTransform.FindChild("Main/Texts/Leader/LeaderName").GetComponent<UILabel>();
			ucardHp = contentsTransform.FindChild("Main/Texts/Leader/Hp").GetComponent<UILabel>();
			ucardHeal = contentsTransform.FindChild("Main/Texts/Leader/Heal").GetComponent<UILabel>();
			ucardDefence = contentsTransform.FindChild("Main/Texts/Leader/Defense").GetComponent<UILabel>();
			ucardPower = contentsTransform.FindChild("Main/Texts/Leader/Attack").GetComponent<UILabel>();
			magiabreakName = contentsTransform.FindChild("Main/Texts/MagiaBreak/MagiaBreakName").GetComponent<UILabel>();
			magiabreakDesc = contentsTransform.FindChild("Main/Texts/MagiaBreak/MagiaBreakDesc").GetComponent<UILabel>();
			ucardTypeIcon = contentsTransform.FindChild("Main/Thumb/TypeIcon").GetComponent<UISprite>();
			friendStatus = contentsTransform.FindChild("Main/FriendStatus").GetComponent<UISprite>();


			// Handlers are wired by method name, so onClickgoBackBtn and RedirectToSendGift must
			// keep these exact names.
			SetButtonEvent(this.goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn");
			SetButtonEvent(this.SendGiftButton, "OnClick", this.gameObject, "RedirectToSendGift");
		}
		/** ボタンパラメータ設定 */
		public void ButtonParamSetting()
		{
			// The checks run in a fixed order (friend, request to user, request from user, none),
			// and setFriendObjectSettingByState repeats the same order, so both must stay in step.
			// The first two states use a left and right pair; the last two use one centered
			// button.
			if (user.St.IsFriend(friend)) {
				// フレンド登録済み
				btnLeft = this.UIRoot.transform.FindChild("Contents/Btn/Btn02FriendRelease").gameObject;
				btnRight = this.UIRoot.transform.FindChild("Contents/Btn/Btn02GreetingCheck").gameObject;
			}
			else if (user.St.IsFriendRequestToUser(friend)) {
				// フレンド承認待ち(Listの上の方に居る人)
				btnLeft = this.UIRoot.transform.FindChild("Contents/Btn/Btn01Approval").gameObject;
				btnRight = this.UIRoot.transform.FindChild("Contents/Btn/Btn01Delete").gameObject;
			}
			else if (user.St.IsFriendRequestFromUser(friend)) {
				// 申請済み(一方的に申請を送ってきた人)
				btnLeft = this.UIRoot.transform.FindChild("Contents/Btn/BtnDeleteCenter").gameObject;
				// A null btnRight marks the single-button layout; later code tests it to choose
				// the expand button and its visibility.
				btnRight = null;
			}
			else {
				// フレンド申請する
				btnLeft = this.UIRoot.transform.FindChild("Contents/Btn/BtnApplicationCenter").gameObject;
				btnRight = null;
			}

			// ボタンイベント設定
			SetButtonEvent(btnLeft, "OnClick", this.gameObject, "OnClickLeftBtn");
			// ボタンが存在(単ボタン時は設定しない)
			if (btnRight != null) {
				SetButtonEvent(btnRight, "OnClick", this.gameObject, "OnClickRightBtn");
				SetButtonEvent(this.btnExpandForDouble, "OnClick", this.gameObject, "GetExpandCachedUserData");
			}
			else { 
				SetButtonEvent(this.btnExpandForSingle, "OnClick", this.gameObject, "GetExpandCachedUserData");
			}
		}



		#region ビュー表示

		/** 見た目更新 */
		public void UpdateView()
		{
			// Labels are filled from the stored profile first; the calls after them depend on each
			// other's order.
			comment.text = friend.Comment;
			userId.text = friend.Id.ToString();
			userLevel.text = friend.Level.ToString();
			nickname.text = friend.Nickname;
			userDate.text = friend.LastLoginDt.ToDtString();
			ucardLevel.text = friend.LeaderUcard.Level.ToString();
			ucardName.text = friend.LeaderUcard.Name;
			userTitle.text = friend.RankName();
			ucardHp.text = friend.LeaderUcard.Hp.ToString();
			ucardHeal.text = friend.LeaderUcard.Heal.ToString();
			ucardDefence.text = friend.LeaderUcard.Defence.ToString();
			ucardPower.text = friend.LeaderUcard.Power.ToString();
			ucardTypeIcon.spriteName = friend.LeaderUcard.Card.Type.IconSpriteName;
			setSkillData(friend.LeaderUcard);
			magiaBreakSetting();
			// Must run before setFriendObjectSettingByState, which activates the buttons chosen
			// here.
			ButtonParamSetting();
			// The image arrives later through a callback, so the rest of the view does not wait
			// for it.
			loadImage();
			setFriendObjectSettingByState();
		}
		/** フレンドオブジェクト調整 */
		private void setFriendObjectSettingByState()
		{
			// The messages are stems: a click appends "ます。\nよろしいですか？" for the confirmation, and
			// resPop appends "ました。" for the result, e.g. "フレンドを解除し" becomes "フレンドを解除しました。". For a
			// friend, btnRightMessage is not set because the greeting runs without confirmation.
			if (user.St.IsFriend(friend))
			{// フレンド登録済み
			 // フレンド解除
				if (btnLeft != null) {
					btnLeftMethod = "removeFriend"; 
					btnLeftMessage = "フレンドを解除し";
					btnLeft.SetActive(true);
				}
				// あいさつ
				if (btnRight != null) {
					btnRightMethod = "ShowGreetingPage"; 
					btnRight.SetActive(true);
				}
				friendStatus.gameObject.SetActive(true);
				SendGiftButton.SetActive(true);
			}
			else
			{

				if (user.St.IsFriendRequestToUser(friend)) {
					// フレンド承認待ち
					btnLeftMethod = "acceptFriendRequest"; 
					btnLeftMessage = "フレンド申請を承認し";
					FrendNumCheckL = true;
					btnRightMethod = "deleteFriendRequestToUser"; 
					btnRightMessage = "フレンド申請を断り"; 
					if (btnLeft != null) { btnLeft.SetActive(true); }
					if (btnRight != null) { btnRight.SetActive(true); }
				}
				else if (user.St.IsFriendRequestFromUser(friend)) {
					// 申請済み（フレンド解除）
					btnLeftMethod = "deleteFriendRequestFromUser"; 
					btnLeftMessage = "フレンド申請状態を解除し";
					// A null method makes OnClickRightBtn do nothing, even if a right button
					// existed.
					btnRightMethod = null;
					if (btnLeft != null) { btnLeft.SetActive(true); }
					if (btnRight != null) { btnRight.SetActive(false); }
				}
				else {
					// フレンド申請
					btnLeftMethod = "friendRequest"; 
					btnLeftMessage = "この魔王にフレンド申請を送り";
					FrendNumCheckL = true;
					btnRightMethod = null;
					if (btnLeft != null) { btnLeft.SetActive(true); }
					if (btnRight != null) { btnRight.SetActive(false); }
				}

				// The friend badge and the gift button show only for registered friends.
				friendStatus.gameObject.SetActive(false);
				SendGiftButton.SetActive(false);
			}
			// 拡張ボタンON
			if (btnRight != null) { btnExpandForDouble.SetActive(true); }
			else { btnExpandForSingle.SetActive(true); }
		}
		#endregion



		/**
		 * ギフトを送信
		 * */
		public void RedirectToSendGift()
		{	
			// Everything slides sideways by 330 units. Only the Contents tween is given
			// redirectToNextScene and FriendGiftGive, so the scene change is left to that tween
			// rather than made here.
			updateGift.SelectType = "SelectSend";
			
			MoveToLeft(goBackButton.transform.parent.gameObject,
			           string.Empty,
			           string.Empty,
			           -330,
			           0,
			           0f,
			           0.4f
				);
			
			MoveToLeft(SendGiftButton.transform.parent.gameObject,
				string.Empty,
				string.Empty,
				-330,
				0,
				0f,
				0.4f
				);
			
			MoveToRight(Contents,
				"redirectToNextScene",
				"FriendGiftGive",
				330,
				0,
				0f,
				0.4f
				);
			// The profile is stored back under ShowFriendKey so AfterInit finds it again when this
			// screen is reopened.
			G.Instance.Storage.Set("ShowFriendKey", friend);
		}

		/**
		 * 次のシーンへ遷移
		 * */
		private void redirectToNextScene(string nextSceneName)
		{
			// Passes an empty second argument, unlike redirectToNextSceneWithDefault, which passes
			// "default".
			StartCoroutine(ChangeScene(nextSceneName, String.Empty));
		}

		/**
		 * 次のシーンへ遷移
		 * */
		private void redirectToNextSceneWithDefault(string nextSceneName)
		{
			// 遷移先の指定
			string beforeSceneName = G.Instance.Storage.Pop("FriendNextSceneName") as string;
			// Only QuestHelper or RaidBossShow replace the requested scene; any other value taken
			// by Pop is dropped. Example: with "RaidBossShow" stored, a request for FriendList
			// goes to RaidBossShow.
			if("QuestHelper".Equals(beforeSceneName) || 
			   "RaidBossShow".Equals(beforeSceneName)) {
				nextSceneName = beforeSceneName;
			}
			StartCoroutine(ChangeScene(nextSceneName, "default"));
		}
		

		/**
		 * マギアブレイク設定
		 * */
		private void magiaBreakSetting()
		{
			// These defaults stay when the leader card has no leader skill.
			magiabreakName.text = "ー";
			magiabreakDesc.text = "マギアブレイクを\n所持していません";
			
			LeaderCardSkillStructure magia = friend.LeaderUcard.Card.LeaderSkill;
			if(magia != null) {
				magiabreakName.text = magia.Name;
				string message = magia.Desc;
				// Splitting on '\n' and joining the parts with nothing between them removes the
				// line breaks, e.g. "A\nB" becomes "AB".
				string[] msgTmp = message.Split('\n');
				message = string.Empty;
				for(int i = 0; i < msgTmp.Length; i++) {
					message += msgTmp[i];
				}
				
				UpdateText(magiabreakDesc, message);
				// The leader skill list is shown only when a leader skill exists.
				goMagiaBreakList.SetActive(true);
			}
			else {
				goMagiaBreakList.SetActive(false);
			}
		}

		
		/**
		 * 画像読み込み
		 * */
		private void loadImage()
		{
			// Without asset bundle info the thumbnail is left as it is; a null texture in the
			// callback is also ignored.
			Models.AssetBundleInfoStructure assetbundleData = friend.LeaderUcard.Card.Image480x480AbInfo;
			if(assetbundleData == null) {
				return;
			}
			AssetBundleRequestManager<UnityEngine.Texture2D> manager = new AssetBundleRequestManager<UnityEngine.Texture2D>(assetbundleData);
			manager.SetCallback((texture) =>
			{
				if(texture == null) {
					return;
				}
				GameObject imageObj = this.UIRoot.transform.FindChild("Contents/Main/Thumb/CardImage/Sprite").gameObject;
				this.SetUITexture(imageObj, texture);
			});
			StartCoroutine(manager.Load());
		}

		
		/**
		 * フレンド数チェック
		 * */
		private bool checkFriendMax()
		{
			// The limit comes from the level table for the player's level; reaching it exactly
			// already blocks, e.g. 30 friends with a maximum of 30 shows the popup and returns
			// false.
			if (user.St.FriendCount >= Models.UserLevelTableStructure.GetByLevel(user.St.Level).MaxFriendCount) {
				PopupArea.Instance.Show(FormatText.FRIEND_MAX_NUM);
				return false;
			}
			return true;
		}
		/* 左ボタン */
		public void OnClickLeftBtn()
		{
			// viewMessage is set before any request so that resPop can build the result text from
			// it.
			if(FrendNumCheckL) {
				if(!checkFriendMax()) {
					return;
				}
			}
			viewMessage = btnLeftMessage;
			if (btnLeftMethod == "acceptFriendRequest") {
				// 承認はメッセージ後にする
				acceptFriendRequest();
			}
			else if(btnLeftMethod != null) {
				string message = btnLeftMessage + "ます。\nよろしいですか？";
				PopupArea.Instance.Show2(message, "はい", okActionL, "いいえ");
			}
		}

		/* 右ボタン */
		public void OnClickRightBtn()
		{
			if(FrendNumCheckR) {
				if(!checkFriendMax()) {
					return;
				}
			}

			// The greeting skips confirmation, and viewMessage is set only for confirmed
			// right-hand actions.
			if (btnRightMethod == "ShowGreetingPage") {
				// WebViewを挟むのでメッセージ出さない。
				okActionR();
			}
			else if(btnRightMethod != null) {
				string message = btnRightMessage + "ます。\nよろしいですか？";
				PopupArea.Instance.Show2(message, "はい", okActionR, "いいえ");
				viewMessage = btnRightMessage;
			}
		}
		
		/**
		 * キャッシュユーザの拡張情報を取得
		 */
		public IEnumerator GetExpandCachedUserData()
		{
			// Fetches the friend's extended data; on success the facility list is stored under
			// SelectUserFacilityList and the scene changes to ExpandIndex, while on failure the
			// screen stays.
			Models.ExpandGetCachedUser expandGetCachedUser = new Models.ExpandGetCachedUser();
			expandGetCachedUser.St.UserId = friend.Id;
			
			// Runs on the G.Instance coroutine host rather than on this component.
			yield return G.Instance.StartCoroutine(expandGetCachedUser.Process((result) => {
				if (result) {
					G.Instance.Storage.Set("SelectUserFacilityList", expandGetCachedUser.St.CachedUfacilities);
					StartCoroutine(ChangeScene("ExpandIndex", "default"));
				}
			}));
		}
		
		/* 処理成功時ポップアップ */

		/**
		 * 成功通信時ポップアップ
		 * */
		public void resPop(bool retrunRequestFlg) {
			// Example: after removal, viewMessage "フレンドを解除し" gives "フレンドを解除しました。"; the OK button
			// then runs resPopOkBtn with the same flag.
			string message = viewMessage + "ました。";
			
			PopupArea.Instance.Show(message, "OK", () =>
			                        {
				resPopOkBtn(retrunRequestFlg);
			} );
		}
		
		/**
		 * 成功通信時ポップアップと処理
		 * */
		private void resPopOkBtn(bool returnReqestFlg)
		{
			// フレンド申請を承認・削除で遷移判定
			if (returnReqestFlg) {
				// 遷移先の指定
				string beforeSceneName = G.Instance.Storage.Pop("FriendNextSceneName") as string;
				if(beforeSceneName != null && beforeSceneName.Equals("QuestHelper")) {
					// helperIndex
					G.Instance.StartCoroutine(ChangeScene(beforeSceneName, string.Empty) );
				}
				else {
					G.Instance.StartCoroutine(ChangeScene("FriendRequestList", string.Empty) );
				}
			}
			
			
			// フレンド申請数を変更
			GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").GetComponent<C.Footer.FooterController>().drawFriendReqCount();
		}

	
		/**
		 * イベントを投げる。
		 */
		public void okActionL()
		{
			// Calls the method named in btnLeftMethod; the names set in
			// setFriendObjectSettingByState must match the public methods below.
			this.gameObject.SendMessage(btnLeftMethod);
		}
		

		/**
		 * イベントを投げる。
		 */
		public void okActionR()
		{
			this.gameObject.SendMessage(btnRightMethod);
		}
	
		/**
		 * フレンドを解除する
		 */
		public void removeFriend()
		{
			// On success the scene change starts first and the result popup is shown after it.
			RemoveFriend request = new RemoveFriend();
			request.St.RequestUserId = friend.Id;
			StartCoroutine (request.Process( (result) => {
				if (result) {
					redirectToNextSceneWithDefault("FriendList");
					resPop(false);
					return;
				}
			}));
		}

		/** フレンド申請状態（自分からユーザー） */
		public void deleteFriendRequestFromUser()
		{
			// "from_user" and "to_user" tell the server which direction of request to delete.
			deleteFriendRequest("from_user");
		}
		
		/** フレンド申請状態（ユーザーから自分) */
		public void deleteFriendRequestToUser()
		{
			deleteFriendRequest("to_user");
		}

		/**
		 * フレンドリクエストを削除する
		 */
		public void deleteFriendRequest(string type)
		{
			RemoveFriendRequest request = new RemoveFriendRequest();
			request.St.Type = type;
			request.St.RequestUserId = friend.Id;
			StartCoroutine( request.Process((result) => {
				if (result) {
					redirectToNextSceneWithDefault("FriendRequestList");
					resPop(false);
					GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").GetComponent<C.Footer.FooterController>().drawFriendReqCount();
					return;
				}
			}));
		}

		/**
		 * フレンド申請を承認
		 * */
		public void acceptFriendRequest()
		{
			// After acceptance the profile is reread from the player's friend list, because the
			// response does not carry it. FriendNextSceneName is set so that resPop(true), through
			// resPopOkBtn, goes to FriendRequestList unless QuestHelper was stored.
			AddFriend request = new AddFriend();
			request.St.RequestUserId = friend.Id;
			StartCoroutine (request.Process((result) => {
				if (result) {
					// レスポンスでフレンドリストを取得しないため、プロフィール更新
					friend = user.St.GetFriend(friend.Id);
					// 遷移先の指定

					string beforeSceneName = G.Instance.Storage.Get("FriendNextSceneName") as string;
					
					if(beforeSceneName == null || !beforeSceneName.Equals("QuestHelper")) {
						G.Instance.Storage.Set("FriendNextSceneName", "FriendRequestList");
					}
					G.Instance.Storage.Set("ShowFriendKey", friend);
					resPop(true);
					return;
				}
			}));
		}
		
		/**
		 * フレンド申請
		 * */
		public void friendRequest()
		{
			// On success this screen is reloaded with the updated record, so the buttons show the
			// pending-request state.
			FriendRequest request = new FriendRequest();
			request.St.RequestUserId = friend.Id;
			StartCoroutine (request.Process((result) => {
				if (result) {
					// レスポンスでフレンドリストを取得しないため、プロフィール更新
					friend = user.St.GetFriendRequestFromUser(friend.Id);
					G.Instance.Storage.Set("ShowFriendKey", friend);
					//最後のページを更新
					G.Instance.StartCoroutine(ChangeScene("FriendShow", string.Empty) );

                    resPop(false);
					GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").GetComponent<C.Footer.FooterController>().drawFriendReqCount();
					return;
				}
			}));
		}
		
		/**
		 * あいさつ表示
		 * */
		public void ShowGreetingPage()
		{
			// The greeting web view gets the player's own id and the friend's id.
			Dictionary<string, string> pass = new Dictionary<string, string>{
				{"user_id", G.Instance.User.St.Id},
				{"user_key", friend.Id},
			};
			Overlayer.Instance.ShowWebView("Greeting", pass);
		}
		private void onClickgoBackBtn(GameObject go)
		{
			// The scene recorded by sceneStartAnimation is replaced by FriendIndex when it is
			// missing, this screen or the gift screen. A stored FriendNextSceneName, if any, then
			// overrides it; e.g. coming from FriendGiftGive with nothing stored, the target is
			// FriendIndex.
			if(beforeSceneName == null 
			   || beforeSceneName == "FriendShow"
			   || beforeSceneName == "FriendGiftGive"
			   ) {
				beforeSceneName = "FriendIndex";
			}
			
			// 遷移先の指定
			object friendBeforeSceneName = G.Instance.Storage.Pop("FriendNextSceneName");
			if(friendBeforeSceneName != null) {
				beforeSceneName = (string)friendBeforeSceneName;
			}

			redirectToNextSceneWithDefault(beforeSceneName);
		}

		/** スキル項目設定 */
		private void setSkillData(UserCardStructure leaderUcard)
		{
			// With no skills only NoShowSkilBtn shows. At most the first two skills fill slots,
			// and each filled skill and ability slot is collected in ObjList for the layout below.
			List<UserCardSkillStructure> skillList = leaderUcard.Uskills;

			if (skillList.Count == 0) {
				NoShowSkilBtn.SetActive(true);
				ShowSkilBtn.SetActive(false);
				return;
			}

			if (skillList.Count == 1) {
				setSingleSkillPopSize();
			}

			List<GameObject> ObjList = new List<GameObject>();
			GameObject SkillSlot;

			for (int i = 0; i < skillList.Count; i++) {
				if (i < 2) {
					string SkillNode = "Popup/Skill" + (i + 1);

					SkillSlot = SkillPopupArea.transform.FindChild(SkillNode).gameObject;

					//データセット
					UserCardSkillStructure userCardSkill = skillList[i];
					CardSkillStructure skill = userCardSkill.Skill;
					SkillSlot.transform.FindChild("Data/Desc").GetComponent<UILabel>().text = userCardSkill.Desc;
					SkillSlot.transform.FindChild("Data/Mp").GetComponent<UILabel>().text = skill.UseMp.ToString();
					SkillSlot.transform.FindChild("Data/Name").GetComponent<UILabel>().text = skill.Name;
					SkillSlot.transform.FindChild("Data/Lv").GetComponent<UILabel>().text = userCardSkill.Level.ToString();
					
					//スキルアイコン
					SkillSlot.transform.FindChild("skillslot/icon").GetComponent<UISprite>().spriteName = skill.SkillIcon;
					
					//表示
					SkillSlot.SetActive(true);
					ObjList.Add(SkillSlot);
				}
			}

		
			
			// apbilityPopup

			if (leaderUcard.AbilityIds != null) {
				if (leaderUcard.AbilityIds.Count > 0) {
					for(int i = 0; i < leaderUcard.AbilityIds.Count; i++) {
						CardAbilityStructure ability = CardAbilityStructure.Get(leaderUcard.AbilityIds[i]);
						if(ability == null) {
							continue;
						}
						// The slot number follows the list index, so an ability id that is not
						// found leaves its slot number unused instead of shifting later ones.
						string abilityNode = "Popup/Ability" + (i + 1);
						
						GameObject abilitySlot = SkillPopupArea.transform.FindChild(abilityNode).gameObject;
						
						abilitySlot.transform.FindChild("Data/Desc").GetComponent<UILabel>().text = ability.Desc;
						abilitySlot.transform.FindChild("Data/Name").GetComponent<UILabel>().text = ability.Name;
						abilitySlot.SetActive(true);
						ObjList.Add(abilitySlot);
					}
				}
			}
			

			//背景調整 スキルステ+アビリティステ
			float blockdis = 38f;
			// The layout grows by 38 units per item beyond the first. Example: 2 skills and 1
			// ability give 3 items and prod = 76, so the background and center line become 382
			// tall, the top line moves to 191, the bottom line to -191 and the buttons to 6.
			float prod = blockdis * ObjList.Count - blockdis;
			Vector3 p;
			
			GameObject line_top = BodyParts.transform.FindChild("line/top").gameObject;
			GameObject line_bottom = BodyParts.transform.FindChild("line/bottom").gameObject;
			GameObject line_center = BodyParts.transform.FindChild("line/center").gameObject;
			GameObject Background = BodyParts.transform.FindChild("Background").gameObject;
			GameObject Buttons = SkillPopupArea.transform.FindChild("Popup/Buttons").gameObject;
			
			p = Background.transform.localScale;
			p.y = 230 + prod * 2;
			Background.transform.localScale = p;
			
			p = line_center.transform.localScale;
			p.y = 230 + prod * 2;
			line_center.transform.localScale = p;
			
			p = line_top.transform.localPosition;
			p.y = 115 + prod;
			line_top.transform.localPosition = p;
			
			p = line_bottom.transform.localPosition;
			p.y = -115 - prod;
			line_bottom.transform.localPosition = p;
			
			p = Buttons.transform.localPosition;
			p.y = 82 - prod;
			Buttons.transform.localPosition = p;
			
			//項目表示処理
			for (int i = 0; i < ObjList.Count; i++) {
				GameObject item = ObjList[i];
				p = item.transform.localPosition;
				// Items step down by (38 + 10) * 2 = 96; with prod 76 they sit at 76, -20 and
				// -116.
				p.y = prod - (blockdis + 10) * 2 * i;
				item.transform.localPosition = p;
			}

		}

		/** スキル表示オープン */
		private void onClickShowSkilBtn()
		{
			SkillPopupArea.SetActive(true);

			iTween.MoveTo(SkillPopupArea.transform.FindChild("Popup").gameObject, iTween.Hash("x", 0, "easeType", iTween.EaseType.linear, "islocal", true, "time", 0.1f));

			// Alpha is set to 0 at once and then tweened to 0.8 over 0.1, so each opening fades in
			// from transparent.
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0f, 0f);
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0.1f, 0.8f);

			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Popup").gameObject, 0f, 0f);
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Popup").gameObject, 0.1f, 0.8f);
		}

		/* スキル表示クローズ*/
		public void CloseSkillPop()
		{
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0.1f, 0f);
			// Only the background fades out; the popup slides to x 600, and the area is switched
			// off in completeSkillPopClose once the move ends.
			iTween.MoveTo(SkillPopupArea.transform.FindChild("Popup").gameObject, iTween.Hash("x", 600, "easeType", iTween.EaseType.linear, "islocal", true, "time", 0.1f, "oncompletetarget", this.gameObject, "oncomplete", "completeSkillPopClose"));

		}

		private void completeSkillPopClose()
		{
			SkillPopupArea.SetActive(false);
		}

		/** スキルを一つしか持ってない場合の縦位置調整 */
		private void setSingleSkillPopSize()
		{
			//ステータスポイントを縮める
			SkillPopupArea.transform.FindChild("Popup/Skill1").transform.localPosition = new Vector3(0f, 0f, 0f);
			// Ability slots hidden here are switched on again by setSkillData when the card has
			// abilities, since this runs before abilities are filled.
			SkillPopupArea.transform.FindChild("Popup/Skill2").gameObject.SetActive(false);
			SkillPopupArea.transform.FindChild("Popup/Ability1").gameObject.SetActive(false);
			SkillPopupArea.transform.FindChild("Popup/Ability2").gameObject.SetActive(false);
			//BodyPartsの調整はスキルセット後に行う。

		}
	}
}
