/*
 * Fills one list row for a card quest that has not been accepted: quest name, boss level, one
 * marker per stage, a darkened target card picture and a reward picture or a greyed skill-up
 * sprite. Init must supply the quest data before UpdateView reads it. Unlike the accepted rows, it
 * shows no cleared state or animation; each marker for an existing stage is simply made visible.
 */
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;
using Utility.Server;

namespace C.Quest.Object
{
	/// <summary>
	/// カードクエスト未受注状態オブジェクト.
	/// </summary>
	public class ClosedQuestObject : C.Object.ListObjectBase
	{
		public GameObject BossLevel;
		public GameObject QuestName;
		public GameObject Advance;
		public GameObject CardImage;
		
		protected UserQuestStructure Structure;
		
		public void Init(UserQuestStructure st)
		{
			Structure = st;
		}
		
		public UserQuestStructure GetStructure()
		{
			return this.Structure;
		}
		
		/// <summary>
		/// Returns the four fixed names cut down to the quest's stage count, so 3 stages give
		/// Icon00 to Icon02. GetRange throws past four stages.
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
			UILabel Name = QuestName.GetComponent<UILabel>();
			var quest = this.Structure.Quest;
			Name.text = quest.Name;

			int clearCount = 0;
			int childCount =Advance.transform.childCount;
			List<string> obj_name= GetAdvanceChildNames();
			// Children named among the first N icon names are shown and all the others are hidden,
			// so child order does not matter here.
			for(int i=0; i < childCount; ++i){
				GameObject go = Advance.transform.GetChild(i).gameObject;			
				if(obj_name.Contains(go.name)){
					go.SetActive(true);
					++clearCount;
				}else{
					go.SetActive(false);
				}
			}

			BossLevel.GetComponent<UILabel>().text = quest.BossLevel.ToString();
			loadImage();
			LoadBonusItemImage();
		}
		
		//テクスチャを読み込む処理
		private void loadImage()
		{
			// If the target card has no image info, the card picture stays unset.
			AssetBundleInfoStructure st = Structure.Quest.TargetCard.Image166x156AbInfo;
			if (st == null) {
				return;
			}
			var assetBundleRequestManager = new AssetBundleRequestManager<UnityEngine.Texture2D>(st);
			assetBundleRequestManager.SetCallback((Texture2D texture) => {
				if(texture == null){
					return;
				}
				SetUITexture(CardImage, texture);
				UITexture uiTexture = CardImage.GetComponent<UITexture>();
				// Tints the texture to about one third brightness, darkening the card in this
				// not-yet-accepted row.
				uiTexture.color = new Color(0.33f,0.33f,0.33f,1.0f);
			});
			// This load runs as this component's own coroutine, while the reward load below runs
			// on the G singleton.
			StartCoroutine(assetBundleRequestManager.Load());
		}
		
		/// <summary>
		/// 報酬アイテム画像を読み込む
		/// </summary>
		private void LoadBonusItemImage()
		{
			GameObject itemImg = gameObject.transform.FindChild("dynamic_parts/BonusCharge/itemImg").gameObject;
			GameObject ChargeItem = gameObject.transform.FindChild("dynamic_parts/BonusCharge/ChargeItem").gameObject;
			GameObject text = gameObject.transform.FindChild("dynamic_parts/BonusCharge/Text").gameObject;
			
			if(ChargeItem!=null && itemImg!=null){
				
				var quest = this.Structure.Quest;
				// Skill-up quests show the skill-up sprite tinted to 60% grey and hide the item
				// picture and text.
				if(quest.CardAbility!=null){
					UISprite sp=ChargeItem.GetComponent<UISprite>();
					ChargeItem.transform.localScale=new Vector3(46f,43f,1f);
					sp.color = new Color(0.6f,0.6f,0.6f);
					sp.spriteName="questSkillupIcon";
					ChargeItem.SetActive(true);
					itemImg.SetActive(false);
					text.SetActive(false);
				} else {
					AssetBundleInfoStructure st = quest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();
					// Missing bundle info, or a null texture in the callback, leaves ChargeItem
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
