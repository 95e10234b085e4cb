/*
 * Keeps the header status bar in sync with the user: level, gold, coin, an experience gauge and a
 * quest-point gauge with the time to the next recovery. The single instance is found lazily
 * through FindObjectOfType. AfterInit caches the user and data objects from the G singleton and
 * renders once, and OnUpdate re-renders about every updateInterval seconds once both have ids.
 * UpdateView and the two status methods render on demand, and UpdateView first fills in any
 * missing references.
 */
using UnityEngine;
using Models;

namespace C.Header
{
	public class HeaderController : drataLorBehaviour 
	{ 
		protected static HeaderController instance; 
		
		public GameObject HeaderStatus;
		
		private User user;
		private MelleTorata data;
		
		public float updateInterval = 1;
		public float updateDelta = 1;
		
		public static HeaderController Instance
		{
			get
			{
				if(instance == null)
				{
					// If no instance is in the scene, an error is logged and null is returned; the
					// search repeats on the next access.
					instance = (HeaderController) FindObjectOfType(typeof(HeaderController));
					
					if(instance == null)
					{
						Logger.LogError("HeaderController Instance Error");
					}
				}
				
				return instance;
			}
		}
		
		public bool GetUserStatus
		{
			get
			{
				if(user == null)
					return false;
				
				return true;
			}
		}

		public override void AfterInit()
		{
			user = Utility.Singleton<Utility.G>.Instance.User;
			data = Utility.Singleton<Utility.G>.Instance.Data;

			UpdateView();
		}

		public override void OnUpdate ()
		{
			// No refresh happens until both the data and the user have ids.
			if(data.St.Id == null || user.St.Id == null)
				return;

			// Frame times accumulate in updateDelta; once it exceeds updateInterval it resets to 0
			// and the header renders. With both at 1, the first render waits until a frame has
			// added time.
			if(updateDelta > updateInterval)
			{
				updateDelta = 0;
				renderHeaderStatus();
			}
			else
			{
				updateDelta += Time.deltaTime;
			}
		}
		
		public void UpdateView()
		{
			if(user == null)
				user = Utility.Singleton<Utility.G>.Instance.User;

			if(data == null)
				data = Utility.Singleton<Utility.G>.Instance.Data;
			
			renderHeaderStatus();
		}
		
		private void renderHeaderStatus()
		{
			Transform trHeader = HeaderStatus.transform;
			
			GameObject goUserLv = trHeader.FindChild("UserLv/LabelLv").gameObject;
			UpdateText(goUserLv, user.St.Level.ToString());
			
			GameObject goGold = trHeader.FindChild("Gold/LabelGold").gameObject;
			UpdateText(goGold, user.St.Gold.ToString());
			
			GameObject goCoin = trHeader.FindChild("ChargeItem/LabelCharge").gameObject;
			UpdateText(goCoin, user.St.Coin.ToString());
			
			renderUserExp(trHeader);
			renderUserHp(trHeader);
		}
		
		private void renderUserExp(Transform status)
		{
			GameObject goUserExp = status.FindChild("UserExp/Gauge").gameObject;
			GameObject goUserExpLabel = status.FindChild("UserExp/LabelExp").gameObject;
			
			int nextExp = user.St.NextKeiken;
			float currentExp = user.St.CurrentKeiken;
			float expPercent = 0;
			
			// The ratio is taken only for current experience in the range (0, next]: 30 of 120
			// gives 0.25.
			if(currentExp > 0 && currentExp <= nextExp)
				expPercent = currentExp / nextExp;
			
			// 次レベルに必要な経験値がない場合は、100%でレベルアップ扱いとする
			if(currentExp == 0 && nextExp == 0)
			{
				expPercent = 1;
				nextExp = 1;
			}
			// 次レベルに必要な経験値はあるが、現在の経験値が0の場合は、0%とする
			else if(currentExp == 0)
			{
				expPercent = 0;
			}
			
			// The gauge maximum is the next-level requirement, or 1 in the case where both values
			// are zero.
			goUserExp.GetComponent<UIFillProgressBar>().valueMax = nextExp;
			goUserExp.GetComponent<UIFillProgressBar>().SetValueF(expPercent);
			
			string barLabel = null;
			// MAXレベルの場合
			if(user.St.Level >= 100)
			{
				// At level 100 or above the label is a percentage with two decimals in invariant
				// culture, so 0.25 becomes "25.00%".
				barLabel = (expPercent * 100).ToString("F2",System.Globalization.CultureInfo.InvariantCulture) + "%";
			}
			// 通常 
			else
			{
				// Below level 100 the label shows raw values, such as "30/120".
				barLabel = user.St.CurrentKeiken.ToString() + "/" + user.St.NextKeiken.ToString();
			}
			
			UpdateText(goUserExpLabel, barLabel);
		}
		
		private void renderUserHp(Transform status)
		{
			GameObject goUserHp = status.FindChild("UserHp/Gauge").gameObject;
			GameObject goUserHpLabel = status.FindChild("UserHp/LabelHp").gameObject;
			GameObject goCureRestTimeLabel = status.FindChild("UserHp/LabelCureRestTime").gameObject;
			
			float hpPercent = (float)user.St.CurrentQuestPt / (float)user.St.MaxQuestPt;
			string barLabel = user.St.CurrentQuestPt.ToString() + "/" + user.St.MaxQuestPt.ToString();
			
			UpdateText(goUserHpLabel, barLabel);
			
			goUserHp.GetComponent<UIFillProgressBar>().valueMax = user.St.MaxQuestPt;
			goUserHp.GetComponent<UIFillProgressBar>().SetValueF(hpPercent);
			
			// The names are used as they stand: cureRestTimeSecond holds the Minutes component and
			// cureRestTimeMinute holds the Seconds component, so 4 min 5 s is shown as "04:05"
			// after the prefix.
			int cureRestTimeSecond = user.St.QuestPtCureNextDelta.Minutes;
			int cureRestTimeMinute = user.St.QuestPtCureNextDelta.Seconds;
			
			string labelCureRestTime = string.Format("あと{0}:{1}", cureRestTimeSecond.ToString("d2"), cureRestTimeMinute.ToString("d2"));
			
			// When both components are zero the countdown label is blanked.
			if(cureRestTimeSecond == 0 && cureRestTimeMinute == 0)
				labelCureRestTime = string.Empty;
			
			UpdateText(goCureRestTimeLabel, labelCureRestTime);
		}
		
		public void updateStatus()
		{
			renderHeaderStatus();
		}
		
		/// <summary>
		/// Does the same as updateStatus: it renders directly, without refilling the user or data
		/// references.
		/// </summary>
		public void UpdateStatus()
		{
			updateStatus();
		}
	}
}
