/*
 * Shows the summon-cube trade list: a recommended card's dot animation and visual, the user's cube
 * stock, a cube exchange-rate text, and one row for each trade the user has unlocked. The flow
 * runs AfterInit → UpdateView → LoadCubeCompoundItemTexture, which loads every reward image first
 * and then builds the rows. Tapping a row fills the confirmation Popup through RewardPopup and
 * stores the chosen trade in tradeReward. runTrade sends that trade, shows the result, and
 * refreshes the existing rows in place with initializeCubeCompoundItems. The HelpView is always
 * moved to sit just below the last row.
 */
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using C.UItem.Object;
using C.Object;
using Utility.Server;

namespace C.UItem
{
	public class UItemCubeCompoundListController : drataLorSceneBehaviour
	{
		public GameObject UIInner;

		public GameObject UIItemNum;

		public GameObject BackBtn;

		public GameObject Popup;

		public GameObject HelpView;

		public GameObject CubeTradeRateText;

		public GameObject ListMargin;

		public GameObject FirstViewPopup;

		//おすすめアイテムのドットを出力するプレハブ
		public GameObject RecommendDotImage;
		public GameObject CubeLoadingImage;
		public GameObject CubeVisualImage;

		public GameObject CompoundTitle;

		public GameObject HelpButton;

		public GameObject Loading;
		
		public GameObject CubeCompoundListPrefab;

		/// <summary>
		/// Filled in AfterInit from CubePushCardStructure.Get() and read by UpdateView for the
		/// title text, the dot animation and the main visual, so UpdateView must not run before
		/// AfterInit.
		/// </summary>
		public CubePushCardStructure PushStructure = null;

		/// <summary>
		/// The trade picked in the confirmation popup. showTradePopup sets it, runTrade reads its
		/// Id, and it is cleared after every trade response.
		/// </summary>
		private CubeTradeStructure tradeReward = null;
		private CardStructure recommendCard = null;
		/// <summary>
		/// Cached cube count shown in UIItemNum, refreshed from the server response after a
		/// successful trade.
		/// </summary>
		private int haveCubeStock;
		private TradeCube tradeCube = null;
		private VirticalListViewController listviewController;
		
		private TweenAlpha openTween;
		private TweenAlpha closeTween;

		static System.Action bez;

		/// <summary>
		/// 更新したいControllerやリソースのパスの参照をここで更新する。
		/// </summary>
		private void initUpdateTargetRef(){

			// These paths are tied to the popup's hierarchy; if a child is renamed, FindChild
			// returns null and reading .gameObject throws.
			GameObject content = Popup.transform.FindChild("Content/Btn").gameObject;
			GameObject tradeButton = content.transform.FindChild( "Trade" ).gameObject;
			GameObject cancelButton = content.transform.FindChild( "Cancel" ).gameObject;
			GameObject okButton = this.FirstViewPopup.transform.FindChild("Content/Button").gameObject;

			//ポップアップ
			SetButtonEvent(tradeButton, "OnClick", this.gameObject, "runTrade", true) ;
			SetButtonEvent(cancelButton, "OnClick", this.gameObject, "closeTradePopup", true) ;
			SetButtonEvent(this.BackBtn, "OnClick", this.gameObject, "redirectBackPage", false) ;
			SetButtonEvent(this.HelpButton, "OnClick", this.gameObject, "showHelpWebView", true) ;

			//アニメーションパターンを取得する
			TweenAlpha[] tweens = Popup.transform.FindChild("Over").GetComponents<TweenAlpha>() ;

			//参照を定義する
			this.openTween = tweens[0];
			this.closeTween = tweens[1];
		}
		private void closePop()
		{
			this.Popup.SetActive( false );

			//アニメーションスタ？ト
			this.openTween.enabled = false;
			this.openTween.Reset();
			this.openTween.enabled = true;
			this.closeTween.enabled = false;
			this.closeTween.Reset();
		}

		public void Awake()
		{
			//参照を更新する。
			this.initUpdateTargetRef();
		}
		
		public override void AfterInit()
		{

			this.listviewController = UIInner.GetComponent<VirticalListViewController>() ;

			this.PushStructure = CubePushCardStructure.Get();

			//必要な情報を取ってくる
			if(null == this.tradeCube){
				this.tradeCube = new TradeCube();
				this.tradeCube.Init() ;
			}

			// The rate text is filled here and again after the rows are built.
			StartCoroutine (this.setCubeTradeRate ());
			this.haveCubeStock = G.Instance.User.St.SummonCube ;
			UpdateView();
		}
		
