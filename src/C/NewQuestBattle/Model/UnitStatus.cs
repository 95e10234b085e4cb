/*
 * Holds one battle unit's live state: toughness (HP), MP, its list of battle states, its skills,
 * turn flags and block timing. Effective stats such as Power, Defence, Heal and MaxToughness are
 * recomputed on every read from the card's base values. Each read scales them by WaneRate and the
 * multipliers of matching states. Mutators such as UpdateToughness, UpdateMp, AddState,
 * RemoveState and SetAsDead first clamp or edit the stored values and then raise the matching
 * event, so subscribers see the new state. Block checks compare timestamps in blockedDtMap with
 * the attacker's cached GetAttackReadyTime. ProcessUpdateTurn applies per-turn effects and then
 * drops expired states.
 */
using System;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Interfaces;
using C.NewQuestBattle.Model;

/// <summary>
///キャラのHP,MP,各種ステータスを保持するクラス
/// </summary>
namespace C.NewQuestBattle.Model
{
    public delegate void AttackedUnitHandler(UnitStatus self, List<ActionLog> actionLogs, UnitStatus attacker);
    public delegate void DeadUnitHandler(UnitStatus self);
    /// <summary>
    /// diff is the requested change and diffResult the change actually applied after clamping to
    /// 0..MaxToughness; ZeroToughness passes the same value for both.
    /// </summary>
    public delegate void UpdateToughnessHandler(UnitStatus self, int diff, int diffResult, ActionLog actionLog);
    public delegate void UpdateMaxToughnessHandler(UnitStatus self);
    public delegate void UpdateMpHandler(UnitStatus self, int diff, int diffResult);
    public delegate void UpdateEndActionHandler(UnitStatus self, bool flg);
    public delegate void AddBattleStateHandler(UnitStatus self, BattleStateBase addState);
    public delegate void DelBattleStateHandler(UnitStatus self, BattleStateBase state);
    public delegate void RegenerateHandler(UnitStatus self);
    public delegate void MissAttackHandler(UnitStatus self);
    public delegate void CounterAttackHandler();
    /// <summary>
    /// count is the CountdownDie state's expiredTurn minus the current turn, sent once per
    /// ProcessUpdateTurn.
    /// </summary>
    public delegate void DieCountdownHandler(int count);
    public delegate void DebilityContinueHandler();

    
    /// <summary>
    /// Instances are meant to come from Init, which allocates stateList, actionedLogs, blockedDtMap
    /// and blockTargets; an instance built any other way has these as null and most members would
    /// throw.
    /// </summary>
    public class UnitStatus
    {
        #region Public
        public event AttackedUnitHandler attackedHandler;
        public event DeadUnitHandler deadHandler;
        public event UpdateToughnessHandler updateToughnessHandler;
        public event UpdateMaxToughnessHandler updateMaxToughnessHandler;
        public event UpdateMpHandler updateMpHandler;
        public event UpdateEndActionHandler updateEndActionHandler;
        public event AddBattleStateHandler addBattleStateHandler;
        public event DelBattleStateHandler delBattleStateHandler;
        public event RegenerateHandler regenerateHandler;
        public event MissAttackHandler missAttackHandler;
        public event CounterAttackHandler counterAttackHandler;
        public event DieCountdownHandler dieCountdownHandler;
        public event DebilityContinueHandler debilityContinueHandler;
        /// <summary>
        /// Appended to by AfterAttacked and scanned by IsSparkAttack; nothing in this class clears
        /// it.
        /// </summary>
        public List<ActionLog> actionedLogs{get; set;}
        public QuestBattle battle;
        public bool IsPlayerUnit;

        // 敵が宝箱かどうかのフラグ
        public bool IsTreasureBoxEnemy;

        /// <summary>
        /// AddState keeps at most one non-ability state per type, except that for Jumping,
        /// Evocation and CountdownDie the existing one is kept instead of replaced; ability states
        /// of the same type may sit alongside. GetAllState hands out this same list.
        /// </summary>
        private List<BattleStateBase> stateList; 
        private int maxToughness;
		private int toughness;
		private int mp;
        /// <summary>
        /// UseSkillCurrentMp and CanUseSkill treat every 25 MP as one skill point, so 100 MP equals
        /// 4 points.
        /// </summary>
        private int maxMp = 100;
        public Utility.Interfaces.ModelsUnitInterface ucard;
		public int deckPosition;
		public int index;	// ユニットIndex。行動順の決定に利用する
        public bool IsStartAction;
        public bool IsEndAction;
        public bool IsSpecialAction;
        /// <summary>
        /// Set only by SetAsDead and cleared by SetAsAlive; together with toughness it separates
        /// "will die" from "dead" in IsWillDead and IsDead.
        /// </summary>
        private bool _isDead;
        public bool IsSparked;
        // ターンで攻撃を受けた回数
        public int attackedCount;
        // ターンでブロックした回数
        public int blockedCount;
        // ターンで先読みした回数
        public int blockedPerfectCount;
		// ターゲットを追加した回数
		public int targettingCount;
        // 予想ダメージ
        public int expectedDamage;
        // actionがすすんだ回数
        public int actionCount;
        // ブロック対象となったdeckPositionとブロック時刻のMap
        public Dictionary<int, DateTime> blockedDtMap;
        // ブロック予定対象とするdeckPosition
        public List<int> blockTargets;
        /// <summary>
        /// Scales base max toughness, power, defence and heal; SetAsAlive puts it back to 1.
        /// </summary>
        public double WaneRate=1f;
        /// <summary>
        /// Applied last in Power, after every state and raid multiplier.
        /// </summary>
        public double jumpAttackRate = 1d;
        // BOSS干渉などで利用する防御ブロック/攻撃ブロックのフラグ
        public bool isRaidBoss;
        public bool isEscapeType;
        // ブロック対象
        public UnitStatus defendedUnit;
        // ボスレイドのバトル開始時のデフォルトHPの上昇分
        public int BoostHpValue = 0;
        public bool inTheSky = false;

        /// <summary>
        /// Guards the lazily stamped attackReadyTime; false means the next GetAttackReadyTime call
        /// takes a new timestamp.
        /// </summary>
        private bool attackReadyTimeIsValid;
        private DateTime attackReadyTime;

