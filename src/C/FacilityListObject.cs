/*
 * Fills one entry of a facility list from facility data and animates its level-up and status
 * displays. InitSetting must run first, because it caches the TextParts, BtnSet and Imageparts
 * children of UseArea, which the later calls use. One of two setFacilityStatus overloads then
 * fills the entry, either from a single user facility or from master data combined with the user's
 * facility list. Both overloads call UseItemChecker, which checks gold and materials and also
 * writes the cost text into viewPopText. Icons load asynchronously from asset bundles, and their
 * callbacks apply the textures; the status animations step through numbered tween groups.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;
using System;

namespace C{
	public class FacilityListObject : drataLorSceneBehaviour {
		
		// 使用領域の呼び出し基準
		public GameObject UseArea;
		public GameObject LevelUpAnime;
		public GameObject FacilityStatus;
		
		private Transform TextParts;
		private Transform BtnSet;
		private Transform Imageparts;

		// 施設設置場所選択モード
		private bool isFacilityChangeMode;
		
		// 施設配置済み
		public bool isDeployed;
		// 施設建築済み
		public bool isBuild;
		// 施設建築可能　資材の状態
		public bool isBuildOK;
		
		// 施設選択に使用されるオブジェクト
		private GameObject ParentObject;

		// 施設マスタのデータ
		private FacilityStructure fStructure;
		// ユーザー現在の施設データ
		private UserFacilityStructure ufStructure;
		// 施設マスタの施設レベルデータ
		private ConstructionStructure conStructure;
		
		// 施設表示情報：アニメ表示用
		private int LvUpAnimeIndex;

		// 施設表示情報：施設レベル
		public int FacilityLevel;
		// 施設表示情報：使用するアイテム
		public string viewPopText;
		
		// 施設表示情報：ステータス
		private string changeFacilityFunc = string.Empty;
		/// <summary>
		/// The status tween index starts at 1 and wraps modulo FacilityStatusIndexMax, so the
		/// default groups run 20001, 20002, 20003, 20004, 20005, then 20000.
		/// </summary>
		private int FacilityStatusIndex = 1;
		private int FacilityStatusIndexMax = 6;

		/// <summary>
		/// These read-only views return whatever the last setFacilityStatus call stored, and they
		/// are null before that call.
		/// </summary>
		public FacilityStructure FStructure { get { return fStructure; } }
		public UserFacilityStructure UfStructure { get { return ufStructure; } }
		public ConstructionStructure CnStructure { get { return conStructure; } }
	
		// 必要な情報のセットアップ
		public void InitSetting(bool isFacilityChange){
			// 施設設置場所選択モードか
			isFacilityChangeMode = isFacilityChange;
			// 施設設置場所選択モードなら位置を移動する
			if(isFacilityChangeMode){
				// In placement mode, UseArea is shifted 10 units to the left.
				UseArea.transform.localPosition = new Vector3(-10,0,0);
			}
			
			// These cached child lookups are null if a child is missing. Both setFacilityStatus
			// overloads skip their display work when TextParts is null.
			TextParts = UseArea.transform.FindChild("TextParts");
			BtnSet = UseArea.transform.FindChild("BtnSet");
			Imageparts = UseArea.transform.FindChild("Imageparts");
		}
		
		// データセットアップ：施設設置場所選択用
		public void setFacilityStatus(UserFacilityStructure structure){
			// This overload is for a facility the user already owns, so isBuild is always true and
			// isBuildOK is left unchanged.
			isBuild = true;
			isDeployed = structure.IsUnderConstruction();
			
			ufStructure = structure;			// ユーザーのダンジョン施設一覧から
			fStructure = ufStructure.GetFacility();
			conStructure = ufStructure.GetCurrentConstruction();
			
			string viewLevelText = "施設Lv：----";
			List<UserConstructionStructure> conlist = ufStructure.ExpandedUconstructions;
			FacilityLevel = ufStructure.GetCurrentUserConstruction().Level;
			// For example, level 3 with MaxLevel 10 gives "施設Lv：3/10".
			viewLevelText = string.Format("施設Lv：{0}/{1}",FacilityLevel,conStructure.MaxLevel);
			
			// 表示設定
			if(TextParts != null){
				// 施設名
				setText(TextParts.FindChild("NameText"),conStructure.Name);
				// 施設レベル
				setText(TextParts.FindChild("FacilityLevel"),viewLevelText);
				// 施設アイコン
				UpdateFacilityImage(conStructure.Imege140x140AbInfoKey);
				// 施設タイプ名
				setText(TextParts.FindChild("FacilityTypeName"),"施設グループ："+fStructure.Name);
				
				// 担当悪魔の設定
				setChargeUnit(ufStructure.UcardKey);
				
				// Because && short-circuits, UseItemChecker is not called at max level, so
				// viewPopText keeps its previous contents.
				bool isMax = (FacilityLevel >= conStructure.MaxLevel);
				// 施設のレベルアップ判定
				if(!isMax && UseItemChecker(conStructure.LevelUpGold,conStructure.LevelUpItemsList)){
					CanLvUpAnime();
				}
				else{
					LevelUpAnime.SetActive(false);
				}
			}
		}
		// データセットアップ：施設設置場所決定後施設リスト用
		public void setFacilityStatus(FacilityStructure structure, ConstructionStructure cs, UserFacilityStructure uflist){
			// All three flags are reset first, so nothing carries over from an earlier call on
			// this object.
			isBuild = false;		
			isDeployed = false;
			isBuildOK = false;
			
			fStructure = structure;			// ダンジョン施設マスターデータ
			ufStructure = uflist;			// ユーザーのダンジョン施設一覧から
			conStructure = cs;				// 施設ごとのレベル情報

			// isBuild depends on the construction id being in the expanded list, and isDeployed
			// depends on it matching the currently set ConstructionKey.
			isBuild = ufStructure.ExpandedConstructionIds.Contains(conStructure.Id);
			isDeployed = (ufStructure.ConstructionKey == conStructure.Id);
			FacilityLevel = 0;
			
			string mozi = string.Empty;
			string viewLevelText = "施設Lv：----";
			
			if(isBuild){
				List<UserConstructionStructure> conlist = ufStructure.ExpandedUconstructions;
				// The whole list is scanned and the last matching entry wins. If nothing matches,
				// FacilityLevel stays 0 and the text stays "----".
				for(int i = 0;i < conlist.Count;i++){
					if(conStructure.Id == conlist[i].Id){
						FacilityLevel = conlist[i].Level;
						viewLevelText = string.Format("施設Lv：{0}/{1}",FacilityLevel,conStructure.MaxLevel);
					}
				}
			}
			else{

				// 解放可能かの資材判定
				if(UseItemChecker(conStructure.ExpandGold,conStructure.ExpandItemsList)){
					// isBuildOK becomes true only when the expansion cost is affordable and every
					// restriction is cleared. Here viewPopText holds the expansion cost, not the
					// level-up cost.
					isBuildOK = conStructure.AllRestrictionIsCleared(Singleton<G>.Instance.User.St);
				}
				else{
					// The grey tag is added before the name, the level and the description, and
					// the background is dimmed. This happens only when materials are short;
					// failing a restriction alone greys only the icon, in the load callback.
					mozi = "[7f7f7f]";
					Imageparts.transform.FindChild("Bg").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
				}
			}
			
			// 表示設定
			if(TextParts != null){
				// 施設名
				setText(TextParts.FindChild("NameText"),mozi+conStructure.Name);
				// 施設レベル
				setText(TextParts.FindChild("FacilityLevel"),mozi+viewLevelText);
				// 施設アイコン
				UpdateFacilityImage(conStructure.Imege140x140AbInfoKey);

				// 施設状態
				{
					// The status word is spelled one character per child, so the child count caps
					// how many characters appear.
					int fstatusCount = FacilityStatus.transform.childCount;
					string statusColor = string.Empty;
					bool sizeChange = false;
					bool SandRotationActive = false;
					bool OpenLockActive = false;
					
					if(isBuild){
						if(isDeployed){
							viewLevelText = "設置中";
							FacilityStatus.transform.localPosition = new Vector3(145.0f,12.0f,0.0f);
							FacilityStatus.transform.localScale = new Vector3(1.2f,1.2f,1.0f);
							// For the deployed facility, the status label is moved and enlarged,
							// and its tween cycle shrinks to the groups 20000 to 20004.
							FacilityStatusIndexMax = 5;
						}
						else{
							viewLevelText = "建造済み";
						}
					}
					else{
						OpenLockActive = true;
						sizeChange = true;
						
						if(isBuildOK){
							viewLevelText = "建造可能";
							statusColor = "[ffff99]";
							SandRotationActive = true;
						}
						else{
							viewLevelText = "資材不足";
							statusColor = "[ff2424]";
						}
					}
					
					
					
					// For example, "建造可能" fills children 0 to 3, each with the "[ffff99]" tag in
					// front of its character. Any children beyond the word's length keep their
					// earlier text and active state.
					for(int i = 0; i < fstatusCount && i < viewLevelText.Length; i++){
						Transform StTf = FacilityStatus.transform.GetChild(i);
						setText(FacilityStatus.transform.GetChild(i),statusColor+viewLevelText[i]);
						
						// For built entries, the scale and alpha tweens are moved to group 0, and
						// unless the entry is buildable the rotation tween is too. This keeps them
						// out of the 20000+n groups that FacilityStatusAnime triggers.
						if(!sizeChange){
							TweenScale TweenSa = StTf.GetComponent<TweenScale>();
							TweenSa.tweenGroup = 0;
							TweenAlpha TweenAp = StTf.GetComponent<TweenAlpha>();
							TweenAp.tweenGroup = 0;
						}
						
						if(!SandRotationActive){
							TweenRotation TweenR = StTf.GetComponent<TweenRotation>();
							TweenR.tweenGroup = 0;
						}
						StTf.gameObject.SetActive(true);
					}
					
					FacilityStatus.SetActive(true);
					// The stepped status animation starts only for facilities that are not yet
					// built.
					if(OpenLockActive){
						FacilityStatusAnime();
					}
				}
				// 担当悪魔の画像は非表示
				Imageparts.transform.FindChild("cardset").gameObject.SetActive(false);
				// The list view hides the group name and the assigned unit and shows the effect
				// description instead.
				TextParts.FindChild("FacilityTypeName").gameObject.SetActive(false);
				TextParts.FindChild("UnitName").gameObject.SetActive(false);
				TextParts.FindChild("DetailText").gameObject.SetActive(true);
				
				// 効果説明を表示
				string desc = string.Empty;
				desc = ufStructure.GetEffectDescription(conStructure);
				// A null description becomes empty, so the detail text then holds only the grey
				// tag, if there is one.
				if(desc == null){
					desc = string.Empty;
				}
				setText(TextParts.FindChild("DetailText"),mozi+desc);
				
				bool isMax = (FacilityLevel >= conStructure.MaxLevel);
				// 施設のレベルアップ判定
				if(!isMax && isBuild && UseItemChecker(conStructure.LevelUpGold,conStructure.LevelUpItemsList)){
					CanLvUpAnime();
				}
				else{
					LevelUpAnime.SetActive(false);
				}
			}
		}
		
		// 使用するアイテムをチェックして結果を返す
		// viewpopに結果を文字列保存する
		private bool UseItemChecker(int useGold,List< ConstructionMaterialTableStructure> itemlist){
			// Gold equal to the cost counts as enough.
			bool GoldOk = (useGold <= Singleton<G>.Instance.User.St.Gold);
			bool ComponentOk = true;
			
			if(GoldOk){
				// viewPopText is rebuilt from scratch on every call, starting with the gold cost,
				// which gets a red tag when the user has too little.
				viewPopText = useGold+"G";
			}
			else{
				viewPopText = "[ff2424]"+useGold+"G[ffffff]";
			}
			
			
			// 素材表示と素材チェック
			int itemcount = itemlist.Count;
			if(itemcount > 0){
				for(int i = 0;i < itemlist.Count;i++){
					// Materials are laid out two per line: an even index starts a new line and an
					// odd index follows after two spaces. Three items give "\nA  B\nC". An empty
					// list leaves ComponentOk true, so only gold decides the result.
					if((i%2==0)){
						viewPopText += "\n";
					}
					else{
						viewPopText += "  ";
					}

					// 素材アイテムがnullでない場合
					if(itemlist[i].Item != null){
						// Owning fewer than the required number, or none at all, marks the item
						// red and fails the check.
						UserItemStructure useritem = Singleton<G>.Instance.User.St.GetUitem(itemlist[i].Item);
						string moji = string.Empty;
						if(useritem != null){
							if(useritem.Num < itemlist[i].Num){
								ComponentOk = false;
								moji = "[ff2424]";
							}
						}
						//持っていない場合は常に赤字で表示
						else{
							ComponentOk = false;
							moji = "[ff2424]";
						}
						viewPopText += moji+itemlist[i].Item.Name+"×"+itemlist[i].Num+"[ffffff]";
					}
					// 素材アイテムがnullの場合
					else{
						// A material entry with no item shows a placeholder and always fails the
						// check.
						viewPopText += "[ffff80]？？？？？？[ffffff]";
						ComponentOk = false;
					}
				}
			}
			
			return (GoldOk && ComponentOk);
		}
		
		// 担当悪魔の状態を設定
		private void setChargeUnit(string UcardKey){
			// In placement mode the unit display is left untouched. Otherwise it defaults to
			// "unassigned" with an empty level.
			if(!isFacilityChangeMode){
				string moji = "担当悪魔：未設定";
				string moji2 = string.Empty;
				if(UcardKey != string.Empty){
					// The card comes from ufStructure, not from the key itself. If the lookup
					// returns null, the default texts remain.
					UserCardStructure chargeCard = ufStructure.GetAssignedUserCard();
					if(chargeCard != null){
						CardStructure Psive = chargeCard.Card;
						
						UpdateCardImage(Psive);
						moji = string.Format("担当悪魔：{0}",Psive.Name);
						moji2 = 	string.Format("LV：{0}",chargeCard.Level.ToString());
					}
				}
				// ここで担当悪魔を表示する
				setText(TextParts.FindChild("UnitName"),moji);
				setText(TextParts.FindChild("unitLv"),moji2);
			}
		}
		
		/// <summary>
		/// These two values supply ChangeFacilityScene with its target and method name. Until they
		/// are set, ParentObject is null and no message is sent.
		/// </summary>
		public void setChangeFacilityFunc(GameObject go,string funcName){
			ParentObject = go;
			changeFacilityFunc = funcName;
		}

		// 親オブジェクトにメッセージを送りシーンを施設変更シーンへ
		void ChangeFacilityScene(){
			
			if(ParentObject != null){
				// Unity's SendMessage by default requires a receiver for the named method on the
				// parent object.
				ParentObject.SendMessage(changeFacilityFunc);
			}
		}
		
		// テキストのアップデート
		void setText(Transform tf,string text){
			if(tf != null){
				UpdateText(tf.gameObject,text);
			}
		}

		// 施設の画像変更
		void UpdateFacilityImage(string key){
			
			// If there is no asset info for the key, the method returns and the icon is left
			// unchanged.
			AssetBundleInfoStructure aInfostr = AssetBundleInfoStructure.Get( key );
			if(aInfostr == null){
				return;
			}

			AssetBundleRequestManager<Texture2D> amng = new AssetBundleRequestManager<Texture2D>( aInfostr );
			amng.SetCallback
			(
				delegate( Texture2D texture )
				{
					// If the texture is null, the icon is not set and the iconBg placeholder stays
					// visible.
					if(texture == null){
						return;
					}

					GameObject iconObj = Imageparts.transform.FindChild("icon").gameObject;
					SetUITexture( iconObj, texture );
					// 施設が未建築かつ建築不可の場合、色を暗く設定
					if(!isBuild && !isBuildOK){
						iconObj.GetComponent<UITexture>().color = new Color(0.5f, 0.5f, 0.5f);
					}
					Imageparts.transform.FindChild("iconBg").gameObject.SetActive(false);
				}
			);
			StartCoroutine( amng.Load( null, false, true ) );
		}
		
		// 悪魔カードの画像変更
		void UpdateCardImage (CardStructure cardData){
			AssetBundleInfoStructure aInfostr = cardData.Image128x128AbInfo;
			if(aInfostr == null){
				return;
			}
			
			AssetBundleRequestManager<Texture2D> amng = new AssetBundleRequestManager<Texture2D>( aInfostr );
			amng.SetCallback
			(
				delegate( Texture2D texture )
				{
					if(texture == null){
						return;
					}

					GameObject iconObj = Imageparts.transform.FindChild("cardset/img").gameObject;
					SetUITexture( iconObj, texture );
				}
			);
			StartCoroutine( amng.Load( null, false, true ) );
			
			// The rarity sprite is set right away, before the card image has finished loading.
			GameObject cardrareobj = Imageparts.transform.FindChild("cardset/rare").gameObject;
			UISprite cardrareUiSprite = cardrareobj.GetComponent<UISprite>();
			cardrareUiSprite.spriteName = cardData.Rank.RateIconSpriteName;
			cardrareobj.SetActive(true);
			
			Imageparts.transform.FindChild("cardset/frame").gameObject.SetActive(false);
			Imageparts.transform.FindChild("cardset/noSelect").gameObject.SetActive(false);
		}
		
		// レベルアップアニメーション
		// もしアイテム使用可能ならレベルアップ出来る表示を行う
		public void CanLvUpAnime(){
			UIButtonTween btntween = LevelUpAnime.GetComponent<UIButtonTween>();
			btntween.enabled = false;
			// The index cycles 0 to 7, so successive calls use the groups 10000 to 10007.
			btntween.tweenGroup = 10000 + LvUpAnimeIndex;
			btntween.enabled = true;
			LvUpAnimeIndex = (LvUpAnimeIndex+1)%8;
			btntween.Play(true);
		}

		/// <summary>
		/// Advances the status animation by one more tween group.
		/// </summary>
		public void Next(){
			FacilityStatusAnime();
		}

		public void FacilityStatusAnime(){
			UIButtonTween btntween = FacilityStatus.GetComponent<UIButtonTween>();
			btntween.enabled = false;
			btntween.tweenGroup = 20000 + FacilityStatusIndex;
			btntween.enabled = true;
			// For a deployed facility, whose max is 5, the sequence runs 20001, 20002, 20003,
			// 20004, 20000, then repeats.
			FacilityStatusIndex = (FacilityStatusIndex+1)%FacilityStatusIndexMax;
			btntween.Play(true);
		}
	}
}