		public void UpdateView()
		{
			GameObject text = CompoundTitle.transform.FindChild( "Label" ).gameObject ;

			UpdateText(text, this.PushStructure.PushText);

			this.RenderRecommendDotImage();

			this.setSummonCubeStock(this.haveCubeStock);

			this.RenderCubeVisualImage();

			//--- アイテムのテクスチャをロードする
			this.LoadCubeCompoundItemTexture();
		}
		
		private void setSummonCubeStock(int summonCubeNum)
		{
			UpdateText(UIItemNum, summonCubeNum);
		}

		/**
		 * アイテムに表示する画像をロードする
		 */
		public void LoadCubeCompoundItemTexture()
		{
			ResourceManager manager = new ResourceManager();
			List<AssetBundleInfoStructure> assetBundleInfoStructures = new List<AssetBundleInfoStructure>();
			List<CubeTradeStructure> cubeTradeStructures = CubeTradeStructure.All();

			//ロードする素材
			int lstCnt = cubeTradeStructures.Count;
			// Only trades whose restrictions the user has cleared add images, the same filter the
			// row builders use, so every row finds its texture.
			for(int i = 0; i < lstCnt; i++) {
				CubeTradeStructure st = cubeTradeStructures[i];
				if(!st.AllRestrictionIsCleared(G.Instance.User.St)) {
					continue;
				}
				int objCnt = st.RewardObjects.Count;
				for(int j = 0; j < objCnt; j++) {
					RewardObject rewardObj = st.RewardObjects[j];
					assetBundleInfoStructures.Add(rewardObj.GetImageAssetBundleInfo());
				}
			}
			// The callback runs only after the whole batch has loaded; the rows are then built and
			// read their images from this same manager.
			base.StartCoroutine(manager.LoadTexture2D(assetBundleInfoStructures, delegate() {

				G.Instance.StartCoroutine(this.renderCubeCompoundItems(manager));
			}));
		}
		
		/**
		 * アイテムを描画する
		 */
		private IEnumerator renderCubeCompoundItems(ResourceManager manager)
		{
			List<CubeTradeStructure> tradeList = CubeTradeStructure.All();
			int index = 0;
			int cnt = tradeList.Count;
			List<CubeCompoundObject> cubeCompounds = new List<CubeCompoundObject>();
			for (int i = 0; i < cnt; i++) {
				CubeTradeStructure st = tradeList[i];
				if(!st.AllRestrictionIsCleared(G.Instance.User.St)) {
					continue;
				}

				// index counts only rows whose prefab carries a CubeCompoundObject, and it later
				// sets where HelpView goes.
				GameObject go = this.GetInstantiate(this.CubeCompoundListPrefab);
				this.listviewController.AddListGameObject( go );

				CubeCompoundObject cubeCompound = go.GetComponent<CubeCompoundObject>();
				if(null == cubeCompound) {
					continue;
				}
				cubeCompound.Initialize(st, manager);
				cubeCompound.Render();
				this.SetButtonEvent(cubeCompound.gameObject, "OnClick", this.gameObject, "showTradePopup", true) ;
				// Trades that cost more cubes than the user holds stay listed, but clicks on them
				// are turned off.
				if(st.UseCubeNum > G.Instance.User.St.SummonCube) {
					StartCoroutine(cubeCompound.ToggleClickEnabled(false));
				}
				// Rows stay inactive until all of them are built, then the second loop shows them
				// together.
				cubeCompound.gameObject.SetActive(false);
				cubeCompounds.Add(cubeCompound);
				index++;
			}

			int cubeCnt = cubeCompounds.Count;
			for(int i = 0; i < cubeCnt; i++) {
				CubeCompoundObject cube = cubeCompounds[i];
				cube.gameObject.SetActive(true);
			}

			yield return this.setHelpViewPosition(index);

			StartCoroutine (this.setCubeTradeRate ());
			yield return null;
		}

		/**
		 * オブジェクトのテキストテクスチャ、クリック有効化をする
		 */
		private IEnumerator initializeCubeCompoundItems()
		{
			// Reuses the existing rows by position instead of creating new ones, so it depends on
			// All() and the restriction filter giving the same order and set as when the rows were
			// built.
			List<CubeTradeStructure> tradeList = CubeTradeStructure.All();
			int index = 0;
			int cnt = tradeList.Count;
			for (int i = 0; i < cnt; i++) {
				
				CubeTradeStructure st = tradeList[i];
				if(!st.AllRestrictionIsCleared(G.Instance.User.St)) {
					continue;
				}
				
				GameObject go = this.listviewController.GetGameObjectByIndex(index);
				if(null == go) {
					continue;
				}

				CubeCompoundObject cubeCompound = go.GetComponent<CubeCompoundObject>();
				if(null == cubeCompound) {
					continue;
				}
				cubeCompound.Initialize(st);
				cubeCompound.InitializeView();
				if(st.UseCubeNum > G.Instance.User.St.SummonCube) {
					StartCoroutine(cubeCompound.ToggleClickEnabled(false));
				}
				index++;
				// Waits one frame per row.
				yield return null;
			}
			yield return this.setHelpViewPosition(index);
			yield return null;
		}

