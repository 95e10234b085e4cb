/*
 * Shows a compact user status panel whose level, name, experience and quest point parts are
 * refreshed only when they are active. After each draw it polls every ten seconds until the next
 * quest point recovery time has passed, then redraws.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Utility;
using Models;
using UIScripts;

namespace C.Quest.PageObject
{
	public class MinStatusWindowObject : drataLorBehaviour
	{
		public void Awake()
		{
		}

		public void Init(UserStructure user)
		{
			this.Structure = user;
		}

		public void UpdateView()
		{
			if (this.TxtParts.activeSelf)
			{
				this.UpdateText(this.UserLevel, this.Structure.Level.ToString());
				this.UpdateText(this.UserName, this.Structure.Nickname);
			}
			if (this.UserExp.activeSelf)
			{
				string value = this.Structure.Level.ToString();
				this.UpdateText(this.UserExpTxt, value);
				float num_gauge = 0f;
				// The gauge fill is current over needed; for example, 30 of 120 experience gives
				// 0.25. A value of zero, or a current value above the target, leaves the gauge at
				// 0.
				if (this.Structure.CurrentKeiken > 0 && this.Structure.CurrentKeiken <= this.Structure.NextKeiken)
				{
					num_gauge = (float)this.Structure.CurrentKeiken / (float)this.Structure.NextKeiken;
				}
				this.UserExpGauge.SendMessage("SetValueF", num_gauge);
			}
			if (this.UserHp.activeSelf)
			{
				string hpText = string.Format("{0}/{1}", this.Structure.CurrentQuestPt, this.Structure.MaxQuestPt);
				this.UpdateText(this.UserHpTxt, hpText);
				float num_gauge2 = 0f;
				if (this.Structure.CurrentQuestPt > 0 && this.Structure.CurrentQuestPt <= this.Structure.MaxQuestPt)
				{
					num_gauge2 = (float)this.Structure.CurrentQuestPt / (float)this.Structure.MaxQuestPt;
				}
				this.UserHpGauge.SendMessage("SetValueF", num_gauge2);
			}
			// StartTime is the realtime moment of the next quest point recovery, read from the G
			// singleton's user rather than from Structure.
			this.StartTime = Time.realtimeSinceStartup + Singleton<G>.Instance.User.St.QuestPtCureNextDelta.TotalSeconds;
			base.Invoke("updateQpt", 10f);
		}

		private void updateQpt()
		{
			// Each poll either redraws, which sets a new StartTime and schedules another poll, or
			// waits ten more seconds.
			if (this.StartTime < Time.realtimeSinceStartup)
			{
				this.UpdateView();
			}
			else
			{
				base.Invoke("updateQpt", 10f);
			}
		}

		public GameObject UserLevel;

		public GameObject UserName;

		public GameObject UserExpTxt;

		public GameObject UserExpGauge;

		public GameObject UserHpTxt;

		public GameObject UserHpGauge;

		public GameObject UserExp;

		public GameObject UserHp;

		public GameObject TxtParts;

		public UserStructure Structure;

		private double StartTime;
	}
}
