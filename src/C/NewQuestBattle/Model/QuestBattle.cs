/*
 * Holds the state of one quest battle in a single shared instance. That state covers both sides'
 * unit lists, the stage and current enemy group, gathered rewards, the leader skill gauge and the
 * remembered enemy target position. InitData needs quest, stageIndex and udeck assigned first. It
 * resets the counters, builds the own units from the deck plus a helper slot, builds the first
 * enemy group, and then applies both sides' card abilities. During play, callers move on with
 * SetNextEnemy and UpdateTurn, pick attackers and targets through the Get* selectors, and run
 * skills and items that return ActionLog entries. Reward rolls are then made from those logs.
 * GetLog or GetPvPLog finally copies the gathered fields into a stage log.
 */
namespace C.NewQuestBattle.Model
{
    using Models;
    using System;
    using System.Collections.Generic;
    using Utility;
    using Utility.Interfaces;

    /// <summary>
    /// クエストバトルの状態データ
    /// </summary>
    public class QuestBattle
    {
        /// <summary>
        /// Public and static, so it can be read or replaced directly; GetInstance creates it lazily
        /// and ClearInstance drops it, so the next GetInstance builds a new object with every field
        /// back at its initializer value (for example currentTurn 1, targetEnemyPosition -1).
        /// </summary>
        public static QuestBattle Instance;

        /// <summary>
        /// たまに対象敵キャラのポジションが（まれに、けど確実にバグで）不正の値になる事があったので、そのときのためのデフォルトキャラクター
        /// </summary>
        public int targetEnemyPosition = -1;

        /// <summary>
        /// Only non-null deck slots become entries here, so a unit's list index and its
        /// deckPosition differ whenever an earlier slot was empty; lookups by slot must compare
        /// deckPosition instead of indexing this list.
        /// </summary>
        public List<UnitStatus> OwnUnitStatuses;    // 自カード
        /// <summary>
        /// Replaced by a new list every time an enemy group is loaded, so references to the
        /// previous group's units held elsewhere stop being part of the battle.
        /// </summary>
        public List<UnitStatus> EnemyUnitStatuses;  // 敵カード

        // バトル中に入手されたリソースを格納する
        public int gatheredGold;
        /// <summary>
        /// gatheredCardIds and gatheredCardLevels are parallel lists: UpdateGatheredCard appends to
        /// both in the same call, so entry n of each describes the same card and both go into the
        /// log side by side.
        /// </summary>
        public List<string> gatheredCardIds;
        public List<int> gatheredCardLevels;
        /// <summary>
        /// Holds one id per item picked up, not one per kind: gathering three of the same item
        /// through UpdateGatheredItem appends its id three times.
        /// </summary>
        public List<string> gatheredItemIds;
        /// <summary>
        /// GetSecretBox refuses any box index already stored here, so each index can come out of it
        /// at most once per battle while the list is kept up to date.
        /// </summary>
        public List<int> secretBoxIndexes;

        /// <summary>
        /// 敵ターゲットのアイコンを表示するか.
        /// </summary>
        public bool showTargetEnemyIcon;

        public int sparkTextCount;  // スパークしたさいの俺達のSPARK発音の回数

        public delegate void ToggleAutoBattleHandler(bool isAutoBattle);
        /// <summary>
        /// Raised by ToggleAutoBattle with the new value after the flag is flipped; it is only
        /// invoked when at least one handler is attached.
        /// </summary>
        public event ToggleAutoBattleHandler toggleAutoBattleHandler;

        // リーダースキル関連
        public int maxLeaderSkillGauge = 100;   // リーダースキル最大溜められる数値(書き換えの可能性もある)
        /// <summary>
        /// UpdateLeaderSkillGauge keeps this between 0 and maxLeaderSkillGauge, and
        /// CanUseLeaderSkill requires it to have reached that maximum; InitBattleStatus sets it
        /// directly instead of going through the clamp.
        /// </summary>
        public int leaderSkillGauge;            // リーダースキルタンク
        public int maxBlockComboCount = 99;     // 1戦の攻撃を消した数の上限
        public int currentBlockComboCount;      // 現在の攻撃を消したコンボ数
        /// <summary>
        /// Compared against each own unit's deckPosition in GetHaveLeaderSkillUnits to find the
        /// helper's card. SetInitialOwn appends the helper after the deck's cards, so its slot
        /// equals the deck card count; with five deck cards that is 5, which matches this default.
        /// </summary>
        public int friendDeckPosition = 5;      // 援軍のデッキポジション(0-5) :
        public bool isLeaderSkillChargeFinish;  // リーダースキルを発動したかどうか(処理にのみ使用

        public delegate void UpdateLeaderSkillGaugeHandler(int update);
        /// <summary>
        /// Raised with the requested change, not the clamped one, so a listener can receive an
        /// update larger than the amount the gauge actually moved.
        /// </summary>
        public event UpdateLeaderSkillGaugeHandler updateLeaderSkillGaugeHandler;

        /// <summary>
        /// Indexes currentStage.Enemies. It is reset to 0 by InitBattleStatus and advanced only by
        /// SetNextEnemy, which will not step past the last group.
        /// </summary>
        public int currentEnemyIndex = 0;   // 現在の敵グループ
        /// <summary>
        /// Starts at 1 and is passed to every unit's ProcessUpdateTurn before UpdateTurn increments
        /// it; GetRaidTurnLimit derives the remaining raid turns from it.
        /// </summary>
        public int currentTurn = 1;         // 現在のターン数

        public bool isCleared;      // 勝利フラグ
        public bool isFirstTime;    // 初攻略フラグ
        public bool isAutoBattle;
        public bool isTurnSkip;
        public bool isGatheringTreasureBoxObject;
        /// <summary>
        /// Reset to 0 by InitBattleStatus and reported as UseCoinCount by both log builders.
        /// </summary>
        public int cureCount;           // 死なないための回復の数
        public bool isShowHelpImage;    // ヘルプ画像を表示したかどうか
        /// <summary>
        /// SetLastAction always assigns this field and LastActionLeaderSkill together, so recording
        /// a normal skill clears any leader skill; GetIsLeaderSkillFinish only looks at
        /// LastActionLeaderSkill.
        /// </summary>
        public CardSkillStructure LastActionSkill;
        public LeaderCardSkillStructure LastActionLeaderSkill;

        /// <summary>
        /// Private, so outside code can only obtain an instance through GetInstance.
        /// </summary>
        private QuestBattle()
        {
        }

        public static QuestBattle GetInstance()
        {
            // The null check and the assignment are separate steps with no locking, so lazy
            // creation relies on all callers reaching this from one thread.
            if (null == Instance)
            {
                Instance = new QuestBattle();
            }
            return Instance;
        }
        /// <summary>
        /// After this, the next GetInstance call starts from initializer defaults, and any old
        /// reference still held elsewhere keeps its previous state.
        /// </summary>
        public static void ClearInstance()
        {
            Instance = null;
        }

        /// <summary>
        /// Copied from quest.BattleCondition by every InitBattleStatus call while quest is set; the
        /// drop rates in GetAttackReward and the gauge math in GetUpdateLeaderSkillGaugeValue read
        /// it.
        /// </summary>
        public BattleConditionStructure battleCond { get; set; }
        public UserStructure user { get; set; }
        public UserBattleDeckStructure udeck { get; set; }
        public UserItemDeckStructure uideck { get; set; }
        public CachedUserStructure helper { get; set; }
        public QuestStructure quest { get; set; }
        /// <summary>
        /// Selects the quest.Stages entry that currentStage returns; a value outside that list
        /// makes every stage-based lookup throw.
        /// </summary>
        public int stageIndex { get; set; }

        /// <summary>
        /// Maps an item id to how many times UseItem ran with it; a new dictionary is created by
        /// InitBattleStatus, and GetUsedItemNum reads 0 for ids not yet present.
        /// </summary>
        public Dictionary<string, int> itemUseLog { get; set; }
        public Dictionary<string, int> userQuestHistory { get; set; }
        /// <summary>
        /// Re-read from quest.Stages on every access, so changing stageIndex switches the stage at
        /// once for CurrentEnemy, IsLastEnemy and the reward lookups.
        /// </summary>
        public StageStructure currentStage
        {
            get
            {
                return this.quest.Stages[stageIndex];
            }
        }

        /// <summary>
        /// 現在のバトルで獲得できる宝箱の種類のインデックス(0-3)を取得する
        /// </summary>
        /// <returns></returns>
        public List<int> getCurrentEnemyRewardIndexes()
        {
            List<int> rewardIndexArray = new List<int>();
            // Only the "random" stage choice type has secret boxes; for any other type, or when
            // SecretBoxAppearRateType is null, the result is empty. Each of the four box indexes
            // 0-3 asks the rate type which enemy group it appears in, given the stage's group
            // count, and the index is kept when that group is currentEnemyIndex. If box 2 maps to
            // group 1 and the battle is on group 1, the result contains 2.
            if (this.quest.StageChoiceType == "random")
            {
                StageStructure thisStage = this.currentStage;
                for (int i = 0; i < 4; i++)
                {
                    SecretBoxAppearRateTypeStructure appearRateType = this.quest.SecretBoxAppearRateType;
                    if (appearRateType != null)
                    {
                        // The group count of the current stage goes into the lookup, so the same
                        // box index can land on a different group in stages with a different
                        // number of groups.
                        int appearEnemyIndex = appearRateType.GetAppearEnemyIndex(i, thisStage.Enemies.Count);
                        if (appearEnemyIndex == this.currentEnemyIndex)
                        {
                            rewardIndexArray.Add(i);
                        }
                    }
                }
            }
            return rewardIndexArray;
        }

        public bool IsLastEnemy
        {
            get
            {
                // Compares a one-based position with the group count: with three groups, index 2
                // gives 3 >= 3 and is the last, while index 1 gives 2 >= 3 and is not. A stage
                // with no groups also counts as last.
                return (this.currentEnemyIndex + 1 >= this.currentStage.Enemies.Count);
            }
        }

