/*
 * Defines the first data set, made of quests, stages, enemies, enemy cards, enemy skills and
 * battle rewards, together with its server class and singleton model. After a download,
 * PostDownloadProcess sorts St's lists by id and, only if any order changed, replaces the caller's
 * json with the sorted form. CheckOrder tests only the quest list for ascending id order.
 * ReviewIdentity compares a fresh deserialization of a json string against the record each type's
 * Get returns for the same id, logging an error for each mismatch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Models
{
    public class MelleTorataFirstRootStructure : LogBase
    {
        /// <summary>
        /// クエスト
        /// </summary>
        public List<QuestStructure> Quests { get; set; }

        /// <summary>
        /// ステージ
        /// </summary>
        public List<StageStructure> Stages { get; set; }

        /// <summary>
        /// 敵
        /// </summary>
        public List<EnemyStructure> Enemies { get; set; }

        /// <summary>
        /// 敵カード
        /// </summary>
        public List<EnemyCardStructure> EnemyCards { get; set; }

        /// <summary>
        /// 敵カードスキル
        /// </summary>
        public List<EnemyCardSkillStructure> EnemySkills { get; set; }

        /// <summary>
        /// 報酬
        /// </summary>
        public List<QuestBattleRewardStructure> QuestBattleRewards { get; set; }

        /// <summary>
        /// 全シートの内容をソートします(IDの値が小さい順に並び変わる)
        /// </summary>
        /// <returns>ソートした結果リストに差分があったらtrue、なかったらfalse</returns>
        public bool SortAllLists()
        {
            // With bool operands, |= always evaluates its right side, so every list is sorted even
            // after an earlier one reports a change; r ends true if any single Sort call reported
            // one.
            bool r = false;
            r |= BaseStructure.Sort(Quests);
            r |= BaseStructure.Sort(Stages);
            r |= BaseStructure.Sort(Enemies);
            r |= BaseStructure.Sort(EnemyCards);
            r |= BaseStructure.Sort(EnemySkills);
            r |= BaseStructure.Sort(QuestBattleRewards);
            return r;
        }

        /// <summary>
        /// クエスト一覧がIDの順番に並んでいるか
        /// </summary>
        public bool CheckOrder()
        {
            // IDの比較オブジェクトを使用する
            var idComp = new BaseStructure.IdComparer<QuestStructure>();

            // 順番が逆の（前方文字列より後の方が辞書順が前）場合
            for (int i = 1; i < Quests.Count; ++i)
            {
                // A positive comparison means the earlier quest orders after the later one, which
                // returns false at once. Equal neighbours pass, and a list of zero or one quest
                // returns true without any comparison.
                if (idComp.Compare(Quests[i - 1], Quests[i]) > 0)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class ServerForDataFirst : ServerForJson
    {
        protected override void Init()
        {
            Url = Urls.GET_ALL_DATA;
        }
    }

    public class MelleTorataFirst : ModelsBaseWithServerForJson<MelleTorataFirstRootStructure, ServerForDataFirst>
    {
        #region singleton asable

        /// <summary>
        /// Set once by GetInstance and never cleared by this class.
        /// </summary>
        static MelleTorataFirst instance;
        public MelleTorataFirst() { }
        public static MelleTorataFirst GetInstance()
        {
            if (instance == null)
            {
                instance = new MelleTorataFirst();
            }
            return instance;
        }
        #endregion

        /// <summary>
        /// 見立て機能
        /// </summary>
        /// <param name="json">Serverから取得したjson</param>
        private void ReviewIdentity(string json)
        {
            // Deserializing yields a separate object graph, so each parsed record can be compared
            // against what the type's Get returns for the same id.
            var x = LitJson.JsonMapper.ToObject<MelleTorataFirstRootStructure>(json);

            foreach (var data in x.Quests)
            {
                var melleTorata = QuestStructure.Get(data.Id);
                // An error is logged both when Get hands back the very same object, where a value
                // comparison proves nothing, and when LocalDataValidator.Check reports a
                // difference. The log carries only the type name, not the id.
                if (ReferenceEquals(data, melleTorata) || false == Util.LocalDataValidator.Check(data, melleTorata))
                {
                    UnityEngine.Debug.LogError(typeof(QuestStructure).Name);
                }
            }
            foreach (var data in x.Stages)
            {
                var melleTorata = StageStructure.Get(data.Id);
                if (ReferenceEquals(data, melleTorata) || false == Util.LocalDataValidator.Check(data, melleTorata))
                {
                    UnityEngine.Debug.LogError(typeof(StageStructure).Name);
                }
            }
            foreach (var data in x.Enemies)
            {
                var melleTorata = EnemyStructure.Get(data.Id);
                if (ReferenceEquals(data, melleTorata) || false == Util.LocalDataValidator.Check(data, melleTorata))
                {
                    UnityEngine.Debug.LogError(typeof(EnemyStructure).Name);
                }
            }
            foreach (var data in x.EnemyCards)
            {
                var melleTorata = EnemyCardStructure.Get(data.Id);
                if (ReferenceEquals(data, melleTorata) || false == Util.LocalDataValidator.Check(data, melleTorata))
                {
                    UnityEngine.Debug.LogError(typeof(EnemyCardStructure).Name);
                }
            }
            foreach (var data in x.EnemySkills)
            {
                var melleTorata = EnemyCardSkillStructure.Get(data.Id);
                if (ReferenceEquals(data, melleTorata) || false == Util.LocalDataValidator.Check(data, melleTorata))
                {
                    UnityEngine.Debug.LogError(typeof(EnemyCardSkillStructure).Name);
                }
            }
            foreach (var data in x.QuestBattleRewards)
            {
                var melleTorata = QuestBattleRewardStructure.Get(data.Id);
                if (ReferenceEquals(data, melleTorata) || false == Util.LocalDataValidator.Check(data, melleTorata))
                {
                    UnityEngine.Debug.LogError(typeof(QuestBattleRewardStructure).Name);
                }
            }
        }

        public override void PostDownloadProcess(ref string json)
        {
            // 取得されたデータが必ずソートされている保証ができないので
            // 不正があればローカルで並び変える
            // 更新処理が走ったのであればJsonを更新して出力しなければならない
            var isSorted = St.SortAllLists();
            // When no list moved, json is left exactly as downloaded and no re-serialization takes
            // place.
            if (isSorted)
            {
                json = St.ToJson();
            }
        }
    }
}
