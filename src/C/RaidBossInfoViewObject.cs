/*
 * Drives the raid entry panel. Init hides the panel unless raid status exists, the event is
 * running and the raid_open restriction is cleared. UpdateView then renders one of three layouts:
 * a finder view with an HP gauge and an escape countdown for a found boss, a rescue view when
 * active bosses exist, or an event-open banner when none do. It then lights the attack point
 * icons. Tapping the panel runs redirectToNextAction, which checks the event end, the boss timeout
 * and the available bosses in that order before changing scene or opening the raid web page.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;

namespace C
{
	public class RaidBossInfoViewObject : drataLorBehaviour
	{
		public GameObject go_BbCount;
		
		private GameObject go_BossEscapeDelta;
		private GameObject go_Finder;
		
		protected RaidBossStatusStructure Structure;
		private bool _ForcingRescueMode;
		
		List<RaidBossBattleStructure> raidBossList = new List<RaidBossBattleStructure>();
		private RaidBossBattleStructure raidBb;
		
		/// <summary>
		/// 実際の表示は１体分だが裏ではロードした全ボス情報を見ているのでTureなら挑戦するボスがある
		/// </summary>
		/// <value><c>true</c> if can raid battle; otherwise, <c>false</c>.</value>
		bool canRaidBattle{
			get{
				return G.Instance.User.St.GetActiveRaidBossList.Count > 0;
			}
		}
		
		public void initUpdateTargetRef()
		{
			SetButtonEvent(
				gameObject,
				"OnClick",
				gameObject,
				"redirectToNextAction",
				true
			);
		}
		
		public bool ForcingRescueMode {
			get {
				return _ForcingRescueMode;
			}
			set {
				_ForcingRescueMode = value;
			}
		}
		
		public void Awake()
		{
			initUpdateTargetRef();
			
			go_Finder = transform.FindChild("Finder").gameObject;
			go_Finder.SetActive(false);
		}
		
		public void Init(RaidBossStatusStructure st)
		{
			Structure = st;
			
			if(Structure == null)
			{
				gameObject.SetActive(false);
				return;
			}
			
			if(!Structure.IsEventTime)
			{
				gameObject.SetActive(false);
				return;
			}
			
			var restriction = RaidRestrictionStructure.Get(
				"raid_open"
			);
			
			if(!restriction.AllRestrictionIsCleared(G.Instance.User.St))
			{
				gameObject.SetActive(false);
				return;
			}
		}
		
		public void UpdateView()
		{
			if(Structure == null) {
				return;
			}
			
			// ForcingRescueMode sends a found boss to the rescue view instead; with a found boss
			// and active bosses, false shows the finder and true shows rescue. The last branch
			// covers the remaining case, so exactly one view is rendered.
			if(!ForcingRescueMode && Structure.FindBb != null && canRaidBattle)
			{
				// raidBb is assigned only on this path.
				raidBb = Structure.FindBb;
				RenderFinderView();
			} else if(canRaidBattle)
			{
				RenderResucueView();
			} else if(!canRaidBattle) {
				RenderEventOpenView();
			}
			
			updateBp();
		}
		
		public void RenderFinderView()
		{
			go_BossEscapeDelta = go_Finder.transform.FindChild("LabelEscapeDelta").gameObject;
			go_Finder.SetActive(true);
			
			UpdateFinderView();
			
			// In the finder view the counter appears only when rescue requests exist; it then
			// counts those requests plus the found boss.
			if(Structure.RescueRequestBbList.Count <= 0)
			{
				go_BbCount.SetActive(false);
			}
			else
			{
				RenderBbCount();
			}
		}
		
		public void RenderResucueView()
		{
			Transform tfm_Bp = transform.FindChild("Bp");
			tfm_Bp.localPosition = new Vector3(0, 0, -1);
			
			GameObject go_resucue = transform.FindChild("Resucue").gameObject;
			go_resucue.SetActive(true);
			
			RenderBbCount();
		}
		
		public void RenderEventOpenView()
		{
			GameObject go_resucue = transform.FindChild("Resucue").gameObject;
			var go_text1 = go_resucue.transform.FindChild("Text1").gameObject;
			var go_text2 = go_resucue.transform.FindChild("Text2").gameObject;
			
			go_text1.transform.localScale = new Vector3(12, 12, 1);
			go_text2.transform.localScale = new Vector3(12, 12, 1);
			
			UpdateText(go_text1, "レイドイベント");
			UpdateText(go_text2, "開催中!!");
			
			go_resucue.SetActive(true);
		}

		/// <summary>
		/// Counts the current boss, if there is one, plus every rescue request; one found boss and
		/// two requests gives 3.
		/// </summary>
		int getRescueAndFoundBossCount
		{
			get{
				var list = new List<RaidBossBattleStructure>();
				
				if(raidBb != null)
					list.Add(raidBb);
				
				list.AddRange(Structure.RescueRequestBbList);
				
				return list.Count;
			}
		}
		
		public void RenderBbCount()
		{
			if(getRescueAndFoundBossCount <= 0)
			{
				go_BbCount.SetActive(false);
				return;
			}
			
			var num = go_BbCount.transform.FindChild("Num").gameObject;
			
			UpdateText(num, getRescueAndFoundBossCount);
			
			go_BbCount.SetActive(true);
		}
		
		public void UpdateFinderView()
		{
			if(raidBb == null) return;
			
			GameObject go_HpGauge = transform.FindChild("Finder/HpGauge").gameObject;
			// The gauge fill is current toughness over maximum toughness, computed in floats;
			// 250/1000 gives 0.25, where integer division would give 0.
			go_HpGauge.SendMessage("SetValueF", (float)raidBb.BossToughness / (float)raidBb.MaxBossToughness);
			
			// Each call of UpdateFinderView starts another half-second repeating refresh of the
			// countdown.
			InvokeRepeating("updateBossEscapeDelta", 0, 0.5f);
		}
		
		public void updateBp()
		{			
			GameObject BpIcons = transform.FindChild("Bp/BpIcons").gameObject;
			
			// Tints the first CurrentAttackPt icons white; icons past that count keep whatever
			// colour they already have.
			for(int i = 0,max = Structure.EventUser.CurrentAttackPt;i < max;++i)
			{
				var t = BpIcons.transform.GetChild(i);
				if(t == null)
					continue;
				
				t.GetComponent<UISprite>().color = new Color(1,1,1);
			}
		}
				
		/// <summary>
		/// Formats the time like the appearance screen's countdown, except that zero or less shows
		/// 00:00.
		/// </summary>
		public void updateBossEscapeDelta()
		{
			var escapeDt = raidBb.EscapeDelta;
			
			string time = string.Empty;
			if(escapeDt <= new TimeSpan(0))
			{
				time = "00:00";
			}
			else
			{
				if(escapeDt.TotalHours > 24)
				{
					time = string.Format("{0}日", escapeDt.Days);
				}
				else
				{
					if(escapeDt.Hours > 0)
					{
						time = string.Format("{0}:{1}",
						                     escapeDt.Hours.ToString("d2"),
						                     escapeDt.Minutes.ToString("d2")
						                     );
					}
					else
					{
						time = string.Format("{0}:{1}",
						                     escapeDt.Minutes.ToString("d2"),
						                     escapeDt.Seconds.ToString("d2")
						                     );
					}
				}
			}
			
			UpdateText(go_BossEscapeDelta, time);
		}
		
		/// <summary>
		/// Checks in order: if the event is over, a popup's button returns to Mypage; if the boss
		/// has timed out, a popup reloads the current scene; if no raid boss is active, the raid
		/// top web page opens; otherwise the scene changes to the raid boss list. Each earlier case
		/// ends the coroutine.
		/// </summary>
		private IEnumerator redirectToNextAction(GameObject go)
		{
			if(!Structure.IsEventTime)
			{
				NormalPopup.Instance.Show(
					FormatText.EVENT_FINISH,
					"更新",
					new Action(() =>
					{
						G.Instance.StartCoroutine(ChangeScene("Mypage", string.Empty));
					}),
					150
				);
				
				yield break;
			}

			if(raidBb != null && raidBb.IsTimeout)
			{
				NormalPopup.Instance.Show(
					FormatText.RAID_RUN,
					"更新",
					new Action(() =>
					{
						G.Instance.StartCoroutine(ChangeScene(SceneChangeManager.Instance.GetCurrentSceneName(), string.Empty));
					}),
					150
				);
				
				yield break;
			}


			
			if(!canRaidBattle) {
				Overlayer.Instance.ShowWebViewWithUrl("html_raid_boss/top");
				yield break;
			}
			
			yield return G.Instance.StartCoroutine(ChangeScene("RaidBossList", string.Empty));
		}
	}
}
