/*
 * Runs the friend search screen. It shows the player's own id, takes an id typed into the input
 * label and checks that it is a whole number. It then looks the user up through SearchUser and
 * stores the result under ShowFriendKey before opening FriendShow. Awake wires the search and help
 * buttons, while AfterInit creates the SearchUser object that searchFriend uses, so a search
 * depends on AfterInit having run.
 */
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;

namespace C.Friend
{
    public class FriendSearchController : drataLorSceneBehaviour
    {
        public GameObject UIRoot;
        public GameObject BtnSearch;
        public GameObject InputLabel;
        public GameObject HelpButton;
        private UILabel userId;

        public GameObject goHeadline;
        public GameObject goContents;
		public GameObject goBackButton;

        User user;
        SearchUser searchUser;

        /// <summary>
        /// 初期化
        /// </summary>
		public void Awake()
		{
			// UI周り初期化
			initUpdateTargetRef();
		}

		public override void AfterInit()
        {
            user = Utility.Singleton<G>.Instance.User;  

            // ユーザ検索
            searchUser      = new SearchUser();

            UpdateView();
            SetButtonEvents();

            // 遷移アニメーション開始
            this.sceneStartAnimation();

        }
        /// <summary>
        /// 遷移アニメーションの制御
        /// </summary>
        private void sceneStartAnimation()
        {
            string prevSceneName    = SceneChangeManager.Instance.GetBeforeSceneName();	// 遷移前のシーンから

			// The slide-in is skipped only when returning from FriendShow; every other previous
			// scene plays it.
			if( prevSceneName != "FriendShow" ) {
	            MoveFromLeft(this.goHeadline);   // 左から
	            MoveFromRight(this.goContents);  // 右から
			}
        }


        /// <summary>
		/// ボタンイベント登録
        /// </summary>
        private void SetButtonEvents()
        {
            // 戻るボタン
			SetButtonEvent(goBackButton,	"OnClick", this.gameObject, "onClickgoBackBtn", true);
        }

        /// <summary>
        /// フレーム毎の更新処理
        /// </summary>
        public override void OnUpdate()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void initUpdateTargetRef()
        {
            userId = this.UIRoot.transform.FindChild("Contents/SearchBox/UserId").GetComponent<UILabel>();

            this.SetButtonEvent(this.BtnSearch, "OnClick", this.gameObject, "searchFriend", true);
            this.SetButtonEvent(this.HelpButton, "OnClick", this.gameObject, "showHelpWebView", true);
        }

        /// <summary>
        /// 表示を更新する
        /// </summary>
        public void UpdateView()
        {
            this.userId.text = user.St.Id;  // ユーザID
        }

        /// <summary>
        /// バリデーション
        /// </summary>
        /// <param name="searchId"></param>
        private bool validateSearchId(string searchId)
        {
            // The input's placeholder text counts as no input.
            string defaultId = "ここにIDを入力";

            // 文言をチェック
            if( searchId == defaultId)
            {
                return false;
            }

            // intに変換できるか
            try
            {
                // The id must parse as a 32-bit integer. "00123" and "-5" pass, "12a" throws
                // FormatException and "99999999999" throws OverflowException. The original string,
                // not the parsed number, is what gets sent.
                int.Parse(searchId);
            } 
            catch (System.FormatException)
            {
                return false;
            } 
            catch (System.OverflowException)
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// 友達検索
		/// </summary>
        private void searchFriend(GameObject go)
        {
            string searchId = InputLabel.GetComponent<UILabel>().text;

            // validate
            if( !this.validateSearchId(searchId))
            {
                PopupArea.Instance.Show(FormatText.FRIEND_SEARCH_NO_INPUT);
                return;
            }

            // 検索してキャッシュして友達詳細に渡す
            searchUser.St.SearchUserId      = searchId;

            StartCoroutine(searchUser.Process(
                (result) => 
				{
					// After a failed search nothing happens here, and the player stays on this
					// screen.
					if(!result)
					{
						return;
					}

                    // 友達検索　成功
                    Utility.Singleton<G>.Instance.Storage.Set( "ShowFriendKey", searchUser.St.SearchUser.ToCachedUserStructure());
					StartCoroutine( ChangeScene("FriendShow", "default"));

            }));
        }

		/// <summary>
		/// 戻るボタン
		/// </summary>
		private void onClickgoBackBtn(GameObject go)
		{
			playSlideAction("FriendIndex");
		}

		// スライドアニメーション
		private void playSlideAction(string nextSceneName) {
			MoveToLeft(   this.goHeadline);
			MoveToRight(  this.goContents, "changeSceneCall", nextSceneName);
		}

		// シーン変更の呼出
		private void changeSceneCall( string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName));
		}

		/// <summary>
		/// ヘルプ
		/// </summary>
		private void showHelpWebView()
		{
			// The help page is picked by the key parameter passed to the HelpDetail web view.
			var param = new Dictionary<string,string>(){{"key", "63"}};
			Overlayer.Instance.ShowWebView("HelpDetail", param);
		}
	}
}