        // 現在表示されているバトルを構成する全データをクリア、次のバトルでnewしたデータを使うには ture
        private bool isToRemove = false;

		private int lastUseSkillTurn;
        private int lastUseLeaderSkillTurn = 0;
        // this is only for PvP
        private List<PvPBattleOperationStructure> pvpBattleOperation;
		#endregion Private

		// Constructor
        #region Constructor
        #endregion Constructor

		#region Public
        //action時間の取得
        // 初期化時に差しておき、全てのActionが終了するまで保持する
        public DateTime GetAttackReadyTime()
        {
            // The first call after a reset stamps the current time, and later calls return that
            // same moment until ResetAttackReadyTime. IsBlocked and IsBlockedPerfect therefore
            // compare block times against one fixed point per action.
            if (!attackReadyTimeIsValid)
            {
                this.attackReadyTimeIsValid = true;
                this.attackReadyTime = DateTime.Now;
            }
            return this.attackReadyTime;
        }        
        // attack準備状態リセット
        public void ResetAttackReadyTime() 
        {
            this.attackReadyTimeIsValid = false; 
        }
        public void ReserveToRemove() 
        {
            this.isToRemove = true;
        }
        public bool IsReservedToRemove() 
        {
            return this.isToRemove; 
        }
		/// <summary>
		/// A Jumping unit is untargetable only until its jump attack has ended; Evocation and
		/// Inhiding make it untargetable outright.
		/// </summary>
		public bool CannotBeTarget()
		{
			if(this.HaveState<Evocation>()){
				return true;
			}
			if(this.HaveState<Inhiding>()){
				return true;
			}
			if(this.HaveState<Jumping>() && !IsJumpAttackEnd()){
				return true;
			}
			return false;
		}

        /// <summary>
        /// Evocation exempts the unit on either side, but Jumping, and Inhiding when checkInhiding
        /// is set, only count when the unit is on the opposite side from isPlayer.
        /// </summary>
        public bool HighRangeAttackNotApplicable(bool checkInhiding, bool isPlayer)
        {
            if(this.HaveState<Evocation>()){
				return true;
			}

			if(this.IsPlayerUnit != isPlayer){
	            if(this.HaveState<Jumping>() && !IsJumpAttackEnd()){
					return true;
				}
				if(checkInhiding && this.HaveState<Inhiding>()) {
					return true;
				}
			}
			return false;
        }
		/// <summary>
		/// Returns true when the unit does not perform its Chivalry behaviour: no Chivalry state,
		/// about to die, evoked, unable to act, or mid-jump before its attack ends.
		/// </summary>
		public bool NotChivalryAction()
		{
			if(!this.HaveState<Chivalry>())
				return true;
			if(IsWillDead)
				return true;
			if(this.HaveState<Evocation>())
				return true;
			if(!IsActable)
				return true;
			if(this.HaveState<Jumping>() && !IsJumpAttackEnd()){
				return true;
			}

			return false;
		}
        /// <summary>
        /// Returns true when a Provocations state has no effect: the state is missing, or the unit
        /// is dying or dead, evoked, hidden, or mid-jump before its attack ends.
        /// </summary>
        public bool NotProvocationsEffect()
        {
            if(!this.HaveState<Provocations>())
                return true;
        
            if(IsWillDead || IsDead)
                return true;

            if(this.HaveState<Evocation>())
                return true;

            if(this.HaveState<Inhiding>())
                return true;

            if(this.HaveState<Jumping>() && !IsJumpAttackEnd()){
                return true;
            }

            return false;
        }
        public int LastUseSkillTurn
        {
            get { return this.lastUseSkillTurn; }
            set { this.lastUseSkillTurn = value; }
        }
        public int LastUseLeaderSkillTurn
        {
            get { return this.lastUseLeaderSkillTurn; }
            set { this.lastUseLeaderSkillTurn = value; }
        }
        public List<PvPBattleOperationStructure> PvPBattleOperation
        {
            get
            {
                return this.pvpBattleOperation;
            }
        }
        /// <summary>
        /// Keeps only the operation entries whose key matches a skill this unit owns, appends the
        /// first "Default" entry if one exists, then sorts ascending by Order.
        /// </summary>
        public void InitializePvPBattleOperationSetting(List<PvPBattleOperationStructure> operation)
        {
            // FindAll returns a new list, so the Add and Sort below do not touch the caller's
            // list.
            this.pvpBattleOperation = operation.FindAll(IsApplicableBattleOperationSetting);
            // default
            int index = operation.FindIndex(
                delegate(PvPBattleOperationStructure op)
                {
                    return op.SkillEffectKey == "Default";
                }
            );

            if (index >= 0)
            {
                this.pvpBattleOperation.Add(operation[index]);
            }

            // List.Sort is not stable, so entries with equal Order may end up in any relative
            // order.
            this.pvpBattleOperation.Sort(
                delegate(PvPBattleOperationStructure a, PvPBattleOperationStructure b)
                {
                    return a.Order - b.Order;
                }
            );
        }
        /// <summary>
        /// "ProcessHealing" needs a cure skill of type "hp", "Drain" needs a skill whose
        /// SpecialAttack is "Drain", and any other key is read as a state key that some set_state
        /// action must apply.
        /// </summary>
        public bool IsApplicableBattleOperationSetting(PvPBattleOperationStructure op)
        {

            if (op.SkillEffectKey == "ProcessHealing")
            {
                return this.HasSkillFromAttribute(null, "cure", "hp", null);
            }
            else if (op.SkillEffectKey == "Drain")
            {
                return this.HasSkillFromAttribute("Drain", null, null, null);
            }
            else
            {
                return this.HasSkillFromAttribute(null, "set_state", op.SkillEffectKey, null);
            }

        }
        /// <summary>
        /// Null or empty filters act as wildcards. For example, (null, "cure", "hp", null) is true
        /// if any skill has any action with ActionType "cure" and CureTypeKey "hp".
        /// </summary>
        public bool HasSkillFromAttribute(string specialAttack, string actionType, string effectType, string targetSelectKey)
        {
            return USkills.Exists(
                delegate(UserCardSkillStructure skill)
                {
                    if (!string.IsNullOrEmpty(specialAttack) && skill.Skill.SpecialAttack != specialAttack)
                    {
                        return false;
                    }
                    return skill.Skill.ActionDatas.Exists(
                        delegate(BattleActionDataStructure action)
                        {
                            if (!string.IsNullOrEmpty(actionType) && actionType != action.ActionType)
                            {
                                return false;
                            }
                            // effectType is only compared for the cure, del_state and set_state
                            // action types; with any other actionType, or a null one, effectType
                            // is ignored.
                            if (!string.IsNullOrEmpty(effectType))
                            {
                                if (actionType == "cure" && action.CureTypeKey != effectType)
                                {
                                    return false;
                                }
                                else if (actionType == "del_state" && action.StateKey != effectType)
                                {
                                    return false;
                                }
                                else if (actionType == "set_state" && action.StateKey != effectType)
                                {
                                    return false;
                                }
                            }

                            return true;
                        }
                    );
                }
            );
        }
        /// <summary>
        /// Uses the same filters as HasSkillFromAttribute but returns every matching skill. When
        /// filterUselessSkill is set, it also drops skills a freshly built BattleOperationManager
        /// rejects through ShouldUseSkill.
        /// </summary>
        public List<UserCardSkillStructure> GetSkillFromAttribute(string specialAttack, string actionType, string effectType, string targetSelectKey, bool filterUselessSkill)
        {
            BattleOperationManager battleOperationManager = null;
            if (filterUselessSkill)
            {
                battleOperationManager = GetBattleOperationManager();
                // The trigger type is set before filtering so ShouldUseSkill judges each skill
                // under the "pvp" setting.
                battleOperationManager.battleOperation.SkillTriggerType = "pvp";
            }
            List<UserCardSkillStructure> AvailSkills = USkills.FindAll(
                delegate(UserCardSkillStructure skill)
                {
                    if (battleOperationManager != null && !battleOperationManager.ShouldUseSkill(skill))
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(specialAttack) && skill.Skill.SpecialAttack != specialAttack)
                    {
                        return false;
                    }
                    return skill.Skill.ActionDatas.Exists(
                        delegate(BattleActionDataStructure action)
                        {
                            if (!string.IsNullOrEmpty(actionType) && actionType != action.ActionType)
                            {
                                return false;
                            }
                            if (!string.IsNullOrEmpty(effectType))
                            {
                                if (actionType == "cure" && action.CureTypeKey != effectType)
                                {
                                    return false;
                                }
                                else if (actionType == "del_state" && action.StateKey != effectType)
                                {
                                    return false;
                                }
                                else if (actionType == "set_state" && action.StateKey != effectType)
                                {
                                    return false;
                                }
                            }

                            return true;
                        }
                    );
                }
            );
            return AvailSkills;
        }
        /// <summary>
        /// A new manager is built on every call from this unit's battle and its card's
        /// BattleOperationSetting.
        /// </summary>
        public BattleOperationManager GetBattleOperationManager()
        {
            return new BattleOperationManager(this.battle, this, this.ucard.BattleOperationSetting);
        }
        #endregion Public

