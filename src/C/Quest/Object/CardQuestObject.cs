/*
 * Fills one list row for an accepted card quest from a UserQuestStructure: point and boss-level
 * labels, quest name, a stage-progress strip, a new badge, the target card picture and a
 * clear-reward picture. Init must run before UpdateView, because every view step reads Structure.
 * The strip shows one arrow per stage and marks the cleared ones. If onClearShowMode was called
 * first, the last cleared arrow is reset and a moving icon plays with sounds through the
 * ShowStepUp coroutine. Both pictures arrive later from asset bundles, through callbacks whose
 * loads run on the G singleton.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Models;
using UnityEngine;
using Utility;
using Utility.Server;

namespace C.Quest.Object
{
	/// <summary>
	/// カードクエスト受注状態オブジェクト.
	/// </summary>
	public class CardQuestObject : C.Object.ListObjectBase
	{
		public GameObject BossLevel;
		public GameObject LabelHp;
		public GameObject QuestName;
		public GameObject Advance;
		public GameObject CardImage;
		public GameObject go_NewIcon;
		public GameObject MoveAdvanceIcon;
		/// <summary>
		/// Set only by onClearShowMode and read by UpdateView, so it must be set before UpdateView
		/// for the step-up animation to play.
		/// </summary>
		bool ClearShowMode = false;

		protected UserQuestStructure Structure;
		
		public void Init(UserQuestStructure st)
		{
			Structure = st;
		}
		
		protected QuestResultLogStructure QuestLogStructure;
		
		public void SetLog(QuestResultLogStructure logSt)
		{
			this.QuestLogStructure = logSt;
		}
		
		public UserQuestStructure GetStructure()
		{
			return this.Structure;
		}
		
		public void onClearShowMode() {
			ClearShowMode=true;
		}
		/// <summary>
		/// Holds the Advance child position of the last arrow that UpdateView's loop found cleared.
		/// This is a child index, not a stage number, and it starts at -1.
		/// </summary>
		private int lastClearStageIndex=-1;
		
		/// <summary>
		/// Waits 0.5 s, then shows MoveAdvanceIcon, whose tweens setUpMoveAdvanceIcon has already
		/// set. It plays SE031, then SE026 0.8 s later, and ends after another 0.2 s, 1.5 s in
		/// total.
		/// </summary>
		public IEnumerator ShowStepUp () {
			yield return new WaitForSeconds (0.5f);
			MoveAdvanceIcon.SetActive (true);
			SoundManager.Instance.PlaySE ("SE031");
			yield return new WaitForSeconds (0.8f);
			SoundManager.Instance.PlaySE ("SE026");
			yield return new WaitForSeconds (0.2f);
		}
		
		/// <summary>
		/// Sets the icon's position tween to run from 27 units left of tgt to tgt, and places the
		/// icon at that start point. For example, tgt at x=100 gives from x=73 and to x=100. Only
		/// type 0 also enables the alpha tween; every other type takes the same path without it.
		/// </summary>
		void setUpMoveAdvanceIcon (GameObject tgt,int type) {
			switch (type) {
			case 0:
				MoveAdvanceIcon.GetComponent<TweenAlpha>().enabled=true;
				Vector3 afterPosition = tgt.transform.localPosition;
				TweenPosition posTween = MoveAdvanceIcon.GetComponent<TweenPosition> ();
				posTween.to = afterPosition;
				afterPosition.x-=27f;
				posTween.from = afterPosition;
				MoveAdvanceIcon.transform.localPosition = afterPosition;
				break;
			case 1:
			case 2:
			default:
				afterPosition = tgt.transform.localPosition;
				posTween = MoveAdvanceIcon.GetComponent<TweenPosition> ();
				posTween.to = afterPosition;
				afterPosition.x-=27f;
				posTween.from = afterPosition;
				MoveAdvanceIcon.transform.localPosition = afterPosition;
				break;
			}
		}
		
		/// <summary>
		/// Returns the first N of four fixed child names, where N is the quest's stage count, so 2
		/// stages yield Icon00 and Icon01. GetRange throws if the stage count is above four.
		/// </summary>
		public List<string> GetAdvanceChildNames()
		{
			List<string> names = new List<string>()
			{
				"Icon00",
				"Icon01",
				"Icon02",
				"Icon03",
			};
			
			int count = this.Structure.Quest.StageIds.Count;
			return names.GetRange(0, count);
		}
		
		public void UpdateView()
		{
			var label = LabelHp.GetComponent<UILabel>();
			var quest = this.Structure.Quest;
			label.text = quest.QuestPt.ToString();
			
			UILabel Name = QuestName.GetComponent<UILabel>();
			Name.text = quest.Name;
			
			// Counts the matching arrows seen so far, so it is the stage number of the current
			// arrow, which is what ClearedStageIndex holds. The loop index i is the child position
			// and differs from it when non-matching children come earlier.
			int clearCount = 0;
			int childCount =Advance.transform.childCount;
			List<string> obj_name= GetAdvanceChildNames();
			for(int i=0; i < childCount; ++i){
				GameObject go = Advance.transform.GetChild(i).gameObject;			
				if(obj_name.Contains(go.name)){
					UISprite uisprite = go.GetComponent<UISprite>();
					// A null ClearedStageIndex leaves every arrow drawn as not cleared.
					if(Structure.ClearedStageIndex != null && Structure.ClearedStageIndex.Contains(clearCount)){
						lastClearStageIndex=i;
						uisprite.spriteName = "arrow_quest_already";
					}else{
						uisprite.spriteName = "arrow_quest_still";
					}
					go.SetActive(true);
					++clearCount;
				}else{
					go.SetActive(false);
				}
			}

			// Type is 0 for the first child, 2 for the last and 1 otherwise. The last cleared
			// arrow gets the uncleared sprite back before the icon animates onto it.
			if(ClearShowMode){
				int type=1;
				if(lastClearStageIndex==0)type=0;
				else if(lastClearStageIndex==childCount-1) type=2;
				
				GameObject go_LastClearedSquare=Advance.transform.GetChild(lastClearStageIndex).gameObject;			
				UISprite uip_LastClearedSquare=go_LastClearedSquare.GetComponent<UISprite>();
				uip_LastClearedSquare.spriteName="arrow_quest_still";
				setUpMoveAdvanceIcon(go_LastClearedSquare,type);
				StartCoroutine(ShowStepUp());
			}
			go_NewIcon.SetActive(this.Structure.IsNew);
			
			BossLevel.GetComponent<UILabel>().text = quest.BossLevel.ToString();
			loadImage();
			LoadBonusItemImage();

		}
		
		//テクスチャを読み込む処理
		private void loadImage()
		{
			// With no bundle info the card picture is left untouched, and a null texture from the
			// load is ignored in the same way.
			AssetBundleInfoStructure st = Structure.Quest.TargetCard.Image166x156AbInfo;
			if (st == null) {
				return;
			}
			
			var assetBundleRequestManager = new AssetBundleRequestManager<UnityEngine.Texture2D>(st);
			assetBundleRequestManager.SetCallback((Texture2D texture) => {
				if(texture == null){
					return;
				}
				GameObject thisUI = CardImage;
				SetUITexture(thisUI, texture);
			});
			// The load runs as a coroutine on the G singleton, not on this component.
			Singleton<G>.Instance.StartCoroutine(assetBundleRequestManager.Load());

		}
		
		/// <summary>
		/// 報酬アイテム画像を読み込む
		/// </summary>
		private void LoadBonusItemImage()
		{
			GameObject itemImg = gameObject.transform.FindChild("dynamic_parts/BonusCharge/itemImg").gameObject;
			GameObject ChargeItem = gameObject.transform.FindChild("dynamic_parts/BonusCharge/ChargeItem").gameObject;
			GameObject text = gameObject.transform.FindChild("dynamic_parts/BonusCharge/Text").gameObject;
			
			var quest = this.Structure.Quest;
			
			if(ChargeItem!=null && itemImg != null){

				// A quest with a CardAbility shows the skill-up sprite in ChargeItem at scale
				// 46x43 and hides the item picture and text. Otherwise the clear reward's picture
				// is loaded into itemImg.
				if(quest.CardAbility!=null){
					UISprite sp=ChargeItem.GetComponent<UISprite>();
					ChargeItem.transform.localScale=new Vector3(46f,43f,1f);
					sp.spriteName="questSkillupIcon";
					ChargeItem.SetActive(true);
					itemImg.SetActive(false);
					text.SetActive(false);
				} else {
					AssetBundleInfoStructure st = quest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();
					// With no image info, or with a null texture in the callback, ChargeItem is
					// shown as the fallback.
					if (st == null) {
						ChargeItem.SetActive(true);
						return;
					}
					
					var assetBundleRequestManager = new AssetBundleRequestManager<UnityEngine.Texture2D>(st);
					assetBundleRequestManager.SetCallback((Texture2D texture) => {
						if(texture == null){
							ChargeItem.SetActive(true);
							return;
						}
						GameObject thisUI = itemImg;
						SetUITexture(thisUI, texture);
					});
					Singleton<G>.Instance.StartCoroutine(assetBundleRequestManager.Load());
				}
			}
		}
	}
}