        public EnemyStructure CurrentEnemy
        {
            get
            {
                // Throws when currentEnemyIndex is outside the current stage's group list, so it
                // must stay in step with stageIndex.
                return this.currentStage.Enemies[this.currentEnemyIndex];
            }
        }

        /// <summary>
        /// 最初の敵カードをセットする。
        /// </summary>
        public void SetInitialEnemy()
        {
            // Builds the unit list for whichever group currentEnemyIndex points at. In practice
            // that is group 0, because InitData calls InitBattleStatus first.
            var enemyCards = CurrentEnemy.EnemyCards;

            // ModelsUnitInterface型に変換
            var modelsUnits = new List<ModelsUnitInterface>();

            // Null slots are carried over as nulls rather than dropped, because AddEnemyUnits uses
            // each card's position in this list as its deckPosition; dropping them would shift
            // every later card to a wrong slot.
            for (int i = 0; i < enemyCards.Count; i++)
            {
                if (enemyCards[i] == null)
                {
                    modelsUnits.Add(null);
                }
                else
                {
                    modelsUnits.Add(enemyCards[i]);
                }
            }

            // The enemy list is replaced before adding, so no unit from an earlier group survives.
            this.InitEnemyUnits();
            this.AddEnemyUnits(modelsUnits);
        }

        /// <summary>
        /// 最初の自カードをセットする。
        /// </summary>
        public void SetInitialOwn()
        {
            // 現在構成されているカード
            var ucards = this.udeck.Ucards();
            // The helper always occupies the slot after the deck's cards; adding a null when there
            // is no helper keeps the slot count the same in both cases.
            if (this.helper != null)
            {
                ucards.Add(this.helper.LeaderUcard);
            }
            else
            {
                ucards.Add(null);
            }

            // ModelsUnitInterface型に変換
            var modelsUnits = new List<ModelsUnitInterface>();
            for (int i = 0; i < ucards.Count; i++)
            {
                if (ucards[i] == null)
                {
                    modelsUnits.Add(null);
                }
                else
                {
                    // QuestBattle上で使用する能力はSQのみがbuffableの上でAvailCardAbilitiesである
                    ucards[i].CardAbilities = ucards[i].GetAvailCardAbilities(user, udeck);
                    modelsUnits.Add(ucards[i]);
                }
            }

            // Own units are rebuilt from scratch, and AddOwnUnits assigns slot positions from this
            // list, so the helper's deckPosition is its index here.
            this.InitOwnUnits();
            this.AddOwnUnits(modelsUnits);
        }

        public void InitData()
        {
            // Order matters: the reset runs first so battleCond, the gauge and the target position
            // are in place, and abilities run only after both unit lists exist, because their
            // targets are looked up through a BattleOperationManager built on this battle.
            this.InitBattleStatus();

            this.SetInitialOwn();
            this.SetInitialEnemy();

            // 自分の能力の処理
            this.ProcessOwnCardAbilityEffects();

            // 敵の能力の処理
            this.ProcessEnemyCardAbilityEffects();
        }

        public void ProcessOwnCardAbilityEffects()
        {
            // Walks every own unit, each of its abilities and each action of those abilities.
            // Every action resolves its own target list, with an empty key treated as "self", and
            // is then applied to each target that passes CanProcess. The ActionLog values returned
            // by Process are not kept here.
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                ModelsUnitInterface card = OwnUnitStatuses[i].ucard;

                for (int j = 0; j < card.CardAbilities.Count; j++)
                {
                    List<BattleActionBase> actions = card.CardAbilities[j].GetActions();
                    for (int k = 0; k < actions.Count; k++)
                    {
                        // effectの処理はターゲット毎に実施
                        string targetSelectKey = actions[k].TargetSelectKey;
                        if (string.IsNullOrEmpty(targetSelectKey))
                        {
                            targetSelectKey = "self";
                        }
                        // A new manager is built for every action, with the acting unit as its
                        // source, so target keys such as "self" are resolved relative to that
                        // unit.
                        var btm = new BattleOperationManager(this, OwnUnitStatuses[i], null);
                        List<UnitStatus> targetStatuses = btm.GetTargetUnits(targetSelectKey);
                        for (int l = 0; l < targetStatuses.Count; l++)
                        {
                            // set_stateの場合はターゲット毎にアクションが違うため、targetを都度決定して
                            // setTargetする必要がある。
                            actions[k].SetTarget(targetStatuses[l]);

                            // CanProcess is checked per target after SetTarget, so one target that
                            // fails is skipped without stopping the action for the remaining
                            // targets.
                            if (actions[k].CanProcess(this, targetStatuses[l]))
                            {
                                // 対象キャラクター全員に作用するように調整
                                actions[k].Process(this, targetStatuses[l]);
                            }
                        }
                    }

                }
            }
        }