		#region Public Initializer
        /// <summary>
        /// 初期化
        /// </summary>
        public static UnitStatus Init(QuestBattle battle, ModelsUnitInterface ucard, int deckPosition, int index, bool IsPlayerUnit = true)
        {
            // MP starts at 0 and toughness starts full at the card's Hp; WaneRate and BoostHpValue
            // keep their field defaults of 1 and 0.
            UnitStatus unit= new UnitStatus();
            unit.battle = battle;
            unit.ucard = ucard;
            unit.deckPosition = deckPosition;
			unit.index = index;

            unit.mp = 0;
            unit.toughness = ucard.Hp;
            unit.maxToughness = ucard.Hp;
            unit.IsPlayerUnit = IsPlayerUnit;
            unit.stateList = new List<BattleStateBase>();
			unit.actionedLogs = new List<ActionLog>();
            unit.blockedDtMap = new Dictionary<int, DateTime>();
            unit.blockTargets = new List<int>();
            unit.actionCount = 0;
            return unit;
        }
        public void SetStartAction(bool flg)
        {
            // Returns early when the value is unchanged; unlike SetEndAction, no event is raised.
            if (IsStartAction == flg) {
                return;
            }
            IsStartAction = flg;
        }
        public void SetEndAction(bool flg)
        {
            // The event fires only on an actual change, so a second call with the same value is
            // silent.
            if (IsEndAction == flg) {
                return;
            }
            IsEndAction = flg;
            if (updateEndActionHandler != null)
            {
                updateEndActionHandler(this, flg);
            }
        }

        /// <summary>
        /// ターン中の行動回数を決定する
        /// </summary>
        /// <returns></returns>
        public int GetTurnActionCount()
        {
            // Picks the number of actions for this turn from the card's min and max counts.
            if (ucard.ActionCountMin == ucard.ActionCountMax)
            {
                return ucard.ActionCountMin;
            }
            else if (ucard.ActionCountMin > ucard.ActionCountMax)
            {
                Logger.LogWarning(string.Format("{0}: min = {1}, max = {2}", ucard.Card.Name, ucard.ActionCountMin, ucard.ActionCountMax));
                // When min exceeds max, Next(max, min) excludes min: with min 3 and max 1 the
                // result is 1 or 2.
                return G.Instance.RND.Next(ucard.ActionCountMax, ucard.ActionCountMin);
            }
            else
            {
                // The upper bound is exclusive, so one is added: min 1, max 3 yields 1, 2 or 3.
                int result = G.Instance.RND.Next(ucard.ActionCountMin, ucard.ActionCountMax + 1);

                return result;
            }
        }
        #endregion  Public