		private Coroutine setHelpViewPosition(int index)
		{
			return StartCoroutine(this._setHelpViewPosition(index));
		}

		private IEnumerator _setHelpViewPosition(int index)
		{
			Transform baseTransform = this.UIInner.transform;
			// When the child count is less than index, the child count is used instead.
			if(baseTransform.childCount < index) {
				index = baseTransform.childCount;
			}
			Vector3 lastObjectPosition = (index > 0) ? baseTransform.GetChild(index - 1).transform.localPosition : Vector3.zero;

			//--- リストの高さ + 設定で調整した分
			float y = this.listviewController.InitialY + (this.listviewController.ObjectHeight * index);
			// Making HelpView a child of the list makes it scroll together with the rows.
			HelpView.transform.parent = baseTransform;
			HelpView.transform.localPosition = new Vector3(0, -1 * y, 0);
			HelpView.SetActive(true);
			yield return null;
		}

		IEnumerator setCubeTradeRate()
		{
			string message = string.Empty ;
			CubeStructure cube = new CubeStructure();
			List<CubeSellStructure> sellList = CubeSellStructure.All();
			int cnt = sellList.Count ;
			for (int i = 0; i < cnt; i++) {
				
				CubeSellStructure sell = sellList[i];
				// One line per sell rank, with label colour tags around the count.
				var rate = string.Format("{0}: {1}[ffff99]{2}個[ffffff]\n", sell.Rank.Name, cube.Name, sell.TradeNum);
				message += rate;
				
			}

			this.UpdateText(this.CubeTradeRateText, message);
			yield return null;
		}

		private void showTradePopup(GameObject go)
		{
			RewardPopup rp = new RewardPopup(this.Popup, go);
			rp.Render();
			// Kept so runTrade knows which reward key to send.
			tradeReward = rp.GetStructure();
			
			this.Popup.transform.FindChild ("Bg").gameObject.SetActive (true);
			this.Popup.transform.FindChild ("Content").gameObject.SetActive (true);
			this.Popup.SetActive( true );
		}

		private void closeTradePopup(GameObject go)
		{
			// A null go means runTrade closed the popup in code, so no click sound plays.
			if(null != go) {
				SoundManager.Instance.PlaySE( "SE011" );
			}
			this.Popup.transform.FindChild ("Bg").gameObject.SetActive (false);
			this.Popup.transform.FindChild ("Content").gameObject.SetActive (false);
			// Only starts the close fade; the Popup object itself stays active.
			this.closeTween.enabled = true;
		}

		private void redirectBackPage()
		{
			StartCoroutine(ChangeScene("Mypage"));
		}
		
		/**
		 * サモンキューブ交換を実行
		 */
		private void runTrade()
		{
			this.tradeCube.St.RewardKey = tradeReward.Id;
			// Errors are not shown by the request; the callback below shows them.
			this.tradeCube.showErrorPopup = false;
			StartCoroutine(this.tradeCube.Process(delegate(bool result) {
				if(result) {
					// Looks up the trade again by the key that was sent; only its first reward is
					// used in the message.
					CubeTradeStructure tmpStruct = CubeTradeStructure.Get(this.tradeCube.St.RewardKey);
					this.haveCubeStock = this.tradeCube.St.User.SummonCube;
					this.setSummonCubeStock(this.haveCubeStock);
					RewardObject reward = tmpStruct.RewardObjects[0];
					// A false first reward log means the item could not be kept, so after the
					// message comes the over-limit notice.
					bool isConvertable = !this.tradeCube.St.RewardLogs[0];
					SoundManager.Instance.PlaySE( "SE026" );
					string message = string.Format("{0}を手に入れました!", reward.GetSummary()); 
					if(isConvertable) {
						//所持上限オーバー
						PopupArea.Instance.Show(message, "OK", delegate() {
							// Waits 0.5 s after OK before showing the second popup.
							G.Instance.StartCoroutine(this.setTimeout(delegate() {
								PopupArea.Instance.Show(FormatText.OVER_LIMIT_UITEM_SEND_PRESENT, null);
							}, 0.5f));
						});
					} else {
						//引き換えに成功
						if(null != this.tradeCube.St.CardGetLog) {
							// Newcomer reads these storage keys and returns to this list
							// afterwards.
							G.Instance.Storage.Set("NewCommerNextSceneName", "UitemCubeCompoundList");
							G.Instance.Storage.Set("NewCommerGachaLog", tradeCube.St.CardGetLog);
							G.Instance.StartCoroutine(ChangeScene("Newcomer"));
						} else {
							PopupArea.Instance.Show(message, null);
						}
					}
				} else {
					PopupArea.Instance.Show(this.tradeCube.St.Error.Message, null);
				}
				// Runs on success and failure alike: refresh the rows, close the popup silently,
				// and forget the selection.
				G.Instance.StartCoroutine(this.initializeCubeCompoundItems());
				this.closeTradePopup(null);
				this.tradeReward = null;
			}));
		}

