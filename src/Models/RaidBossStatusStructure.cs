/*
 * Holds the user's current raid event state: timer key and texts, attack point interval, the event
 * user record, raid battles grouped by situation, stage logs, and the boss, mission and
 * restriction lists. RaidBossStructure, MissionStructure and RaidRestrictionStructure read their
 * lookup lists from here. GetRaidBb and GetStageStatus find a battle or a stage log by battle key,
 * and IsEventTime checks the event timer.
 */
using System.Collections.Generic;
using System;
using Models.Util;
using UnityEngine;
using Utility;

namespace Models
{
	// RaidBossStatusStructureの構造
	//     
	//     any
	//             AttackPtUpdateInterval / AP回復のインターバル(秒数)
	//             FindBb / ユーザーが参加できるようになったレイド
	//             DeActiveBbList / ユーザーが参加しているが、レイドの戦闘に出ることができなくなっているレイドの配列
	//             RescueRequestBbList / ユーザーが参加できるようになったレイド、もしくは参加しているが、戦闘に出ることができなくなっているレイドのうち、ほかのユーザーからの救援依頼が出ているレイドの配列
	//             RewardableBbList / ユーザーが参加しているレイドのうち、報酬受け取りが可能なレイドの配列
	//             StageStatusList / ユーザーが参加、もしくは参加可能なレイドと、QuestStageLogとの関係配列
	//             BossList / 今回のイベントのレイドボス一覧
	//             MissionList / ミッション一覧
	// 
	public class RaidBossStatusStructure : BaseStructure
	{
		public RaidBossStatusStructure()
		{
		}
		
		public string TimerKey { get; set; }
		public string EventName { get; set; }
		public string EventDesc { get; set; }
		
		public int AttackPtUpdateInterval { get; set; }
		
		public RaidBossEventUserStructure EventUser { get; set; }
		
		public RaidBossBattleStructure FindBb { get; set; }
		
		public List<RaidBossBattleStructure> DeActiveBbList { get; set; }
		
		public List<RaidBossBattleStructure> RescueRequestBbList { get; set; }
		
		public List<RaidBossBattleStructure> RewardableBbList { get ; set; }
		
		public List<QuestStageLogStructure> StageStatusList { get; set; }
		
		public List<RaidBossStructure> BossList { get; set; }
		public List<MissionStructure> MissionList { get; set; }
		
		public string BpCureItemId { get; set; }
		
		public ItemStructure BpCureItem
		{
			// Resolved from the id on every read.
			get { return ItemStructure.Get(BpCureItemId); }
		}
		
		public List<RaidRestrictionStructure> RaidRestriction { get; set; }
		
		
		public string StartStoryId { get; set; }
		
		public string EndStoryId { get; set; }
		
		
		/// <summary>
		/// bbKeyに対応している、同じユーザが戦ってる可能性のあるレイドバトルがあれば返す
		/// </summary>
		/// <param name="bbKey"> レイドバトルのキー </param>
		/// <returns> RaidBossBattleStructure </returns>
		public RaidBossBattleStructure GetRaidBb(string bbKey)
		{
			// Search order is FindBb, then RescueRequestBbList, then RewardableBbList, and the
			// first match wins; DeActiveBbList is not searched. Both lists must be non-null.
			if (FindBb != null && FindBb.Id == bbKey)
			{
				return FindBb;
			}
			
			for (int i = 0; i < RescueRequestBbList.Count; i++)
			{
				if (RescueRequestBbList[i].Id == bbKey)
				{
					return RescueRequestBbList[i];
				}
			}
			
			for (int i = 0; i < RewardableBbList.Count; i++)
			{
				if (RewardableBbList[i].Id == bbKey)
				{
					return RewardableBbList[i];
				}
			}
			return null;
		}
		
		public QuestStageLogStructure GetStageStatus(string bbKey)
		{
			for (int i = 0; i < StageStatusList.Count; i++)
			{
				// Returns the first stage log whose RaidBbKey equals the battle key;
				// StageStatusList must be non-null.
				if (StageStatusList[i].RaidBbKey == bbKey)
				{
					return StageStatusList[i];
				}
			}
			return null;
		}
		
		
		public Boolean CheckInTime(DateTime now)
		{
			TimerSettingStructure tss = TimerSettingStructure.Get(TimerKey);
			// An unknown TimerKey counts as outside the event time.
			if (tss == null) {
				return false;
			}
			return tss.CheckInTime(now);
		}
		
		public Boolean IsEventTime
		{
			get
			{
				return CheckInTime(DateTime.Now);
			}
		}
	}
}
