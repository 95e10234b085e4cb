/*
 * Shows the full user status bar and a countdown to the next quest point recovery, redrawing both
 * about once a second from OnUpdate. Init must supply the user, because both render methods return
 * without changes while Structure is null.
 */
using UnityEngine;
using Utility;
using Models;
using UIScripts;

namespace C.Quest.PageObject
{
	public class StatusWindowObject : drataLorBehaviour
	{
		public void Init(UserStructure user)
		{
			this.Structure = user;
		}

		public override void OnUpdate()
		{
			// updateDelta starts equal to updateInterval, so the first call only adds time and the
			// redraw comes on the next call; after that, it redraws whenever the added time
			// exceeds one interval.
			if (this.updateDelta > this.updateInterval)
			{
				this.updateDelta = 0f;
				this.UpdateView();
			}
			else
			{
				this.updateDelta += Time.deltaTime;
			}
		}

		public void UpdateView()
		{
			this.renderStatusBar();
			this.renderQuestPtCureCount();
		}

		private void renderStatusBar()
		{
			if (this.Structure == null)
			{
				return;
			}
			this.UserLevel.GetComponent<UILabel>().text = this.Structure.Level.ToString();
			this.UserName.GetComponent<UILabel>().text = this.Structure.Nickname;
			this.UserExpTxt.GetComponent<UILabel>().text = this.Structure.Level.ToString();
			float num_gauge = 0f;
			if (this.Structure.CurrentKeiken > 0 && this.Structure.CurrentKeiken <= this.Structure.NextKeiken)
			{
				num_gauge = (float)this.Structure.CurrentKeiken / (float)this.Structure.NextKeiken;
			}
			this.UserExpGauge.SendMessage("SetValueF", num_gauge);
			this.UserHpTxt.GetComponent<UILabel>().text = string.Format("{0}/{1}", this.Structure.CurrentQuestPt, this.Structure.MaxQuestPt);
			float num_gauge2 = 0f;
			if (this.Structure.CurrentQuestPt > 0 && this.Structure.CurrentQuestPt <= this.Structure.MaxQuestPt)
			{
				num_gauge2 = (float)this.Structure.CurrentQuestPt / (float)this.Structure.MaxQuestPt;
			}
			this.UserHpGauge.SendMessage("SetValueF", num_gauge2);
		}

		private void renderQuestPtCureCount()
		{
			if (this.Structure == null)
			{
				return;
			}
			// Only the minutes and seconds parts of the TimeSpan are used, so any hours part does
			// not appear in the text.
			int minutes = this.Structure.QuestPtCureNextDelta.Minutes;
			int seconds = this.Structure.QuestPtCureNextDelta.Seconds;
			// At 0:00 the countdown label is hidden, along with the optional back board when one
			// is assigned.
			if (minutes == 0 && seconds == 0)
			{
				this.UserHpCureRestTime.SetActive(false);
				if (this.TextBackBoard != null)
				{
					this.TextBackBoard.SetActive(false);
				}
			}
			else
			{
				// Each part is padded to two digits; for example, 4 minutes 5 seconds gives
				// "あと04:05 ".
				string text = string.Format("あと{0}:{1} ", minutes.ToString("d2"), seconds.ToString("d2"));
				this.UserHpCureRestTime.GetComponent<UILabel>().text = text;
				this.UserHpCureRestTime.SetActive(true);
				if (this.TextBackBoard != null)
				{
					this.TextBackBoard.SetActive(true);
				}
			}
		}

		public GameObject UserLevel;

		public GameObject UserName;

		public GameObject UserExpTxt;

		public GameObject UserExpGauge;

		public GameObject UserHpTxt;

		public GameObject UserHpGauge;

		public GameObject UserHpCureRestTime;

		public GameObject TextBackBoard;

		public UserStructure Structure;

		public float updateInterval = 1f;

		public float updateDelta = 1f;
	}
}