		private IEnumerator setTimeout(Action callback, float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			callback.Invoke();
		}
		
		/**
		 * サモンキューブの画像を描画
		 */
		public void RenderCubeVisualImage()
		{
			AssetBundleRequestManager<Texture2D> abrm = new AssetBundleRequestManager<Texture2D>(this.PushStructure.MainVisualAbInfo);
			abrm.SetCallback(delegate(Texture2D texture) {
				if(null == texture) {
					return;
				}
				this.SetUITexture(this.CubeVisualImage, texture);
				// The loading placeholder is hidden only after a texture arrives; a null result
				// leaves it showing.
				this.CubeLoadingImage.SetActive(false);
			});
			base.StartCoroutine(abrm.Load(null, false, true));
		}

		/**
		 * おすすめドットイメージを描画する
		 */
		public void RenderRecommendDotImage()
		{
			CardStructure pushCard = this.PushStructure.Card;
			AssetBundleInfoStructure abInfo = pushCard.DotImagesAssetBundleInfo;
			// A card with no dot image info loads nothing and leaves the dot object as it is.
			if(null == abInfo) {
				return;
			}
			AssetBundleRequestManager<Material> abrm = new AssetBundleRequestManager<Material>(abInfo);
			abrm.SetCallback(delegate(Material material) {
				if(null == material) {
					return;
				}

				// The dot's parent takes its position and scale from the card's move settings.
				this.RecommendDotImage.transform.parent.localPosition = new Vector3(pushCard.MoveSetting.CenterPositionX, pushCard.MoveSetting.CenterPositionY, 1);
				this.RecommendDotImage.transform.parent.localScale = new Vector3(pushCard.MoveSetting.UnitMagnification, pushCard.MoveSetting.UnitMagnification, 1);
				//モーション情報なので全カード共通で同一参照でよい
				CubePushCardMotionStructure motion = this.PushStructure.Motion;
				this.SetUISpriteAnimation(this.RecommendDotImage, material, abInfo, pushCard.MoveSetting.AttackWaitFrame, motion);
			});
			G.Instance.StartCoroutine(abrm.Load(null, false, true));

		}

		private void showHelpWebView()
		{
			Dictionary<string, string> args = new Dictionary<string, string>(){{"key", "65"}};
			Overlayer.Instance.ShowWebView("HelpDetail", args);
		}
	}

	public class RewardPopup
	{
		private GameObject popup;
		private CubeCompoundObject compoundObject;

		public RewardPopup(GameObject popup, GameObject go)
		{
			this.popup = popup;
			this.compoundObject = go.GetComponent<CubeCompoundObject>();
		}

		public CubeTradeStructure GetStructure()
		{
			return this.compoundObject.getStructure();
		}

		/**
		 * 交換確認ポップアップの内容を描画する
		 */
		public void Render()
		{
			CubeTradeStructure structure = this.compoundObject.getStructure();
			GameObject rewardRoot = this.popup.transform.FindChild("Content/Reward").gameObject;
			// The i-th child object fills the i-th slot under Content/Reward, so the popup needs
			// at least as many slots as the row has children.
			for(int i = 0; i < this.compoundObject.ChildObjects.Count; i++) {
				CubeCompoundChildObject child = this.compoundObject.ChildObjects[i];
				Transform rewardTransform = rewardRoot.transform.GetChild(i);
				if(null == rewardTransform) {
					continue;
				}
				GameObject reward = rewardTransform.gameObject;
				GameObject nameLabel = reward.transform.FindChild("Content/Name").gameObject;
				GameObject thumbImage = reward.transform.FindChild("Content/Thumb/Image").gameObject;
				string summary = child.RewardObject.GetSummary();
				// The message holds the reward summary, the cube name and cost, and the user's
				// current cube stock.
				string message = string.Format("{0}\n{1}{2}個と\n交換しますか？\n\n現在のサモンキューブ 所持数：{3}",
					summary, structure.Cube.Name, structure.Cube.Value.ToString(), G.Instance.User.St.SummonCube);
				this.compoundObject.UpdateText(nameLabel, message);
				this.compoundObject.SetUITexture(thumbImage, child.RewardTexuture);
			}
		}
	}

}
