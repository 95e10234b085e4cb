/*
 * Result log type for PvPEnd that matches QuestResultLogStructure field for field, with three
 * differences. StageLog is a PvPStageLogStructure, RetrievedCoin is absent, and achieved mission
 * keys, a rank-up key and reward event points are added. No constructor or initializer creates its
 * lists or maps, so they stay null until something assigns them.
 */
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// StageLog's type extends QuestStageLogStructure, so it carries the opponent fields on top of
    /// every quest stage field.
    /// </summary>
    public class PvPQuestResultLogStructure : ApiLogBase
    {
        //クエスト実行ログ
        public PvPStageLogStructure StageLog { get; set; }
        //クリア判定
        public bool StageClear { get; set; }
        //ユーザーの更新後の経験値
        public int UpdateUserKeiken { get; set; }
        //更新後のユーザーレベル
        public int UpdateUserLevel { get; set; }
        /// <summary>
        /// Nested map with string keys at both levels and int values. It has the same shape as
        /// UpdateUcardData in QuestResultLogStructure and RaidBossBattleGetRewardLogStructure.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> UpdateUcardData { get; set; }
        //獲得ゴールド数
        public int Gold { get; set; }
        //獲得カードマスタID
        public List<string> CardIds { get; set; }
        //獲得カードID
        public List<string> UcardIds { get; set; }
        //新規獲得カードID
        public List<string> NewUcardIds { get; set; }
        //獲得アイテムID
        public List<string> ItemIds { get; set; }
        //新規解放クエスト
        public List<string> NewQuestkeys { get; set; }
        //クエスト最終クリアフラグ
        public bool ClearQuest { get; set; }
        //開封した宝箱のインデックス
        public List<int> OpenedSecretBoxIndexes { get; set; }
        //ワールド状況
        public WorldStatusStructure OldWorldStatus { get; set; }
        //封鎖度ミッション達成フラグ
        public bool ClearBlockedRateMission { get; set; }
        //全員生存ミッション達成フラグ
        public bool ClearAllAliveMission { get; set; }
        //リーダースキルの終盤出現ミッション達成フラグ
        public bool ClearFinishLskillMission { get; set; }
        //獲得カードログ
        public GachaLogStructure CardGetLog { get; set; }
        //討伐クエストキー
        public string RaidBbKey { get; set; }
        //与えたダメージ
        public int RaidBbDamage { get; set; }
        //討伐クエスト
        public RaidBossBattleStructure RaidBb { get; set; }
        //達成ミッションキー
        public List<string> AchievedMissionKeys { get; set; }
        //称号マスタID
        public string AchieveRankupKey { get; set; }
        //報酬イベントポイント
        public int RewardEventPt { get; set; }
    }
}
