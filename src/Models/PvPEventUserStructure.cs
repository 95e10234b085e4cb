using UnityEngine;
using System;
using System.Collections.Generic;

namespace Models
{
	/// <summary>
	/// PvPのユーザー情報を管理する
	/// </summary>
	public class PvPEventUserStructure:BaseStructure
	{
		public PvPEventUserStructure()
		{
		}

		/// <summary>
		/// イベントポイント
		/// </summary>
		/// <value>The event pt.</value>
		public int EventPt{ get; set;}

		/// <summary>
		/// ユーザーのランク
		/// </summary>
		/// <value>The rank key.</value>
		public string RankKey{ get; set;}

		/// <summary>
		/// 通算の勝利回数
		/// </summary>
		/// <value>The total win count.</value>
		public int TotalWinCount{ get; set;}

		/// <summary>
		/// 通算の敗北回数
		/// </summary>
		/// <value>The total lose count.</value>
		public int TotalLoseCount{ get; set;}

		/// <summary>
		/// 連勝数
		/// </summary>
		/// <value>The current win count.</value>
		public int CurrentWinCount{ get; set;}

		/// <summary>
		/// 対戦数
		/// </summary>
		/// <value>The total battle count.</value>
		public int TotalBattleCount{ get; set;}

		/// <summary>
		/// 過去最高連勝数
		/// </summary>
		/// <value>The max win count.</value>
		public int MaxWinCount{ get; set;}

		/// <summary>
		/// ダメージボーナスのチャンスかどうか
		/// </summary>
		/// <value><c>true</c> if this instance is damage bonus chance; otherwise, <c>false</c>.</value>
		public bool IsDamageBonusChance{ get; set;}

		/// <summary>
		/// ダメージ係数
		/// </summary>
		/// <value>The damage factor.</value>
		public double DamageFactor{ get; set;}

		/// <summary>
		/// 相手を見つけた時点での連勝数を保持する
		/// </summary>
		/// <value>The matching win count.</value>
		public int MatchingWinCount{get;set;}

		/// <summary>
		/// 現在進行中の対戦データ
		/// </summary>
		/// <value>The current battle data.</value>
		public PvPEventBattleLogStructure CurrentBattleData{get;set;}

		/// <summary>
		/// 現在進行中のイベントで何ポイント獲得したか
		/// </summary>
		/// <value>The reward event pt.</value>
		public int RewardEventPt{get;set;}

		/// <summary>
		/// 次の報酬までのイベントポイント
		/// </summary>
		/// <value>The next reward event pt.</value>
		public int NextRewardEventPt{get;set;}

		/// <summary>
		/// 次のミッション
		/// </summary>
		public MissionStructure NextMission { get; set; }

		/// <summary>
		/// Pvp試合中に勝利した時に保存しているログ(簡易報酬画面換算用)
		/// </summary>
		public List<PvPEventBattleLogStructure> CurrentWinBattleLogs { get; set; }

		/// <summary>
		/// Pvp試合中に勝利した試合が保存している一撃解放の情報
		/// </summary>
		public List<PvPBattleOperationSettingStructure> BattleOperationDatas { get; set; }

		/// <summary>
		/// 現在の攻撃ポイント
		/// </summary>
		public int AttackPt { get; set; }

		/// <summary>
		/// 称号
		/// </summary>
		public string Grade { get; set; }

		/// <summary>
		/// 		最終攻撃ポイント更新日時((int,int,int,int,int,int,int))
		/// </summary>
		public string LastAttackPtUpdateTime { get; set;}

		/// <summary>
		/// 		今週の献上ポイント
		/// </summary>
		public int WeeklyEventPt { get; set;}

		/// <summary>
		/// 現在の攻撃ポイントを取得する。
		/// </summary>
		/// <returns>The current attack pt.</returns>
		public int GetCurrentAttackPt()
		{
			// With no update time, the stored value is returned with no recovery added.
			if(string.IsNullOrEmpty(this.LastAttackPtUpdateTime)) {
				return this.AttackPt;
			}

			DateTime lastUpdateTime = GetLastAttackPtUpdateTime();
			// The interval in seconds comes from the current user's PvP status and must be
			// positive for the loop below to advance.
			TimeSpan interval = new TimeSpan(0, 0, Utility.Singleton<Utility.G>.Instance.User.St.PvP.AttackPtRecoveryInterval);
			DateTime nextUpdate = lastUpdateTime + interval;
			int added = 0;

			// Counts whole intervals that have passed strictly, with no cap at MaxAttackPt. For
			// example, a last update at 10:00 with a 300s interval and now 10:12 adds 2.
			while(nextUpdate < DateTime.Now) {
				++added;
				nextUpdate += interval;
			}
			return this.AttackPt + added;
		}

		/// <summary>
		/// Lasts the attack pt update time.
		/// </summary>
		/// <returns>The attack pt update time.</returns>
		public DateTime GetLastAttackPtUpdateTime()
		{
			if(string.IsNullOrEmpty(this.LastAttackPtUpdateTime)) {
				return DateTime.Now;
			}

			// Expects seven comma-separated integers, passed in order to the DateTime constructor.
			// Fewer than seven throws, and a field that fails to parse is logged and used as 0.
			string[] lastTime = LastAttackPtUpdateTime.Split(',');
			int[] times = new int[lastTime.Length];
			for (int i = 0; i < lastTime.Length; ++i) {
				if(!int.TryParse(lastTime[i], out times[i])) {
					Debug.LogError( string.Format ("GetLastAttackPtUpdateTime Parse Failured: {0}", LastAttackPtUpdateTime));
				}
			}

			// The seventh value is divided by 1000 before it is used as milliseconds, so 250000
			// becomes 250.
			return new DateTime( times[0], times[1], times[2], times[3], times[4], times[5], times[6] / 1000 );
		}

		/// <summary>
		/// PVPユーザーのランクデータ
		/// </summary>
		public UserRankStructure Rank{ get{ return UserRankStructure.Get(RankKey);}}


	}
}
