using System;
using System.Collections.Generic;
using Models.Util;

namespace  Models
{
	/// <summary>
	/// PvPの全体的なステータスを管理する
	/// </summary>
	public class PvPStatusStructure:BaseStructure
	{
		public PvPStatusStructure()
		{
		}

		/// <summary>
		/// 開催期間のタイマ設定
		/// </summary>
		/// <value>The timer key.</value>
		public string TimerKey{get;set;}

		/// <summary>
		/// イベント名
		/// </summary>
		/// <value>The name of the event.</value>
		public string EventName{get;set;}

		/// <summary>
		/// PvPの説明文
		/// </summary>
		/// <value>The description.</value>
		public string EventDesc{get;set;}

		/// <summary>
		/// イベントのユーザー情報
		/// </summary>
		/// <value>The event user.</value>
		public PvPEventUserStructure EventUser{get;set;}

		/// <summary>
		/// 進行中のクエストのキー
		/// </summary>
		/// <value>The quest key.</value>
		public string QuestKey{get;set;}

		/// <summary>
		/// イベント開催中のミッション一覧
		/// </summary>
		/// <value>The mission list.</value>
		public List<MissionStructure> MissionList{get;set;}

		/// <summary>
		/// マッチングしたミッションのキーを保存しておく
		/// </summary>
		/// <value>The matching achieve mission keys.</value>
		public List<string> MatchingAchieveMissionKeys { get; set; }

		/// <summary>
		/// マッチングしているすべてのミッションを返す
		/// </summary>
		/// <value>The matchin achieve missions.</value>
		public List<MissionStructure> MatchinAchieveMissions { get {
				// Requires MatchingAchieveMissionKeys to be non-null. Keys with no PvP mission are
				// skipped.
				List<MissionStructure> ret = new List<MissionStructure>();
				for(int i = 0, max = MatchingAchieveMissionKeys.Count; i < max; i++) {
					string missionKey = MatchingAchieveMissionKeys[i];
					MissionStructure mission = PvPMissionStructure.Get(missionKey);
					if(mission == null) {
						continue;
					}
					ret.Add(mission);
				}
				return ret;
		}}

		/// <summary>
		/// 対戦相手のキャッシュデータ
		/// </summary>
		/// <value>The opponents.</value>
		public List<PvPCacheDataOpponentStructure> Opponents{get;set;}

		/// <summary>
		/// 現在進行中のバトルログ
		/// </summary>
		/// <value>The pv p current battle log.</value>
		public PvPStageLogStructure PvPCurrentBattleLog{get;set;}


		/// <summary>
		/// 通知メッセージを表示するか
		/// </summary>
		/// <value><c>true</c> if is notification message; otherwise, <c>false</c>.</value>
		public bool IsNotificationMessage { get; set; }

		/// <summary>
		/// BP回復アイテムのID
		/// </summary>
		/// <value>The bp cure item identifier.</value>
		public string BpCureItemId{ get; set;}

		/// <summary>
		/// BP回復アイテム
		/// </summary>
		/// <value>The bp cure item.</value>
		public ItemStructure BpCureItem{ get{ return ItemStructure.Get (BpCureItemId); }}

		/// <summary>
		/// 攻撃ポイントの名称
		/// </summary>
		/// <value>The attack pt name.</value>
		public string AttackPtName{ get; set;}

		/// <summary>
		/// 引数keyの更新日時を取得する
		/// </summary>
		/// <returns>The update datetime.</returns>
		/// <param name="key">Key.</param>
		public DateTime GetUpdateDatetime(string key)
		{
			// A missing key returns the current local time.
			if(!UpdateDatetime.ContainsKey(key)) {
				return DateTime.Now;
			}
			return UpdateDatetime[key].GetDateTime();
		}

		/// <summary>
		/// 引数nowが現在開催中かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance check in time the specified now; otherwise, <c>false</c>.</returns>
		/// <param name="now">Now.</param>
		public bool CheckInTime(DateTime now)
		{
			TimerSettingStructure timeSpan = TimerSettingStructure.Get(this.TimerKey);
			// Without a matching timer setting, the event counts as not running.
			if(timeSpan == null) {
				return false;
			}

			return timeSpan.CheckInTime(now);
		}

		/// <summary>
		/// 現在開催中のイベントかどうか
		/// </summary>
		/// <value><c>true</c> if this instance is event time; otherwise, <c>false</c>.</value>
		public bool IsEventTime{ get{ return this.CheckInTime(DateTime.Now);}}


		/// <summary>
		/// ダメージ補正
		/// </summary>
		/// <value>The damage correction ratio.</value>
		public double DamageCorrectionRatio{ get; set;}


		/// <summary>
		/// ダメージ上限
		/// </summary>
		/// <value>The damage upper bound.</value>
		public int DamageUpperBound{ get; set; }

		/// <summary>
		/// PvPの制限情報
		/// </summary>
		/// <value>The p vp restrictions.</value>
		public List<PvPRestrictionStructure> PvPRestriction { get; set; }

		/// <summary>
		/// Pvpデータの更新情報
		/// </summary>
		/// <value>Pvpデータの更新情報</value>
		public Dictionary<string, UtilTime> UpdateDatetime { get; set; }

		/// <summary>
		/// 看板画像のアセットバンドル情報
		/// </summary>
		/// <value>看板画像のアセットバンドル情報</value>
		public string SignboardAssetbundleKey { get; set; }

		/// <summary>
		/// 最大の攻撃ポイント
		/// </summary>
		/// <value>最大の攻撃ポイント</value>
		public int MaxAttackPt { get; set; }

		/// <summary>
		/// 攻撃ポイントの回復インターバル秒
		/// </summary>
		/// <value>攻撃ポイントの回復インターバル秒</value>
		public int AttackPtRecoveryInterval { get; set; }
	}
}
