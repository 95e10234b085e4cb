/*
 * Describes one stage attempt and derives a request key from it. The constructor creates every
 * list and map empty, so GenerateRequestKey can read them without null checks. Callers fill in the
 * fields and then call GenerateRequestKey, which hashes a pipe-joined digest of selected fields
 * into RequestKey. QuestStart and RaidBossBattleStart use this class as their log type, and
 * PvPStageLogStructure extends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Models
{
    public class QuestStageLogStructure : ApiLogBase
    {
        /// <summary>
        /// Lists are created here because GenerateRequestKey calls ToArray, Select and Keys on
        /// them. If a list is later replaced with null, that call throws.
        /// </summary>
        public QuestStageLogStructure()
            : base()
        {
            CardIds = new List<string>();
            CardLevels = new List<int>();
            NewCardIds = new List<string>();
            ItemIds = new List<string>();
            ItemUseLog = new Dictionary<string, int>();
            SecretBoxIndexes = new List<int>();
            UserQuestHistory = new Dictionary<string, int>();
            BlockedRate = 0d;
        }

        //挑戦クエストキー
        public string QuestKey { get; set; }
        //協力者
        public string HelpUserKey { get; set; }
        //協力者ユーザー情報
        public CachedUserStructure HelperUser { get; set; }
        //協力者はフレンドかどうか
        public bool HelperIsFriend { get; set; }
        //選択デッキキー  デバッグ用
        public string SelectDeckKey { get; set; }
        //最終通過ステージインデックス
        public int StageIndex { get; set; }
        //初回クリア報酬を出すかフラグ
        public bool IsFirstTime { get; set; }
        //クリア判定
        public bool StageClear { get; set; }
        //獲得コイン
        public int Gold { get; set; }
        //獲得カードマスタID
        public List<string> CardIds { get; set; }
        //獲得カードレベル
        public List<int> CardLevels { get; set; }
        //新規獲得カードID
        public List<string> NewCardIds { get; set; }
        //獲得アイテムID
        public List<string> ItemIds { get; set; }
        //アイテム使用回数
        public Dictionary<string, int> ItemUseLog { get; set; }
        //宝箱開封
        public List<int> SecretBoxIndexes { get; set; }
        //コイン使用有無
        public int UseCoinCount { get; set; }
        //封鎖度
        public double BlockedRate { get; set; }
        //全員生存有無
        public bool IsAllOwnAlive { get; set; }
        //リーダースキルの終盤出現有無
        public bool IsLeaderSkillFinish { get; set; }
        //ユーザーのクエスト進捗履歴
        public Dictionary<string, int> UserQuestHistory { get; set; }
        //リトライ試行回数
        public int RetryCount { get; set; }
        //討伐クエストキー
        public string RaidBbKey { get; set; }
        //使用したAPT
        public int UseAttackPt { get; set; }
        //与えたダメージ
        public int RaidBbDamage { get; set; }
        //リザルト処理実行済みフラグ
        public bool Processed { get; set; }
        //討伐クエスト：初回クリアフラグ
        public bool IsRaidFirstClear { get; set; }

        //アクセスキー
        public string Accesskey { get; set; }

        //リクエストキー
        public string RequestKey { get; set; }

        /// <summary>
        /// Builds one text from a fixed set of fields in a fixed order: Accesskey, StageClear as 1
        /// or 0, the ItemUseLog key count, Gold, CardIds, CardLevels, ItemIds and SecretBoxIndexes.
        /// Then come BlockedRate, the two flags and the three raid fields. It stores the uppercase
        /// hex MD5 of that text in RequestKey. Fields left out, such as NewCardIds,
        /// UserQuestHistory, RetryCount or HelpUserKey, never affect the key. Reordering or
        /// reformatting any part changes the key for the same data.
        /// </summary>
        public void GenerateRequestKey()
        {
            // A null Accesskey or RaidBbKey adds nothing to the text, because string concatenation
            // treats null as empty.
            string sourece = this.Accesskey;
            sourece += "|" + (this.StageClear ? "1" : "0");
            // Only the number of distinct used items counts, not how often each was used. For
            // example, {a: 3} and {b: 1} both contribute 1.
            sourece += "|" + this.ItemUseLog.Keys.Count.ToString();
            sourece += "|" + this.Gold.ToString();
            sourece += "|" + string.Join("", this.CardIds.ToArray());
            // Elements are joined in list order with no separator, so CardLevels [3, 12] becomes
            // 312.
            sourece += "|" + string.Join("", this.CardLevels.Select(x => x.ToString()).ToArray());
            sourece += "|" + string.Join("", this.ItemIds.ToArray());
            sourece += "|" + string.Join("", this.SecretBoxIndexes.Select(x => x.ToString()).ToArray());
            // BlockedRate is multiplied by 100 as a double and truncated toward zero. For example,
            // 0.257 gives 25 and 0.999 gives 99.
            sourece += "|" + ((int)(this.BlockedRate * 100.0f)).ToString();
            sourece += "|" + (this.IsAllOwnAlive ? "1" : "0");
            sourece += "|" + (this.IsLeaderSkillFinish ? "1" : "0");
            sourece += "|" + this.RaidBbKey;
            sourece += "|" + this.UseAttackPt.ToString();
            sourece += "|" + this.RaidBbDamage.ToString();

			byte[] data = System.Text.Encoding.UTF8.GetBytes(sourece);
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] md5data = md5.ComputeHash(data);
            // BitConverter.ToString gives dash-separated uppercase byte pairs such as AB-CD.
            // Removing the dashes leaves 32 hex characters for the 16-byte hash.
            string access_key = System.BitConverter.ToString(md5data).Replace("-", string.Empty);
            this.RequestKey = access_key;
        }
    }
}
