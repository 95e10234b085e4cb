/*
 * Picks what a battle unit does on its turn: whether it uses a skill, which skill, and which units
 * a skill's target key resolves to. GetOperation branches on the actor's side and the quest type
 * into a player, enemy or PvP path. Each path either cycles through a turn-operation list by the
 * actor's action count or, when no list is defined, picks a skill by chance or by rule. Every path
 * returns a BattleOperation, with a null skill when nothing is chosen. The PvP rule search stores
 * the rule it used in currentOp, which GetTargetUnits reads later, so skill selection must run
 * before targeting.
 */
using System;
using System.Collections.Generic;
using Utility;
using Object = UnityEngine.Object;
using Models;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// クエスト中のオペレーションに関するクラス
	/// </summary>
	public class BattleOperationManager
	{
		/// <summary>
		/// Battle the actor belongs to; it supplies alive units, attack targets, enemy cards, the
		/// quest type and the current turn.
		/// </summary>
		public QuestBattle battle;
		/// <summary>
		/// Unit whose action is being decided; every selection reads its skills, toughness, MP and
		/// turn counters.
		/// </summary>
		public UnitStatus actor;
		/// <summary>
		/// Shared operation settings passed into every BattleOperation built here; PvP selection
		/// writes its SkillTriggerType.
		/// </summary>
		public BattleOperationStructure battleOperation;
		
		/// <summary>
		/// PvP rule chosen by the last GetPvPSkillFromServerSetting call, or null; GetTargetUnits
		/// uses its Target for single-target picks.
		/// </summary>
		Models.PvPBattleOperationStructure currentOp;
		
		/// <summary>
		/// The actor's PvP rule keyed "Default"; GetTargetUnits falls back to it when currentOp is
		/// null.
		/// </summary>
		Models.PvPBattleOperationStructure defaultOp;
		
		
		/// <summary>
		/// A null battleOperation is replaced by the default settings, so later code never has to
		/// null-check it.
		/// </summary>
		public BattleOperationManager (QuestBattle battle, UnitStatus actor, BattleOperationStructure battleOperation = null)
		{
			this.battle = battle;
			this.actor = actor;
			this.battleOperation = battleOperation;
			
			if (this.battleOperation == null) {
				this.battleOperation = BattleOperationStructure.GetDefault ();
			}
			
			// defaultOp is only searched when the actor has a PvP rule list; Find leaves it null
			// when no entry is keyed "Default".
			if (this.actor.PvPBattleOperation != null) {
				defaultOp = this.actor.PvPBattleOperation.Find (a => a.SkillEffectKey == "Default");
			}
		}
		
		/// <summary>
		/// Scales RND.NextDouble linearly onto the min..max range; for example, a draw of 0.5 with
		/// min 0.34 and max 0.66 gives 0.5*0.32+0.34 = 0.5.
		/// </summary>
		public double GetNextDouble (double min, double max)
		{
			return G.Instance.RND.NextDouble () * (max - min) + min;
		}
		
		/// <summary>
		/// Returns "type2" when the actor's toughness ratio is below CheckType2Factor, otherwise
		/// "default"; for example, 30/100 = 0.3 against a factor of 0.5 gives "type2". The double
		/// division turns a zero MaxToughness into infinity or NaN, and either makes the comparison
		/// false, so the result is "default".
		/// </summary>
		public string GetOperationType ()
		{
			//通常時
			if (((double)actor.Toughness / actor.MaxToughness) < battleOperation.CheckType2Factor) {
				return "type2";
			} else {
				return "default";
			}
		}
		
		/// <summary>
		/// Decides whether a skill is worth using now. Berserk and Jumping both veto it before
		/// anything else. A "default" trigger type, or any attack action, accepts it at once.
		/// Otherwise the skill's targets are resolved, and it is accepted if it can heal a damaged
		/// target, add a state some target lacks, or remove a state some target has.
		/// </summary>
		public bool ShouldUseSkill (Models.UserCardSkillStructure uskill)
		{
			if (uskill == null) {
				return false;
			}
			
			//狂戦士化中は同じ種類のスキルづかいまくり
			if (actor.HaveState<Berserk> ()) {
				return false;
			}
			
			//跳躍中も同様
			if (actor.HaveState<Jumping> ()) {
				return false;
			}
			
			// This check comes after the state vetoes, so Berserk and Jumping still block skills
			// under the "default" trigger type.
			if (battleOperation.SkillTriggerType == "default") {
				return true;
			}
			
			var cardSkill = uskill.Skill;
			if (cardSkill.ActionDatas.Exists (actionData => actionData.ActionType == "attack")) {
				return true;
			}
			
			// Targets are resolved only after the attack shortcut, so attack skills never trigger
			// target selection here.
			var targetUnits = GetTargetUnits (cardSkill.TargetSelectKey);
			
			if (cardSkill.ActionDatas.Exists (actionData => actionData.ActionType == "cure")) {
				if (targetUnits.Exists (unit => !unit.IsMaxToughness)) {
					return true;
				}
			}
			
			
			// The state key of each set_state action is mapped to a class through reflection, and
			// the skill counts as useful if any target does not yet carry that state.
			var setStateActionDatas = cardSkill.ActionDatas.FindAll (actiondata => actiondata.ActionType == "set_state");
			bool fg = setStateActionDatas.Exists (actionData => {
				System.Type stateType = BattleStateBase.GetStateType (actionData.StateKey);
				return targetUnits.Exists (unit => !unit.HaveState (stateType, false));
			});
			
			if (fg) {
				return true;
			}
			
			// Mirror of the set_state test: the skill is useful if any target currently has a
			// state that the skill deletes.
			var delStateActionDatas = cardSkill.ActionDatas.FindAll (actionData => actionData.ActionType == "del_state");
			fg = delStateActionDatas.Exists (actionData => {
				System.Type stateType = BattleStateBase.GetStateType (actionData.StateKey);
				return targetUnits.Exists (unit => unit.HaveState (stateType, true));
			});
			
			if (fg) {
				return true;
			}
			
			return false;
		}
		
		public BattleOperation CreateBattleOperation (Models.UserCardSkillStructure uskill)
		{
			return new BattleOperation (battleOperation, uskill);
		}
		
		/// <summary>
		/// Returns the leader skill of the opponent stored under "PvPSelectedOpponent". The as-cast
		/// yields null when the entry is missing or of another type, and then null is returned.
		/// </summary>
		public Models.LeaderCardSkillStructure GetPvPLeaderSkill ()
		{
			var selOpp = G.Instance.Storage.Get("PvPSelectedOpponent") as Models.PvPCacheDataOpponentStructure;
			
			if (selOpp != null) {
				return selOpp.LeaderUcard.LeaderSkill;
			}
			return null;
		}
		
		/// <summary>
		/// Walks the actor's PvP rules in list order. Each rule fires only if a random draw falls
		/// below its TriggerRate. The first rule that yields a skill wins and is stored in
		/// currentOp; if no rule yields one, null is returned and currentOp is cleared.
		/// </summary>
		public Models.UserCardSkillStructure GetPvPSkillFromServerSetting ()
		{
			// Switching the shared trigger type to "pvp" removes the "default" shortcut in
			// ShouldUseSkill for later calls.
			battleOperation.SkillTriggerType = "pvp";
			currentOp = null;
			
			Models.UserCardSkillStructure ret = null;
			
			foreach (var op in actor.PvPBattleOperation) {
				// A rule with TriggerRate 0.3 is skipped whenever the draw is 0.3 or more, so it
				// fires about 30% of the time.
				if (op.TriggerRate <= G.Instance.RND.NextDouble ()) {
					continue;
				}
				
				List<Models.UserCardSkillStructure> candSkills = null;
				if (op.SkillEffectKey == "ProcessHealing") {
					//HP回復
					var doHeal = battle.GetAliveUnits(false, false).Exists(unit => unit.Toughness < unit.MaxToughness * op.SkillDependentRate);
					// Healing is considered only when some unit returned by GetAliveUnits(false,
					// false) is below SkillDependentRate of its max toughness; for example, below
					// 50 of 100 at a rate of 0.5.
					if (!doHeal) {
						continue;
					}
					
					// HP cure skills that target "all" take priority and are returned at once.
					// Without one, the other HP cure skills are used only if the actor itself is
					// at or below the threshold.
					candSkills = actor.GetSkillFromAttribute (null, "cure", "hp", null, false);
					
					List<Models.UserCardSkillStructure> skillsAllRefrection = candSkills.FindAll (healSkill => healSkill.Skill.TargetSelectKey == "all");
					if (skillsAllRefrection.Count > 0)
                    {
						ret = skillsAllRefrection [G.Instance.RND.Next(skillsAllRefrection.Count)];
						candSkills = null;
					}
					else if (actor.Toughness > actor.MaxToughness * op.SkillDependentRate)
                    {
						continue;
					}
				}
				else if (op.SkillEffectKey == "Drain") {
					//BP回復
					if (actor.Toughness > actor.MaxToughness * op.SkillDependentRate) {
						// Drain skills are considered only when the actor's own toughness is at or
						// below SkillDependentRate of its maximum.
						continue;
					}
					
					candSkills = actor.GetSkillFromAttribute ("Drain", null, null, null, false);
				}
				else if (op.SkillEffectKey == "Attack") {
					//攻撃
					candSkills = actor.GetSkillFromAttribute (null, "attack", null, null, true);
					// Attack skills are kept only when their current level factor reaches the
					// rule's SkillDependentRate.
					candSkills = candSkills.FindAll(s => s.CurrentLevelFactor >= op.SkillDependentRate);
				}
				else {
					// 支援
					candSkills = actor.GetSkillFromAttribute (null, "set_state", op.SkillEffectKey, null, true);
				}
				
				// For any rule other than ProcessHealing, Drain or Attack, SkillEffectKey was used
				// as the state key to find support skills. A random candidate is then chosen.
				if (candSkills != null && candSkills.Count > 0) {
					ret = candSkills [G.Instance.RND.Next (candSkills.Count)];
				}
				
				if (ret != null)
                {
					// The winning rule is remembered so that GetTargetUnits can apply its Target
					// setting to this skill.
					currentOp = op;
					break;
				}
			}
			
			if (ret == null)
            {
				currentOp = null;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Builds three groups from the actor's skills: one HP heal skill, a list of attack skills
		/// and a list of support skills. Attack and support skills are added only if
		/// BattleOperation.ShoudUseSkill approves them. A skill with several qualifying actions is
		/// added once per action, which raises its chance in the random pick.
		/// </summary>
		public Models.UserCardSkillStructure GetPvPSkillRoulette ()
		{
			battleOperation.SkillTriggerType = "pvp";
			
			Models.UserCardSkillStructure healSkill = null;
			var candAtkSkills = new List<Models.UserCardSkillStructure>();
			var candSptSkills = new List<Models.UserCardSkillStructure>();
			var attackAll = false;
			
			foreach (var uskill in actor.USkills) {
				var skill = uskill.Skill;
				var actions = skill.GetActions ();
				foreach (var action in actions) {
					if (action.GetType () == typeof(CureAction)) {
						if (action.CureTypeKey == "hp") {
							// An HP cure that targets "all" always becomes healSkill, while a
							// "self" cure is taken only if no "all" cure has been seen. The
							// all-target heal therefore wins whatever order the skills come in.
							// Cure actions of other types are ignored.
							if (skill.TargetSelectKey == "all") {
								attackAll = true;
								healSkill = uskill;
							} else if (skill.TargetSelectKey == "self") {
								if (!attackAll) {
									healSkill = uskill;
								}
							} else {
								Logger.LogWarning (string.Format ("Incorrect Cure Action TargetSelectKey: {0}", action.TargetSelectKey));
							}
						}
					} else if (action.GetType () == typeof(AttackAction)) {
						var op = new BattleOperation (battleOperation, uskill);
						if (op.ShoudUseSkill (battle, actor)) {
							candAtkSkills.Add (uskill);
						}
					} else {
						var op = new BattleOperation (battleOperation, uskill);
						if (op.ShoudUseSkill (battle, actor)) {
							candSptSkills.Add (uskill);
						}
					}
				}
			}
			
			var healSelf = false;
			
			//HP
			if (attackAll) {
				// For an all-target heal, healing is needed if any living enemy-side unit is at or
				// below 60%, or if the group as a whole is below 80%. For example, units at 70/100
				// and 80/100 sum to 150, which is below 160, so healing is chosen.
				int max = 0;
				int healSum = 0;
				foreach (var enemy in battle.EnemyUnitStatuses) {
					if (enemy.IsDead) {
						continue;
					}
					
					if (enemy.Toughness <= (enemy.MaxToughness * 0.6f)) {
						healSelf = true;
						break;
					} else {
						healSum += enemy.Toughness;
						max += enemy.MaxToughness;
					}
				}
				
				if (healSelf == false && healSum < (0.8f * max)) {
					healSelf = true;
				}
			} else if (healSkill != null) {
				// A self-only heal is used when the actor is below half of its maximum toughness.
				if (actor.Toughness < (actor.MaxToughness * 0.5f)) {
					healSelf = true;
				}
			}
			
			//全回復でかつ回復条件を満たしていないときはnullを返す
            if (attackAll) {
                if (!healSelf) {
                    return null;
                }
            }
			
			// When healing is needed, healSkill is always non-null, because both branches that set
			// healSelf require a heal skill. When an all-target heal exists but healing is not
			// needed, null is returned before attack and support skills are considered.
			if (healSelf) {
				return healSkill;
			}
			
			if ((candSptSkills.Count == 0) && (candAtkSkills.Count == 0)) {
				return null;
			}
			
			if ((candAtkSkills.Count > 0) && (candSptSkills.Count > 0)) {
				// When both lists have entries, a coin flip chooses the list, and then a skill is
				// drawn uniformly from that list.
				if (G.Instance.RND.NextDouble () >= 0.5) {
					return candSptSkills [G.Instance.RND.Next (candSptSkills.Count)];
				} else {
					return candAtkSkills [G.Instance.RND.Next (candAtkSkills.Count)];
				}
			} else if (candAtkSkills.Count > 0) {
				return candAtkSkills [G.Instance.RND.Next (candAtkSkills.Count)];
			} else if (candSptSkills.Count > 0) {
				return candSptSkills [G.Instance.RND.Next (candSptSkills.Count)];
			}
			
			Logger.LogWarning ("no skill");
			
			return null;
		}
		
		/// <summary>
		/// Uses the PvP rule search when no turn operations are defined, otherwise the
		/// action-count-indexed list. A "skill" entry in the list runs the roulette; any other
		/// entry, or an unusable skill, yields an operation with a null skill.
		/// </summary>
		public BattleOperation GetPvPOperation (string type)
		{
			List<string> operations = new List<string>();
			
			if (type == "default") {
				operations = battleOperation.TurnOperations;
			} else {
				operations = battleOperation.Type2TurnOperations;
			}
			
			var userSkills = actor.ucard.Uskills;
			BattleOperation op = null;
			
			if (operations == null || operations.Count == 0)
            {
				//オペレーションが定義されていない場合ルーレット
				var diff = battle.currentTurn - actor.LastUseSkillTurn;
				
				// diff must be at least 2, so a skill is never chosen on the turn right after the
				// last skill use.
				if (diff > 1) {
					// 最低2ターンは使わない
					var skill = GetPvPSkillFromServerSetting();
					
					// LastUseSkillTurn 0 is treated as "no skill used yet", and MP is then
					// estimated from elapsed turns instead of read from the actor.
					if (skill != null && actor.CanUseSkill(skill)) {
						// 発動条件を満たしている場合かつ発動可能な場合のみ使用
						if (actor.LastUseSkillTurn == 0) {
							//スキルをまだ使っていない場合
							var rndMin = 0.4;
							// The default gain range 0.4 to 0.8 applies to any UseMp outside 1 to
							// 4.
							var rndMax = 0.8;
							
							switch (skill.UseMp) {
							case 1:
								rndMin = 0.34;
								rndMax = 0.66;
								break;
							case 2:
								rndMin = 0.5;
								rndMax = 1;
								break;
							case 3:
								rndMin = 0.75;
								rndMax = 1.34;
								break;
							case 4:
								rndMin = 0.8;
								rndMax = 1.34;
								break;
							}
							
							//1ターン当たりに溜まるMPを乱数で決定
							var addMp = GetNextDouble(rndMin, rndMax);
							
							//溜まっていると思われるMPがスキル発動に必要なMPと同じだったら発動
							if ((diff * addMp) >= skill.UseMp) {
								// For example, UseMp 2 uses a range of 0.5 to 1; with diff 3 and a
								// draw of 0.7, the product is 2.1, which is at least 2, so the
								// skill fires.
								op = new BattleOperation(battleOperation, skill);
							}
						} else if (actor.Mp >= skill.UseMp * 25) {
							//ターン中に増えたMP
							op = new BattleOperation(battleOperation, skill);
						}
					}
				}
			} else {
				// The modulo cycles the list; for example, action count 5 with 3 entries gives
				// page 2. Page values below the count are used unchanged.
				var page = actor.actionCount;
				
				if (page >= operations.Count) {
					page %= operations.Count;
				}
				
				var nextAction = operations [page];
				if (userSkills.Count > 0 && nextAction == "skill")
                {
					var uskill = GetPvPSkillRoulette ();
					
					if (uskill != null && actor.CanUseSkill(uskill))
                    {
						op = new BattleOperation(battleOperation, uskill);
					}
				}
			}

			if (op == null)
            {
				op = new BattleOperation(battleOperation, null);
			}

			return op;
		}
		
		/// <summary>
		/// Each enemy skill gets its own roll in order, and the first roll that falls at or below
		/// its rate stops the search. For example, with rates 0.3 and 0.5, skill 0 fires if the
		/// roll is 0.3 or less, and otherwise skill 1 fires on its own roll of 0.5 or less.
		/// </summary>
		public Models.UserCardSkillStructure GetEnemySkillSequential ()
		{
			Models.UserCardSkillStructure foundSkill = null;
			var enemyCard = battle.GetEnemyCard (actor);
			List<Models.EnemyCardSkillStructure> eskills = enemyCard.EnemyCardSkills;
			var eskillsLen = eskills.Count;
			for (var i = 0; i < eskillsLen; i++) {
				var eskill = eskills [i];
				double rnd = GetNextDouble(0, 1);
				
				if (rnd <= eskill.SkillTriggerRate) {
					// The enemy skill index is mapped to the actor's skill at the same position;
					// if that position does not exist, the search still stops and null is
					// returned.
					if (i < actor.USkills.Count) {
						foundSkill = actor.USkills [i];
					}
					break;
				}
			}
			
			return foundSkill;
		}
		
		/// <summary>
		/// Weighted pick over the enemy skills' trigger rates. Rates 0.2, 0.3 and 0.5 give running
		/// totals 0.2, 0.5 and 1.0, so a draw of 0.35 selects index 1. With no skills the result is
		/// null.
		/// </summary>
		public Models.UserCardSkillStructure GetEnemySkillRoulette ()
		{
			var foundSkill = (Models.UserCardSkillStructure)null;
			var enemyCard = battle.GetEnemyCard (actor);
			List<Models.EnemyCardSkillStructure> eskills = enemyCard.EnemyCardSkills;
			var eskillsLen = eskills.Count;
			
			var rates = new List<double> (eskillsLen);
			var rate = 0.0;
			
			for (var i = 0; i < eskillsLen; i++) {
				var eskill = eskills [i];
				rate += eskill.SkillTriggerRate;
				rates.Add (rate);
			}
			
			// If every rate is 0, the draw is 0 and index 0 is picked, since 0 <= 0.
			double rnd = GetNextDouble (0, rate);
			for (var i = 0; i < rates.Count; i++) {
				
				// The first running total at or above the draw picks the skill.
				if (rnd <= rates [i]) {
					if (i < actor.ucard.Uskills.Count)
                    {
						foundSkill = actor.ucard.Uskills [i];
					}
					break;
				}
			}
			
			return foundSkill;
		}
		
		/// <summary>
		/// Enemy counterpart of GetPvPOperation. Without turn operations it takes the first skill
		/// that passes its roll; with them, "skill" pages use the weighted roulette.
		/// </summary>
		public BattleOperation GetEnemyOperation (string type)
		{
			List<string> operations = new List<string>();
			
			if (type == "default") {
				operations = battleOperation.TurnOperations;
			} else {
				operations = battleOperation.Type2TurnOperations;
			}
			
			List<Models.UserCardSkillStructure> userSkills = actor.ucard.Uskills;
			BattleOperation op = null;
			if (operations == null || operations.Count == 0) {
				//オペレーションが定義されていない場合最初に定義されているスキルを優先的に使う
				Models.UserCardSkillStructure skill = GetEnemySkillSequential ();
				if (skill != null && actor.CanUseSkill (skill)) {
					op = new BattleOperation (battleOperation, skill);
				}
			} else {
				int page = actor.actionCount;
				if (page >= operations.Count) {
					page %= operations.Count;
				}
				
				var nextAction = operations [page];
				if (userSkills.Count > 0 && nextAction == "skill")
                {
					//ルーレット
					var uskill = GetEnemySkillRoulette ();
					if (uskill != null && actor.CanUseSkill (uskill))
                    {
						op = new BattleOperation (battleOperation, uskill);
					}
				}
			}

			if (op == null)
            {
				op = new BattleOperation (battleOperation, null);
			}
			return op;
		}
		
		/// <summary>
		/// Entry point for one turn. Non-player units go to the PvP or enemy logic depending on the
		/// quest type. Player units choose between a plain operation and a random usable skill.
		/// </summary>
		public BattleOperation GetOperation (string type)
		{
			if (!actor.IsPlayerUnit) {
				if (battle.quest.QuestType == "pvp") {
					return GetPvPOperation (type);
				}
				return GetEnemyOperation (type);
			}
			
			var operations = new List<string>();
			
			if (type == "default") {
				operations = battleOperation.TurnOperations;
			} else {
				operations = battleOperation.Type2TurnOperations;
			}
			
			var userSkills = actor.ucard.Uskills;
			var op = (BattleOperation)null;
			
			//オペレーション未定義時は攻撃、スキルの二択
			if (operations == null || operations.Count == 0)
            {
				// Without an operation list, a player skill is tried when a 0..1 draw is at or
				// below the card's SkillTriggerRate. A rate of 1 therefore tries a skill on every
				// turn.
				if ((userSkills.Count > 0) && (GetNextDouble(0, 1) <= actor.ucard.SkillTriggerRate))
                {
					var uskill = userSkills [G.Instance.RND.Next (userSkills.Count)];
					
					if (actor.CanUseSkill (uskill))
                    {
						op = new BattleOperation(battleOperation, uskill);
					}
				}
			} else {
				var page = actor.actionCount;
				if (page >= operations.Count) {
					page %= operations.Count;
				}
				var nextAction = operations [page];
				
				if (userSkills.Count > 0 && nextAction == "skill")
                {
					var uskill = userSkills [G.Instance.RND.Next (userSkills.Count)];
					if (actor.CanUseSkill (uskill))
                    {
						op = new BattleOperation(battleOperation, uskill);
					}
				}
			}
			
			if (op == null) {
				op = new BattleOperation(battleOperation, null);
			}
			return op;
		}
		
		/// <summary>
		/// Strips the "all_type" prefix and splits the rest on '_', skipping empty pieces. For
		/// example, "all_type_1_3" becomes "_1_3" and then the list "1", "3". A key shorter than
		/// the prefix makes Substring throw.
		/// </summary>
		public static List<string> ExtractTypeIds (string _selectKey)
		{
			var _typeIds = _selectKey.Substring ("all_type".Length);
			var typeIds = new List<string> ();
			var s = 0;
			while (s >= 0 && s < _typeIds.Length) {
				int idx = _typeIds.IndexOf ('_', s);
				if (idx < 0) {
					if (s < _typeIds.Length) {
						typeIds.Add (_typeIds.Substring (s));
					}
					break;
				}
				var length = idx - s;
				if (length > 0) {
					typeIds.Add (_typeIds.Substring (s, length));
				}
				s = idx + 1;
			}
			
			return typeIds;
		}
		
		/// <summary>
		/// Same split as ExtractTypeIds with the "whole_type" prefix; for example, "whole_type_2"
		/// gives the list "2".
		/// </summary>
		public static List<string> ExtractWholeTypeIds (string _selectKey)
		{
			return ExtractTypeIds (_selectKey, "whole_type", '_');
		}
		
		public static List<string> ExtractTypeIds (string _selectKey, string prefix, char delimiter)
		{
			var _typeIds = _selectKey.Substring (prefix.Length);
			var typeIds = new List<string> ();
			var s = 0;
			while (s >= 0 && s < _typeIds.Length) {
				int idx = _typeIds.IndexOf (delimiter, s);
				if (idx < 0) {
					if (s < _typeIds.Length) {
						typeIds.Add (_typeIds.Substring (s));
					}
					break;
				}
				var length = idx - s;
				if (length > 0) {
					typeIds.Add (_typeIds.Substring (s, length));
				}
				s = idx + 1;
			}
			
			return typeIds;
		}
		
		/// <summary>
		/// Resolves a skill's target key to a list of units. The key also decides the final filter:
		/// "all_op" uses the high-range test with false, "self", "all", "all_type" and "randomN_op"
		/// keep isArea true and use it with true, and the remaining keys drop units that cannot be
		/// targeted. An unrecognised key gives an empty list.
		/// </summary>
		public List<UnitStatus> GetTargetUnits (string selectKey)
		{
			var isPlayer = actor.IsPlayerUnit;
			var isArea = true;
			var allAttack = false;
			var ret = new List<UnitStatus> ();
			
			if (selectKey == "self") {
				ret.Add (actor);
			} else if (selectKey == "all") {
				// "all" passes isPlayer while "all_op" passes its negation, so the two keys query
				// opposite sides.
				var includeResent = isPlayer;
				ret = battle.GetAliveUnits (includeResent, true);
			} else if (selectKey == "op") {
				bool isFoe = !isPlayer;
				
				UnitStatus target;
				
				if (isFoe) {
					if (battleOperation.TargetChoiceType == "wise") {
						target = battle.GetAttackTarget (isFoe, "wise");
					} else if (battle.quest.QuestType == "pvp") {
						// In PvP, the rule that chose the current skill decides the target style.
						// Without one, the actor's "Default" rule is used, and without that,
						// "default" is passed.
						var op = currentOp ?? defaultOp;
						target = battle.GetPvPAttackTarget (isFoe, op != null ? op.Target : "default");
					} else {
						target = battle.GetAttackTarget (isFoe, "random");
					}
				} else {
					target = battle.GetAttackTarget (isFoe, "default");
				}
				
				if (target != null) {
					ret.Add (target);
				}
				isArea = false;
			} else if (selectKey == "all_op") {
				bool isFoe = !isPlayer;
				ret = battle.GetAliveUnits (isFoe, true);
				allAttack = true;
				isArea = false;
			} else if (selectKey.StartsWith("all_type")) 
			{
				// Keeps living units whose card type id appears in the key's id list, on the same
				// side that "all" uses.
				var includeResent = isPlayer;
				var typeIds = ExtractTypeIds (selectKey);
				var units = new List<UnitStatus> ();
				var attackUnits = battle.GetAliveUnits (includeResent, true);
				for (int i = 0; i < attackUnits.Count; i++) {
					var typeId = attackUnits [i].ucard.Card.Type.Id;
					if (typeIds.Contains (typeId)) {
						units.Add(attackUnits [i]);
					}
				}
				ret = units; 
			}
			else if (selectKey.StartsWith("random2_op")) 
			{
				bool isFoe = !isPlayer;
				// The random keys only check the key's prefix, so any suffix after "random2_op",
				// "random3_op" or "random4_op" is ignored.
				ret = GetSampleUnitStatuses(battle.GetAliveUnits (isFoe, true), 2);
				isArea = true;
			}
			else if (selectKey.StartsWith("random3_op")) 
			{
				bool isFoe = !isPlayer;
				ret = GetSampleUnitStatuses(battle.GetAliveUnits (isFoe, true), 3);
				isArea = true;
			}
			else if (selectKey.StartsWith("random4_op")) 
			{
				bool isFoe = !isPlayer;
				ret = GetSampleUnitStatuses(battle.GetAliveUnits (isFoe, true), 4);
				isArea = true;
			} else if (selectKey == "whole_field") {
				// Both sides are combined here, with the player-side query first.
				ret = battle.GetAliveUnits (true, true);
				ret.AddRange (battle.GetAliveUnits (false, true));
				
				allAttack = false;
				isArea = false;
			} else if (selectKey.StartsWith("whole_type")) {
				var typeIds = ExtractWholeTypeIds (selectKey);
				var units = battle.GetAliveUnits (true, true);
				units.AddRange (battle.GetAliveUnits (false, true));
				var filterdUnits = new List<UnitStatus> ();
				for (int i = 0; i < units.Count; i++) {
					var typeId = units [i].ucard.Card.Type.Id;
					if (typeIds.Contains (typeId)) {
						filterdUnits.Add (units[i]);
					}
				}
				ret = filterdUnits;
				
				allAttack = false;
				isArea = false;
			}
			
			if (allAttack) {
				ret.RemoveAll(status => status.HighRangeAttackNotApplicable(false, isPlayer));
			} else if (isArea) {
				ret.RemoveAll(status => status.HighRangeAttackNotApplicable(true, isPlayer));
			} else {
				ret.RemoveAll(status => status.CannotBeTarget());
			}
			
			return ret;
		}
		
		/// <summary>
		/// Takes up to sampleNum consecutive units, starting at a random index and wrapping around
		/// to the front. For example, with 5 units, start 3 and sampleNum 3, it returns indices 3,
		/// 4 and 0. Because positions past the list size are skipped, no unit is returned twice,
		/// and an empty list gives an empty result.
		/// </summary>
		public List<UnitStatus> GetSampleUnitStatuses(List<UnitStatus> targets, int sampleNum)
		{
			var rtn = new List<UnitStatus>();
			var start = G.Instance.RND.Next(0, targets.Count);
			for (int i = 0; i < sampleNum; i++) {
				if (i >= targets.Count) {
					continue;
				}
				
				if (start + i >= targets.Count) {
					var idx = (start + i) - targets.Count;
					rtn.Add(targets[idx]);
				} else {
					var idx = start + i;
					rtn.Add(targets[idx]);
				}
			}
			return rtn;
		}
	}
}