        public void ProcessEnemyCardAbilityEffects()
        {
            // pvpであれば対戦相手の情報取得
            PvPCacheDataOpponentStructure opponent = null;
            // Only PvP quests load the selected opponent; the "as" cast gives null when the stored
            // object is of another type, and with a null opponent every ability is processed
            // without the leader filter.
            if (this.quest.QuestType == "pvp")
            {
                opponent = Singleton<G>.Instance.Storage.Get("PvPSelectedOpponent") as PvPCacheDataOpponentStructure;
            }

            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                ModelsUnitInterface card = EnemyUnitStatuses[i].ucard;

                for (int j = 0; j < card.CardAbilities.Count; j++)
                {
                    // The ability is kept in a local so the PvP leader check and the later
                    // GetActions call refer to the same entry.
                    CardAbilityStructure cardAbility = card.CardAbilities[j];

                    // 対戦相手がリーダースキルの場合は、相手のリーダーのみにスキルが使用出来る
                    if (opponent != null)
                    {
                        // PvPの場合は能力のキャラがリーダーでないとスキルが使用できない
                        var enemyCard = card as EnemyCardStructure;
                        // In PvP, abilities marked as leader-only are skipped for any enemy unit
                        // that is not the opponent's leader card, before any of their actions are
                        // built.
                        if (!this.IsAvailableSkillForPvP(opponent, enemyCard, cardAbility))
                        {
                            continue;
                        }
                    }

                    // From here the loop matches the own-side version above, except that targets
                    // are resolved with the enemy unit as the source.
                    List<BattleActionBase> actions = card.CardAbilities[j].GetActions();
                    for (int k = 0; k < actions.Count; k++)
                    {
                        // effectの処理はターゲット毎に実施
                        string targetSelectKey = actions[k].TargetSelectKey;
                        if (string.IsNullOrEmpty(targetSelectKey))
                        {
                            targetSelectKey = "self";
                        }
                        var btm = new BattleOperationManager(this, EnemyUnitStatuses[i], null);
                        List<UnitStatus> targetStatuses = btm.GetTargetUnits(targetSelectKey);
                        for (int l = 0; l < targetStatuses.Count; l++)
                        {
                            // set_stateの場合はターゲット毎にアクションが違うため、targetを都度決定して
                            // setTargetする必要がある。
                            actions[k].SetTarget(targetStatuses[l]);

                            if (actions[k].CanProcess(this, targetStatuses[l]))
                            {
                                // 対象キャラクター全員に作用するように調整
                                actions[k].Process(this, targetStatuses[l]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PvPの場合は能力のキャラがリーダーでないとスキルが判定する
        /// </summary>
        /// <param name="opponent"></param>
        /// <param name="unit"></param>
        /// <param name="ability"></param>
        /// <returns></returns>
        private bool IsAvailableSkillForPvP(PvPCacheDataOpponentStructure opponent, EnemyCardStructure unit, CardAbilityStructure ability)
        {
            // リーダー判定
            // LeaderOnlyキーワードが付いていて、LeaderではないIDであればスキルに追加しない
            if (ability.ActionDatas.FindIndex(x => x.StateKey == "LeaderOnly") != -1 && opponent.LeaderUcard.Id != unit.Id)
            {
                // The ability is rejected only when at least one of its actions has StateKey
                // "LeaderOnly" and the unit's card Id differs from the opponent leader's card Id;
                // abilities without that key always pass.
                return false;
            }
            return true;
        }

		/// <summary>
		/// Every gathered collection and both logs are replaced with new instances rather than
		/// cleared, so a list handed out earlier, for example to a stage log, keeps the contents it
		/// had.
		/// </summary>
		public void InitBattleStatus()
        {
            this.gatheredGold = 0;  // 貯めたコインをリセット
            this.gatheredCardIds = new List<string>(); // 貯めたカードをリセット
            this.gatheredCardLevels = new List<int>(); // 貯めたカードのレベルをリセット
            this.gatheredItemIds = new List<string>(); // 貯めたアイテムをリセット
            this.secretBoxIndexes = new List<int>();   // 貯めたシークレットボックスをリセット
            this.itemUseLog = new Dictionary<string, int>();
            this.userQuestHistory = new Dictionary<string, int>();

            this.targetEnemyPosition = -1; // 敵の対象を初期化
            this.showTargetEnemyIcon = false;

            // リーダースキル
            if (this.IsRaidBb && this.UseAttackPt > 1)
            {
                // Bb2回目以降はりーダースキルをためておく 
                leaderSkillGauge = 100;
            }
            else
            {
                leaderSkillGauge = 0;
            }
            // The maximum is reset after the gauge is set, so a raid battle with UseAttackPt above
            // 1 starts at 100 of 100 and meets CanUseLeaderSkill's gauge condition from the first
            // turn; other battles start at 0.
            maxLeaderSkillGauge = 100;
            this.currentEnemyIndex = 0;
            this.currentTurn = 1;
            // Restores the default slot checked by GetHaveLeaderSkillUnits for the helper's card.
            this.friendDeckPosition = 5; //初期値(援軍キャラの排除用)初期化は間違い値を入れておく！
            this.currentBlockComboCount = 0;
            this.cureCount = 0;
            // With no quest assigned, the battleCond from any earlier battle stays in place.
            if (quest != null)
            {
                battleCond = quest.BattleCondition;
            }
        }

        // リーダータンクの更新
        public void UpdateLeaderSkillGauge(int update)
        {
            // The change is added first and the total clamped afterwards. For example, with a
            // gauge of 90 and a maximum of 100, an update of 25 gives 115, which is cut to 100. An
            // update of -120 from 90 gives -30, which is raised to 0.
            this.leaderSkillGauge += update;
            if (this.leaderSkillGauge < 0)
            {
                this.leaderSkillGauge = 0;
            }
            if (this.leaderSkillGauge > this.maxLeaderSkillGauge)
            {
                this.leaderSkillGauge = this.maxLeaderSkillGauge;
            }

            // リーダースキルゲージのエフェクト表示用ハンドラ
            if (this.updateLeaderSkillGaugeHandler != null)
            {
                // The handler receives the requested change, not the clamped total.
                this.updateLeaderSkillGaugeHandler(update);
            }
        }

        public void SetNextEnemy()
        {
            // On the last group, nothing changes and no abilities run; callers have to use
            // IsLastEnemy to tell whether the battle should end instead.
            if (this.IsLastEnemy)
            {
                return;
            }
            // The index is advanced before CurrentEnemy is read, so the conversion below uses the
            // new group's cards.
            this.currentEnemyIndex++;

            var enemyCards = CurrentEnemy.EnemyCards;

            // ModelsUnitInterface型に変換
            var modelsUnits = new List<ModelsUnitInterface>();

            for (int i = 0; i < enemyCards.Count; i++)
            {
                if (enemyCards[i] == null)
                {
                    modelsUnits.Add(null);
                }
                else
                {
                    modelsUnits.Add(enemyCards[i]);
                }
            }

            // Same slot-preserving build as SetInitialEnemy. Only enemy abilities run again, while
            // the effects the own abilities applied in InitData are left to the units.
            this.InitEnemyUnits();
            this.AddEnemyUnits(modelsUnits);

            // 敵の能力の処理
            this.ProcessEnemyCardAbilityEffects();
        }
        public void UpdateGatheredGold(int gold)
        {
            // Added without any cap or sign check, so a negative amount lowers the total.
            this.gatheredGold += gold;
        }

        public void UpdateGatheredItem(ItemStructure item, int itemNum)
        {
            // A count of zero or less adds nothing, and a count of 3 adds the item's id three
            // times.
            for (int i = 0; i < itemNum; i++)
            {
                gatheredItemIds.Add(item.Id);
            }
        }

        public void UpdateGatheredCard(UserCardStructure ucard)
        {
            // Adds the card's Id and its level at the same position in the two parallel lists.
            this.gatheredCardIds.Add(ucard.Card.Id);
            this.gatheredCardLevels.Add(ucard.Level);
        }

        public void InitOwnUnits()
        {
            this.OwnUnitStatuses = new List<UnitStatus>();
        }

        public void AddOwnUnits(List<ModelsUnitInterface> ucards)
        {
            // index counts only the cards actually added, while i keeps the slot. Slots [A, null,
            // B, helper] give A slot 0 and index 0, B slot 2 and index 1, and the helper slot 3
            // and index 2.
            int index = 0;

            // 援軍が入った場合、デッキポジションの整合性が取れないので
            // デッキポジションを振りなおす
            for (int i = 0; i < ucards.Count; i++)
            {
                if (ucards[i] != null)
                {
                    // The third argument to UnitStatus.Init is the deck position, the same as in
                    // AddEnemyUnit, and the last flag marks the unit as player-side.
                    UnitStatus status = UnitStatus.Init(this, ucards[i], i, index, true);
                    this.OwnUnitStatuses.Add(status);
                    index++;
                }
            }
        }

        public void InitEnemyUnits()
        {
            this.EnemyUnitStatuses = new List<UnitStatus>();
        }

        public void AddEnemyUnits(List<ModelsUnitInterface> enemyCards)
        {
            // Same slot and index scheme as AddOwnUnits; null slots are skipped but still take up
            // a deck position.
            int index = 0;
            for (int i = 0; i < enemyCards.Count; i++)
            {
                if (enemyCards[i] != null)
                {
                    UnitStatus status = UnitStatus.Init(this, enemyCards[i], i, index, false);

                    // レイドボスのキャラの場合は、BossToughness/MaxToughnessを適用する
                    if (this.IsRaidBb && enemyCards[i].Id == this.RaidBb.Boss.BossEnemyCardKey)
                    {
                        // In a raid, the unit whose card Id matches the boss card key starts from
                        // the battle's stored toughness and maximum rather than the card's own
                        // values, and it is flagged as the raid boss.
                        status.InitToughness(
                            this.RaidBb.BossToughness,
                            this.RaidBb.MaxBossToughness);
                        status.isRaidBoss = true;
                    }
                    // Each enemy unit picks its own operation set at random from the event user's
                    // BattleOperationDatas, so two units in the same group can get the same set.
                    if (this.quest.QuestType == "pvp")
                    {
                        // PVPの初期化
                        int operationIndex = Singleton<G>.Instance.RND.Next(Singleton<G>.Instance.User.St.PvP.EventUser.BattleOperationDatas.Count);
                        status.InitializePvPBattleOperationSetting(Singleton<G>.Instance.User.St.PvP.EventUser.BattleOperationDatas[operationIndex].Operations);
                    }

                    this.EnemyUnitStatuses.Add(status);
                    index++;
                }
            }
        }

        public void AddEnemyUnit(ModelsUnitInterface enemyCard, int deckPosition)
        {
            // Appends with the next index after the existing units, and the caller chooses the
            // deck position. No raid-boss or PvP setup is applied here, unlike in AddEnemyUnits.
            int index = this.EnemyUnitStatuses.Count;
            UnitStatus status = UnitStatus.Init(this, enemyCard, deckPosition, index, false);
            this.EnemyUnitStatuses.Add(status);
        }

        // 生存している味方(or敵)を配列で返す。
        // includeWillDeadがtrueのときは。具合吐し中の時に生存とみなす
        public List<UnitStatus> GetAliveUnits(bool isPlayerUnit, bool includeWillDead = true)
        {
            // A new list is returned on every call, so callers such as GetAttackTarget can filter
            // or sort it without touching OwnUnitStatuses or EnemyUnitStatuses.
            var ret = new List<UnitStatus>();

            if (isPlayerUnit)
            {
                for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
                {
                    // With includeWillDead true (the default), units flagged IsWillDead count as
                    // alive even when IsAlive is false; with false, only IsAlive decides.
                    if (includeWillDead)
                    {
                        if (this.OwnUnitStatuses[i].IsAlive || OwnUnitStatuses[i].IsWillDead)
                        {
                            ret.Add(this.OwnUnitStatuses[i]);
                        }
                    }
                    else
                    {
                        if (this.OwnUnitStatuses[i].IsAlive)
                        {
                            ret.Add(this.OwnUnitStatuses[i]);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
                {
                    if (includeWillDead)
                    {
                        if (this.EnemyUnitStatuses[i].IsAlive || EnemyUnitStatuses[i].IsWillDead)
                        {
                            ret.Add(this.EnemyUnitStatuses[i]);
                        }
                    }
                    else
                    {
                        if (this.EnemyUnitStatuses[i].IsAlive)
                        {
                            ret.Add(this.EnemyUnitStatuses[i]);
                        }
                    }
                }
            }
            return ret;
        }

        // 戦闘不能になっている味方(or敵)を配列で返す。
        public List<UnitStatus> GetDeadUnits(bool isPlayerUnit)
        {
            // Picks units by IsDead alone; a unit that is only IsWillDead is not returned.
            List<UnitStatus> ret = new List<UnitStatus>();

            if (isPlayerUnit)
            {
                for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
                {
                    if (this.OwnUnitStatuses[i].IsDead)
                    {
                        ret.Add(this.OwnUnitStatuses[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
                {
                    if (this.EnemyUnitStatuses[i].IsDead)
                    {
                        ret.Add(this.EnemyUnitStatuses[i]);
                    }
                }
            }

            return ret;
        }

        public List<UnitStatus> GetActableUnits(bool isPlayerUnit)
        {
            // A unit qualifies only when all three conditions hold: alive, not yet finished this
            // turn, and IsActable. ElectAttacker picks from this list.
            List<UnitStatus> ret = new List<UnitStatus>();

            if (isPlayerUnit)
            {
                for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
                {
                    if (this.OwnUnitStatuses[i].IsAlive &&
                        !this.OwnUnitStatuses[i].IsEndAction &&
                        this.OwnUnitStatuses[i].IsActable)
                    {
                        ret.Add(this.OwnUnitStatuses[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
                {
                    if (this.EnemyUnitStatuses[i].IsAlive &&
                        !this.EnemyUnitStatuses[i].IsEndAction &&
                        this.EnemyUnitStatuses[i].IsActable)
                    {
                        ret.Add(this.EnemyUnitStatuses[i]);
                    }
                }
            }

            return ret;
        }

        public List<UnitStatus> GetHaveLeaderSkillUnits()
        {
            // Checks each own unit for two independent sources of a leader skill: the helper's
            // slot, which is checked only when the helper IsFriend, and the deck's leader slots
            // according to udeck.IsLeaderPosKey. CanUseLeaderSkill only needs the list to be
            // non-empty.
            List<UnitStatus> ret = new List<UnitStatus>();

            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                // 援軍キャラの場合は、リーダースキルが使えるか
                if (this.helper != null && this.helper.IsFriend)
                {
                    if (this.OwnUnitStatuses[i].deckPosition == this.friendDeckPosition &&
                        this.OwnUnitStatuses[i].ucard.LeaderSkill != null)
                    {
                        ret.Add(this.OwnUnitStatuses[i]);
                    }
                }

                // デッキのリーダーの場合は、リーダースキルが使えるか
                if (this.udeck.IsLeaderPosKey(this.OwnUnitStatuses[i].deckPosition) &&
                    this.OwnUnitStatuses[i].ucard.LeaderSkill != null)
                {
                    ret.Add(this.OwnUnitStatuses[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// "heart", and any unknown type through the default label, keeps alive units below maximum
        /// toughness. "mp" keeps alive units that have a skill and are below maximum MP. Only own
        /// units are considered.
        /// </summary>
        public List<UnitStatus> GetTargetUnitsOf(string type = "heart")
        {
            List<UnitStatus> ret = new List<UnitStatus>();

            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                UnitStatus status = this.OwnUnitStatuses[i];

                if (status.IsAlive)
                {
                    switch (type)
                    {
                        case "heart":
                        default:
                            if (!status.IsMaxToughness)
                            {
                                ret.Add(status);
                            }
                            break;
                        case "mp":
                            if (status.HaveSkill && !status.IsMaxMp)
                            {
                                ret.Add(status);
                            }
                            break;
                    }
                }
            }

            // When nothing qualifies, every alive own unit is returned instead, so the result is
            // empty only when no own unit is alive.
            if (ret.Count == 0)
            {
                for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
                {
                    UnitStatus status = this.OwnUnitStatuses[i];

                    if (status.IsAlive)
                    {
                        ret.Add(status);
                    }
                }
            }

            return ret;
        }

        public List<UnitStatus> GetJumpAttackUnits(bool isPlayerUnit)
        {
            // Collects units on the chosen side whose IsJumpEnd reports true, whatever their
            // actable or alive state.
            List<UnitStatus> ret = new List<UnitStatus>();

            if (isPlayerUnit)
            {
                for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
                {
                    if (this.OwnUnitStatuses[i].IsJumpEnd())
                    {
                        ret.Add(this.OwnUnitStatuses[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
                {
                    if (this.EnemyUnitStatuses[i].IsJumpEnd())
                    {
                        ret.Add(this.EnemyUnitStatuses[i]);
                    }
                }
            }

            return ret;
        }

        // 全員が戦闘不能だったらtrue
        public bool AllOwnDead()
        {
            // An empty own list also returns true.
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (!(this.OwnUnitStatuses[i].IsDead))
                {
                    return false;
                }
            }
            return true;
        }

        // 全員が戦闘不能だったらtrue
        public bool AllEnemyDead()
        {
            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                if (!(this.EnemyUnitStatuses[i].IsDead))
                {
                    return false;
                }
            }
            return true;
        }

        // パーティ全員がオプション中でないかどうかの判別。
        // ただし、動けないユニット(混乱時など)は除く
        public bool AllOwnEndAction()
        {
            // Units that are not IsActable are skipped, so the result is true when every actable
            // unit has ended its action, and also when no unit is actable.
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (!this.OwnUnitStatuses[i].IsActable)
                {
                    continue;
                }

                if (!this.OwnUnitStatuses[i].IsEndAction)
                {
                    return false;
                }
            }
            return true;
        }

        // 敵キャラ全員がオプション中でないかどうかの判別。
        // ただし、動けないユニット(混乱時など)は除く
        public bool AllEnemyEndAction()
        {
            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                if (!this.EnemyUnitStatuses[i].IsActable)
                {
                    continue;
                }

                if (!this.EnemyUnitStatuses[i].IsEndAction)
                {
                    return false;
                }
            }
            return true;
        }

        // 狂戦士を付与されているパーティー全員がオプション中でないかどうかの判別。
        // ただし、動けないユニット(混乱時など)は除く
        public bool AllBerserkerPlayerEndAction()
        {
            // Only actable units in the Berserk state are checked, so the result is true when none
            // exists.
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (!this.OwnUnitStatuses[i].IsActable)
                {
                    continue;
                }

                if (!(this.OwnUnitStatuses[i].HaveState<Berserk>()))
                {
                    continue;
                }

                if (!this.OwnUnitStatuses[i].IsEndAction)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same check as AllBerserkerPlayerEndAction, applied to actable own units in the Evoked
        /// state.
        /// </summary>
        public bool AllEvokedEndAction()
        {
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (!this.OwnUnitStatuses[i].IsActable)
                {
                    continue;
                }

                if (!(this.OwnUnitStatuses[i].HaveState<Evoked>()))
                {
                    continue;
                }

                if (!this.OwnUnitStatuses[i].IsEndAction)
                {
                    return false;
                }
            }
            return true;
        }

        // 全てのジャンプ出来るキャラクターがジャンプ攻撃終了したかどうか。
        // ただし、動けないユニット(混乱時など)は除く
        public bool AllJumpingAttackUnitEndAction()
        {
            // Counts units on both sides that are actable and hold a Jumping state with IsJumpEnd
            // set, and how many of them have ended their action. The result is true when the two
            // counts match, including when no such unit exists.
            int jumpUnitCount = 0;
            int jumpAttackEndCount = 0;

            Jumping jumping = null;

            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (!this.OwnUnitStatuses[i].IsActable)
                {
                    continue;
                }

                // GetState returns null when the unit has no Jumping state, which the null check
                // below relies on.
                jumping = this.OwnUnitStatuses[i].GetState<Jumping>();
                if (jumping != null && jumping.IsJumpEnd)
                {
                    jumpUnitCount++;
                    if (this.OwnUnitStatuses[i].IsEndAction)
                    {
                        jumpAttackEndCount++;
                    }
                }
            }

            // 敵キャラについても判定する
            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                if (!this.EnemyUnitStatuses[i].IsActable)
                {
                    continue;
                }

                jumping = this.EnemyUnitStatuses[i].GetState<Jumping>();
                if (jumping != null && jumping.IsJumpEnd)
                {
                    jumpUnitCount++;
                    if (this.EnemyUnitStatuses[i].IsEndAction)
                    {
                        jumpAttackEndCount++;
                    }
                }
            }

            return (jumpUnitCount == jumpAttackEndCount);
        }

        /// <summary>
        /// True as soon as one own unit holds Berserk; an empty list gives false.
        /// </summary>
        public bool ExistBerserkerPlayer()
        {
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (this.OwnUnitStatuses[i].HaveState<Berserk>())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as one own unit holds Evoked.
        /// </summary>
        public bool ExistEvokedPlayer()
        {
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (this.OwnUnitStatuses[i].HaveState<Evoked>())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true for any own unit in either the Evoked or the Berserk state. The order of
        /// the two checks does not change the result, only which check returns first.
        /// </summary>
        public bool NeedToUseBerserkerUserAttack()
        {
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                UnitStatus status = this.OwnUnitStatuses[i];

                // まず最優先に処理されるべき覚醒ユーザーを選出する
                if (status.HaveState<Evoked>())
                {
                    return true;
                }

                // 次に狂戦士状態のユーザーを選出する
                if (status.HaveState<Berserk>())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any unit on either side has finished its jump but not its jump attack, which
        /// is the condition AllJumpingAttackUnitEndAction waits on.
        /// </summary>
        public bool NeedToUseJumpUnitAttack()
        {
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                if (this.OwnUnitStatuses[i].IsJumpEnd() && !this.OwnUnitStatuses[i].IsJumpAttackEnd())
                {
                    return true;
                }
            }
            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                if (this.EnemyUnitStatuses[i].IsJumpEnd() && !this.EnemyUnitStatuses[i].IsJumpAttackEnd())
                {
                    return true;
                }
            }
            return false;
        }

        public void RemoveEvocationFromAllPlayer()
        {
            // Removes the Evocation state, which is a different type from Evoked, from every own
            // unit; the second argument is always false here.
            foreach (UnitStatus unitStatus in this.OwnUnitStatuses)
            {
                unitStatus.RemoveState(typeof(Evocation), false);
            }
        }

        // 挑発効果のチェックを行い、挑発対象の味方ユニットを返す
        public UnitStatus GetAttackTarget(bool isPlayerUnit, string choiceType = "default")
        {
            // Chooses a target from the side named by isPlayerUnit in four steps. A provoking own
            // unit comes first, then the remembered enemy position, then the lowest-toughness,
            // first or random candidate by choiceType, and finally any targetable unit. The result
            // can then be swapped for a guarding unit.
            UnitStatus ret = null;

            List<UnitStatus> aliveUnits = this.GetAliveUnits(isPlayerUnit);
            List<UnitStatus> unitCanBeTarget = new List<UnitStatus>(aliveUnits);
            // This copy is built before the CannotBeTarget filter and keeps only units that pass
            // NotChivalryAction's check; it is used later to pick a guard.
            unitCanBeTarget.RemoveAll(status => status.NotChivalryAction());

            // 挑発効果中の場合
            if (isPlayerUnit)
            {
                // Provocation is only considered when own units are being targeted. Among the
                // provoking units, the one with the lowest toughness wins, for example 200 over
                // 600.
                List<UnitStatus> provocationsUnits = new List<UnitStatus>(aliveUnits);
                provocationsUnits.RemoveAll(status => status.NotProvocationsEffect());
                provocationsUnits.Sort((x, y) => { return x.Toughness - y.Toughness; }); //挑発効果の対象が複数人の場合はHP量順にソート

                if (provocationsUnits.Count > 0)
                {
                    // 挑発効果の対象が複数いる場合HPの低い方から対象となる
                    ret = provocationsUnits[0];
                }
            }

            if (ret == null)
            {
                // 行動不能なら再探索
                aliveUnits.RemoveAll(status => status.CannotBeTarget());
                if (aliveUnits.Count <= 0)
                {
                    return null;
                }

                // When enemies are targeted and a position has been remembered, the unit at that
                // deckPosition is taken. While the target icon is hidden, a unit expected to die
                // is passed over.
                if (!isPlayerUnit && this.targetEnemyPosition != -1)
                {
                    // ターゲット設定時の優先処理
                    for (int i_tmp = 0; i_tmp < aliveUnits.Count; i_tmp++)
                    {
                        if (this.showTargetEnemyIcon)
                        {
                            // ターゲットマークの表示の有無時はターゲットマークの情報を参照
                            if (aliveUnits[i_tmp].deckPosition == this.targetEnemyPosition)
                            {
                                ret = aliveUnits[i_tmp];
                                break;
                            }
                        }
                        else
                        {
                            // 死ぬ予定のキャラは対象から外す
                            if (aliveUnits[i_tmp].deckPosition == this.targetEnemyPosition && !aliveUnits[i_tmp].IsExpectedDead)
                            {
                                ret = aliveUnits[i_tmp];
                                break;
                            }
                        }
                    }
                }
            }

            // ターゲット以外が優先される時の処理
            if (ret == null)
            {
                // The next step uses only units not expected to die, so attacks are spread away
                // from a unit that is already going down.
                List<UnitStatus> aliveUnitList = aliveUnits.FindAll(unitStatus => !unitStatus.IsExpectedDead) ; // 攻撃対象の候補となるキャラクターをリストに更新
                aliveUnitList.RemoveAll(status => status.CannotBeTarget());

                if (aliveUnitList.Count > 0)
                {
                    // "random" picks any candidate, "wise" picks the lowest toughness after
                    // sorting, and every other choiceType takes the first candidate in list order.
                    if (choiceType == "random")
                    {
                        ret = aliveUnitList[Singleton<G>.Instance.RND.Next(aliveUnitList.Count)];
                    }
                    else if (choiceType == "wise")
                    {
                        //HPが少ないユニットからソートする
                        aliveUnitList.Sort((a, b) => { return a.Toughness - b.Toughness; });
                        ret = aliveUnitList[0];
                    }
                    else
                    {
                        ret = aliveUnitList[0];
                    }
                }
            }

            // Reached only when every targetable unit is expected to die. The same choiceType
            // rules then apply to that full list, so a non-empty aliveUnits always produces a
            // result here.
            if (ret == null)
            {
                // ここまでターゲットが決まっていない場合はしょうがない
                if (choiceType == "random")
                {
                    ret = aliveUnits[Singleton<G>.Instance.RND.Next(aliveUnits.Count)];
                }
                else if (choiceType == "wise")
                {
                    //HPが少ないユニットからソートする
                    aliveUnits.Sort((a, b) => { return a.Toughness - b.Toughness; });
                    ret = aliveUnits[0];
                }
                else
                {
                    ret = aliveUnits[0];
                }
            }

            // 生存しているもののガードできるキャラクターに対して攻撃がされる場合
            // 優先してガードしてもらい、キャラクターの生存率を上げる
            if (ret.Toughness < ret.MaxToughness * 0.4f)
            {
                // A target below 40% of its maximum toughness is shielded: with a maximum of 1000
                // and 350 left, 350 is under 400. The chivalry-capable unit with the highest
                // toughness, other than the target itself, becomes the target, and its
                // defendedUnit records the unit it protects.
                unitCanBeTarget.Remove(ret); //ガードチェック時は死にかけたキャラを除く
                if (unitCanBeTarget.Count > 0)
                {
                    unitCanBeTarget.Sort((UnitStatus x, UnitStatus y) => { return y.Toughness - x.Toughness; });
                    unitCanBeTarget[0].defendedUnit = ret;  // ガードするキャラクターの設定
                    ret = unitCanBeTarget[0];
                }
            }

            return ret;
        }
		/// <summary>
		/// Lower-case keys compare the card's base stats, while capitalized keys compare the
		/// UnitStatus values during battle. The match is case-sensitive, every comparison sorts
		/// ascending, and an unknown key gives null.
		/// </summary>
		public Comparison<UnitStatus> GetSortDelegate(string parameter)
		{
			Comparison<UnitStatus> result = null;
			if (parameter == "toughness")
			{
				result = (UnitStatus a, UnitStatus b) => { return a.Toughness - b.Toughness; }; //HPをソート
			}
			else if (parameter == "defense")
			{
				result = (a, b) => { return a.ucard.Defence - b.ucard.Defence; }; //防御の初期ステータスをソート
			}
			else if (parameter == "power")
			{
				result = (a, b) => { return a.ucard.Power - b.ucard.Power; }; //攻撃の初期ステータスをソート
			}
			else if (parameter == "heal")
			{
				result = (a, b) => { return a.ucard.Heal - b.ucard.Heal; }; //回復の初期ステータスをソート
			}
			else if (parameter == "Defense")
			{
				result = (a, b) => { return a.Defence - b.Defence; }; //防御のバトル中のステータスをソート
			}
			else if (parameter == "Power")
			{
				result = (a, b) => { return a.Power - b.Power; };
			}
			else if (parameter == "Heal")
			{
				result = (a, b) => { return a.Heal - b.Heal; };
			}
			return result;
		}
        //ソート対象外(生存且つ攻撃された際にガードが出来るキャラクターを出来るだけ残す)
        public UnitStatus GetAttackTargetByParameter(bool isPlayerUnit, bool isAscending = true, string parameter = "toughness")
        {
            // Units that cannot be targeted or are expected to die are removed before the
            // list-based overload sorts what is left.
            List<UnitStatus> aliveUnits = this.GetAliveUnits(isPlayerUnit);
            aliveUnits.RemoveAll(status => status.CannotBeTarget() || status.IsExpectedDead);

			return GetAttackTargetByParameter(aliveUnits, isAscending, parameter);
		}

		public UnitStatus GetAttackTargetByParameter(List<UnitStatus> unitStatuses, bool isAscending = true, string parameter = "toughness")
		{
			// An empty list gives null before any sorting is done.
			if (unitStatuses.Count < 1)
			{
				return null;
			}
			Comparison<UnitStatus> sortDelegate = GetSortDelegate(parameter);
			// An unknown parameter is logged and the method falls back to sorting by toughness, so
			// a target is still returned.
			if (sortDelegate == null)
			{
				Logger.LogError(string.Format("Wrong Parameter Passed: {0}", parameter));
				sortDelegate = (UnitStatus a, UnitStatus b) => { return a.Toughness - b.Toughness; }; //HPをソート
			}
			// Sorts the caller's list in place, so its order changes after this call.
			unitStatuses.Sort(sortDelegate);

			// The ascending flag picks the first element, with the smallest value, and otherwise
			// the last, with the largest: for toughness values 300, 800 and 500 it gives 300 or
			// 800.
			if (isAscending)
			{
				return unitStatuses[0];
			}
			else
			{
				return unitStatuses[unitStatuses.Count - 1];
			}
		}

        //指定したスキルのキャラクターを返す
        public List<UnitStatus> GetAttackTargetBySkill(bool isPlayerUnit, string actionType, string effectType, string targetSelectKey)
        {
            // Only targetable units not expected to die are passed to the filter.
            List<UnitStatus> aliveUnits = this.GetAliveUnits(isPlayerUnit);
            aliveUnits.RemoveAll(status => status.CannotBeTarget() || status.IsExpectedDead);

            return GetAttackTargetBySkill(aliveUnits, actionType, effectType, targetSelectKey);
        }

        public List<UnitStatus> GetAttackTargetBySkill(List<UnitStatus> unitStatuses, string actionType, string effectType, string targetSelectKey)
        {
            // Keeps a unit when at least one of its skills passes every filter given. A null or
            // empty filter matches anything. effectType is checked only for the action types
            // "cure", "del_state" and "set_state". For example, ("cure", "hp", "all") keeps units
            // with an all-target skill that contains an hp cure.
            List<UnitStatus> targetUnits = unitStatuses.FindAll(state =>
                state.USkills.Exists(skill =>
                {
                    if (!string.IsNullOrEmpty(targetSelectKey) && skill.Skill.TargetSelectKey != targetSelectKey)
                    {
                        return false;
                    }
                    return skill.Skill.ActionDatas.Exists(action =>
                    {
                        if (!string.IsNullOrEmpty(actionType) && actionType != action.ActionType)
                        {
                            return false;
                        }

                        if (!string.IsNullOrEmpty(effectType))
                        {
                            // For "cure" the effect is matched against CureTypeKey, while the two
                            // state action types match it against StateKey.
                            if (actionType == "cure")
                            {
                                if (action.CureTypeKey != effectType)
                                {
                                    return false;
                                }
                            }
                            else if (actionType == "del_state")
                            {
                                if (action.StateKey != effectType)
                                {
                                    return false;
                                }

                            }
                            else if (actionType == "set_state")
                            {
                                if (action.StateKey != effectType)
                                {
                                    return false;
                                }
                            }
                        }

                        return true;
                    });
                })
            );

            return targetUnits;
        }
        // pvp用(オート戦闘処理)
        public UnitStatus GetPvPAttackTarget(bool isPlayerUnit, string choiceType = "default")
        {
            // Maps a PvP choice name onto the parameter search. Lower-case "defence" and "power"
            // names use the card's base stats and the capitalized names use live battle values.
            // "Healer" has its own search, and anything else takes the lowest toughness.
            switch (choiceType)
            {
                case "HpMax":
                    return GetAttackTargetByParameter(isPlayerUnit, false, "toughness"); //HPの高い順
                case "HpMin":
                    return GetAttackTargetByParameter(isPlayerUnit, true, "toughness"); //HPの低い順
                case "defenceMax":
                    return GetAttackTargetByParameter(isPlayerUnit, false, "defense"); //防御力の高い順
                case "DefenceMax":
                    return GetAttackTargetByParameter(isPlayerUnit, false, "Defense");
                case "defenceMin":
                    return GetAttackTargetByParameter(isPlayerUnit, true, "defense"); 
                case "DefenceMin":
                    return GetAttackTargetByParameter(isPlayerUnit, true, "Defense");
                case "powerMax":
                    return GetAttackTargetByParameter(isPlayerUnit, false, "power"); //攻撃力の高い順
                case "PowerMax":
                    return GetAttackTargetByParameter(isPlayerUnit, false, "Power");
                case "powerMin":
                    return GetAttackTargetByParameter(isPlayerUnit, true, "power");
                case "PowerMin":
                    return GetAttackTargetByParameter(isPlayerUnit, true, "Power");
                case "Healer":
                    return GetPvPAttackTargetHealer(isPlayerUnit, choiceType); //ヒーラーを探す処理
                default:
                    return GetAttackTargetByParameter(isPlayerUnit, true, "toughness"); //HPの低い順
            }
        }
        /// <summary>
        /// Splits the candidates into units owning an all-target hp CureAction and all the rest. It
        /// returns the lowest-toughness unit of the first group when there is one, otherwise the
        /// lowest of the rest, and null only when no candidate is left.
        /// </summary>
        public UnitStatus GetPvPAttackTargetHealer(bool isPlayerUnit, string choiceType = "default")
        {
            List<UnitStatus> aliveUnits = this.GetAliveUnits(isPlayerUnit);
            aliveUnits.RemoveAll(status => status.CannotBeTarget() || status.IsExpectedDead);

            List<UnitStatus> haveAllTargetSpell = new List<UnitStatus>();
            List<UnitStatus> haveHpSpell = new List<UnitStatus>();
            foreach (UnitStatus unit in aliveUnits)
            {
                bool isHaveHpSpell = false;
                foreach (UserCardSkillStructure uSkillData in unit.USkills)
                {
                    CardSkillStructure skillData = uSkillData.Skill;
                    List<BattleActionBase> actionList = skillData.GetActions();

                    foreach (BattleActionBase action in actionList)
                    {
                        // 全体HP回復スペルを持っている
                        if (action.GetType() == typeof(CureAction) && action.CureTypeKey == "hp" && skillData.TargetSelectKey == "all")
                        {
                            // The type test uses exact equality, so an action of a type derived
                            // from CureAction is not counted.
                            haveAllTargetSpell.Add(unit);
                            isHaveHpSpell = true;
                            break;
                        }
                    }
                    // Once one qualifying action is found, the remaining skills of this unit are
                    // not checked, so a unit is added to the first list at most once.
                    if (isHaveHpSpell)
                    {
                        break;
                    }
                }

                // スペル未所持
                if (!isHaveHpSpell)
                {
                    haveHpSpell.Add(unit);
                }
            }

            if (haveAllTargetSpell.Count > 0)
            {
                haveAllTargetSpell.Sort((a, b) => { return a.Toughness - b.Toughness; }); //HPの少ないヒーラー
                return haveAllTargetSpell[0]; 
            }
            else if (haveHpSpell.Count > 0)
            {
                haveHpSpell.Sort((a, b) => { return a.Toughness - b.Toughness; });
                return haveHpSpell[0];
            }
            else
            {
                return null; //選択できるキャラクターがいない場合は
            }
        }

        public UnitStatus GetEnemyAttackTarget()
        {
            // Only own units that are strictly alive are considered, without the will-dead
            // allowance. No provocation, guard or targetability rules apply to this pick.
            List<UnitStatus> aliveUnits = this.GetAliveUnits(true, false);

            if (aliveUnits.Count <= 0)
            {
                return null;
            }

            // The random value from RND.Next over the list count is used directly as the index.
            return aliveUnits[Singleton<G>.Instance.RND.Next(aliveUnits.Count)];
        }

        // 攻撃できる者をランダムに選ぶ(オート戦闘用)
        public UnitStatus ElectAttacker(bool isPlayerUnit = true)
        {
            // Returns null when no own or enemy unit, depending on the flag, is alive, unfinished
            // and actable; otherwise any eligible unit can be chosen.
            List<UnitStatus> actableUnits = this.GetActableUnits(isPlayerUnit);

            if (actableUnits.Count <= 0)
            {
                return null;
            }

            return actableUnits[Singleton<G>.Instance.RND.Next(actableUnits.Count)];
        }

        public List<ActionLog> ProcessAction(UnitStatus attacker, UnitStatus attackTarget, List<BattleActionBase> actions)
        {
            List<ActionLog> actionLogs = new List<ActionLog>();

            for (int i = 0; i < actions.Count; i++)
            {
                // Every action is aimed at attackTarget, but CanProcess and Process receive the
                // attacker, so each action gets its target through SetTarget and its source
                // through the argument.
                actions[i].SetTarget(attackTarget);

                if (actions[i].CanProcess(this, attacker))
                {
                    // Logs are kept only for processed actions and in action order, so the list
                    // can be shorter than the action list.
                    actionLogs.Add(actions[i].Process(this, attacker));
                }
            }

            return actionLogs;
        }

        public List<ActionLog> UseItem(ItemStructure item, List<UnitStatus> unitStatuses)
        {
            List<ActionLog> actionLogs = new List<ActionLog>();

            List<BattleActionBase> actions = item.GetActions();
            for (int i = 0; i < unitStatuses.Count; i++)
            {
                // Every action is tried on every unit; Process gets no source unit, and the target
                // comes only from SetTarget.
                for (int j = 0; j < actions.Count; j++)
                {
                    actions[j].SetTarget(unitStatuses[i]);

                    if (actions[j].CanItemProcess(this, null))
                    {
                        actionLogs.Add(actions[j].Process(this, null));
                    }
                }
            }
            // A first use creates the entry at 0 and the increment below makes it 1. The count
            // goes up once per call, not per unit, and even when no action was processed.
            if (!this.itemUseLog.ContainsKey(item.Id))
            {
                this.itemUseLog[item.Id] = 0;
            }
            itemUseLog[item.Id]++;
            return actionLogs;
        }

        public List<ActionLog> RegenerateUnits(List<UnitStatus> unitStatuses)
        {
            List<ActionLog> actionLogs = new List<ActionLog>();

            // One cure action is built per call and retargeted for each unit. The fixed factor of
            // 1 to 1 leaves the size of the regeneration to CureAction's own handling of the
            // "regeneration" key.
            CureAction action = new CureAction();
            action.ActionType = "cure";
            action.CureTypeKey = "regeneration";
            action.EffectFactorMin = 1;
            action.EffectFactorMax = 1;

            for (int i = 0; i < unitStatuses.Count; i++)
            {
                // Null entries are skipped, so a list with gaps can be passed safely.
                if (unitStatuses[i] == null)
                {
                    continue;
                }
                action.SetTarget(unitStatuses[i]);

                if (action.CanProcess(this, null))
                {
                    actionLogs.Add(action.Process(this, null));
                }
            }

            return actionLogs;
        }

        public int GetUsedItemNum(ItemStructure item)
        {
            // Ids not yet used return 0, without adding an entry.
            if (!this.itemUseLog.ContainsKey(item.Id))
            {
                return 0;
            }
            return this.itemUseLog[item.Id];
        }

        public bool CanUseItemToUnit(ItemStructure item, UnitStatus unitStatus)
        {
            List<BattleActionBase> actions = item.GetActions();
            for (int i = 0; i < actions.Count; i++)
            {
                // SetTarget runs before each check, so the item's actions end up aimed at this
                // unit. The result is true as soon as one action passes CanItemProcess.
                actions[i].SetTarget(unitStatus);

                if (actions[i].CanItemProcess(this, unitStatus))
                {
                    return true;
                }
            }
            return false;
        }

        public bool CanUseItemToUnits(ItemStructure item, List<UnitStatus> unitStatuses)
        {
            for (int i = 0; i < unitStatuses.Count; i++)
            {
                // True as soon as one unit can take the item; an empty list gives false.
                if (this.CanUseItemToUnit(item, unitStatuses[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ターゲットが1つの場合
        /// </summary>
        public void InitTargetEnemy()
        {
            // Uses GetAttackTarget's default choice for the enemy side. If that returns a guard,
            // SetTargetEnemy remembers the position of the unit being defended rather than the
            // guard's.
            UnitStatus target = this.GetAttackTarget(false);
            this.SetTargetEnemy(target);
        }

        /// <summary>
        /// ターゲットのデッキポジションを覚える
        /// </summary>
        /// <param name="unitStatus"></param>
        public void SetTargetEnemy(UnitStatus unitStatus)
        {
            if (unitStatus != null)
            {
                // Storing the defended unit's slot keeps the player's chosen target even though
                // the guard is the unit actually hit.
                if (unitStatus.defendedUnit != null)
                    this.targetEnemyPosition = unitStatus.defendedUnit.deckPosition;
                else
                    this.targetEnemyPosition = unitStatus.deckPosition;
            }
            else
            {
                // A null unit clears the target, the same as ClearTargetEnemy.
                this.targetEnemyPosition = -1;
            }
        }

        /// <summary>
        /// ターゲットにしてる敵キャラのポジションをクリア
        /// </summary>
        public void ClearTargetEnemy()
        {
            this.targetEnemyPosition = -1;
        }

        /// <summary>
        /// ターゲットしている敵キャラがいるかどうか
        /// </summary>
        /// <value></value>
        public bool HaveTargetEnemy
        {
            get
            {
                // Only tests the stored position, so this can be true while GetTargetEnemy returns
                // null when no unit in the current group sits at that slot.
                if (this.targetEnemyPosition == -1)
                {
                    return false;
                }
                return true;
            }
        }

        public UnitStatus GetTargetEnemy()
        {
            if (this.targetEnemyPosition == -1)
            {
                return null;
            }

            // Looks the unit up by deckPosition in the current enemy list, so after SetNextEnemy
            // the same position can point to a unit of the new group.
            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                if (this.EnemyUnitStatuses[i].deckPosition == this.targetEnemyPosition)
                {
                    return this.EnemyUnitStatuses[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 現在のターゲットと引数の敵キャラが同じかどうか
        /// </summary>
        /// <param name="unitStatus"></param>
        /// <returns></returns>
        public bool IsTargetEnemy(UnitStatus unitStatus)
        {
            UnitStatus target = this.GetTargetEnemy();
            if (target == null)
            {
                return false;
            }
            // Compares slot positions rather than references, so any unit sharing the target's
            // deckPosition counts as the target.
            return (unitStatus.deckPosition == target.deckPosition);
        }


        // 両陣営のターンを更新する処理
        public void UpdateTurn()
        {
            // Each unit first processes the turn with the current number and then has its end and
            // start action flags reset. The counter goes up only after both sides are done, so the
            // first call passes 1 and leaves currentTurn at 2.
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                UnitStatus status = this.OwnUnitStatuses[i];

                status.ProcessUpdateTurn(this.currentTurn);
                status.SetEndAction(false);
                status.IsStartAction = false;
            }

            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus status = this.EnemyUnitStatuses[i];

                status.ProcessUpdateTurn(this.currentTurn);
                status.SetEndAction(false);
                status.IsStartAction = false;
            }
            this.currentTurn++;
        }

        // Enemyのカード情報を取得
        public EnemyCardStructure GetEnemyCard(UnitStatus unitStatus)
        {
            // Looks up the card in the current enemy group by the unit's deckPosition (slot).
            return this.CurrentEnemy.EnemyCards[unitStatus.deckPosition];
        }

        // 攻撃アイテムのゲット
        public DroppedObjectStructure GetAttackReward(UnitStatus attackedUnitStatus, ActionLog actionLog)
        {
            // Only attack logs can drop anything; any other log type gives null before the enemy
            // card is looked up.
            if (actionLog.LogType != "attack")
            {
                return null;
            }

            EnemyCardStructure enemyCard = this.GetEnemyCard(attackedUnitStatus);

            // Hp is converted to double so the ratio is not cut to an integer: 300 damage against
            // 1000 Hp gives 0.3, not 0.
            var rate = actionLog.Damage / (double)enemyCard.Hp;

            // The cap is applied before the multipliers. With a limit of 0.25 and a critical
            // factor of 2, 300 damage against 1000 Hp ends at 0.5, so the final rate can exceed
            // the limit.
            if (rate > this.battleCond.AttackRewardDropRateLimit)
            {
                rate = this.battleCond.AttackRewardDropRateLimit;
            }

            // オーバーキルだった場合
            if (attackedUnitStatus.Toughness <= 0)
            {
                // A unit whose toughness is at or below zero after the hit counts as overkilled.
                rate *= this.battleCond.AttackRewardDropRateFactorForOverKill;
            }

            if (actionLog.IsCritical)
            {
                rate *= this.battleCond.CriticalDroppedObjectFactor;
            }
            if (actionLog.IsSparked)
            {
                rate *= this.battleCond.SparkDroppedObjectFactor;
            }

            return enemyCard.AttackReward.GetRandomDroppedObject((float)rate);
        }
        public double GetNextDouble(double min, double max)
        {
            // Maps RND.NextDouble() linearly onto min to max: a draw of 0.5 with min 2 and max 6
            // gives 4, and with min 0 and max 1 the draw is returned unchanged.
            return (Singleton<G>.Instance.RND.NextDouble() * (max - min) + min);
        }
        public UserCardStructure GetRandomCard(UnitStatus attackedUnitStatus)
        {
            EnemyCardStructure enemyCard = this.GetEnemyCard(attackedUnitStatus);

            // The comparison is strict, so with a rate of 0.3 the reward card comes back only when
            // the draw is below 0.3.
            if (enemyCard.RewardCardGetRate > this.GetNextDouble(0, 1))
            {
                return enemyCard.RewardUserCard;
            }
            return null;
        }

        public QuestBattleRewardStructure GetTreasureBox(UnitStatus attackedUnitStatus)
        {
            EnemyCardStructure enemyCard = this.GetEnemyCard(attackedUnitStatus);

            // Same roll as GetRandomCard, using the card's treasure box rate and reward.
            if (enemyCard.TreasureBoxGetRate > this.GetNextDouble(0, 1))
            {
                return enemyCard.TreasureBoxReward;
            }
            return null;
        }

        public EnemyCardStructure GetTreasureBoxEnemy(UnitStatus attackedUnitStatus)
        {
            EnemyCardStructure enemyCard = this.GetEnemyCard(attackedUnitStatus);

            // ターゲットの対象が設定された敵でなければ、宝箱が出ないようにする
            if (attackedUnitStatus.ucard.Id != enemyCard.Id)
            {
                // A unit whose card Id differs from the group's card at its deckPosition gets null
                // before any roll is made.
                return null;
            }

            if (enemyCard.TreasureBoxEnemyRate > this.GetNextDouble(0, 1))
            {
                return enemyCard.TreasureBoxEnemyCard;
            }
            return null;
        }

        // シークレットボックスのゲット
        public int GetSecretBox(UnitStatus attackedUnitStatus)
        {
            // Only the enemy with the highest BattleRank can yield a secret box; -1 means no box
            // for every other unit and for every failed roll.
            if (!this.IsMostPowerfulEnemy(attackedUnitStatus))
            {
                return -1;
            }
            List<int> currentRewardIndexArray = this.getCurrentEnemyRewardIndexes();
            if (currentRewardIndexArray.Count != 0)
            {
                // One box index is drawn at random from those belonging to the current group, and
                // an index already gathered ends the attempt with -1 without trying another.
                int randomIndex = currentRewardIndexArray[Singleton<G>.Instance.RND.Next(currentRewardIndexArray.Count)];
                if (this.secretBoxIndexes.Contains(randomIndex))
                {
                    return -1;
                }
                double rate = this.quest.SecretBoxAppearRateType.GetRate(randomIndex);
                // Unlike the other drop rolls, this one uses >=, so a rate equal to the draw still
                // succeeds.
                if (rate >= this.GetNextDouble(0, 1))
                {
                    return randomIndex;
                }
            }
            return -1;
        }

        public void SetAsCleared()
        {
            this.isCleared = true;
        }

        public void SetAsFirstTime()
        {
            this.isFirstTime = true;
        }

        public void ToggleAutoBattle()
        {
            // Flips the flag and then notifies listeners with the new value.
            this.isAutoBattle = !this.isAutoBattle;
            if (this.toggleAutoBattleHandler != null)
            {
                this.toggleAutoBattleHandler(this.isAutoBattle);
            }
        }

        public bool CanUseLeaderSkill
        {
            get
            {
                // Needs a full gauge and at least one unit holding a leader skill. Then, among own
                // units that are neither dead, about to die nor berserk, none may have started or
                // ended an action, and at least one must be actable. With three such units where
                // one has already acted, the result is false.
                if (this.leaderSkillGauge < this.maxLeaderSkillGauge)
                {
                    return false;
                }

                if (this.GetHaveLeaderSkillUnits().Count == 0)
                {
                    return false;
                }

                int endableUnitCount = 0;
                for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
                {
                    if (this.OwnUnitStatuses[i].IsDead || this.OwnUnitStatuses[i].IsWillDead)
                    {
                        continue;
                    }
                    if (this.OwnUnitStatuses[i].IsBerserk())
                    {
                        continue;
                    }
                    if (this.OwnUnitStatuses[i].IsEndAction || this.OwnUnitStatuses[i].IsStartAction)
                    {
                        return false;
                    }
                    if (this.OwnUnitStatuses[i].IsActable)
                    {
                        endableUnitCount++;
                    }
                }

                if (endableUnitCount > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public QuestStageLogStructure GetLog()
        {
            // Copies the gathered rewards, flags and derived stats into a quest stage log; the
            // raid fields are filled only in a raid, and the helper key only when a helper exists.
            QuestStageLogStructure log = new QuestStageLogStructure();

            log.QuestKey = this.quest.Id;
            log.SelectDeckKey = this.udeck.Id;
            log.StageIndex = this.stageIndex;
            log.Gold = this.gatheredGold;
            log.CardIds = this.gatheredCardIds;
            log.CardLevels = this.gatheredCardLevels;
            log.ItemIds = this.gatheredItemIds;
            log.SecretBoxIndexes = this.secretBoxIndexes;
            log.ItemUseLog = this.itemUseLog;
            log.StageClear = this.isCleared;
            log.IsFirstTime = this.isFirstTime;
            log.UseCoinCount = this.cureCount;

            // The three derived values are computed at the moment of the call, so the log reflects
            // the units as they stand then.
            log.BlockedRate = this.GetBlockedRate();
            log.IsAllOwnAlive = this.GetIsAllOwnAlive();
            log.IsLeaderSkillFinish = this.GetIsLeaderSkillFinish();

            log.UserQuestHistory = this.userQuestHistory;
            if (this.helper != null)
            {
                log.HelpUserKey = this.helper.Id;
            }

            if (IsRaidBb)
            {
                log.RaidBbKey = this.RaidBb.Id;
                log.UseAttackPt = this.UseAttackPt;
                // GetRaidBbDamage flips the sign of the stored value before it goes into the log.
                log.RaidBbDamage = this.GetRaidBbDamage();
            }

            return log;
        }

        public PvPStageLogStructure GetPvPLog()
        {
            // Fills the PvP log type with the same fields and the same rules as GetLog.
            PvPStageLogStructure log = new PvPStageLogStructure();

            log.QuestKey = this.quest.Id;
            log.SelectDeckKey = this.udeck.Id;
            log.StageIndex = this.stageIndex;
            log.Gold = this.gatheredGold;
            log.CardIds = this.gatheredCardIds;
            log.CardLevels = this.gatheredCardLevels;
            log.ItemIds = this.gatheredItemIds;
            log.SecretBoxIndexes = this.secretBoxIndexes;
            log.ItemUseLog = this.itemUseLog;
            log.StageClear = this.isCleared;
            log.IsFirstTime = this.isFirstTime;
            log.UseCoinCount = this.cureCount;

            log.BlockedRate = this.GetBlockedRate();
            log.IsAllOwnAlive = this.GetIsAllOwnAlive();
            log.IsLeaderSkillFinish = this.GetIsLeaderSkillFinish();

            log.UserQuestHistory = this.userQuestHistory;
            if (this.helper != null)
            {
                log.HelpUserKey = this.helper.Id;
            }

            if (IsRaidBb)
            {
                log.RaidBbKey = this.RaidBb.Id;
                log.UseAttackPt = this.UseAttackPt;
                log.RaidBbDamage = this.GetRaidBbDamage();
            }

            return log;
        }

        // 以下、バトルコンソール用デバッグ関数
        public void printActions(List<BattleActionBase> actions)
        {
            // Writes each action's type, factor range, state key, probability, cure type and
            // effect turn to the log for inspection.
            for (int i = 0; i < actions.Count; i++)
            {
                BattleActionBase action = actions[i];
                Logger.Log ("------------------------------------");
				Logger.Log ("action");
				Logger.Log ("------------------------------------");
				Logger.Log ("type : " + action.ActionType);
				Logger.Log ("EffectFactorMin : " + action.EffectFactorMin);
				Logger.Log ("EffectFactorMax : " + action.EffectFactorMax);
				Logger.Log ("StateKey : " + action.StateKey);
				Logger.Log ("Probability : " + action.Probability);
				Logger.Log ("CureTypeKey : " + action.CureTypeKey);
				Logger.Log ("EffectTurn: " + action.EffectTurn);
            }
        }

        public void printActionLogs(List<ActionLog> actionLogs)
		{
			for (int i = 0; i < actionLogs.Count; i++)
			{
				ActionLog actionLog = actionLogs[i];
				Logger.Log("------------------------------------");
				Logger.Log("action log");
				Logger.Log("------------------------------------");
				Logger.Log("type : " + actionLog.LogType);

				// Each log type prints only the fields that apply to it, and any other type prints
				// just its type line.
				if (actionLog.LogType == "attack")
				{
					Logger.Log("Damage         : " + actionLog.Damage);
					Logger.Log("RealDamage     : " + actionLog.RealDamage);
					Logger.Log("IsCritical     : " + actionLog.IsCritical);
					Logger.Log("IsSpark        : " + actionLog.IsSparked);
					Logger.Log("IsWeakType     : " + actionLog.IsWeakType);
					Logger.Log("IsStrongType   : " + actionLog.IsStrongType);
				}
				else if (actionLog.LogType == "cure")
				{
					Logger.Log("CureTypeKey    : " + actionLog.CureTypeKey);
					Logger.Log("UpdateValue    : " + actionLog.UpdateValue);
					Logger.Log("RealUpdateValue: " + actionLog.RealUpdateValue);
				}
				else if (actionLog.LogType == "del_state")
				{
					Logger.Log("DelStateKey    : " + actionLog.DelStateKey);
					Logger.Log("DelStateSuccess: " + actionLog.DelStateSuccess);
				}
				else if (actionLog.LogType == "set_state")
				{
					Logger.Log("SetStateKey    : " + actionLog.SetStateKey);
					Logger.Log("EffectTurn     : " + actionLog.EffectTurn);
					Logger.Log("SetStateSuccess: " + actionLog.SetStateSuccess);
				}
			}
		}

        public void printCurrentUnitStatus()
        {
            Logger.Log("------------------------------------");
            Logger.Log("own units");
            Logger.Log("------------------------------------");
            for (int j = 0; j < this.OwnUnitStatuses.Count; j++)
            {
                // Null entries are skipped, so the dump tolerates gaps in the unit lists.
                if (this.OwnUnitStatuses[j] == null)
                {
                    continue;
                }

				Logger.Log("MaxHP : " + this.OwnUnitStatuses[j].MaxToughness.ToString());
				Logger.Log("CurHP : " + this.OwnUnitStatuses[j].Toughness.ToString());

                // GetAllState is called again for each check and each print, so it is evaluated
                // several times per unit.
                if (this.OwnUnitStatuses[j].GetAllState().Count > 0)
                {
                    for (int k = 0; k < this.OwnUnitStatuses[j].GetAllState().Count; k++)
                    {
						Logger.Log("State : " + this.OwnUnitStatuses[j].GetAllState()[k].ToString());
                    }
                }
            }
            Logger.Log("------------------------------------");
			Logger.Log(string.Empty);
            Logger.Log("------------------------------------");
            Logger.Log("enemy units");
            for (int j = 0; j < this.EnemyUnitStatuses.Count; j++)
            {
                if (this.EnemyUnitStatuses[j] == null)
                {
                    continue;
                }

				Logger.Log("MaxHP : " + this.EnemyUnitStatuses[j].MaxToughness.ToString());
				Logger.Log("CurHP : " + this.EnemyUnitStatuses[j].Toughness.ToString());

                if (this.EnemyUnitStatuses[j].GetAllState().Count > 0)
                {
                    for (int k = 0; k < this.EnemyUnitStatuses[j].GetAllState().Count; k++)
                    {
						Logger.Log("State : " + this.EnemyUnitStatuses[j].GetAllState()[k].ToString());
                    }
                }
            }
            Logger.Log("------------------------------------");
        }

        // attackedCount, blockedCountの値からブロック率を求める
        public double GetBlockedRate()
        {
            // Totals are summed over all own units before dividing: 8 blocked out of 20 attacks
            // gives 0.4.
            int attackedCount = 0;
            int blockedCount = 0;

            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = this.OwnUnitStatuses[i];
                attackedCount += unitStatus.attackedCount;
                blockedCount += unitStatus.blockedCount;
            }

            // No attacks received gives 0 rather than dividing by zero.
            if (attackedCount == 0)
            {
                return 0;
            }
            return (blockedCount / (double)attackedCount);
        }

        // パーティ全員生存していたらtrue
        public bool GetIsAllOwnAlive()
        {
            // Only IsDead is checked, so a unit that is merely IsWillDead still counts as alive,
            // and an empty list gives true.
            for (int i = 0; i < this.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = this.OwnUnitStatuses[i];
                if (unitStatus.IsDead)
                {
                    return false;
                }
            }
            return true;
        }

        // リーダースキルを使用した最終ターンだったらtrue
        public bool GetIsLeaderSkillFinish()
        {
            // True whenever a leader skill was the last recorded action, as set through
            // SetLastAction.
            if (this.LastActionLeaderSkill != null)
            {
                return true;
            }
            return false;
        }

        public void SetLastAction(CardSkillStructure skill = null, LeaderCardSkillStructure leaderSkill = null)
        {
            // Both fields are overwritten on every call; calling with no arguments clears both.
            this.LastActionSkill = skill;
            this.LastActionLeaderSkill = leaderSkill;
        }

        public UnitStatus GetMostPowerfulEnemy()
        {
            // Picks the unit with the highest BattleRank. The strict comparison keeps the earliest
            // of several equal ranks, and an empty list gives null.
            UnitStatus ret = null;

            for (int i = 0; i < this.EnemyUnitStatuses.Count; i++)
            {
                if (ret == null || ret.ucard.BattleRank < this.EnemyUnitStatuses[i].ucard.BattleRank)
                {
                    ret = this.EnemyUnitStatuses[i];
                }
            }
            return ret;
        }

        public bool IsMostPowerfulEnemy(UnitStatus checkUnit)
        {
            UnitStatus mostPowerfulEnemy = this.GetMostPowerfulEnemy();

            // Compares slot positions, so the unit passed in only has to share the strongest
            // enemy's deckPosition.
            if (mostPowerfulEnemy.deckPosition == checkUnit.deckPosition)
            {
                return true;
            }
            return false;
        }

        // リーダースキルゲージの計算
        public int GetUpdateLeaderSkillGaugeValue(UnitStatus unitStatus, bool isPerfect, int comboCount)
        {
            // Adds three parts: the enemy card's own gauge bonus, a base that depends on whether
            // the block was perfect, and the combo count times a factor, cut to an integer. For
            // example, 5 + 10 + (int)(3 × 1.5 = 4.5) gives 19.
            EnemyCardStructure enemyCard = this.GetEnemyCard(unitStatus);

            int value = 0;

            if (enemyCard != null)
            {
                value = enemyCard.LeaderSkillGaugeup;
            }

            if (isPerfect)
            {
                value += this.battleCond.LeaderSkillGaugeUpdatePerBlockPerfectBase;
            }
            else
            {
                value += this.battleCond.LeaderSkillGaugeUpdatePerBlockBase;
            }

            value += (int)(comboCount * this.battleCond.LeaderSkillGaugeUpdateFactor);

            return value;
        }

        /// <summary>
        /// A non-null value marks the battle as a raid; IsRaidBb, the raid-boss setup in
        /// AddEnemyUnits and the log builders all test it.
        /// </summary>
        public RaidBossBattleStructure RaidBb { get; set; }
        public int UseAttackPt { get; set; }
        public int RaidBbDamage { get; set; }

        public bool IsRaidBb
        {
            get
            {
                // IsRaidBbがtrueかどうか
                return (null != this.RaidBb);
            }
        }

        /// <summary>
        /// Gives the number of raid turns left including the current one: with a limit of 10, turn
        /// 1 gives 10, turn 10 gives 1, and turn 12 gives -1, which is raised to 0. A battle that
        /// is not a raid gives 0.
        /// </summary>
        public int GetRaidTurnLimit()
        {
            int turnLimit = 0;
            if (this.RaidBb == null)
            {
                return turnLimit;
            }

            turnLimit = this.RaidBb.Boss.BattleTurnLimit;
            var remainder = turnLimit - this.currentTurn + 1;
            if (remainder < 0)
            {
                remainder = 0;
            }

            return remainder;
        }

        /// <summary>
        /// The stored value is kept with the opposite sign, so a stored -5000 is reported as 5000.
        /// </summary>
        public int GetRaidBbDamage()
        {
            // 符号が逆になっているので戻しておく
            return -1 * RaidBbDamage; 
        }
    }
}
