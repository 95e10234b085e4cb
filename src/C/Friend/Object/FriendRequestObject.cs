/*
 * Fills one friend-request row from a UserFriendStructure. The child labels and the detail button
 * are bound in Awake, so Init only stores the structure. UpdateView writes level, nickname,
 * leader-card level and rank sprite, and the request's creation date split into date and time
 * labels. It picks the button sprite by request direction and starts the leader card texture load
 * on this component. Init must run before UpdateView.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;

namespace C.Friend.Object
{
    /// <summary>
    /// フレンド情報.
    /// </summary>
	public class FriendRequestObject : C.Object.ListObjectBase
	{
		#region Field.

		/// <summary>
		/// データ格納用.
		/// </summary>
		/// <remarks>
		/// 	本来必要ない物だが、細かな仕様変化をセーブデータで引継ぐため
		/// </remarks>
		protected UserFriendStructure Structure;

		/// <summary>
		/// レベル UI要素.
		/// </summary>
		public UILabel level;

		/// <summary>
		/// ニックネーム UI要素.
		/// </summary>
		public UILabel nickname;
		
		/// <summary>
		/// 最終ログイン時間 UI要素.
		/// </summary>
		public UILabel dateYMD;
		public UILabel dateHMS;
		
		/// <summary>
		/// フレンド詳細ボタン.
		/// </summary>
		public UISprite btnDetail;

		/// <summary>
		/// ダレカさんのリーダーユニットカード
		/// </summary>
		public GameObject LeaderUcardImage;
		public GameObject LeaderUcardLevel;
		public GameObject LeaderUcardElements;
		public GameObject DotViewArea;
		#endregion

		/// <summary>
		/// Awake runs when the component is created, so the labels are already bound by the time
		/// Init and UpdateView are called.
		/// </summary>
		public void Awake()
		{
			this.initUpdateTargetRef ();
		}
		#region Public method.

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init(UserFriendStructure st)
		{
			this.Structure = st;
		}

		/// <summary>
		/// 持っているデータを返します.
		/// </summary>
		public UserFriendStructure GetStructure()
		{
			return this.Structure;
		}

		/// <summary>
		/// 表示物の参照付け直し.
		/// </summary>
		private void initUpdateTargetRef()
		{
			this.level = this.transform.FindChild("Lv").GetComponent<UILabel>();
			this.nickname = this.transform.FindChild("UserName").GetComponent<UILabel>();
			this.dateYMD = this.transform.FindChild("DateYMD").GetComponent<UILabel>();
			this.dateHMS = this.transform.FindChild("DateHMS").GetComponent<UILabel>();
			this.btnDetail = this.transform.FindChild ("Button/BtnDetail").GetComponent<UISprite> ();
		} 

		/// <summary>
		/// 表示更新.
		/// </summary>
		public void UpdateView()
		{
			this.level.text		= this.Structure.Level.ToString();
			this.nickname.text	= this.Structure.Nickname;
			this.LeaderUcardLevel.GetComponent<UILabel>().text	= string.Format("LV：{0}", this.Structure.LeaderUcard.Level);
			this.LeaderUcardElements.GetComponent<UISprite>().spriteName = Structure.LeaderUcard.Card.Rank.RateUcardSpriteName;
			// The formatted date is split on spaces: the first piece goes to dateYMD and the
			// second to dateHMS, so ToDtString must return at least one space or dates[1] is out
			// of range.
			var dates = this.Structure.CreatedDt.ToDtString().Split(' ');
			this.dateYMD.text = dates[0];
			this.dateHMS.text = dates[1];

			// A request sent by the user shows "FriendBtnSend" and one received shows
			// "FriendBtnReceived"; if neither flag is set, the prefab's sprite stays.
			if (Structure.IsFriendRequestFromUser) {
				this.btnDetail.spriteName = "FriendBtnSend";
			} else if(Structure.IsFriendRequestToUser) {
				this.btnDetail.spriteName = "FriendBtnReceived";
			}
			this.loadCardImage();
		}

		/// <summary>
		/// カードユニットの画像を取得
		/// </summary>
		void loadCardImage()
		{
			AssetBundleInfoStructure ab_info = null;
			ab_info = this.Structure.LeaderUcard.Card.Image128x128AbInfo;

			if(ab_info == null)
			{
				return;
			}
			AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D> (ab_info);
			procObj.SetCallback((texture) => {
				if(texture == null)
				{
					return;
				}
				this.SetUITexture(this.LeaderUcardImage, texture);
			});
			// Unlike FriendObject, this load runs as a coroutine on this row itself.
			this.StartCoroutine( procObj.Load() );
		}
		
		#endregion
    }
}