		#region Public Updater
		
		
		/// <summary>
		/// Example: base 1000 with WaneRate 0.5 gives 500, and BoostHpValue 200 makes 700. The
		/// (int) cast truncates, and the value is floored at 1 both before and after the boost.
		/// </summary>
		public int MaxToughness{
			get{
				int tough = (int)(this.maxToughness * this.WaneRate);
                if (tough < 1) {
                    tough = 1;
                }
                tough += this.BoostHpValue;
				return tough>0 ? tough : 1;
			}
		}
		public int Toughness{
			get{
				return toughness;
			}
		}
        public bool IsMaxToughness 
        {
            get 
            {
                return this.Toughness >= this.MaxToughness;
            }
        }
        /// <summary>
        /// Sets both values directly, with no clamping and no event.
        /// </summary>
        public void InitToughness(int toughness, int maxToughness)
        {
            this.maxToughness = maxToughness;
            this.toughness = toughness;
        }
		/// <summary>
		/// Toughnessの差分を適用する
		/// </summary>
		/// <param name="diff">適用する差分</param>
		public int UpdateToughness(int diff, ActionLog actionLog = null)
		{
			int diffResult = diff;
			this.toughness += diff;
			if (this.toughness < 0)
			{
				diffResult -= this.toughness;
				this.toughness = 0;
			}
			if (this.toughness > this.MaxToughness)
			{
				diffResult -= (this.toughness - this.MaxToughness);
				this.toughness = this.MaxToughness;
			}
			if (this.updateToughnessHandler != null)
            {
				updateToughnessHandler(this, diff, diffResult, actionLog);
            }
            if (isRaidBoss) {
                // Adds the signed applied change, so damage adds a negative number here.
                battle.RaidBbDamage += diffResult;
            }
			return diffResult;
		}
        /// <summary>
        /// Only raises the event; it is up to the caller to call this after changing WaneRate or
        /// BoostHpValue so listeners redraw the bar.
        /// </summary>
        public void UpdateMaxToughness() 
        {
            if (this.updateMaxToughnessHandler != null)
            {
                this.updateMaxToughnessHandler(this);
            }
        }
        //  RaidBbの場合HPの減少処理を受け付けないので代わりにHPゼロ化をする関数。ダメージとしてHPバーの表示上では反映する。
		public int ZeroToughness(int diff, ActionLog actionLog)
		{
			int diffResult = diff;
			this.toughness = 0;
			if (this.updateToughnessHandler != null)
            {
				updateToughnessHandler(this, diff, diffResult, actionLog);
            }

            if (isRaidBoss) {
                battle.RaidBbDamage += battle.RaidBb.BossToughness;
            }
			return diffResult;
		}
		#endregion Public
        public bool IsAlive
        {
            get { return this.Toughness > 0; }
        }

