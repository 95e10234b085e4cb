/*
 * Renders one list row in one of several friend layouts, selected by MakeType. The caller calls
 * Init with the type, supplies a friend or gift structure through the setters, then calls
 * UpdateView. UpdateView fills the shared thumbnail, runs one Create* method that activates the
 * child group for that type, adds the shared level and name (except for gifts), and toggles the
 * ability icons. IsEndLoad reports whether the card image and wanted-gift loads have finished, and
 * SetBtnEvent attaches a click handler to a button chosen by type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;

namespace C.Friend.Object
{
	/// <summary>
	/// フレンド最小情報.
	/// </summary>
	/// <remarks>
	/// 	FriendObject
	/// 	FriendRequestObject
	/// 	FriendGiftObject
	/// 	の３つを統合したもの FriendBlockは置き換えを想定しない為統合対象外
	/// </remarks>
	public class FriendSummaryObject : C.Object.ListObjectBase
	{
		#region Field.
		/// <summary>
		/// With None, UpdateView's switch picks no layout group, and only the thumbnail and shared
		/// parts are filled.
		/// </summary>
		public enum MakeType {None = 0, Friend, Request, Gift, SendGift};

		/// <summary>
		/// データ格納用.
		/// </summary>
		/// <remarks>
		/// 	本来必要ない物だが、細かな仕様変化をセーブデータで引継ぐため
		/// </remarks>
		protected UserFriendStructure FriendStructure		= null;
		protected UserGiftStructure GiftStructure			= null;
		private MakeType Create = MakeType.None;

		///共通Prefabから要素取得用
		public GameObject CommonParts_Thumb;
		public GameObject CommonParts_Lv;
		public GameObject CommonParts_LvText;
		public GameObject CommonParts_Name;
		public GameObject UcardUseAbility;
		public GameObject UcardUseAbility2;
		private GameObject SelectTypeObject;

		/// <summary>
		/// Prefab読み込み用
		/// </summary>
		private bool isEndCardLoad = false;
		private bool isEndWantGiftsLoad = false;
		/// <summary>
		/// isEndWantGiftsLoad is only set by loadWantGiftsImage, which runs for Friend and
		/// SendGift. For other types, and when the leader card has no image info, this stays false.
		/// </summary>
		public bool IsEndLoad
		{
			get {
				return (isEndCardLoad && isEndWantGiftsLoad);
			}
		}
		#endregion

		public void Awake()
		{
		}

		public void Init(MakeType makeType)
		{
			Create = makeType;
		}

		public void setUserFriendStructure(UserFriendStructure st)
		{
			this.FriendStructure = st;
		}

		public UserFriendStructure GetFriendStructure()
		{
			return this.FriendStructure;
		}
		
		public void setUserGiftStructure(UserGiftStructure st)
		{
			this.GiftStructure = st;
		}

		public UserGiftStructure GetGiftStructure()
		{
			return this.GiftStructure;
		}

		/// <summary>
		/// Only the Gift type reads GiftStructure; every other type reads FriendStructure, so the
		/// matching setter must have been called before UpdateView.
		/// </summary>
		CachedUserStructure Structure {
			get {
				if (Create == MakeType.Gift) {
					return GiftStructure;
				} else {
					return FriendStructure;
				}
			}
		}

		#region Public method.
		/// <summary>
		/// 表示更新.
		/// </summary>
		public void UpdateView()
		{
			// The thumbnail's level text, rank sprite and card image are found by fixed paths
			// under CommonParts_Thumb.
			this.UpdateText(this.CommonParts_Thumb.transform.FindChild("DotImage/textParts/value").gameObject, 
			                string.Format("LV：{0}", this.Structure.LeaderUcard.Level));
			this.CommonParts_Thumb.transform.FindChild("Elements/Elements").GetComponent<UISprite>().spriteName = Structure.LeaderUcard.Card.Rank.RateUcardSpriteName;
			
			this.loadCardImage(this.CommonParts_Thumb.transform.FindChild("DotImage/Image/dot/Sprite").gameObject);
			
			//リスト毎に作るObjectの特性の差
			bool show_common = true; //共通部品表示制御フラグ
			switch(this.Create)
			{
			case MakeType.Friend:
				this.CreateFriendList();
				break;
			case MakeType.Request:
				this.CreateRequestList();
				break;
			case MakeType.Gift:
				this.CreateGiftList();
				// The Gift layout rewrites the name label itself in CreateGiftList, so the shared
				// level and name are skipped for it.
				show_common = false;
				break;
			case MakeType.SendGift:
				this.CreateSendGiftList();
				break;
			}

			//共通部を追加
			if (show_common) {
				this.UpdateText (this.CommonParts_Lv,
			                	this.Structure.Level.ToString ());
				this.UpdateText (this.CommonParts_Name,
						 		this.Structure.Nickname);
				this.CommonParts_LvText.SetActive (true);
			}

			// リーダーユニットのアビリティ数に応じて表示を切り替え
			if(Structure.LeaderUcard.AbilityIds != null && Structure.LeaderUcard.AbilityIds.Count > 0){
				if(Structure.LeaderUcard.AbilityIds.Count == 1){
					UcardUseAbility.SetActive(true);
					UcardUseAbility2.SetActive(false);
				}else{
					UcardUseAbility.SetActive(false);
					UcardUseAbility2.SetActive(true);
				}
			}
		}

		/// <summary>
		/// カードユニットの画像を取得
		/// </summary>
		void loadCardImage(GameObject go)
		{
			AssetBundleInfoStructure ab_info = null;
			// The flag is cleared before the info check, so a card with no image info leaves it
			// false.
			this.isEndCardLoad = false;
			ab_info = this.Structure.LeaderUcard.Card.Image128x128AbInfo;

			if(ab_info == null)
			{
				return;
			}
			AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D> (ab_info);
			procObj.SetCallback((texture) => {
				// The flag is set before the null-texture check, so a load that yields no texture
				// still counts as finished.
				this.isEndCardLoad = true;
				if(texture == null)
				{
					return;
				}
				this.SetUITexture(go, texture);
			});
			this.StartCoroutine( procObj.Load() );
		}

		/// <summary>
		/// 欲しがっている物の画像取得
		/// </summary>
		IEnumerator loadWantGiftsImage(GameObject Wants)
		{
			// As in FriendObject, index advances only for displayed gifts, so skipped entries do
			// not leave gaps in the Wants0N slots.
			int index = 0;
			this.isEndWantGiftsLoad = false;
			foreach (GiftStructure gift in this.Structure.WantGifts) {			
				if(gift == null)
				{
					continue;
				}
				AssetBundleInfoStructure ab_info = gift.RewardObject.GetImageAssetBundleInfo();
				if(ab_info == null)
				{
					continue;
				}
				AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D> (ab_info);
				this.StartCoroutine( procObj.Load() );
				while( !procObj.EndLoading ) 
				{
					yield return null;
				}
				GameObject empty	= Wants.transform.FindChild (string.Format ("Empty0{0}", (index+1))).gameObject;
				GameObject target	= Wants.transform.FindChild (string.Format ("Wants0{0}", (index+1))).gameObject;
				empty.SetActive (false);
				target.SetActive (true);
				this.SetUITexture(target, procObj.GetFromCache());
				index++;
			}
			// Reached only after every gift has been handled, and also at once when WantGifts is
			// empty.
			this.isEndWantGiftsLoad = true;
		}
		
		/// <summary>
		/// フレンド表示用の調整
		/// </summary>
		private void CreateFriendList()
		{
			GameObject Parent = this.transform.FindChild ("Friend").gameObject;
			Parent.SetActive (true);
			this.UpdateText (Parent.transform.FindChild ("LastLogin").gameObject,
			             	string.Format ("{0}前", this.Structure.LastLoginDt.ToDeltaString ()));
			// The wanted-gift coroutine is hosted on G.Instance, while the card image load runs on
			// this row.
			G.Instance.StartCoroutine (this.loadWantGiftsImage (Parent.transform.FindChild ("Wants").gameObject));
		}
		
		/// <summary>
		/// フレンドリクエスト用の調整
		/// </summary>
		private void CreateRequestList()
		{
			GameObject Parent = this.transform.FindChild ("Request").gameObject;
			Parent.SetActive (true);
			// Same date split as the request row: the first space-separated piece is the date and
			// the second is the time.
			string[] dates = this.Structure.CreatedDt.ToDtString ().Split (' ');
			this.UpdateText (Parent.transform.FindChild ("DateYMD").gameObject,	dates [0]);
			this.UpdateText (Parent.transform.FindChild ("DateHMS").gameObject,	dates [1]);
			UISprite btn = Parent.transform.FindChild ("Button/BtnDetail").GetComponent<UISprite> ();
			// FriendStructure is read directly, which matches Structure here because the type is
			// Request.
			if (this.FriendStructure.IsFriendRequestFromUser) {
				btn.spriteName = "FriendBtnSend";
			} else if (this.FriendStructure.IsFriendRequestToUser) {
				btn.spriteName = "FriendBtnReceived";
			}
		}
		
		/// <summary>
		/// ギフト選択用の調整
		/// </summary>
		private void CreateGiftList()
		{
			// The name label is moved 49 units left and shrunk to a 150-wide line, so the longer
			// "<nickname>からのギフト" text fits beside the gift group.
			Vector3 pos = this.CommonParts_Name.transform.localPosition;
			pos.x += -49f;

			GameObject Parent = this.transform.FindChild ("Gift").gameObject;
			Parent.SetActive (true);
			this.CommonParts_Name.transform.localPosition = pos;
			UILabel uiLabel = this.CommonParts_Name.transform.GetComponent<UILabel> ();
			uiLabel.lineWidth = 150;
			uiLabel.lineHeight = 14;
			uiLabel.shrinkToFit = true;
			this.UpdateText (this.CommonParts_Name, string.Format ("{0}からのギフト", this.Structure.Nickname));

			// The gift's name and reward image come from the received gift itself, not from the
			// sender's wanted list.
			GiftStructure gift = this.GiftStructure.Gift;
			this.UpdateText (Parent.transform.FindChild ("Label").gameObject, gift.Name);

			AssetBundleInfoStructure ab_info = gift.RewardObject.GetImageAssetBundleInfo();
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
				// The GiftItemImage child is looked up only when the texture arrives; a null
				// texture leaves it unchanged.
				this.SetUITexture(Parent.transform.FindChild("GiftItemImage").gameObject, texture);
			});
			this.StartCoroutine( procObj.Load() );
		}
		
		/// <summary>
		/// プレゼントを贈るリスト
		/// </summary>
		private void CreateSendGiftList()
		{
			GameObject Parent = this.transform.FindChild ("SendGift").gameObject;
			Parent.SetActive (true);
			G.Instance.StartCoroutine (this.loadWantGiftsImage (Parent.transform.FindChild ("Wants").gameObject));
		}

		/// <summary>
		/// ボタンイベントを作ります
		/// </summary>
		/// <param name="FuncName">実行する関数名.</param>
		/// <param name="Parent">イベント追加先.</param>
		public void SetBtnEvent(string FuncName, GameObject Parent)
		{
			// The whole row is the default click target; only SendGift and Request route the click
			// to the Button child of their own group.
			GameObject setObj = this.gameObject;
			switch (Create) {
			case MakeType.SendGift:
				setObj = this.transform.FindChild ("SendGift/Button").gameObject;
				break;
			case MakeType.Request:
				setObj = this.transform.FindChild ("Request/Button").gameObject;
				break;
			}
			SetButtonEvent (setObj, "OnClick", Parent, FuncName);
		}
		

		#endregion
	}
}
