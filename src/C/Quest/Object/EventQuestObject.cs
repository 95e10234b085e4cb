/*
 * Fills one list row for an accepted event quest: points, name, boss level, new badge, thumbnail
 * sprite, a remaining-time label, a reward picture and one of two progress displays. A timer
 * restriction, or failing that a weekday restriction, sets the time label and the two-part
 * "limited" caption. When StageChoiceType is "inorder", a per-stage arrow strip is drawn, with the
 * optional step-up animation enabled by onClearShowMode. Otherwise each opened treasure box gets
 * its reward picture over a question-mark placeholder, and a completion banner appears when the
 * counted boxes equal the reward count. Pictures arrive later through asset bundle callbacks whose
 * loads run on the G singleton.
 */
using System;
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
	/// イベントクエスト受注状態オブジェクト.
	/// </summary>
	public class EventQuestObject : C.Object.ListObjectBase
	{
		public GameObject BossLevel;
		public GameObject LabelHp;
		public GameObject QuestName;
		public GameObject Advance;
		public GameObject go_NewIcon;
		public GameObject MoveAdvanceIcon;
		/// <summary>
		/// Set only by onClearShowMode and read only in UpdateView's "inorder" branch, so it must
		/// be set before UpdateView.
		/// </summary>
		bool ClearShowMode = false;
		public GameObject go_Label_TimeLimit;
		public GameObject go_Label_TimeLimit_measure;
		public GameObject go_Label_QuestTypeTop;
		public GameObject go_Label_QuestTypeBottom;

		protected UserQuestStructure Structure;
		
		public void Init(UserQuestStructure st)
		{
			Structure = st;
		}
		
		public UserQuestStructure GetStructure()
		{
			return this.Structure;
		}
		protected QuestResultLogStructure QuestLogStructure;
		
		public void SetLog(QuestResultLogStructure logSt)
		{
			this.QuestLogStructure = logSt;
		}
		
		public void onClearShowMode() {
			ClearShowMode=true;
		}
		/// <summary>
		/// Set only in the "inorder" branch: the Advance child position of the last arrow found
		/// cleared. It starts at -1.
		/// </summary>
		private int lastClearStageIndex=-1;
		
		/// <summary>
		/// Waits 0.5 s, then shows the icon and plays SE031, then SE026 after 0.8 s, and ends 0.2 s
		/// later.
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
		/// The icon tweens from 27 units left of tgt to tgt and starts there, so tgt at x=40 gives
		/// from x=13. Only type 0 also enables the fade-in alpha tween.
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
		/// Returns the first N of four fixed names, N being the stage count. More than four stages
		/// makes GetRange throw.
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
			
			//イベントクエの期間制限用
			RestrictionTimer restrictionTimer = quest.GetRestrictionOf<RestrictionTimer>();
			// Both restrictions are fetched, but when both exist only the timer is used. With
			// neither, the time and caption labels keep whatever they held before.
			RestrictionWeekday restrictionWeekday = quest.GetRestrictionOf<RestrictionWeekday>();
			if( restrictionTimer != null){
				// Measures the time left to the timer's end against local DateTime.Now. An end
				// already past gives a negative span, which setTimeLabel shows as 0 seconds.
				TimeSpan delta = restrictionTimer.GetTimerSetting().EndDt.GetDateTime() - System.DateTime.Now;
				setTimeLabel(delta);
				go_Label_QuestTypeTop.GetComponent<UILabel>().text="期間";
				go_Label_QuestTypeBottom.GetComponent<UILabel>().text="限定";
			}else if(restrictionWeekday != null){
				// For a weekday quest the end time is worked out from the current moment, and the
				// top caption becomes the weekday string followed by the weekday suffix.
				TimeSpan delta = restrictionWeekday.GetEndDt(System.DateTime.Now).GetDateTime() - System.DateTime.Now;
				setTimeLabel(delta);
				go_Label_QuestTypeTop.GetComponent<UILabel>().text=restrictionWeekday.WeekDayString+"曜日";
				go_Label_QuestTypeBottom.GetComponent<UILabel>().text="限定";
			}
			Logger.Log("//順番にクリアしていくタイプ:" + quest.StageChoiceType);
			//順次開放型のイベントクエの処理
			if(quest.StageChoiceType=="inorder"){
				Advance.SetActive(true);
				List<string> obj_name= GetAdvanceChildNames();
				int childCount =Advance.transform.childCount;
				int clearCount = 0;
				// clearCount is the stage number of each matching arrow and is checked against
				// ClearedStageIndex; i is that arrow's child position.
				for(int i=0; i < childCount; ++i){
					GameObject go = Advance.transform.GetChild(i).gameObject;			
					if(obj_name.Contains(go.name)){
						UISprite uisprite = go.GetComponent<UISprite>();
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
				
				if(ClearShowMode){
					// Type is 0 for the first child, 2 for the last and 1 otherwise. The last
					// cleared arrow reverts to the uncleared sprite before the icon moves onto it.
					int type=1;
					if(lastClearStageIndex==0)type=0;
					else if(lastClearStageIndex==(childCount-1))type=2;
					GameObject go_LastClearedSquare=Advance.transform.GetChild(lastClearStageIndex).gameObject;			
					UISprite uip_LastClearedSquare=go_LastClearedSquare.GetComponent<UISprite>();
					uip_LastClearedSquare.spriteName="arrow_quest_still";
					setUpMoveAdvanceIcon(go_LastClearedSquare,type);
					StartCoroutine(ShowStepUp());
				}
				
			}else{//宝箱開放型のイベントクエスト
				// Boxes live under Advance_complete, whose hatena child holds placeholders with
				// the same names as the reward icons.
				Transform advance_complate=transform.FindChild("dynamic_parts/Advance_complete");
				Transform hatena = advance_complate.FindChild("hatena");
				advance_complate.gameObject.SetActive(true);
				int openedSecretBoxIndexes = Structure.OpenedSecretBoxIndexes.Count;
				int itemCount =0;
				// Opened box index n maps to the child "Icon0n". An index that is not below both
				// the child count and the reward count is skipped. For example, opened [0,2] with
				// 3 rewards loads Icon00 and Icon02 and gives itemCount 2, so there is no
				// completion.
				for(int i = 0; i<openedSecretBoxIndexes; i++){
					int boxIndex = Structure.OpenedSecretBoxIndexes[i];
					string iconName="Icon0"+boxIndex.ToString();
					if(boxIndex<advance_complate.childCount && boxIndex<quest.CompleteRewardDatas.Count){
						// Counted before the image check, so a box whose reward has no image still
						// counts toward completion.
						itemCount++;
						GameObject advanceIcon = advance_complate.FindChild(iconName).gameObject;
						AssetBundleInfoStructure st = quest.CompleteRewardDatas[boxIndex].ToRewardObject().GetImageAssetBundleInfo();
						if (st == null) {
							continue;
						}
						var assetBundleRequestManager = new AssetBundleRequestManager<UnityEngine.Texture2D>(st);
						// advanceIcon and iconName are declared inside the loop, so each callback
						// updates its own box. The placeholder is hidden only once a non-null
						// texture arrives.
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
				// Completion needs the number of counted boxes to equal the reward count. A
				// repeated opened index is counted once per occurrence.
				if(quest.CompleteRewardDatas.Count==itemCount){
					ItemComplete();
				}
			}
			go_NewIcon.SetActive(this.Structure.IsNew);
			
			BossLevel.GetComponent<UILabel>().text = quest.BossLevel.ToString();
			
			GameObject bg = transform.FindChild("static_parts/Thumb").gameObject;
			// The thumbnail sprite name is taken directly from the quest's QuestIconType.
			bg.GetComponent<UISprite>().spriteName=quest.QuestIconType;
			
			LoadBonusItemImage();
		}
		
		/// <summary>
		/// 時間制限のラベルを書き換える
		/// </summary>
		/// <param name="delta"></param>
		private void setTimeLabel(TimeSpan delta){
			
			//タイマーラベルの値の設定
			int daysInt = delta.Days;
			// These are the separate components of the span: 1 day 5 hours gives Days 1 and Hours
			// 5. In a negative span every nonzero component is negative.
			int hoursInt = delta.Hours;
			int minutesInt = delta.Minutes;
			int secondsInt = delta.Seconds;
			string calcInt = "0";
			string calcStr = "秒";
			
			//超過
			if(daysInt<0 ||hoursInt < 0 || minutesInt< 0 || secondsInt <0){
				calcInt = "0";
				calcStr = "秒";//（秒）
			}else	
				//日
				if(daysInt > 0){
					calcInt = daysInt.ToString ();
					calcStr = "日";
				} else
					//時刻
					if(hoursInt > 0) {
						calcInt = hoursInt.ToString ();
						calcStr = "時間";
						
					} else
						//分
						if(minutesInt > 0) {
							calcInt = minutesInt.ToString ();
							calcStr = "分";
							
						} else
							//秒
							if(secondsInt>0){
								calcInt = secondsInt.ToString ();
								calcStr = "秒";
							}
			
			// Three or more digits, that is 100 days or more, move the label 3 units right. The
			// move adds to the current position, so each such call shifts it again.
			if (calcInt.Length>=3) {								
				go_Label_TimeLimit.transform.localPosition = new Vector3(go_Label_TimeLimit.transform.localPosition.x+3f,go_Label_TimeLimit.transform.localPosition.y,go_Label_TimeLimit.transform.localPosition.z);
			}
			
			go_Label_TimeLimit.GetComponent<UILabel>().text = calcInt;
			go_Label_TimeLimit_measure.GetComponent<UILabel>().text = calcStr;
			
		}
		
		/// <summary>
		/// 報酬アイテム画像を読み込む
		/// </summary>
		private void LoadBonusItemImage()
		{
			GameObject itemImg = gameObject.transform.FindChild("dynamic_parts/BonusCharge/itemImg").gameObject;
			GameObject ChargeItem = gameObject.transform.FindChild("dynamic_parts/BonusCharge/ChargeItem").gameObject;
			
			// There is no skill-up case here: the clear reward's picture is requested, and
			// ChargeItem is shown as the fallback when there is no bundle info or no texture.
			if(ChargeItem!=null){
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