        /// <summary>
        /// Example: toughness 80 with expectedDamage 80 already counts as expected dead.
        /// </summary>
        public bool IsExpectedDead
        {
            get 
            {
                if (this.Toughness - expectedDamage <= 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when toughness has reached 0 but SetAsDead has not yet run. The three states
        /// are: toughness above 0 means alive; 0 without _isDead means will-die; 0 with _isDead
        /// means dead.
        /// </summary>
        public bool IsWillDead
        {
            get
            {
                if (_isDead)
                {
                    return false;
                }
                if (this.IsAlive)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsDead
        {
            get
            {
                // A unit with _isDead set but toughness above 0 still reads as alive and not dead.
                if (this.IsAlive || this.IsWillDead)
                {
                    return false;
                }
                return true;
            }
        }
        
        /// <summary>
        /// States flagged noExpire survive RemoveAllState, and deadHandler runs after the states
        /// are gone.
        /// </summary>
        public void SetAsDead()
        {
            this._isDead = true;
            this.RemoveAllState();
            if (this.deadHandler != null)
            {
                deadHandler(this);
            }
            
        }
        /// <summary>
        /// The logs are recorded before the event so handlers and later IsSparkAttack calls can see
        /// them.
        /// </summary>
        public void AfterAttacked(List<ActionLog> actionLogs, UnitStatus unitStatus)
        {
            this.actionedLogs.AddRange(actionLogs);
            if (attackedHandler != null)
            {
                this.attackedHandler(this, actionLogs, unitStatus);
            }
        }
        /// <summary>
        /// Clears the death flag and WaneRate but leaves toughness unchanged; this method does not
        /// set it.
        /// </summary>
        public void SetAsAlive()
        {
            _isDead = false;
            this.WaneRate = 1f;
        }

        /// <summary>
        /// Any Jumping state blocks acting, even after the jump attack ended, unlike
        /// CannotBeTarget.
        /// </summary>
        public bool IsActable
        {
            get
            {
                return !this.IsDead && !this.HaveState<Palsy>() && !this.HaveState<Confusion>() && !this.HaveState<Evocation>() && !this.HaveState<Jumping>();
            }
        }

        public bool IsCursed
        {
            get
            {
                return this.HaveState<Curse>();
            }
        }

        public int MaxMp
        {
            get { return this.maxMp; }
        }
        public int Mp
        {
            get { return this.mp; }
        }        

        /// <summary>
        /// Maps MP to skill points in bands of 25: 80 gives 3, 49 gives 1, and only exactly 100
        /// gives 4.
        /// </summary>
        public int UseSkillCurrentMp 
        {
            get 
            {
                int cnt = 0;
                if (this.Mp == 100)
                {
                    cnt = 4;
                }
                else if (this.Mp >= 75)
                {
                    cnt = 3;
                }
                else if (this.Mp >= 50)
                {
                    cnt = 2;
                }
                else if (this.Mp >= 25)
                {
                    cnt = 1;
                }
                return cnt;
            }
        }
        /// <summary>
        /// Mpの差分を適用する
        /// </summary>
        /// <param name="diff">適用する差分</param>
        /// <returns>差分適用結果</returns>
        public int UpdateMp(int diff)
        {
            // Units without skills never change MP: no update, no event, result 0.
            if (!this.HaveSkill)
            {
                return 0;
            }

            // MpReduce lowers only costs larger than 25 by 25: -50 becomes -25, while -25 and
            // gains are unchanged.
            if (this.HaveState<MpReduce>() && diff < -25)
            {
                diff += 25;
            }
            // Clamping works like UpdateToughness: mp 90 with diff +30 ends at 100 with diffResult
            // +10.
            int diffResult = diff;
            this.mp += diff;
            if (this.mp < 0)
            {
                diffResult -= this.mp;
                this.mp = 0;
            }
            if (this.mp > this.MaxMp)
            {
                diffResult -= (this.mp - this.MaxMp);
                this.mp = this.MaxMp;
            }
            // The handler receives diff after the MpReduce adjustment, not the caller's original
            // value.
            if (this.updateMpHandler != null)
            {
                updateMpHandler(this, diff, diffResult);
            }
            return diffResult;
        }        

        public bool IsMaxMp
        {
            get 
            { 
                return this.Mp >= this.MaxMp; 
            }
        }

        /// <summary>
        /// Starts from card power times WaneRate and multiplies in each matching state in list
        /// order; types are matched exactly, so subclasses are not picked up. Example: 1000 with a
        /// PowerUp factor 1.5 and jumpAttackRate 1 gives 1500. Math.Round uses banker's rounding by
        /// default, so 2.5 becomes 2.
        /// </summary>
        public int Power
        {
            get
            {
                double power = this.ucard.Power * this.WaneRate;
                for(int i = 0; i < this.stateList.Count; i++) {
                    BattleStateBase state = stateList[i];
                    Type t = state.GetType();
                    if(typeof(PowerUp) == t) {
                        power = power * state.effectFactor;
                    } else if(!this.IsSpecialAction && typeof(NormalAttackRush) == state.GetType()) {
                        NormalAttackRush rush = state as NormalAttackRush;
                        power = power * rush.PowerUpFactor;
                    } else if(typeof(PowerDown) == t) {
                        power = power * state.effectFactor;
                    } else if(typeof(Minimum) == t) {
                        Minimum minimum = state as Minimum;
                        power *= minimum.AttackFactor;
                    } else if(typeof(Metamorphose) == t) {
                        // float.Parse follows the current culture, so the stored value's decimal
                        // format must match it.
                        power = power * float.Parse(state.getTypeValue(2));
                    } else if(typeof(Berserk) == state.GetType() && !this.IsSpecialAction) {
                        Berserk berserk = state as Berserk;
                        power *= berserk.PowerUpFactor;
                    }
                }

                // Raid combo and full-power multipliers apply only to player units in a raid
                // battle; the full-power factor needs UseAttackPt above 1.
                if (this.IsPlayerUnit)
                {
                   if (this.battle.IsRaidBb)
                   {
                        if(this.battle.RaidBb.CurrentComboCount > 0)
                        {
                            power *= this.battle.RaidBb.GetComboPowerupFactor();
                        }

                        if (this.battle.UseAttackPt > 1 )
                        {
                            power *= this.battle.battleCond.RaidBbFullPowerFactor;
                        }
                    }
                }
                
                power *= this.jumpAttackRate;
                
                int result = (int)Math.Round(power);
                return result;
            }
        }

        /// <summary>
        /// Same scheme as Power. AutoCounter uses the battle-wide CounterDefenseFactor, and
        /// Berserk's defence factor applies whether or not the action is special.
        /// </summary>
        public int Defence
        {
            get
            {
                double defence = this.ucard.Defence * this.WaneRate;
                for (int i = 0; i < stateList.Count; i++)
                {
                    BattleStateBase state = this.stateList[i];
                    Type t = state.GetType();
                    if (typeof(DefenceUp) == t)
                    {
                        defence = defence * state.effectFactor;
                    }
                    else if (typeof(DefenceDown) == t)
                    {
                        defence = defence * state.effectFactor;
                    }
                    else if (typeof(Minimum) == t)
                    {
                        Minimum minimum = state as Minimum;
                        defence *= minimum.DefenseFactor;
                    }
                    else if (typeof(Metamorphose) == t)
                    {
                        defence = defence * float.Parse(state.getTypeValue(3));
                    }
                    else if (typeof(AutoCounter) == t)
                    {
                        defence = defence * battle.battleCond.CounterDefenseFactor;
                    }
                    else if (typeof(Berserk) == state.GetType())
                    {
                        Berserk berserk = state as Berserk;
                        defence *= berserk.DefenseFactor;
                        
                    }
                }
                return (int)Math.Round(defence);
            }
        }

        /// <summary>
        /// Applies HealUp, HealDown and Metamorphose multipliers to card heal times WaneRate, then
        /// rounds.
        /// </summary>
        public int Heal
        {
            get
            {
                double heal = this.ucard.Heal * this.WaneRate;

                for (int i = 0; i < this.stateList.Count; i++)
                {
                    BattleStateBase state = this.stateList[i];
                    if (typeof(HealUp) == state.GetType())
                    {
                        heal = heal * state.effectFactor;
                    }
                    if (typeof(HealDown) == state.GetType())
                    {
                        heal =heal * state.effectFactor;
                    }
                    if (typeof(Metamorphose) == state.GetType())
                    {
                        heal = heal * float.Parse(state.getTypeValue(4));
                    }
                }
                int result = (int)Math.Round(heal);
                return result;
            }
        }

        /// <summary>
        /// Product of every MpHealUp factor, starting at 1.0, so no such state means no change.
        /// </summary>
        public double MpHealFactor
        {
            get
            {
                double power = 1.0;
                for (int i = 0; i < this.stateList.Count; i++)
                {
                    BattleStateBase state = this.stateList[i];
                    if (typeof(MpHealUp) == state.GetType())
                    {
                        var upState = state as MpHealUp;
                        power = power * upState.MpHealUpFactor;
                    }
                }

                return power;
            }
        }

        /// <summary>
        /// Product of every CriticalRateUp factor, starting at 1.0.
        /// </summary>
        public double CritialRateFactor
        {
            get
            {
                double factor = 1.0;
                for (int i = 0; i < this.stateList.Count; i++)
                {
                    BattleStateBase state = this.stateList[i];
                    if (typeof(CriticalRateUp) == state.GetType())
                    {
                        factor = factor * state.effectFactor;
                    }
                }

                return factor;
            }
        }
        #region For BattleState

        /// <summary>
        /// BattleStateを返す
        /// </summary>
        public BattleStateBase GetState(Type type, bool excludeAbility=false)
        {
			for(int i=0;i<this.stateList.Count;i++)
            {
				if(excludeAbility && stateList[i].isAbility){
					continue;
				}
				if (type == this.stateList[i].GetType())
                {
					return this.stateList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike GetState(Type, bool) this never skips ability states, so it may return one.
        /// </summary>
        public T GetState<T>() where T : BattleStateBase
        {
            for(int i=0;i<this.stateList.Count;i++)
            {
                BattleStateBase state = this.stateList[i];
                if(typeof(T) == state.GetType())
                {
                    return state as T;
                }
            }
            return null;
        }

        /// <summary>
        /// BattleStateを所持しているかチェックする
        /// </summary>
        public bool HaveState(Type type, bool excludeAbility=false)
        {
            return (this.GetState(type, excludeAbility) != null);
        }
        public bool HaveState<T>() where T : BattleStateBase
        {
            return (this.GetState<T>() != null);
        }
        /// <summary>
        /// Returns the live list, so any change made through it skips AddState's rules and the add
        /// and delete events.
        /// </summary>
        public List<BattleStateBase> GetAllState()
        {
            return stateList;
        }

        /// <summary>
        /// これから Regenerate で stateList を走査する前にチェックすること。
        /// </summary>
        /// <param name="t"></param>
        public void RemoveState(Type t, bool excludeAbility = false)
        {
            List<int> removeList = new List<int>();
            for (int i = 0; i < this.stateList.Count; i++)
            {
                BattleStateBase state = this.stateList[i];
                if(excludeAbility && stateList[i].isAbility){
					continue;
				}
                if (t == state.GetType())
                {
                    removeList.Add(i);
                    if (this.delBattleStateHandler != null)
                    {
                        this.delBattleStateHandler(this, state);
                    }
                }
            }

            for (int i = removeList.Count - 1; 0 <= i; i--)
            {
                this.stateList.RemoveAt(removeList[i]);
            }
        }

        /// <summary>
        /// States not flagged noExpire go once expiredTurn is at or below currentTurn: expiredTurn
        /// 5 is removed when currentTurn reaches 5.
        /// </summary>
        public void RemoveExpiredState(int currentTurn)
        {
            List<int> removeList = new List<int>();
            for (int i = 0; i < this.stateList.Count; i++) 
            {
                BattleStateBase state = this.stateList[i];
                if (!state.noExpire && state.expiredTurn <= currentTurn)
                {
                    removeList.Add(i);
                    if (this.delBattleStateHandler != null)
                    {
                        this.delBattleStateHandler(this, state);
                    }
                }
            }
            
            for (int i = removeList.Count - 1; 0 <= i; i--)
            {
                this.stateList.RemoveAt(removeList[i]);
            }
        }

        /// <summary>
        /// noExpire states are kept. Events are raised in reverse list order, each just before its
        /// own removal.
        /// </summary>
        public void RemoveAllState()
        {
            List<int> removeList = new List<int>();
            for (int i = 0; i < this.stateList.Count; i++)
            {
                BattleStateBase state = this.stateList[i];
                if (state.noExpire)
                {
                    continue;
                }
                removeList.Add(i);
            }

            for (int i = removeList.Count - 1; 0 <= i; i--)
            {
                if (this.delBattleStateHandler != null)
                {
                    this.delBattleStateHandler(this, this.stateList[removeList[i]]);
                }
                this.stateList.RemoveAt(removeList[i]);
            }
        }
        /// <summary>
        /// SetEndAction(false) raises updateEndActionHandler only if the flag was set;
        /// regenerateHandler always runs after the flags are cleared.
        /// </summary>
        public void Regenerate()
        {
            SetStartAction(false);
            SetEndAction(false);
            if (this.regenerateHandler != null)
            {
                regenerateHandler(this);
            }
        }

        /// <summary>
        /// Conversion of terms restricted flow  
        ///              ---------
        ///              | state |
        ///              ---------
        ///                 |
        ///                 v
        ///            -------------
        ///            | restricted? |
        ///            -------------
        ///         No /             \ Yes
        ///           v               v
        ///          -                x
        ///                            
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool HaveSetRestriction(BattleStateBase state)
        {
            if(this.HaveState<Evoked>())
            {
                return this.HaveSetEvokedCreatureRestriction(state);
            }
            Type t = state.GetType();
            if (t == typeof(PowerDown))
            {
                return this.HaveState<NoPowerDown>();
            }
            if (t == typeof(DefenceDown))
            {
                return this.HaveState<NoDefenceDown>();
            }
            if (t == typeof(HealDown))
            {
                return this.HaveState<NoHealDown>();
            }
            if (t == typeof(Palsy))
            {
                return this.HaveState<NoPalsy>();
            }
            if (t == typeof(Curse))
            {
                return this.HaveState<NoCurse>();
            }
            if (t == typeof(Poison))
            {
                return this.HaveState<NoPoison>();
            }
            if (t == typeof(Minimum))
            {
                return this.HaveState<NoMinimum>();
            }
            if (t == typeof(Confusion))
            {
                return this.HaveState<NoConfusion>();
            }
            if (t == typeof(Metamorphose))
            {
                return this.HaveState<NoMetamorphose>();
            }
            if(t==typeof(Berserk)){
                return this.HaveState<NoBerserk>();
            }
            if (t == typeof(CountdownDie))
            {
                return this.HaveState<NoCountdownDie>();
            }
            if (t == typeof(DebilityContinue))
            {
                return this.HaveState<NoDebilityContinue>();
            }
            return false;
        }
        /// <summary>
        ///  Played creature  effect RestrictedCheck
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool HaveSetEvokedCreatureRestriction(BattleStateBase state)
        {
            Type t = state.GetType();
            if(t == typeof(PowerDown))
            {
                return true;
            }
            if (t == typeof(DefenceDown)) 
            {
                return true;
            }
            if (t == typeof(HealDown)) 
            {
                return true;
            }
            if (t == typeof(Palsy))
            {
                return true;
            }
            if (t == typeof(Curse))
            {
                return true;
            }
            if (t == typeof(Poison))
            {
                return true;
            }
            if (t == typeof(Minimum))
            {
                return true;
            }
            if(t == typeof(Confusion)) 
            {
                return true;
            }
            if (t == typeof(Metamorphose))
            {
                return true;
            }
            if(t==typeof(Berserk)){
                return true;
            }
            if(t == typeof(CountdownDie))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the state is refused. For an existing Jumping, Evocation or
        /// CountdownDie it keeps the old one, adds nothing, raises no event and still returns true.
        /// Other types replace the existing state: first a delete event, then the add and its add
        /// event.
        /// </summary>
        public bool AddState(BattleStateBase state)
        {
            if (this.HaveSetRestriction(state))
            {
                return false;
            }
            Type t = state.GetType();
            // The check ignores ability states, so an ability of the same type neither blocks nor
            // is replaced by the new state.
            if (this.HaveState(t, true))
            {
                if (t == typeof(Jumping))
                {
                    return true;
                }
                if (t == typeof(Evocation))
                {
                    return true;
                }
                //カウントダウンダメージは上書きしない
                if (t == typeof(CountdownDie))
                {
                    return true;
                }

                //他の効果はスタックさせない
                this.RemoveState(state.GetType(), true);
            }
            this.stateList.Add(state);
            if (addBattleStateHandler != null)
            {
                addBattleStateHandler(this, state);
            }

            return true;
        }
        #endregion
        
        /// <summary>
        /// Scans attack logs on this unit made by anyone other than attacker. It returns true if
        /// any falls within plus or minus SparkLimitMillSeconds of now, a window doubled for skill
        /// attacks. Example: with a 500 ms limit a normal attack counts within 500 ms either side
        /// and a skill within 1000 ms.
        /// </summary>
        public bool IsSparkAttack(UnitStatus attacker) 
        {
            DateTime now = DateTime.Now;
            for (int i = 0; i < this.actionedLogs.Count; i++)
            {
                if (this.actionedLogs[i].LogType != "attack")
                {
                    continue;
                }
                if (this.actionedLogs[i].AttackerId == attacker.ucard.Id)
                {
                    // 自身の攻撃なので発動しない
                    continue;
                }

                var limit = 0.0;
                if (this.actionedLogs[i].IsSkill) 
                {
                    limit = (double)battle.battleCond.SparkLimitMillSeconds * 2; 
                }
                else
                {
                    limit = (double)battle.battleCond.SparkLimitMillSeconds;
                }
                TimeSpan span = TimeSpan.FromMilliseconds(limit);
                
                if (this.actionedLogs[i].Dt - span <= now && now <= this.actionedLogs[i].Dt + span)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Effects apply for every state present this turn, including ones expiring now, because
        /// RemoveExpiredState runs only after the loop.
        /// </summary>
        public void ProcessUpdateTurn(int currentTurn)
        {
            for (int i = 0; i < this.stateList.Count; i++)
            {
                BattleStateBase state = this.stateList[i];
                if (typeof(Poison) == state.GetType())
                {
                    ActionLog actionLog = new ActionLog();
                    actionLog.LogType = "poison";
                    double diff = 0;
					// The cast truncates toward zero: MaxToughness 999 with factor 0.1 gives -99.9
					// and deals 99.
					diff = -1 * (double)this.MaxToughness * state.effectFactor;
                    this.UpdateToughness((int)diff ,actionLog);
                
                }
                if (typeof(Healing) == state.GetType())
                {
                    ActionLog actionLog = new ActionLog();
                    actionLog.LogType = "cure";
                    double diff = 0;
					diff = (double)this.MaxToughness * state.effectFactor;
                    this.UpdateToughness((int)diff, actionLog);
                
                }
                if (typeof(CountdownDie) == state.GetType())
                {
                    // Example: expiredTurn 5 at currentTurn 3 reports 2.
                    int val = state.expiredTurn - currentTurn;

                    if (this.dieCountdownHandler != null)
                    {
                        this.dieCountdownHandler(val); 
                    }
                }
                if (typeof(DebilityContinue) == state.GetType())
                {
                    if (this.debilityContinueHandler != null)
                    {
                        this.debilityContinueHandler();
                    }
                }
                if( typeof(Jumping) == state.GetType()){
                    // An Evocation present at the same time lengthens the jump before the
                    // remaining turns are counted.
                    Jumping jumpState = this.GetState<Jumping>();
					if(this.HaveState<Evocation>())
					    jumpState.ExtendEffectTurn();
                    int remainder = state.expiredTurn - currentTurn;
                    jumpState.countUp(remainder);
                }
            }
            RemoveExpiredState(currentTurn);
        }
        #region for UserSkillCard

        /// <summary>
        /// Lazily built from ucard.Uskills with null entries dropped. It is built once, so later
        /// changes to the card's skills are not seen unless this field is reset to null.
        /// </summary>
        public List<UserCardSkillStructure> _USkills;
        public List<UserCardSkillStructure> USkills
        {
            get
            {
                if(this._USkills == null)
                {
                    this._USkills = new List<UserCardSkillStructure>();
                    for(int i=0;i<this.ucard.Uskills.Count;i++)
                    {
                        if (this.ucard.Uskills[i] == null)
                        {
                            continue;
                        }
                        this._USkills.Add(this.ucard.Uskills[i]);
                    }
                }
                return this._USkills;
            }
        }
        
        public bool HaveSkill
        {
            get
            {
                return this.USkills.Count > 0;
            }
        }
        
        public int SkillCount
        {
            get
            {
                return this.USkills.Count;
            }
        }

        /// <summary>
        /// Counts straight from ucard.Uskills rather than the cached USkills, skipping nulls and
        /// checking each with CanUseSkill including the curse check.
        /// </summary>
        public int AvailSkillCount
        {
            get
            {
                int count = 0;
                for(int i=0;i<this.ucard.Uskills.Count;i++)
                {
                    if (this.ucard.Uskills[i] == null)
                    {
                        continue;
                    }
                    if (this.CanUseSkill(this.ucard.Uskills[i]))
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        public bool CanUseSkill(UserCardSkillStructure uskill)
        {
            return this.CanUseSkill(uskill, true);
        }
        /// <summary>
        /// Checks run in order: null, battle restriction, curse (if asked), then MP for player
        /// units only. Example: UseMp 3 needs 75 MP, or 50 with MpReduce; an Evoked player unit
        /// skips the MP check, and enemies pass once the earlier checks are cleared.
        /// </summary>
        public bool CanUseSkill(UserCardSkillStructure uskill, bool checkForCurse)
        {
            if (uskill == null)
            {
                return false;
            }
            if (this.battle.battleCond.IsSkillRestriction(uskill))
            {
                return false;
            }
            if (checkForCurse && this.HaveState<Curse>())
            {
                return false;
            }
            if (this.IsPlayerUnit)
            {
                if(this.HaveState<Evoked>())
                {
                    return true;
                }
                //mp消費-1
                if (this.HaveState<MpReduce>() && uskill.UseMp > 1) 
                {
                    return ((uskill.UseMp - 1) * 25) <= this.Mp;
                }

                return (uskill.UseMp * 25) <= this.Mp;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region Block
        public bool CanBlock 
        {
            get 
            {
                // IsActable already rules out a dead, paralysed, confused, evoked or jumping unit.
                if (!IsActable)
                {
                    return false;
                }
                if (this.HaveState<Palsy>())
                {
                    return false;
                }
                if (this.HaveState<Confusion>())
                {
                    return false;
                }
                return true;
            }
        }
        public void ClearBlockLog()
        {
            this.blockedDtMap.Clear();
        }
        /// <summary>
        /// Takes the oldest queued target and stamps the time only if that attacker position has no
        /// block time yet. A repeat entry is still consumed but keeps the earlier timestamp.
        /// </summary>
        public void SetBlockStart()
        {
            if (this.blockTargets.Count == 0)
            {
                return;
            }
            int deckPosition = this.blockTargets[0];
            this.blockTargets.RemoveAt(0);
            if (this.blockedDtMap.ContainsKey(deckPosition))
            {
                return;
            }

            this.blockedDtMap[deckPosition] = DateTime.Now;
        }
        public void ClearBlockLog(UnitStatus unitStatus)
        {
            if (!this.blockedDtMap.ContainsKey(unitStatus.deckPosition))
            {
                return;
            }
            this.blockedDtMap.Remove(unitStatus.deckPosition);
        }
        /// <summary>
        /// AUTOブロック判定
        /// </summary>
        /// <param name="unitStatus"></param>
        /// <returns></returns>
        public bool IsBlocked(UnitStatus unitStatus, CardSkillStructure skill, LeaderCardSkillStructure leaderSkill)
        {
            if (this.HaveState<AutoBlock>())
            {
                return true;
            }
			
            if (!this.blockedDtMap.ContainsKey(unitStatus.deckPosition)) {
                return false;
            }
            DateTime attackReadyTime = unitStatus.GetAttackReadyTime();
            DateTime blockdTime = this.blockedDtMap[unitStatus.deckPosition];
            if(blockdTime < attackReadyTime) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// AUTOブロックパーフェクト判定
        /// </summary>
        /// <param name="unitStatus"></param>
        /// <returns></returns>
        public bool IsBlockedPerfect(UnitStatus unitStatus, CardSkillStructure skill, LeaderCardSkillStructure leaderSkill)
        {
            if (this.HaveState<AutoBlockPerfect>())
            {
                return true;
            }
            if (this.HaveState<AutoBlock>())
            {
                return false;
            }

            CardMoveSettingStructure moveSetting = this.ucard.Card.MoveSetting;
            TimeSpan span = TimeSpan.FromMilliseconds(moveSetting.GetBeforeAttackWaitMillSeconds(skill, leaderSkill) / 100f);
            span = span + TimeSpan.FromMilliseconds(battle.battleCond.BlockPerfectAvailMillSeconds);

            if (!this.blockedDtMap.ContainsKey(unitStatus.deckPosition))
            {
                return false;
            }
            DateTime attackReadyTime = unitStatus.GetAttackReadyTime();
            DateTime blockedTime = this.blockedDtMap[unitStatus.deckPosition];
            // A block stamped after the ready time gives a negative difference and also passes
            // this check.
            if (attackReadyTime - blockedTime <= span)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Duplicates are allowed; ClearBlockTarget removes only the first matching entry.
        /// </summary>
        public void SetBlockTarget(UnitStatus unitStatus)
        {
            this.blockTargets.Add(unitStatus.deckPosition);
        }

        public void ClearBlockTarget(UnitStatus unitStatus)
        {
            if (this.blockTargets.Contains(unitStatus.deckPosition))
            {
                this.blockTargets.Remove(unitStatus.deckPosition);
            }
        }

        public bool IsBlockTarget
        {
            get
            {
                return this.blockTargets.Count > 0;
            }
        }

        public void ClearAllBlockTargets()
        {
            this.blockTargets.Clear();
        }

        public void MissAttack()
        {
            if (this.missAttackHandler != null)
            {
                missAttackHandler(this);
            }
        }

        public void CounterAttack()
        {
            if (this.counterAttackHandler != null)
            {
                counterAttackHandler();
            }
        }

        #endregion

        /// <summary>
        /// Uses as, so subclasses of NormalAttackRush count too, unlike the exact type checks
        /// elsewhere; the result is the product of their loop factors.
        /// </summary>
        public double IncrementAttackAnimationLoopCount
        {
            get
            {
                double power = 1.0d;
                for(int i = 0; i < this.stateList.Count; i++) {
                    NormalAttackRush state = this.stateList[i] as NormalAttackRush;
                    if(state != null) {
                        power *= state.AnimationLoopUpFactor;
                    }
                }
                return power;
            }
        }

        public double IncrementAttackCount
        {
            get
            {
                return 1.0d;
            }
        }

        public bool IsBerserk()
        {
            return HaveState<Berserk>();
        }

        public bool IsJumping()
        {
            return this.HaveState<Jumping>();
        }

        /// <summary>
        /// False when no Jumping state is present.
        /// </summary>
        public bool IsJumpEnd()
        {
            Jumping jumpping = GetState<Jumping>();
            if(jumpping != null)
            {
                return jumpping.IsJumpEnd;
            }

            return false;
        }

        /// <summary>
        /// False when no Jumping state is present, which lets the CannotBeTarget-style checks
        /// depend on HaveState&lt;Jumping&gt;() alone.
        /// </summary>
        public bool IsJumpAttackEnd()
        {
            Jumping jumpping = GetState<Jumping>();
            if(jumpping != null)
            {
                return jumpping.AttackEnd;
            }
            return false;
        }
    }
}
