/*
 * Drives one cell of the user's card list. Init resets the cell for a card. UpdateImage starts
 * requestAssetBundle, which shows the loading state, fetches the card's 128x128 texture and, once
 * it arrives, puts it on CardImage and calls UpdateView. UpdateView sets deck membership, rarity,
 * the sort-key label and the party icon. In the sell and union scenes it also updates the count
 * and selection marks on currentUnitObject, using currentUcard and the scene's selection data.
 * Child objects are looked up under Head and, for optional marks, OptionParts; StringUpdate stops
 * sprite and label text from being reassigned when unchanged.
 */
using UnityEngine;
using System.Collections;
using Utility;
using Utility.Server;
using Models;
using C.Object;


namespace C.Ucard.Object
{
	/// <summary>
	/// ユーザーの持つカードのためのオブジェクトベース
	/// ユーザーカードをベースにした情報を保持するクラス
	/// UserCardStructureを継承したオブジェクトを使うこと
	/// </summary>
	public class UnitObject  : UCardObjectBase
	{

		/// <summary>
		/// リクエストフラグ
		/// </summary>
		protected bool startAbRequest    = false;
		/// <summary>
		/// Flipped by ToggleUnionSelect and cleared by CanceclUnionSelect; Init does not reset it.
		/// </summary>
		public bool IsUnionSelect    = false;

		/// <summary>
		/// デッキカードかどうか
		/// </summary>
		public bool IsDeckCard    = false;

		/// <summary>
		/// 右クリックの時に使用する現在の選択オブジェクトと情報
		/// </summary>
		public UnitObject		currentUnitObject = null	;
		/// <summary>
		/// currentUnitObject, currentUcard and currentSellUcard are read only by UpdateView's sell
		/// and union branches, which need them set; the marks they drive land on currentUnitObject,
		/// which need not be this cell.
		/// </summary>
		public UserCardStructure		currentUcard      = null	;
		public	SellUcard			currentSellUcard ;

		/// <summary>
		/// HeadGameObject
		/// </summary>
		public GameObject				_Head           = null	;


		/// <summary>
		/// オプションオブジェクト
		/// </summary>
		public GameObject        _OptionParts           = null	;

		/// <summary>
		/// カードイメージオブジェクト
		/// </summary>
		public GameObject        _CardImage             = null	;
		private GameObject        rarity = null;

		protected bool isDummyImageActive = true;

		#region Properties

		public AssetBundleRequestManager<Texture2D> abRequest { get; protected set; }

		public string SortKey = "Lv";



		#region オブジェクトのプロパティ

		/// <summary>
		/// 頭オブジェクトのゲッター
		/// </summary>
		public GameObject Head{
			get{
				
				// Unity's overloaded equality makes a destroyed component compare equal to null,
				// so Head returns null after destruction. Otherwise a _Head assigned from outside
				// wins, and failing that the cell's own GameObject is cached.
				if( this == null )
				{
					return null;
				}
				
				if( _Head != null )
				{
					return _Head;
				}
				
				if (null == this.gameObject) {
					return null;
				}
				
				_Head = this.gameObject ;
				
				return _Head ;
			}
		}

		/// <summary>
		/// オプションパーツのゲッター
		/// </summary>
		public GameObject OptionParts
		{
			get
			{
				// OptionParts is never looked up; it stays null unless _OptionParts is assigned
				// from outside.
				if( _OptionParts != null )
				{
					return _OptionParts ;
				}

				_OptionParts = null;

				return _OptionParts;
			}
		}

		/// <summary>
		/// カードイメージオブジェクトのゲッター
		/// </summary>
		public GameObject CardImage
		{
			get
			{
				if( _CardImage != null )
				{
					return _CardImage ;
				}

				if (null == Head) {
					return null;
				}

				// Cached after the first lookup; a missing "CardImage/Sprite" child throws here.
				_CardImage = Head.transform.FindChild("CardImage/Sprite").gameObject;

				return _CardImage;
			}
		}
		#endregion



		#endregion Properties

