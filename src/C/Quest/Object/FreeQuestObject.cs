/*
 * Fills one list row for an accepted permanent quest: points, name, boss level, new badge, a
 * reward picture and one of two progress displays. With StageChoiceType "inorder" it draws one
 * arrow per stage and marks the cleared ones. After onClearShowMode it also animates a step-up
 * onto the last cleared arrow. Otherwise it reveals the reward picture of each opened treasure box
 * over its placeholder in the Advance group, and shows a completion banner once the counted boxes
 * equal the reward count. Init must supply the quest data before UpdateView, and pictures load
 * asynchronously through asset bundle callbacks on the G singleton.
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
	/// 常設クエスト受注状態オブジェクト.
	/// </summary>
	public class FreeQuestObject : C.Object.ListObjectBase
	{
		public GameObject BossLevel;
		public GameObject LabelHp;
		public GameObject QuestName;
		public GameObject Advance;
		public GameObject go_NewIcon;
		public GameObject MoveAdvanceIcon;
		/// <summary>
		/// Set only by onClearShowMode and read in UpdateView's "inorder" branch, so it has to be
		/// set before UpdateView is called.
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
		/// Child position in Advance of the last arrow found cleared, set only in the "inorder"
		/// branch. It starts at -1.
		/// </summary>
		private int lastClearStageIndex=-1;
		
		/// <summary>
		/// Shows the prepared icon after 0.5 s with SE031, plays SE026 0.8 s later, and finishes
		/// 0.2 s after that.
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
		/// Sets the position tween from 27 units left of tgt to tgt and places the icon at the
		/// start, so tgt at x=-50 gives from x=-77. Type 0 also enables the alpha tween.
		/// </summary>
		void setUpMoveAdvanceIcon (GameObject tgt,int type) {
			switch (type) {
			case 0:
				MoveAdvanceIcon.GetComponent<TweenAlpha>().enabled=true;
				Vector3 afterPosition = tgt.transform.localPosition;
				TweenPosition posTween = MoveAdvanceIcon.GetComponent<TweenPosition> ();
				posTween.to = afterPosition;
				afterPosition.x -= 27f;
				posTween.from = afterPosition;
				MoveAdvanceIcon.transform.localPosition = afterPosition;
				break;
			case 1:
			case 2:
			default:
				afterPosition = tgt.transform.localPosition;
				posTween = MoveAdvanceIcon.GetComponent<TweenPosition> ();
				posTween.to = afterPosition;
				afterPosition.x -= 27f;
				posTween.from = afterPosition;
				MoveAdvanceIcon.transform.localPosition = afterPosition;
				break;
			}
		}
		
		/// <summary>
		/// Takes the first N of four fixed names, N being the stage count, so 1 stage gives only
		/// Icon00. GetRange throws above four stages.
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
			
			var quest = this.Structure.Quest;
			var label = LabelHp.GetComponent<UILabel>();
			label.text = quest.QuestPt.ToString();
			UILabel Name = QuestName.GetComponent<UILabel>();
			Name.text = quest.Name;
			
			//順次開放型のクエスト
			if(quest.StageChoiceType=="inorder"){
				List<string> obj_name = GetAdvanceChildNames();
				int childCount = Advance.transform.childCount;
				// Counts the matching arrows, giving each its stage number for the
				// ClearedStageIndex check, separate from the child position i.
				int clearCount = 0;
				for(int i = 0; i < childCount; ++i){
					GameObject go = Advance.transform.GetChild(i).gameObject;			
					if(obj_name.Contains(go.name)){
						UISprite uisprite = go.GetComponent<UISprite>();
						// A null ClearedStageIndex draws every arrow as not cleared.
						if(Structure.ClearedStageIndex != null && Structure.ClearedStageIndex.Contains (clearCount)
						 ){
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
				
				if(ClearShowMode){
					// Type is 0 for the first child, 2 for the last and 1 otherwise; only 0
					// changes what setUpMoveAdvanceIcon does.
					int type=1;
					if(lastClearStageIndex==0)type=0;
					else if(lastClearStageIndex==childCount-1) type=2;
					
					GameObject go_LastClearedSquare=Advance.transform.GetChild(lastClearStageIndex).gameObject;			
					UISprite uip_LastClearedSquare=go_LastClearedSquare.GetComponent<UISprite>();
					// The last cleared arrow goes back to the uncleared sprite before the moving
					// icon is set up on it.
					uip_LastClearedSquare.spriteName="arrow_quest_still";
					setUpMoveAdvanceIcon(go_LastClearedSquare,type);
					StartCoroutine(ShowStepUp());
				}
				
			}else{//宝箱開放型のクエスト
				// In this branch the boxes are the Advance group's own children, and its hatena
				// child holds the same-named placeholders.
				Transform advance=this.transform.FindChild("dynamic_parts/Advance");
				Transform hatena = advance.FindChild("hatena");
				int openedSecretBoxIndexes = Structure.OpenedSecretBoxIndexes.Count;
				int itemCount =0;
				for(int i = 0; i<openedSecretBoxIndexes; i++){
					int boxIndex = Structure.OpenedSecretBoxIndexes[i];
					string iconName="Icon0"+boxIndex.ToString();
					// Box index n maps to "Icon0n" and counts only if it is below both the child
					// count and the reward count. For example, opened [1,5] with 3 rewards and
					// enough children counts only box 1.
					if(boxIndex < advance.childCount && boxIndex < quest.CompleteRewardDatas.Count){
						itemCount++;
						GameObject advanceIcon = advance.FindChild(iconName).gameObject;
						AssetBundleInfoStructure st = quest.CompleteRewardDatas[boxIndex].ToRewardObject().GetImageAssetBundleInfo();
						if (st == null) {
							continue;
						}
						var assetBundleRequestManager = new AssetBundleRequestManager<UnityEngine.Texture2D>(st);
						// Each callback captures its own box's icon and name. The placeholder is
						// hidden only when a non-null texture arrives.
						assetBundleRequestManager.SetCallback((Texture2D texture) => {
							if(texture != null){
								advanceIcon.SetActive(true);
								SetUITexture(advanceIcon, texture);
								hatena.FindChild(iconName).gameObject.SetActive(false);
							}
						});
						Singleton<G>.Instance.StartCoroutine(assetBundleRequestManager.Load());
					}
				}
				// A box counted above still counts toward completion even when its reward had no
				// image info, because itemCount is raised before that check.
				if(quest.CompleteRewardDatas.Count==itemCount){
					ItemComplete();
				}
			}
			go_NewIcon.SetActive(this.Structure.IsNew);
			
			BossLevel.GetComponent<UILabel>().text = quest.BossLevel.ToString();
			
			LoadBonusItemImage();
		}


		/// <summary>
		/// 報酬アイテム画像を読み込む
		/// </summary>
		private void LoadBonusItemImage()
		{
			GameObject itemImg = gameObject.transform.FindChild("dynamic_parts/BonusCharge/itemImg").gameObject;
			GameObject ChargeItem = gameObject.transform.FindChild("dynamic_parts/BonusCharge/ChargeItem").gameObject;
			
			// The clear reward's picture goes into itemImg. ChargeItem is shown when there is no
			// bundle info or the texture comes back null.
			if(ChargeItem != null){				
				AssetBundleInfoStructure st = Structure.Quest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();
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


		/// <summary>
		/// アイテムコンプリート時
		/// </summary>
		private void ItemComplete()
		{
			
			// Writes the completion text into compText through the base class's UpdateText, then
			// shows CompMark.
			GameObject bg = gameObject.transform.FindChild("dynamic_parts/compText").gameObject;
			UpdateText(bg , "お宝コンプリート!!");
			gameObject.transform.FindChild("dynamic_parts/CompMark").gameObject.SetActive(true);
			
		}
		
	}
}
