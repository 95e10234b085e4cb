/*
 * Runs the player's manual attack phase of a quest battle as a coroutine-driven scene state. Start
 * plays the turn-opening cutins, subscribes to battle, unit and button events, and enables the
 * main button of each own unit that can act. Taps and flicks on those buttons call
 * StartNormalAttack, StartSkill1, StartSkill2 or StartLeaderSkill. Each of these launches a
 * PlayerAction coroutine, which runs ProcessAction through the beforeAction, startAction, doAction
 * and endAction hooks in step with the unit's AttackingState animation. The shared fields
 * PlayUnit, ActionWaitUnitCount and IsNextCutinWait coordinate overlapping skill cutins between
 * concurrent actions. IsEnd is polled until the phase is over, and OnEnd removes the handlers
 * (unless the phase was skipped) and picks the next scene state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.SceneStateAction
{
	public class UserAttackSceneStateAction : QuestBattleSceneStateActionBase
	{
		/// <summary>
		/// Set when auto battle is already on at entry, or when it is toggled on during the phase;
		/// it lets IsEnd finish the phase and sends OnEnd to AutoUserAttack.
		/// </summary>
		public bool changeToAuto = false;
		/// <summary>
		/// Score stored by StartLeaderSkill and passed to the leader skill's GetActions,
		/// GetAttackActions and GetOtherActions; it stays 100 until a leader skill has been
		/// started.
		/// </summary>
		public int LeaderSkillGameScore = 100;
		/// <summary>
		/// Skill users in the order they started; startSkill appends and ProcessAction removes a
		/// unit once its animation begins. When more than one is queued, the first entry is the one
		/// that sets comboFlag.
		/// </summary>
		public List<UnitStatus> PlayUnit = new List<UnitStatus> ();
		/// <summary>
		/// When true, every action base gets IsRaidBbUserAttack from the battle's IsRaidBb; when
		/// false the flag is forced to false in beforeAction, doAction and endAction.
		/// </summary>
		public bool IsUserAttack = true;
		
		/// <summary>
		/// Set only by skipUserAttack, which returns from Start before any handler is attached, so
		/// OnEnd skips the whole unsubscribe block.
		/// </summary>
		public bool IsSkipEventHandler = false;
		/// <summary>
		/// Gate shared by concurrent ProcessAction coroutines: while it is true, a newly arriving
		/// skill user spins before it touches the cutin.
		/// </summary>
		public bool IsNextCutinWait = false;
		/// <summary>
		/// Counts skill users that have joined the current cutin; only the one that sees 1 opens
		/// the cutin. PlayerAction decrements it, clamps it at zero and waits for zero before
		/// hiding the pose.
		/// </summary>
		public int ActionWaitUnitCount = 0;

		/// <summary>
		/// Rises by one for each scheduled berserk attack, so each one waits 0.4 s longer than the
		/// one before it: the third waits 1.2 s. It is not reset anywhere in this class.
		/// </summary>
		int BerserkerCount = 0;
		/// <summary>
		/// True while an evoked unit is being prepared; it blocks a second evocation and holds
		/// IsEnd at false.
		/// </summary>
		bool EvocationReserved = false;

		public UserAttackSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		public override IEnumerator Start ()
		{
			Logger.Log ("start : UserAttackSceneStateAction");
			// Auto battle is already on: mark the phase as skipped and leave before anything is
			// subscribed.
			if (this.Quest.battle.isAutoBattle) {
				skipUserAttack ();
				yield break;
			}
			
			// The background-effect option decides whether the cutins play and where the raid
			// turn-limit banner sits.
			bool isEffectActive = Models.EnviromentOption.GetInstance ().BackEffectActive;

			// The gauge-max cutin plays once per charge: isLeaderSkillChargeFinish is set here and
			// cleared again by StartLeaderSkill.
			if (this.Quest.battle.leaderSkillGauge >= this.Quest.battle.maxLeaderSkillGauge && this.Quest.battle.CanUseLeaderSkill && !this.Quest.battle.isLeaderSkillChargeFinish) {
				if (this.Quest.battle.IsRaidBb) {
					// The banner sits at Y 120, or at -30 when the gauge cutin will also play.
					float positionY = 120;
					if(isEffectActive){
						positionY = -30;
					}
					this.Quest.StartCoroutine (this.Quest.ShowRaidTurnLimit (positionY));
				}
				if (isEffectActive) {
					this.Quest.battle.isLeaderSkillChargeFinish = true;
					yield return this.Quest.StartCoroutine (this.Quest.ShowGaugeMaxCutin ());
				}
			} else {
				if (this.Quest.battle.IsRaidBb) {
					float positionY = 120;
					this.Quest.StartCoroutine (this.Quest.ShowRaidTurnLimit (positionY));
				}
				if (isEffectActive) {
					bool player = true;
					yield return this.Quest.StartCoroutine (this.Quest.ShowStartTurnAnimation (player));
				}
			}
			// With effects off no cutin fills the time, so raid battles wait 0.7 s for the banner.
			if (!isEffectActive) {
				if (this.Quest.battle.IsRaidBb) {
					yield return new WaitForSeconds (0.7f);
				}
			}
			// Checked again because auto may be switched on during the cutins above, before
			// onToggleAutoBattle is attached.
			if (this.Quest.battle.isAutoBattle) {
				skipUserAttack ();
				yield break;
			}
			
			this.Quest.battle.toggleAutoBattleHandler += onToggleAutoBattle;

			// Berserk units are skipped. isUnitActed becomes true if any other alive own unit has
			// already started acting, and existPreActUnit becomes true if any has not.
			bool isUnitActed = false;
			bool existPreActUnit = false;
			List<UnitStatus> unitStatues = this.Quest.battle.GetAliveUnits (true, true);
			for (int i=0; i<unitStatues.Count; i++) {
				unitStatues[i].addBattleStateHandler += OnAddBattleState;
				unitStatues[i].delBattleStateHandler += OnDeleteBattleState;
				if (unitStatues[i].IsBerserk ()) {
					continue;
				}
				if (unitStatues[i].IsStartAction) {
					isUnitActed = true;
				} else {
					existPreActUnit = true;
				}
			}
			
			
			// With no actable own unit the player can only end the turn, so the next-turn, item
			// and global menu buttons are enabled.
			int actableUnitCount = GetActableOwnUnitCount ();
			if (actableUnitCount == 0) {
				Logger.Log ("Active NextTurn Button");
				this.Quest.StartCoroutine (this.Quest.enableNextTurnBtn ());
				this.Quest.StartCoroutine (this.Quest.enableItemMenuBtn ());
				this.Quest.StartCoroutine (this.Quest.enableGlobalMenuBtn ());
			}
			
			// Item and menu buttons are offered only before any unit has acted. After that, only
			// turn skip is enabled, and only while some unit is still waiting to act.
			if (!isUnitActed && actableUnitCount > 0) {
				this.Quest.StartCoroutine (this.Quest.enableItemMenuBtn ());
				this.Quest.StartCoroutine (this.Quest.enableGlobalMenuBtn ());
				this.Quest.StartCoroutine (this.Quest.enableTurnSkipButton ());
			} else if(existPreActUnit) {
				this.Quest.StartCoroutine (this.Quest.enableTurnSkipButton ());
			}

			if (this.Quest.battle.CanUseLeaderSkill) {
				// The gauge component is found by child name under the button area; the lookup
				// needs that child to exist.
				MagiaBreakGauge gauge = this.Quest.go_ButtonArea.transform.Find ("MagiaBreakGauge").gameObject.GetComponent<MagiaBreakGauge> ();
				this.Quest.StartCoroutine (gauge.enableButton ());
			}

			// Resets the enemy target and refreshes the icon with the flag set to false;
			// ToggleShowTargetEnemyIcon passes true instead.
			this.Quest.battle.InitTargetEnemy ();
			this.Quest.InvokeChangeTargetEnemy (false);
			
			for (int i=0; i<this.Quest.battle.EnemyUnitStatuses.Count; i++) {
				UnitStatus unitStatus = this.Quest.battle.EnemyUnitStatuses [i];
				UnitObject unitObject = this.Quest.GetUnitObject (unitStatus);
				unitObject.clickHandler += ToggleShowTargetEnemyIcon;
				unitStatus.attackedHandler += OnEnemyAttacked;
				unitStatus.deadHandler += OnEnemyDead;
				// expectedDamage starts each phase at 0; beforeAction adds the predicted damage
				// and endAction subtracts it.
				unitStatus.expectedDamage = 0;
			}
			
			for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
				UnitStatus unitStatus = this.Quest.battle.OwnUnitStatuses [i];
				// Only units that can act and have not started get live buttons; all others are
				// disabled.
				if (unitStatus.IsActable && !unitStatus.IsStartAction) {
					SetMainButtonEvents (unitStatus);
				} else {
					DisableMainButtonEvents (unitStatus);
				}
			}

			yield return null;
		}

		public void skipUserAttack ()
		{
			IsSkipEventHandler = true;
			changeToAuto = true;
		}

		/// <summary>
		/// Counts IsActable alone, so a unit that has already acted still counts while it stays
		/// actable.
		/// </summary>
		public int GetActableOwnUnitCount ()
		{
			int count = 0;
			for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
				if (!this.Quest.battle.OwnUnitStatuses [i].IsActable) {
					continue;
				}
				count++;
			}
			
			return count;
		}

		public void SetMainButtonEvents (UnitStatus unitStatus)
		{
			// Handlers are removed before they are added, so a repeated call (for example from
			// OnDeleteBattleState) leaves exactly one subscription per event.
			MainButtonObject button = this.Quest.GetMainButtonObject (unitStatus);
			button.clickHandler -= StartNormalAttack;
			button.flickRightHandler -= StartSkill1;
			button.flickLeftHandler -= StartSkill2;
			button.clickHandler += StartNormalAttack;
			button.flickRightHandler += StartSkill1;
			button.flickLeftHandler += StartSkill2;
			button.EnableButton ();
			button.FlickEnable ();
		}

		/// <summary>
		/// Only disables the button and flick; the handlers stay attached until OnEnd removes them.
		/// </summary>
		public void DisableMainButtonEvents (UnitStatus unitStatus)
		{
			MainButtonObject button = this.Quest.GetMainButtonObject (unitStatus);
			button.DisableButton ();
			button.FlickDisable ();
		}
		
		/// <summary>
		/// Tapping a different enemy, or tapping when nothing is targeted, selects it and shows the
		/// icon. Tapping the current target keeps it selected and flips the icon's visibility.
		/// </summary>
		public void ToggleShowTargetEnemyIcon (UnitStatus target)
		{
			UnitStatus targetEnemy = this.Quest.battle.GetTargetEnemy ();
			if (targetEnemy == null || targetEnemy.deckPosition != target.deckPosition) {
				this.Quest.battle.showTargetEnemyIcon = true;
				this.Quest.battle.SetTargetEnemy (target);
			} else {
				this.Quest.battle.showTargetEnemyIcon = !this.Quest.battle.showTargetEnemyIcon;
				this.Quest.battle.SetTargetEnemy (target);
			}
			this.Quest.InvokeChangeTargetEnemy (true);
			SoundManager.Instance.PlaySE ("SE041");
		}

		
		/// <summary>
		/// Marks the unit as started and disables its button before the coroutine runs, so a second
		/// tap cannot start it again. A normal attack is not added to PlayUnit.
		/// </summary>
		public void StartNormalAttack (UnitStatus attacker)
		{
			attacker.SetStartAction (true);
			GameObject go = this.Quest.GetMainButtonGo (attacker);
			go.GetComponent<MainButtonObject> ().DisableButton ();
			this.Quest.StartCoroutine (PlayerAction (attacker, null, null));
			this.Quest.battle.SetLastAction (null, null);
		}
		
		/// <summary>
		/// A right flick starts the first skill; it is ignored when the unit has none.
		/// </summary>
		public void StartSkill1 (UnitStatus actor)
		{
			if (actor.USkills.Count == 0) {
				return;
			}
			startSkill (actor, 0);
		}

		/// <summary>
		/// A left flick starts the second skill, which needs at least two skills.
		/// </summary>
		public void StartSkill2 (UnitStatus actor)
		{
			if (actor.USkills.Count <= 1) {
				return;
			}
			startSkill (actor, 1);
		}

		/// <summary>
		/// If CanUseSkill fails, the method returns before marking the start, so the button stays
		/// live. The MP cost is -25 × UseMp: a UseMp of 4 gives UpdateMp(-100).
		/// </summary>
		public void startSkill (UnitStatus actor, int id)
		{
			Models.UserCardSkillStructure uSkill = actor.USkills [id];
			if (!actor.CanUseSkill (uSkill)) {
				return;
			}
			
			actor.SetStartAction (true);
			GameObject go = this.Quest.GetMainButtonGo (actor);
			go.GetComponent<MainButtonObject> ().DisableButton ();
			actor.UpdateMp (-25 * uSkill.UseMp);
			PlayUnit.Add (actor);
			this.Quest.StartCoroutine (PlayerAction (actor, uSkill, null));
			this.Quest.battle.SetLastAction (uSkill.Skill, null);
		}

		/// <summary>
		/// Returns early if leader skills are unavailable or the card has none. Otherwise the gauge
		/// drops by 100, the block combo resets to 0 and its text is refreshed, and the charge flag
		/// is cleared so the next full gauge plays its cutin again.
		/// </summary>
		public void StartLeaderSkill (UnitStatus actor, int gameScore)
		{
			if (!this.Quest.battle.CanUseLeaderSkill) {
				return;
			}
			
			Models.LeaderCardSkillStructure leaderSkill = actor.ucard.LeaderSkill;
			if (leaderSkill == null) {
				return;
			}

			LeaderSkillGameScore = gameScore;
			
			this.Quest.battle.UpdateLeaderSkillGauge (-100);
			this.Quest.battle.currentBlockComboCount = 0;
			BlockingCombo blockCombo = this.Quest.go_BlockingCombo.GetComponent<BlockingCombo> ();
			this.Quest.StartCoroutine (blockCombo.UpdateComboText (false, this.Quest.battle.currentBlockComboCount));
			this.Quest.battle.isLeaderSkillChargeFinish = false;
			this.Quest.StartCoroutine (StartLeaderSkillActions (actor, leaderSkill));
			this.Quest.battle.SetLastAction (null, leaderSkill);
		}
		
		/// <summary>
		/// Every alive, non-berserk unit on the actor's side runs PlayerAction with the leader
		/// skill, started 0.1 s apart. Units after index 0, and all dead units, get IsDammyAction,
		/// so startAction skips the leader effect for them and only the first unit spawns it.
		/// </summary>
		public IEnumerator StartLeaderSkillActions (UnitStatus actor, Models.LeaderCardSkillStructure leaderSkill)
		{
			List<UnitStatus> unitStatuses = this.Quest.battle.GetAliveUnits (actor.IsPlayerUnit, true);
			unitStatuses.RemoveAll (delegate(UnitStatus state) {
				return state.IsBerserk ();
			});

			for (int i=0; i<unitStatuses.Count; i++) {
				if (i != 0) {
					UnitObject unitObject = this.Quest.GetUnitObject (unitStatuses [i]);
					unitObject.IsDammyAction = true;
				}
				this.Quest.StartCoroutine (PlayerAction (unitStatuses [i], null, leaderSkill));
				yield return new WaitForSeconds (0.1f);
			}

			List<UnitStatus> deadUnitStatuses = this.Quest.battle.GetDeadUnits (actor.IsPlayerUnit);
			// Dead units take part too; ProcessAction gives them a plain 1.2 s wait instead of the
			// pose and cutin.
			for (int i=0; i<deadUnitStatuses.Count; i++) {
				UnitObject unitObject = this.Quest.GetUnitObject (deadUnitStatuses [i]);
				unitObject.IsDammyAction = true;
				this.Quest.StartCoroutine (PlayerAction (deadUnitStatuses [i], null, leaderSkill));
				yield return new WaitForSeconds (0.1f);
			}
			
			yield return null;
		}

		public IEnumerator PlayerAction (UnitStatus unitStatus, Models.UserCardSkillStructure uskill = null, Models.LeaderCardSkillStructure leaderSkill = null)
		{
			// Waits for the whole animation and effect sequence before doing the bookkeeping
			// below.
			yield return this.Quest.StartCoroutine (ProcessAction (unitStatus, uskill, leaderSkill));
			
			// A normal attack or skill ends only this unit. A leader skill instead ends every
			// actable unit on its side in the block further down.
			if (leaderSkill == null) {
				unitStatus.SetEndAction (true);
				unitStatus.actionCount += 1;
			}
			
			// After a skill the evocation check is started, this unit's cutin slot is released,
			// and the coroutine waits until the cutin is gone and no other skill user is still
			// waiting before it hides the special pose.
			if (uskill != null) {
				unitStatus.LastUseSkillTurn = this.Quest.battle.currentTurn;
				this.Quest.StartCoroutine (AppearEvokedObject (unitStatus, uskill));
				
				// Clamped at zero because ProcessAction also resets the counter to 0 when a new
				// skill user arrives.
				ActionWaitUnitCount--;
				if (ActionWaitUnitCount <= 0) {
					ActionWaitUnitCount = 0;
				}
				
				this.Quest.SkillCutinUnitStatuses.Remove (unitStatus);
				while (this.Quest.go_SkillCutin != null || ActionWaitUnitCount > 0) {
					yield return null;
				}
				
				yield return this.Quest.StartCoroutine (this.Quest.HideUnitSpecialAction (unitStatus, true));
			}

			if (leaderSkill != null) {
				unitStatus.LastUseLeaderSkillTurn = this.Quest.battle.currentTurn;
				yield return this.Quest.StartCoroutine (this.Quest.HideUnitSpecialAction (unitStatus, true));

				// Clears IsDammyAction on every unit of the side, dead units included, and ends
				// each actable one.
				List<UnitStatus> UnitStatuses = unitStatus.IsPlayerUnit ? this.Quest.battle.OwnUnitStatuses : this.Quest.battle.EnemyUnitStatuses;
				for (int i=0; i<UnitStatuses.Count; i++) {
					UnitStatus status = UnitStatuses [i];
					UnitObject unitObject = this.Quest.GetUnitObject (status);
					unitObject.IsDammyAction = false;
					if (status.IsActable) {
						status.SetEndAction (true);
						unitStatus.actionCount += 1;
					}
				}
			}
		}

		/// <summary>
		/// Scans the skill's other actions for a SetStateAction keyed "Evocation" whose state,
		/// created for this unit, is an Evocation. If several match, the last one wins; the result
		/// is null when none match.
		/// </summary>
		Evocation GetEvocation (UnitStatus unitStatus, Models.UserCardSkillStructure uskill)
		{
			Evocation evocation = null;
			List<BattleActionBase> battleActions = uskill.Skill.GetOtherActions ();
			foreach (BattleActionBase action in battleActions) {
				if (action.GetType () != typeof(SetStateAction)) {
					continue;
				}
				SetStateAction setStateAction = (SetStateAction)action;
				if (setStateAction.StateKey != "Evocation") {
					continue;
				}
				BattleStateBase state = setStateAction.GetState (0, unitStatus);
				Type stateType = state.GetType ();
				if (stateType != typeof(Evocation)) {
					continue;
				}
				evocation = (Evocation)state;
			}
			return evocation;
		}

		//  進化状態が付きうる場合のみ生成
		IEnumerator AppearEvokedObject (UnitStatus unitStatus, Models.UserCardSkillStructure uskill)
		{
			// Leaves when there is no skill, when another evocation is being built, or when an
			// evoked player already exists.
			if (uskill == null) {
				yield break;
			}
			if (EvocationReserved) {
				yield break;
			}
			if (this.Quest.battle.ExistEvokedPlayer ()) {
				yield break;
			}
			
			Evocation evocation = GetEvocation (unitStatus, uskill);
			if (evocation == null) {
				yield break;
			}
			
			// Reserved before the wait, so a second skill that finishes meanwhile stops at the
			// check above and IsEnd stays false.
			EvocationReserved = true;
			
			// Waits until no own unit is moving or in a special action, so the new unit does not
			// appear in the middle of an animation.
			while (IsAnyOwnUnitMoving()
				|| IsAnyOwnUnitSpecial()) {
				yield return null;
			}

			Models.CardStructure card = evocation.ChangeCard;
			// Builds a level-1 user card from the evocation's card. The unit's index is the
			// own-unit count taken before the add below.
			Models.UserCardStructure evokedUcard = Models.UserCardStructure.Create (card, 1);
			UnitStatus evokedUnitStatus = UnitStatus.Init (this.Quest.battle, evokedUcard, 6, this.Quest.battle.OwnUnitStatuses.Count, true);
			// The Evoked state runs from the current turn for evocation.effectTurn turns.
			evokedUnitStatus.AddState (BattleStateBase.GetState ("Evoked", 1, this.Quest.battle.currentTurn, evocation.effectTurn, string.Empty));
			evokedUnitStatus.addBattleStateHandler += OnAddBattleState;
			evokedUnitStatus.delBattleStateHandler += OnDeleteBattleState;
			// Marked as already started and ended, so the checks on IsStartAction in this class
			// never give it a live button this turn.
			evokedUnitStatus.SetStartAction (true);
			evokedUnitStatus.SetEndAction (true);
			this.Quest.battle.OwnUnitStatuses.Add (evokedUnitStatus);
			GameObject go = this.Quest.GetInstantiate (this.Quest.resourceManager.GetPrefab ("Prefab/NewQuestBattle/Object/BattleUnit"));
			UnitObject unitObject = go.GetComponent<UnitObject> ();
			unitObject.Init (evokedUnitStatus, this.Quest.go_BattleArea.transform.Find ("UnitZone").transform);
			unitObject.Appear ();

			this.Quest.go_OwnUnits.Add (go);
			DisableMainButtonEvents (evokedUnitStatus);

			EvocationReserved = false;
			yield return null;
		}

		public IEnumerator ProcessAction (UnitStatus unitStatus, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill)
		{
			// Records the turn of skill or leader-skill use before the animation starts.
			if (uskill != null) {
				unitStatus.LastUseSkillTurn = this.Quest.battle.currentTurn;
			} else if (leaderSkill != null) {
				unitStatus.LastUseLeaderSkillTurn = this.Quest.battle.currentTurn;
			}

			UnitObject unitObject = this.Quest.GetUnitObject (unitStatus);
			unitObject.IsMoving = true;

			bool comboFlag = false;
			bool isAttackAction = false;
			// An action counts as an attack if it is a normal attack, or a skill or leader skill
			// with AttackCount above 0; all other actions take the effect-only path further down.
			if (uskill == null && leaderSkill == null) {
				isAttackAction = true;
			} else if (uskill != null && uskill.Skill.AttackCount > 0) {
				isAttackAction = true;
			} else if (leaderSkill != null && leaderSkill.AttackCount > 0) {
				isAttackAction = true;
			} else {
				isAttackAction = false;
			}

			// Dead units (the leader-skill copies) skip the pose and cutin and simply wait 1.2 s.
			if (!unitStatus.IsDead) {

				if (uskill != null || leaderSkill != null) {
					yield return this.Quest.StartCoroutine (this.Quest.ShowUnitSpecialAction (unitStatus));
					yield return new WaitForSeconds (0.6f);
				}
				
				// Skill cutin sequence: wait while the gate is closed; if a cutin exists that is
				// being destroyed or is single, close the gate and wait for it to vanish; then
				// wait while other users are queued but no cutin exists yet.
				if (unitStatus.IsPlayerUnit && uskill != null) {
					ActionWaitUnitCount = 0;
					while (IsNextCutinWait) {
						yield return null;
					}
					
					// 演出終了待ち
					if(this.Quest.go_SkillCutin != null){
						SkillCutin skillCutin = this.Quest.go_SkillCutin.GetComponent<SkillCutin> ();
						// When exactly one unit is already listed, ChangeTextSkillUnits is called
						// on the existing cutin before this unit joins it.
						if(this.Quest.SkillCutinUnitStatuses.Count == 1){
							skillCutin.ChangeTextSkillUnits();
						}
						if(skillCutin.IsSkillCutinDestroy || skillCutin.IsSingleCutin){
							IsNextCutinWait = true;
							while (this.Quest.go_SkillCutin != null){
								yield return null;
							}
						}
					}
					while(this.Quest.SkillCutinUnitStatuses.Count > 0 && this.Quest.go_SkillCutin == null){
						if(!IsNextCutinWait){
							IsNextCutinWait = true;
						}
						yield return null;
					}
					
					// The counter was reset on entry and is raised only after the waits. Only a
					// unit that sees 1 with no cutin present reopens the gate and shows the cutin;
					// every other unit only joins the list.
					ActionWaitUnitCount++;
					if (this.Quest.go_SkillCutin == null && ActionWaitUnitCount == 1) {
						IsNextCutinWait = false;
						this.Quest.SkillCutinUnitStatuses.Add (unitStatus);
						yield return this.Quest.StartCoroutine (this.Quest.ShowSkillCutin (unitStatus, uskill));
					} else {
						this.Quest.SkillCutinUnitStatuses.Add (unitStatus);
					}
					// Waits for a cutin that is not being destroyed to finish, then pauses 0.05 s
					// before the effect and animation.
					if (this.Quest.go_SkillCutin != null){
						SkillCutin skillCutin = this.Quest.go_SkillCutin.GetComponent<SkillCutin> ();
						if(!skillCutin.IsSkillCutinDestroy){
							if (PlayUnit.Count > 1 && PlayUnit.IndexOf (unitStatus) == 0) {
								comboFlag = true;
							}
							while (this.Quest.go_SkillCutin != null){
								yield return null;
							}
							float skillActionWaitTime = 0.05f;
							yield return new WaitForSeconds(skillActionWaitTime);
						}
					}
				}
				if (uskill != null || leaderSkill != null) {
					// With background effects on, the use-skill effect starts and 0.6 s is given
					// to it.
					if (Models.EnviromentOption.GetInstance ().BackEffectActive) {
						this.Quest.StartCoroutine (unitObject.showUseSkillEffect ());
						yield return new WaitForSeconds (0.6f);
					}
				}
			} else {
				yield return new WaitForSeconds (1.2f);
			}
			// Normal attacks select targets by "op"; a skill's or leader skill's TargetSelectKey
			// overrides it.
			string targetSelectKey = "op";
			if (uskill != null) {
				targetSelectKey = uskill.Skill.TargetSelectKey;
			}
			if (leaderSkill != null) {
				targetSelectKey = leaderSkill.TargetSelectKey;
			}

			BattleOperationManager battleOpManager = unitStatus.GetBattleOperationManager ();
			List<UnitStatus> targetUnitStatuses = battleOpManager.GetTargetUnits (targetSelectKey);
			List<UnitObject> targetUnitObjects = this.Quest.GetUnitObjects (targetUnitStatuses);

			// With no targets the unit stops moving and returns to its wait motion, so IsEnd's
			// IsMoving check can pass; no action hook runs.
			if (targetUnitStatuses.Count <= 0) {
				unitObject.IsMoving = false;
				unitObject.moveManager.SetWaitMotion (false);
				yield break;
			}

			// A jump attack marks its Jumping state's attack as ended; jumpAttackRate is reset to
			// 1.0 at the very end.
			bool isJumpAttack = unitStatus.HaveState<Jumping> ();
			if (isJumpAttack) {
				unitStatus.GetState<Jumping> ().AttackEnd = true;
			}
			beforeAction (unitObject, targetUnitObjects, uskill, leaderSkill, isAttackAction);


			if (isAttackAction) {
				bool stopFlag = false;
				PlayUnit.Remove (unitStatus);
				// Number of animation loops: the unit's own loop count by default, otherwise a
				// random count from the leader skill or the skill; the skill wins if both are
				// given.
				int animationLoopCount = unitObject.AttackAnimationLoopCount;
				if (leaderSkill != null) {
					animationLoopCount = leaderSkill.GetAttackCountAtRandom ();
				}
				if (uskill != null) {
					animationLoopCount = uskill.Skill.GetAttackCountAtRandom ();
				}
				unitObject.AttackAnimation (targetUnitObjects, uskill, leaderSkill, animationLoopCount);
				int targetHit = 0;
				int attackCount = unitObject.AttackCount;

				// Runs animationLoopCount × attackCount hits, each waiting for the "attack" state.
				// startAction runs only before the first hit, and RepeatEffect runs at the start
				// of each later loop when EffectLoopFlag is set. With 3 loops × 2 hits, doAction
				// gets indices 0 to 5 and a total of 6.
				for (int i=0; i<animationLoopCount; i++) {
					for (int j=0; j<attackCount; j++) {
						if (j == 0 && i == 0) {
							while (unitObject.AttackingState != "start") {
								yield return null;
							}
							startAction (unitObject, targetUnitObjects, uskill, leaderSkill);
							yield return null;
						}
						if (uskill != null) {
							if (uskill.Skill.EffectLoopFlag && j == 0 && i != 0) {
								RepeatEffect (unitObject, targetUnitObjects, uskill, leaderSkill);
							}
						}
						while (unitObject.AttackingState != "attack") {
							yield return null;
						}
						doAction (unitObject, targetUnitObjects, uskill, leaderSkill, targetHit, animationLoopCount * attackCount);

						targetHit++;
						yield return null;
					}
				}

				// Cleared after the last hit, so a promised spark affects only the hits of this
				// action.
				unitObject.IsPromisedSpark = false;
				while (unitObject.AttackingState != "end") {
					yield return null;
				}
				endAction (unitObject, targetUnitObjects, uskill, leaderSkill);
				yield return null;

			} else {
				// Effect-only path: one start, effect and end cycle. doAction gets loop index 0,
				// so the skill's other actions are applied.
				PlayUnit.Remove (unitStatus);
				unitObject.EffectAnimation (targetUnitObjects, uskill, leaderSkill);
			
				while (unitObject.AttackingState != "start") {
					yield return null;
				}
			
				startAction (unitObject, targetUnitObjects, uskill, leaderSkill);
			
				yield return null;
			
				while (unitObject.AttackingState != "effect") {
					yield return null;
				}
			
				doAction (unitObject, targetUnitObjects, uskill, leaderSkill);
				yield return null;
			
				while (unitObject.AttackingState != "end") {
					yield return null;
				}
			
				endAction (unitObject, targetUnitObjects, uskill, leaderSkill);
				yield return null;
			}
			
			
			// Holds the coroutine until IsMoving is cleared (endAction clears it) so that
			// PlayerAction's bookkeeping follows the animation.
			while (unitObject.IsMoving) {
				yield return null;
			}

			if (isJumpAttack) {
				unitStatus.jumpAttackRate = 1.0d;
			}
		}

		/// <summary>
		/// Removes the unit from PlayUnit after 0.5 s.
		/// </summary>
		private IEnumerator nextGo (UnitStatus unitStatus)
		{
			yield return new WaitForSeconds (0.5f);
			PlayUnit.Remove (unitStatus);
		}
		
		
		/// <summary>
		/// Predicts each target's damage without randomness and adds it to expectedDamage and
		/// targettingCount, which endAction takes away again. Only actions of type "attack" count,
		/// and each target's sum is truncated to int.
		/// </summary>
		public virtual void beforeAction (UnitObject unitObject, List<UnitObject> targetUnitObjects, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill, bool isAttackAction)
		{
			Logger.Log ("before action");
			
			UnitStatus unitStatus = unitObject.Structure;
			List<BattleActionBase> actionBases = null;
			if (uskill == null && leaderSkill == null) {
				actionBases = BattleActionBase.GetNormalAttackActions (unitObject.Structure);
			} else if (uskill != null) {
				actionBases = uskill.Skill.GetActions ();
			} else if (leaderSkill != null) {
				actionBases = leaderSkill.GetActions (LeaderSkillGameScore);
			}
			if (actionBases == null) {
				return;
			}

			// Normal attacks use AttackCount × AttackAnimationLoopCount. Skills and leader skills
			// use MoveSetting.AttackCount × AttackCountMax: 2 × 3 gives 6.
			int actionCount = unitObject.AttackCount * unitObject.AttackAnimationLoopCount;
			if (uskill != null) {
				actionCount = unitObject.MoveSetting.AttackCount * uskill.Skill.AttackCountMax;
			}
			if (leaderSkill != null) {
				actionCount = unitObject.MoveSetting.AttackCount * leaderSkill.AttackCountMax;
			}

			double factorPlus = 0;
			if (uskill != null) {
				factorPlus = uskill.CurrentLevelFactor;
			}

			for (int i=0; i<actionBases.Count; i++) {
				if (uskill != null) {
					actionBases [i].factorPlus = factorPlus;
				}
				actionBases [i].ActionCount = actionCount;
				if (IsUserAttack) {
					actionBases [i].IsRaidBbUserAttack = this.Quest.battle.IsRaidBb;
				} else {
					actionBases [i].IsRaidBbUserAttack = false;
				}
			}

			for (int i=0; i<targetUnitObjects.Count; i++) {
				UnitObject targetUnitObject = targetUnitObjects [i];

				double expectedDamage = 0;
				for (int j=0; j<actionBases.Count; j++) {
					if (actionBases [j].ActionType != "attack") {
						continue;
					}
					AttackAction action = (AttackAction)actionBases [j];
					action.NoRandomNess = true;
					expectedDamage += action.CalcDamage (this.Quest.battle, unitStatus, targetUnitObject.Structure);
				}
				targetUnitObject.Structure.expectedDamage += (int)expectedDamage;
				targetUnitObject.Structure.targettingCount++;
			}
		}
		
		
		/// <summary>
		/// Normal attacks and skills play the attack voice. The leader effect is produced only by
		/// the unit that is not a dummy. A "local" effect spawns at every target; "partial" and all
		/// other types spawn once, on the side of the first target, so at least one target is
		/// needed, which ProcessAction ensures.
		/// </summary>
		public virtual void startAction (UnitObject unitObject, List<UnitObject> targetUnitObjects, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill)
		{
			Logger.Log ("start action");
			QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance ();
			Models.BattleEffectStructure battleEffect = null;
			if (uskill == null && leaderSkill == null) {
				unitObject.playAttackVoice ();
				battleEffect = effectManager.GetNormalAttackEffect (unitObject.Structure);
			} else if (uskill != null) {
				unitObject.playAttackVoice ();
				battleEffect = effectManager.GetSkillEffect (uskill);
			} else if (leaderSkill != null && !unitObject.IsDammyAction) {
				battleEffect = effectManager.GetLeaderCardSkillEffect (leaderSkill);
			}
			if (battleEffect != null) {
				if (!string.IsNullOrEmpty (battleEffect.SoundEffect)) {
					SoundManager.Instance.PlaySE (battleEffect.SoundEffect);
				}
				
				if (battleEffect.EffectType == "local") {
					for (int i=0; i<targetUnitObjects.Count; i++) {
						this.Quest.StartCoroutine (this.Quest.GenerateEffectNearUnit (battleEffect, targetUnitObjects [i]));
					}
				} else if (battleEffect.EffectType == "partial") {
					this.Quest.StartCoroutine (this.Quest.GeneratePartialEffect (battleEffect, targetUnitObjects [0].Structure.IsPlayerUnit));
				} else {
					this.Quest.StartCoroutine (this.Quest.GenerateGlobalEffect (battleEffect, targetUnitObjects [0].Structure.IsPlayerUnit));
				}
			}
		}

		/// <summary>
		/// Same effect choice and placement as startAction but without the sound or voice; it is
		/// used for the later animation loops.
		/// </summary>
		public void RepeatEffect (UnitObject unitObject, List<UnitObject> targetUnitObjects, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill)
		{
			QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance ();
			Models.BattleEffectStructure battleEffect = null;
			if (uskill == null && leaderSkill == null) {
				battleEffect = effectManager.GetNormalAttackEffect (unitObject.Structure);
			} else if (uskill != null) {
				battleEffect = effectManager.GetSkillEffect (uskill);
			} else if (leaderSkill != null && !unitObject.IsDammyAction) {
				battleEffect = effectManager.GetLeaderCardSkillEffect (leaderSkill);
			}
			if (battleEffect != null) {
				if (battleEffect.EffectType == "local") {
					for (int i=0; i<targetUnitObjects.Count; i++) {
						this.Quest.StartCoroutine (this.Quest.GenerateEffectNearUnit (battleEffect, targetUnitObjects [i]));
					}
				} else if (battleEffect.EffectType == "partial") {
					this.Quest.StartCoroutine (this.Quest.GeneratePartialEffect (battleEffect, targetUnitObjects [0].Structure.IsPlayerUnit));
				} else {
					this.Quest.StartCoroutine (this.Quest.GenerateGlobalEffect (battleEffect, targetUnitObjects [0].Structure.IsPlayerUnit));
				}
			}
		}
		
		/// <summary>
		/// Applies the real result of one hit to every target. Attack actions run on every hit with
		/// LoopCount and ActionCount set; other actions, such as states, run only on hit 0. Skills
		/// add their level bonuses to both lists.
		/// </summary>
		public virtual void doAction (UnitObject unitObject, List<UnitObject> targetUnitObjects, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill, int loopCount = 0, int totalLoopCount = 0)
		{
			List<BattleActionBase> actionBases = null;
			List<BattleActionBase> actionBasesOther = null;
			if (uskill == null && leaderSkill == null) {
				actionBases = BattleActionBase.GetNormalAttackActions (unitObject.Structure);
			} else if (uskill != null) {
				Models.CardSkillStructure skill = uskill.Skill;
				actionBases = skill.GetAttackActions ();
				actionBasesOther = skill.GetOtherActions ();
			} else if (leaderSkill != null) {
				actionBases = leaderSkill.GetAttackActions (LeaderSkillGameScore);
				actionBasesOther = leaderSkill.GetOtherActions (LeaderSkillGameScore);
			}
			if (actionBases == null && actionBasesOther == null) {
				return;
			}
			double factorPlus = 0;
			double effectFactorPlus = 0;
			int effectTurnPlus = 0;
			double probabilityPlus = 0;
			bool IsSkillPassiveEffect = false;
			if (uskill != null) {
				factorPlus = uskill.CurrentLevelFactor;
				effectFactorPlus = uskill.GetCurrentLevelEffectFactor ();
				effectTurnPlus = uskill.GetCurrentLevelTurn ();
				probabilityPlus = uskill.GetCurrentLevelProbability ();

				IsSkillPassiveEffect = true;
			}
			
			for (int i=0; i<actionBases.Count; i++) {
				if (uskill != null) {
					actionBases [i].factorPlus = factorPlus;
				}
				if (IsUserAttack) {
					actionBases [i].IsRaidBbUserAttack = this.Quest.battle.IsRaidBb;
				} else {
					actionBases [i].IsRaidBbUserAttack = false;
				}
				actionBases [i].ActionCount = totalLoopCount;
				actionBases [i].LoopCount = loopCount;
			}
			if (actionBasesOther != null) {
				for (int i=0; i<actionBasesOther.Count; i++) {
					if (IsSkillPassiveEffect) {
						actionBasesOther [i].effectFactorPlus = effectFactorPlus;
						actionBasesOther[i].effectTurnPlus = effectTurnPlus;
						actionBasesOther[i].probabilityPlus = probabilityPlus;
					}
				}
			}

			UnitStatus actor = unitObject.Structure;
			for (int i=0; i<targetUnitObjects.Count; i++) {
				UnitObject targetUnitObject = targetUnitObjects [i];
				// A promised spark forces IsSparked on every target; otherwise each target decides
				// it against the attacker.
				if (unitObject.IsPromisedSpark) {
					targetUnitObject.Structure.IsSparked = true;
				} else {
					targetUnitObject.Structure.IsSparked = targetUnitObject.Structure.IsSparkAttack (unitObject.Structure);
				}
				List<ActionLog> actionLogs = new List<ActionLog> ();
				if (actionBases != null) {
					actionLogs.AddRange (this.Quest.battle.ProcessAction (actor, targetUnitObject.Structure, actionBases));
				}
				if (loopCount == 0 && actionBasesOther != null) {
					actionLogs.AddRange (this.Quest.battle.ProcessAction (actor, targetUnitObject.Structure, actionBasesOther));
				}
				// drain
				ProcessDrain (actor, actionLogs);
				targetUnitObject.Structure.AfterAttacked (actionLogs, unitObject.Structure);
			}
		}

		/// <summary>
		/// For each Drain log with negative RealDamage, the actor is healed by 30 percent of its
		/// magnitude: -200 gives (int)(-200 × -0.3) = 60. The cure logs are gathered first and
		/// appended after the loop, so the list is not changed while it is being enumerated.
		/// </summary>
		void ProcessDrain (UnitStatus actor, List<ActionLog> actionLogs)
		{
			List<ActionLog> cureLogs = new List<ActionLog> ();
			foreach (ActionLog log in actionLogs) {
				if (log.SpecialAttack == "Drain" && log.RealDamage < 0) {
					ActionLog cureLog = new ActionLog ();
					cureLog.ActionCount = log.ActionCount;
					cureLog.SpecialAttack = log.SpecialAttack;
					cureLog.Dt = DateTime.Now;
					cureLog.LogType = "cure";
					cureLog.CureTypeKey = "hp";
					cureLog.UpdateValue = (int)(log.RealDamage * -0.3);
					cureLog.RealUpdateValue = actor.UpdateToughness (cureLog.UpdateValue, cureLog);
					cureLogs.Add (cureLog);
				}
			}
			actionLogs.AddRange (cureLogs);
		}
		
		/// <summary>
		/// Clears IsMoving and subtracts the same no-randomness damage prediction and target count
		/// that beforeAction added.
		/// </summary>
		public virtual void endAction (UnitObject unitObject, List<UnitObject> targetUnitObjects, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill)
		{
			Logger.Log ("end attack");
			unitObject.IsMoving = false;
			List<BattleActionBase> actionBases = null;
			if (uskill == null && leaderSkill == null) {
				actionBases = BattleActionBase.GetNormalAttackActions (unitObject.Structure);
			} else if (uskill != null) {
				actionBases = uskill.Skill.GetAttackActions ();
			} else if (leaderSkill != null) {
				actionBases = leaderSkill.GetAttackActions (LeaderSkillGameScore);
			}
			if (actionBases != null) {
				double factorPlus = 0;
				if (uskill != null) {
					factorPlus = uskill.CurrentLevelFactor;
				}
				for (int i=0; i<actionBases.Count; i++) {
					if (uskill != null) {
						actionBases [i].factorPlus = factorPlus;
					}
					if (IsUserAttack) {
						actionBases [i].IsRaidBbUserAttack = this.Quest.battle.IsRaidBb;
					} else {
						actionBases [i].IsRaidBbUserAttack = false;
					}
				}

				for (int i=0; i<targetUnitObjects.Count; i++) {
					double expectedDamage = 0;
					for (int j=0; j<actionBases.Count; j++) {
						AttackAction action = (AttackAction)actionBases [j];
						action.NoRandomNess = true;
						expectedDamage += action.CalcDamage (this.Quest.battle, unitObject.Structure, targetUnitObjects [i].Structure);
					}
					targetUnitObjects [i].Structure.expectedDamage -= (int)expectedDamage;
					targetUnitObjects [i].Structure.targettingCount--;
				}
			}
		}
		
		/// <summary>
		/// For each attack log that did not miss: plays the attacker's sound, spawns a drop (except
		/// for AutoCounter), and shows the critical and spark texts. Gold is scaled by the gold
		/// bonus; Mp by the skill bonus and then the attribute bonus, truncated at each step: 10 ×
		/// 1.2 = 12, then × 1.5 = 18.
		/// </summary>
		public void OnEnemyAttacked (UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus)
		{
			Logger.Log ("EnemyIsAttacked");
			UnitObject attackerUnitObject = this.Quest.GetUnitObject (attackerUnitStatus);
			UnitObject unitObject = this.Quest.GetUnitObject (unitStatus);
			string attributeKey = attackerUnitStatus.ucard.Card.Type.KeyName;
			for (int i=0; i<actionLogs.Count; i++) {
				if (actionLogs [i].LogType == "attack") {
					if (actionLogs [i].IsMissAttack) {
						continue;
					}
					attackerUnitObject.playAttackSE ();
					//  AutoCounter はスキル回復なし
					if (actionLogs [i].SpecialAttack != "AutoCounter") {
						Models.DroppedObjectStructure dro = this.Quest.battle.GetAttackReward (unitStatus, actionLogs [i]);
						if (dro != null) {
							dro.Gold = (int)(dro.Gold * (float)Utility.Singleton<Utility.G>.Instance.User.St.GetEffectiveBonus ("gold"));
							float bonus = (float)Utility.Singleton<Utility.G>.Instance.User.St.GetEffectiveBonus ("skill");
							dro.Mp = (int)(dro.Mp * bonus);
							dro.Mp = (int)(dro.Mp * (float)Utility.Singleton<Utility.G>.Instance.User.St.GetEffectiveAttrTypeBonus ("skill", attributeKey));
							this.Quest.AppearDroppedObject (dro, unitObject, actionLogs [i]);
						}
					}
					if (actionLogs [i].IsCritical) {
						this.Quest.StartCoroutine (unitObject.showCriticalText ());
					}
					if (actionLogs [i].IsSparked) {
						this.Quest.StartCoroutine (unitObject.showSparkText ());
					}
				}
			}
		}
		
		/// <summary>
		/// A new Berserk state takes manual control away. If the unit can still act and has not
		/// started, an automatic normal attack is scheduled.
		/// </summary>
		public void OnAddBattleState (UnitStatus unitStatus, BattleStateBase battleState)
		{
			if (battleState == null) {
				return;
			}
			// 狂化
			if (battleState.GetType () == typeof(Berserk)) {
				DisableMainButtonEvents (unitStatus);
				if (unitStatus.IsActable && !unitStatus.IsStartAction) {
					this.Quest.StartCoroutine (BerserkAction (unitStatus));
				}
			}
		}
		
		public IEnumerator BerserkAction (UnitStatus unitStatus)
		{
			BerserkerCount++;
			// A delay that grows with each berserk attack spaces the berserk attacks apart.
			yield return new WaitForSeconds (0.4f * BerserkerCount);
			StartNormalAttack (unitStatus);
			yield return null;
		}

		/// <summary>
		/// Removing Palsy or Confusion from a unit that has not started gives it back its button.
		/// If the next-turn button was live, it is swapped for turn skip, since a unit can act
		/// again.
		/// </summary>
		public void OnDeleteBattleState (UnitStatus unitStatus, BattleStateBase battleState)
		{
			if (battleState == null) {
				return;
			}
			
			Type type = battleState.GetType ();
			if ((type == typeof(Palsy) || type == typeof(Confusion)) && !unitStatus.IsStartAction) {
				SetMainButtonEvents (unitStatus);

				BoxCollider next = this.Quest.go_NextTurnButton.GetComponent<BoxCollider> ();
				if (next.enabled) {
					this.Quest.StartCoroutine (this.Quest.disableNextTurnBtn ());
					this.Quest.StartCoroutine (this.Quest.enableTurnSkipButton ());
				}
			}
		}
		
		/// <summary>
		/// Retargets first. After the tutorial, a secret box, a granted card and a mimic are
		/// checked in that order, and the first hit spawns its drop and returns. The plain treasure
		/// box is checked last, also during the tutorial.
		/// </summary>
		public void OnEnemyDead (UnitStatus unitStatus)
		{
			Logger.Log ("EnemyIsDead");
			this.Quest.battle.InitTargetEnemy ();
			this.Quest.InvokeChangeTargetEnemy (false);
			
			if (this.Quest.user.St.EndTutorial) {
				// 秘宝
				int id = this.Quest.battle.GetSecretBox (unitStatus);
				if (id != -1) {
					GameObject unitGo = this.Quest.GetUnitGo (unitStatus);
					this.Quest.AppearDroppedSecretTreasureBox (id, unitGo.transform);
					return;
				}
				// 授与カード
				Models.UserCardStructure card = this.Quest.battle.GetRandomCard (unitStatus);
				if (card != null) {
					GameObject unitGo = this.Quest.GetUnitGo (unitStatus);
					this.Quest.AppearDroppedCard (card, unitGo.transform);
					return;
				}
				// ミミック
				Models.EnemyCardStructure enemy = this.Quest.battle.GetTreasureBoxEnemy (unitStatus);
				if (enemy != null) {
					// A mimic also raises the quest history's total_mimic_kill_count.
					this.Quest.battle.userQuestHistory ["total_mimic_kill_count"] ++;
					GameObject unitGo = this.Quest.GetUnitGo (unitStatus);
					this.Quest.AppearDroppedTreasureBoxEnemy (enemy, unitGo.transform, unitStatus.deckPosition);
					return;
				}
			}
			// 宝箱
			Models.QuestBattleRewardStructure treasureBox = this.Quest.battle.GetTreasureBox (unitStatus);
			if (treasureBox != null) {
				GameObject unitGo = this.Quest.GetUnitGo (unitStatus);
				this.Quest.AppearDroppedTreasureBox (treasureBox, unitGo.transform, unitStatus.deckPosition);
				return;
			}
			
		}

		/// <summary>
		/// Only switching auto on counts; switching it off does not clear changeToAuto.
		/// </summary>
		public virtual void onToggleAutoBattle (bool currentState)
		{
			if (currentState) {
				changeToAuto = true;
			}
		}

		/// <summary>
		/// True while any own unit's object is still moving; it gates the spawn of an evoked unit.
		/// </summary>
		private bool IsAnyOwnUnitMoving ()
		{
			for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
				UnitObject unitObject = this.Quest.GetUnitObject (this.Quest.battle.OwnUnitStatuses [i]);
				if (unitObject.IsMoving) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True while any own unit is in a special action; it gates the spawn of an evoked unit.
		/// </summary>
		private bool IsAnyOwnUnitSpecial ()
		{
			for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
				if (this.Quest.battle.OwnUnitStatuses [i].IsSpecialAction) {
					return true;
				}
			}
			return false;
		}
	
		/// <summary>
		/// Stays false while the turn title is shown, the player still has to press next turn, an
		/// enemy is about to die, an own unit is moving or in a special action, or an evocation is
		/// pending. After that it ends on turn skip, auto, all enemies dead or all own units ended.
		/// </summary>
		public override bool IsEnd ()
		{
			if (this.Quest.go_TurnTitle != null) {
				return false;
			}
			// A visible next-turn button means the phase waits for the player unless a skip or a
			// switch to auto is pending.
			if (Quest.go_NextTurnButton.activeSelf && !this.Quest.battle.isTurnSkip && !changeToAuto) {
				return false;
			}
			for (int i=0; i<this.Quest.battle.EnemyUnitStatuses.Count; i++) {
				if (this.Quest.battle.EnemyUnitStatuses [i].IsWillDead) {
					return false;
				}
			}
			for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
				UnitObject unitObject = this.Quest.GetUnitObject (this.Quest.battle.OwnUnitStatuses [i]);
				if (unitObject.IsMoving) {
					return false;
				}
			}
			for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
				if (this.Quest.battle.OwnUnitStatuses [i].IsSpecialAction) {
					return false;
				}
			}
			if (EvocationReserved) {
				return false;
			}
			if (this.Quest.battle.isTurnSkip) {
				return true;
			}
			if (changeToAuto) {
				return true;
			}
			if (this.Quest.battle.AllEnemyDead ()) {
				return true;
			}
			if (this.Quest.battle.AllOwnEndAction ()) {
				return true;
			}
			return false;
		}
		
		public override void OnEnd ()
		{
			Logger.Log ("end : UserAttackSceneStateAction");
			// Skipped when Start returned early, since nothing was subscribed then.
			if (!IsSkipEventHandler) {
				this.Quest.battle.toggleAutoBattleHandler -= onToggleAutoBattle;
				this.Quest.StartCoroutine (this.Quest.disableTurnSkipButton ());
				for (int i=0; i<this.Quest.battle.EnemyUnitStatuses.Count; i++) {
					UnitStatus unitStatus = this.Quest.battle.EnemyUnitStatuses [i];
					UnitObject unitObject = this.Quest.GetUnitObject (unitStatus);
					unitObject.clickHandler -= ToggleShowTargetEnemyIcon;
					unitStatus.attackedHandler -= OnEnemyAttacked;
					unitStatus.deadHandler -= OnEnemyDead;
				}
				List<UnitStatus> unitStatues = this.Quest.battle.GetAliveUnits (true, true);
				for (int i=0; i<unitStatues.Count; i++) {
					unitStatues[i].addBattleStateHandler -= OnAddBattleState;
					unitStatues[i].delBattleStateHandler -= OnDeleteBattleState;
				}
				for (int i=0; i<this.Quest.battle.OwnUnitStatuses.Count; i++) {
					UnitStatus unitStatus = this.Quest.battle.OwnUnitStatuses [i];
					
					// Clears IsStartAction on every own unit so that the next turn begins with all
					// of them unstarted.
					unitStatus.IsStartAction = false;
					MainButtonObject button = this.Quest.GetMainButtonObject (unitStatus);
					button.clickHandler -= StartNormalAttack;
					button.flickRightHandler -= StartSkill1;
					button.flickLeftHandler -= StartSkill2;
					button.DisableButton ();
				}
			}
			this.Quest.StartCoroutine (this.Quest.disableNextTurnBtn ());

			this.Quest.InvokeHideTargetEnemyIcon ();

			// Next state in order of priority: auto attack, gathering of dropped items, turn
			// update when all enemies are dead, otherwise the enemy's attack.
			if (changeToAuto) {
				nextState = QuestBattleSceneState.AutoUserAttack;
			} else if (this.Quest.DroppedObjectCount > 0) {
				nextState = QuestBattleSceneState.GatheringDropItem;
			} else if (this.Quest.battle.AllEnemyDead ()) {
				nextState = QuestBattleSceneState.UpdateTurn;
			} else {
				nextState = QuestBattleSceneState.EnemyAttack;
			}
		}
	}
}