		private GameObject GetObject(string Name)
		{
			//頭から検索
			if (null == Head) {
				return null;
			}
			
			Transform trans = Head.transform.FindChild(Name);
			
			//オプションから
			if( null == trans )
			{
				// Only reached when Head lacks the child; OptionParts must then be assigned, or
				// this throws.
				trans = OptionParts.transform.FindChild(Name);
			}
			
			if( trans!=null )
			{
				return trans.gameObject ;
			}
			
			return null;	
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="st">ユーザーカード情報</param>
		public void Init(UserCardStructure st) 
		{

			this.startAbRequest = false;
			
			this.isDummyImageActive = true ;
			SortKey = "Lv";
			// Clears the party mark so it only shows once UpdateView finds the card in a deck;
			// Head must have a "Party" child.
			changePartyImageVis(false);
			
			Structure = st;
			IsDeckCard = false ;
			
			if( null != this.Head.transform.FindChild("Present") )
			{
				this.Head.transform.FindChild("Present").gameObject.SetActive(false);
			}
		}

		public void Init(UserCardStructure st, bool reinit) {
		}


		public void UpdateView()
		{
			CardImage.transform.parent.gameObject.SetActive(true);
			
			
			//レアリティを取得
			if (null != Head)
			{
				// rarity is only replaced when this child exists, so an earlier lookup survives
				// otherwise.
				Transform rarityTransform	=	Head.transform.FindChild("CardImage/Rarerty");
				if(null != rarityTransform)
				{
					rarity = rarityTransform.gameObject;
				}
			}
			
			//---------位置情報の更新---------

			//今選択中のデッキ構成を取得
			UserBattleDeckStructure deck = G.Instance.User.St.GetCurrentDeck(false);

			//メイン構成されているかどうか
			if(deck.IsPositionedUcard(Structure))
			{
				//表示位置情報を設定
				IsDeckCard = true;
			}
			//メイン構成されている場合はこちらには入らない
			else if (G.Instance.User.St.IsDeckUcard(Structure))
			{
				//表示位置情報を設定
				IsDeckCard = true;
			}
			else
			{
				//消去
				IsDeckCard = false;
			}


			//画像を表示する。
			CardImage.SetActive(true);
			
			// Unity's bool conversion is false for a missing or destroyed object; the sprite name
			// is only written, and the mark shown, when the rank's sprite differs.
			if(rarity)
			{
				CardStructure ss = Card;

				//レアリティをアップデート
				CardRankStructure crs = ss.Rank;
				string spriteName = ((UISprite)rarity.transform.GetComponent<UISprite>()).spriteName ;

				if (StringUpdate(spriteName,crs.RateUcardSpriteName))
				{
					((UISprite)rarity.transform.GetComponent<UISprite>()).spriteName = crs.RateUcardSpriteName;
					
					rarity.SetActive(true);
				}
				
			}


			// Uses SortKey as last set by SetSortKey, or "Lv" after Init.
			SetMainLabel( GetMainTxtBySortKey(Structure, SortKey) );

			//---------位置情報更新終了---------
			if (IsDeckCard)
			{
				//構築パーティの時に表示を変える
				if(deck.IsPositionedUcard(Structure))
				{
					// A card positioned in the deck returned by GetCurrentDeck(false) gets the red
					// mark; one found only by IsDeckUcard gets purple; a card in neither had its
					// mark hidden.
					UpdateMainDeckParty();
				}
				else if (G.Instance.User.St.IsDeckUcard(Structure))
				{
					UpdateDeckParty();
				}

			}
			else
			{
				//パーティイメージを消す
				changePartyImageVis(false);
			}

			
			// The count and selection marks depend on the current scene name; in any other scene
			// they are left as they are.
			if (SceneChangeManager.Instance.GetCurrentSceneName().Equals("UcardSell"))
			{
				if (currentSellUcard.IsSellUcard(currentUcard))
				{
					// Positions are 0-based, so the first card chosen for sale shows 1.
					currentUnitObject.UpdateCountLabel(currentSellUcard.GetSellUcardIndex(currentUcard) + 1);
				}
				else
				{
					currentUnitObject.HideCountLabel();
				}
			}
			else if (SceneChangeManager.Instance.GetCurrentSceneName().Equals("UcardUnion"))
			{
				bool unionFlag = false;
				int index = -1;
				// Requires a DoUnion stored under "UcardDoUnion"; the as cast yields null for
				// anything else.
				DoUnion doUnion = G.Instance.Storage.Get("UcardDoUnion") as DoUnion;
				// The main card gets the Select mark and no count; a material shows its 1-based
				// position; any other card has its count hidden.
				if (doUnion.GetMainUcard().Id == currentUcard.Id)
				{
					unionFlag = true;
				}
				else if(doUnion.IsMaterialUcard(currentUcard))
				{
					index = doUnion.GetMaterialUcardIndex(currentUcard) + 1;
				}
				currentUnitObject.OptionParts.transform.FindChild("Select").gameObject.SetActive(unionFlag);

				if (index > -1)
				{
					currentUnitObject.UpdateCountLabel(index);
				}
				else
				{
					currentUnitObject.HideCountLabel();
				}
			}
			
		}

		public void UpdateImage()
		{
			//画像を更新コルーチン起動
			StartCoroutine(requestAssetBundle());
		}

		public void OnPresentView()
		{
			if( null != this.Head.transform.FindChild("Present") )
			{
				this.Head.transform.FindChild("Present").gameObject.SetActive(true);
			}
		}


		/// <summary>
		///  画像読込処理
		///  アセットバンドリングから取る
		/// </summary>
		/// <returns>The asset bundle.</returns>
		private IEnumerator requestAssetBundle()
		{
			// Waits for visNowLoading, which applies the loading state and then yields one frame.
			yield return StartCoroutine(visNowLoading(true));

			AssetBundleInfoStructure abInfo = null;
			
			abInfo = Structure.Card.Image128x128AbInfo;
			
			if( null == abInfo )
			{

				// Without bundle info the cell stays in its loading state.
				yield break;
			}

			abRequest = null;

			// 画像読み込みリクエストを生成
			abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			

			abRequest.SetCallback(delegate(Texture2D texture) {
				
				if (texture == null) {
					return ;
				}
				

				//テクスチャ情報を設定
				this.SetUITexture(CardImage,texture);
					
				// Hides the loading indicator and shows options, rarity and label again before
				// UpdateView refreshes them.
				StartCoroutine(visNowLoading(false));
				
				//表示情報を更新
				UpdateView();
				
				
			});
			
			// 画像読み込み開始
			G.Instance.StartCoroutine(abRequest.Load());
			
			// The load was started through G.Instance, not this component, so disabling this cell
			// does not stop it; this coroutine ends right after starting it.
			yield return null ;
		}

		/// <summary>
		/// ソートキーの変更
		/// </summary>

		public void SetSortKey(string	sortKey)
		{
 			this.SortKey = sortKey ;
		}

		public string GetMainTxtBySortKey(UserCardStructure ucard, string sortKey)
		{
			// Checks this cell's own Structure, not the ucard argument. Any key not listed, "Lv"
			// included, falls through to the level text, unlike the union material's version,
			// which returns an empty string.
			if (Structure != null)
			{
				if (sortKey == "HP")
				{
					return ucard.Hp.ToString();
				}
				else if (sortKey == "Power")
				{
					return ucard.Power.ToString();
				}
				else if (sortKey == "Defence")
				{
					return ucard.Defence.ToString();
				}
				else if (sortKey == "Heal")
				{
					return ucard.Heal.ToString();
				}
				else if (sortKey == "Rank")
				{
					return ucard.Rank.Name;
				}
				else if (sortKey == "Cost")
				{
					return ucard.BattlePt.ToString();
				}
				else if (sortKey == "Type")
				{
					return ucard.Card.Type.Name;
				}
				else
				{
					if (ucard.IsMaxLevel)
					{
						return string.Format("[cc6633]LV : {0}", ucard.Level);
					}
					else
					{
						return string.Format("LV : {0}", ucard.Level);
					}
				}
			}
			else
			{
				return string.Empty;
			}
		}

		#region UnityEvents



		public override void OnUpdate()
		{

			
			return;
		}
		#endregion 
		
		public void UpdateMainDeckParty()
		{
			UpdateParty("UcardIconParty_Red") ;
		}
		public void UpdateDeckParty()
		{
			UpdateParty("UcardIconParty_Purple") ;
		}

		public void UpdateTypeLine()
		{

			UISprite Sprite = ((GameObject)Head.transform.FindChild("TypeLine").gameObject).GetComponent<UISprite>();
			
			CardStructure	Card	= Structure.Card	;
				
			CardTypeStructure	CardType	= Card.Type	;
				
			if (StringUpdate(Sprite.spriteName, CardType.TypelineSpriteName))
			{
				Sprite.spriteName = CardType.TypelineSpriteName;
			}
			return;
		}
		
		public void UpdateCountLabel(int index)
		{
			GameObject CountLabel = GetObject("CountLabel");
			
			if (null != CountLabel)
			{
				string backGround = "BtnNumberS";
				int labelIndexLength = index.ToString().Length;
				// Same width rule as the material cells: 1 digit gives "BtnNumberS", 2 digits
				// "BtnNumberM", and 3 or more "BtnNumberL".
				if (labelIndexLength >= 3)
				{
					backGround = "BtnNumberL";
				}
				else if (labelIndexLength >= 2)
				{
					backGround = "BtnNumberM";
				} 


				setCountText(index.ToString());
				
				GameObject Backobj = CountLabel.transform.FindChild("Background").gameObject;

				UISprite backSprite = Backobj.GetComponent<UISprite>();

				string spriteName = backSprite.spriteName;

				if (StringUpdate(spriteName,backGround))
				{
					backSprite.spriteName = backGround;
				}
				
				// Shown even when neither the text nor the background changed.
				SetCountLabelVisible(true);
			}
			
			return;
		}
		
		public bool setCountText (string index)
		{
			GameObject CountLabel = GetObject("CountLabel");

			if (null != CountLabel)
			{
				UILabel labelObj = ((GameObject)CountLabel.transform.FindChild("Count").gameObject).GetComponent<UILabel>();

				if (StringUpdate(labelObj.text, index))
				{
					((GameObject)CountLabel.transform.FindChild("Count").gameObject).GetComponent<UILabel>().text = index ;

					return true;
				}

			}
			
			return false;
		}
		

		public int getCountNumber()
		{
			int	Num = -1;

			GameObject CountLabel = GetObject ("CountLabel");
			
			// A result of -1 means no count is on screen, because the label is missing or hidden;
			// otherwise the text is parsed, so it must hold an integer as written by setCountText.
			if (null != CountLabel && true == CountLabel.activeSelf)
			{
				
				Num = int.Parse(((GameObject)CountLabel.transform.FindChild("Count").gameObject).GetComponent<UILabel>().text);
				
			}
			
			return Num;
		}
		
		private void SetCountLabelVisible(bool vis)
		{
			GameObject CountLabel = GetObject ("CountLabel");

			if (null != CountLabel)
			{
				CountLabel.SetActive (vis);
				
			}
			return;
		}
		
		
		public void SetCountLabelActive(int index)
		{
			
			// The text is only reassigned when it changed; the counter is always shown.
			setCountText(index.ToString());
			SetCountLabelVisible(true);
			
		}
		
		public void HideCountLabel()
		{
			SetCountLabelVisible(false);
		}
		
		
		private void changePartyImageVis(bool vis) 
		{	
			// Head needs a "Party" child; that child is turned on or off as a whole.
			GameObject party = ((GameObject)Head.transform.FindChild("Party").gameObject);
			if (null != party)
			{
				party.SetActive(vis);
			}
		}
		
		
		/// <summary>
		/// ユーザーのデッキ構成状態から判断して適切な画像を表示する
		/// </summary>
		public void UpdateParty(string PartyType)
		{

			changePartyImageVis(true);
			
			GameObject compController = ((GameObject)Head.transform.FindChild("Party").gameObject);
			
			if (null != compController)
			{
				UISprite ComposittionSprite = ((GameObject)compController.transform.FindChild("Image").gameObject).GetComponent<UISprite>();
				
				if (StringUpdate(ComposittionSprite.spriteName, PartyType))
				{
					ComposittionSprite.spriteName = PartyType;
				}
				
			}

			return;
		}
		
		public void setPTMarc () 
		{
			// Any deck card gets the red mark here, without UpdateView's purple case for cards
			// found only by IsDeckUcard.
			if ( IsDeckCard ) {
				UpdateParty("UcardIconParty_Red");
			}
			else
			{
				changePartyImageVis(false) ;
			}
		}
		
		public void renderCostOverCard()
		{
			if (null != OptionParts)
			{
				// Needs OptionParts assigned and holding a "CostOver" child; with OptionParts null
				// nothing happens.
				GameObject	CostOverObj = OptionParts.transform.FindChild("CostOver").gameObject;
				
				CostOverObj.SetActive(true) ;
			}
		}

		public void hideCostOverCard()
		{
			if (null != OptionParts)
			{
				GameObject	CostOverObj = OptionParts.transform.FindChild("CostOver").gameObject;
				
				CostOverObj.SetActive(false) ;
			}
		}
		
		public void visNoSelectText(bool vis)
		{
			if (null != OptionParts)
			{
				GameObject	CostOverObj = OptionParts.transform.FindChild("noSelectText").gameObject;
				
				CostOverObj.SetActive(vis) ;
			}

		}

		public void visAddSkillUnit(bool vis)
		{
			if (null != OptionParts)
			{
				GameObject	CostOverObj = OptionParts.transform.FindChild("addSkill").gameObject;
				
				CostOverObj.SetActive(vis) ;
			}
		}


		
		private void setLabelString(string text)
		{
			UILabel labelObj = Head.transform.FindChild("Label").gameObject.GetComponent<UILabel>();
			
			// Head must hold a "Label" child with a UILabel; the text is written only when it
			// differs.
			if (StringUpdate(labelObj.text, text))
			{
				labelObj.text = text;
			}
		}
		
		public void SetMainLabel (string txt) 
		{
			//BGをさしかえる
			setLabelString (txt);
		}
		
		/// <summary>
		/// Level 12 gives "Lv.12", replacing whatever sort-key text the label held.
		/// </summary>
		public void UpdateLvLabel () 
		{
			//BGをさしかえ
			setLabelString ("Lv." + level.ToString());
			
		}
		
		public void UpdateUnionSelectCount(int Count) 
		{
			// Count 3 gives "Index : 3".
			setLabelString("Index : " + Count.ToString());
			return;
		}
		
		public void InitializeUnionSelectCount(int Count)
		{
			setLabelString(string.Empty);
			
			return;
		}
		
		
		#region UnionSelect
		
		/// <summary>
		/// カード合成の時のクリック挙動
		/// </summary>
		public void ToggleUnionSelect()
		{
			IsUnionSelect = !IsUnionSelect;
			
			return;
		}

		
		/// <summary>
		/// カード合成の時のクリック挙動(強制OFFのオーバーライド)
		/// </summary>
		public void CanceclUnionSelect()
		{
			IsUnionSelect = false;
	
		}
		#endregion
		
		/// <summary>
		/// ストラクチャへのアクセサ
		/// </summary>
		/// <returns>The structure.</returns>
		public UserCardStructure GetStructure()
		{
			return Structure;
		}
		
		
		/// <summary>
		/// ロード中表示のオンオフ
		/// </summary>
		private IEnumerator visNowLoading(bool visFlag)
		{
			if (null == Head)
			{
				yield break;
			}
			Transform transform = Head.transform.FindChild("CardImage/Loading");
			
			if(transform)
			{
				GameObject loadImg = transform.gameObject;
				if (null != loadImg)
				{
					loadImg.SetActive(visFlag);
				}
				
			}

			//オプションパーツを消す
			if (null != OptionParts)
			{
				// Options, rarity and the main label are hidden while loading and shown again
				// afterwards, always the opposite of the loading indicator.
				OptionParts.SetActive(!visFlag);
			}
			
			//レアリティを消す
			if (null != rarity)
			{
				rarity.SetActive(!visFlag);
			}
			
			Transform headLabel = Head.transform.FindChild("Label");
			
			
			if (null != headLabel)
			{
				
				headLabel.gameObject.SetActive(!visFlag);

			}
			
			// One frame passes before callers waiting on this coroutine continue.
			yield return null ;
		}

		private bool StringUpdate(string baseStr,string newStr)
		{
			// Plain ordinal comparison: null and an empty string count as different.
			if (baseStr != newStr)
			{
				return true;
			}
			return false;
		}
	}
}
