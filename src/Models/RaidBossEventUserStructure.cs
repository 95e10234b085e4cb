/*
 * Tracks one user's raid event points and attack points; attack points refill over time from a
 * stored value plus a last-update timestamp. CurrentAttackPt derives the live value from AttackPt,
 * the interval in the raid boss status and the "before_update_attack_pt" entry of UpdateDatetime.
 * UpdateAttackPt folds that live value back into AttackPt and moves the timestamp to now. The two
 * cure-time properties pass the same inputs to UtilTime.
 */
using System;
using System.Collections.Generic;
using Models.Util;
using Utility;

namespace Models
{
	// RaidBossEventUserStructureの構造
	//     
	//     RaidBossEventUserId
	//             EventPt
	//             AttackPt
	//             MaxAttackPt
	//             EventPtRanking
	// 
	public class RaidBossEventUserStructure : BaseStructure
	{
		public RaidBossEventUserStructure()
		{
		}
		
		#region --- properties ---
		
		public int EventPt { get; set; }
		
		public int AttackPt { get; set; }
		
		public int MaxAttackPt { get; set; }
		
		public int EventPtRanking { get; set; }
		
		public int RescueFreeAttackCount { get; set; }
		
		public Dictionary<string, UtilTime> UpdateDatetime { get; set; }
		
		public MissionStructure NextMission { get; set; }
		
		#endregion
		
		#region --- methods ---
		public DateTime GetUpdateDatetime(string key)
		{
			// A missing key reads as now, so an absent timestamp means no time has passed and
			// nothing is recovered.
			if (!UpdateDatetime.ContainsKey(key)) {
				return DateTime.Now;
			}
			return UpdateDatetime[key].GetDateTime();
		}
		
		
		public int CurrentAttackPt
		{
			get {
				if (G.Instance.User.St.RaidBoss == null)
				{
					return 0;
				}
				
				// 現在のAP回復量取得
				int seconds = G.Instance.User.St.RaidBoss.AttackPtUpdateInterval;
				DateTime lastUpdateAtkPtDt = GetUpdateDatetime("before_update_attack_pt");
				int nowAtkPt = AttackPt;
				DateTime now = DateTime.Now;
				TimeSpan delta = TimeSpan.FromSeconds(seconds);
				// Recovery starts only once more than one full interval has passed since the last
				// update.
				if (lastUpdateAtkPtDt + delta < now) {
					TimeSpan subt = now - lastUpdateAtkPtDt;
					int totalSeconds = (int)subt.TotalSeconds;
					// Example: interval 300 s, last update 10:00, now 10:17 gives 1020 s and 3
					// points, so AttackPt 5 becomes 8 unless MaxAttackPt is lower.
					int recoveryCount = totalSeconds / seconds;
					nowAtkPt += recoveryCount;
					// MaxAPは超えないようにする
					if (nowAtkPt > MaxAttackPt) {
						nowAtkPt = MaxAttackPt;
					}
				}
				return nowAtkPt;
			}
		}
		
		/// <summary>
		/// 次のBP回復の時間
		/// </summary>
		public TimeSpan BpCureNextDelta
		{
			get {
				int maxBp = MaxAttackPt;
				int currentBp = CurrentAttackPt;
				int seconds = G.Instance.User.St.RaidBoss.AttackPtUpdateInterval;
				DateTime lastUpdateBpDt = GetUpdateDatetime("before_update_attack_pt");
				
				TimeSpan maxDelta = UtilTime.GetCurePtMaxDelta(MaxAttackPt, CurrentAttackPt, seconds, lastUpdateBpDt);
				return UtilTime.GetCurePtNextDeltaFromSeconds(seconds, maxDelta);
			}
		}
		
		//最終更新日時をリセットして、現在のAPからずれた値を更新する。
		public void UpdateAttackPt(int delta)
		{
			// Reads the live value while the old timestamp is still in place; moving the timestamp
			// first would drop the recovered points. Resetting to now also discards any partial
			// interval, such as the 2 minutes left over in the 10:17 example.
			AttackPt = CurrentAttackPt + delta;
			if (AttackPt < 0) {
				AttackPt = 0;
			} else if (AttackPt > MaxAttackPt) {
				AttackPt = MaxAttackPt;
			}
			UpdateDatetime["before_update_attack_pt"] = UtilTime.CreateFromDt(DateTime.Now);
		}
		
		/// <summary>
		/// AP最大値になるまでの残り時間
		/// </summary>
		public TimeSpan AttackPtCureMaxDelta
		{
			get
			{
				int maxBp = MaxAttackPt;
				int currentBp = CurrentAttackPt;
				int seconds = G.Instance.User.St.RaidBoss.AttackPtUpdateInterval;
				DateTime lastUpdateBpDt = GetUpdateDatetime("before_update_attack_pt");
				
				return UtilTime.GetCurePtMaxDelta(maxBp, currentBp, seconds, lastUpdateBpDt);
			}
		}
		#endregion
	}
}
