/*
 * Runs the player's attack phase of the tutorial battle, from wiring up input to choosing the next
 * battle state. Start subscribes handlers on enemy and own units and binds each actable unit's
 * main button, so a click, right flick or left flick starts a normal attack, first skill or second
 * skill. Each action runs PlayerAction, which awaits ProcessAction: it picks targets, coordinates
 * skill cut-ins through ActionWaitUnitCount, IsNextCutinWait and Quest.SkillCutinUnitStatuses, and
 * calls beforeAction, startAction, doAction and endAction as the unit object's AttackingState
 * advances. IsEnd reports when every animation has settled, and OnEnd removes the handlers Start
 * added and sets nextState.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Utility;
using Models;

using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using C.TutorialBattle.ViewModel;


namespace C.TutorialBattle.SceneStateAction
{
	/// <summary>
	/// 味方の攻撃状態の共通処理が記述されたクラス。
	/// </summary>
	public class UserAttackSceneStateAction : QuestBattleSceneStateActionBase
	{
		/// <summary>
		/// アクション待ちのユニットの数
		/// </summary>
		public int ActionWaitUnitCount;
		/// <summary>
		/// 次カットインを待つフラグ
		/// </summary>
		public bool IsNextCutinWait;
		/// <summary>
		/// リーダースキルのゲームスコア
		/// </summary>
		public int LeaderSkillGameScore = 100;
		
		public UserAttackSceneStateAction( TutorialBattleController context ) : base( context ) { }
		
		/// <summary>
		/// 行動フェイズ中でまだ行動していない自ユニットの数を返す。
		/// </summary>
		public int GetActableOwnUnitCount()
		{
			int count = 0;
			// Counts own units whose IsActable is set, including zero when the list is empty.
			for( int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++ )
			{
				if( !Quest.battle.OwnUnitStatuses[i].IsActable ) continue;
				count++;
			}
			return count;
		}
		
		/// <summary>
		/// 状態開始時に呼ばれるコルーチン。
		/// </summary>
		public override IEnumerator Start()
		{
			//エフェクトOn
			if( EnviromentOption.GetInstance().BackEffectActive )
			{
				// The gauge-max cut-in plays once per full charge, because
				// isLeaderSkillChargeFinish stays set until StartLeaderSkill clears it. Otherwise
				// the player's turn-start animation plays. Both are skipped when BackEffectActive
				// is off.
				if( Quest.battle.leaderSkillGauge >= Quest.battle.maxLeaderSkillGauge && Quest.battle.CanUseLeaderSkill && !Quest.battle.isLeaderSkillChargeFinish )
				{
					Quest.battle.isLeaderSkillChargeFinish = true;
					yield return Quest.StartCoroutine( Quest.ShowGaugeMaxCutin() );
				}
				else
				{
					//味方のターン開始演出に設定する。
					bool player = true;
					yield return Quest.StartCoroutine( Quest.ShowStartTurnAnimation( player ) );
				}
			}
			
			//ourUnitを通知先に追加
			List<UnitStatus> unitStatues = Quest.battle.GetAliveUnits( true, true );
			// Only living own units are subscribed here. The own-unit loop further down subscribes
			// the rest.
			for( int i = 0; i < unitStatues.Count; i++ )
			{
				unitStatues[i].delBattleStateHandler += OnDeleteBattleState;
			}
			
			if( Quest.battle.CanUseLeaderSkill )
			{
				//リーダースキルボタンのボタン有効化
				MagiaBreakGauge gauge = Quest.go_ButtonArea.transform.FindChild( "MagiaBreakGauge" ).gameObject.GetComponent<MagiaBreakGauge>();
				// The gauge's enableButton runs as a separate coroutine and is not awaited.
				Quest.StartCoroutine( gauge.enableButton() );
			}
			
			//targetEnemyを設定する
			Quest.battle.InitTargetEnemy();
			// The target is reset at the start of each attack phase, and the marker is refreshed
			// with false. A player click passes true instead.
			Quest.InvokeChangeTargetEnemy( false );
			
			//敵ユニットの初期化
			for( int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++ )
			{
				UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];
				UnitObject unitObject = Quest.GetUnitObject( unitStatus );
				
				// Clicking an enemy selects it as the attack target or toggles its marker (see
				// ToggleShowTargetEnemyIcon).
				unitObject.clickHandler += ToggleShowTargetEnemyIcon;
				
				//敵ユニットに通知先を追加
				unitStatus.attackedHandler += OnEnemyAttacked;
				// OnEnd removes both handlers, so they are active only during this phase.
				unitStatus.deadHandler += OnEnemyDead;
				
				//予想ダメージ量の初期化
				unitStatus.expectedDamage = 0;
			}
			
			//ourUnitに通知先を追加
			for( int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++ )
			{
				UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
				// Removing before adding leaves one subscription per unit. This holds both for
				// living units added in the loop above and for units added here for the first
				// time.
				unitStatus.delBattleStateHandler -= OnDeleteBattleState;
				unitStatus.delBattleStateHandler += OnDeleteBattleState;
				// Units that cannot act this turn get a disabled button. OnDeleteBattleState can
				// re-enable one later.
				if (unitStatus.IsActable) {
					SetMainButtonEvents(unitStatus);
				} else {
					DisableMainButtonEvents(unitStatus);
				}
			}
			
			yield return null;
		}
		/// <summary>
		/// Removes handlers before adding them, so repeated calls, for example from Start and again
		/// when paralysis clears, do not stack handlers and fire an action twice. Click binds to a
		/// normal attack, right flick to skill 1 and left flick to skill 2.
		/// </summary>
		public void SetMainButtonEvents(UnitStatus unitStatus) {
			MainButtonObject mc = Quest.GetMainButtonObject( unitStatus );
			mc.clickHandler -= StartNormalAttack;
			mc.flickRightHandler -= StartSkill1;
			mc.flickLeftHandler -= StartSkill2;
			mc.clickHandler += StartNormalAttack;
			mc.flickRightHandler += StartSkill1;
			mc.flickLeftHandler += StartSkill2;
			mc.EnableButton();
			mc.FlickEnable();
		}
		public void DisableMainButtonEvents(UnitStatus unitStatus) {
			MainButtonObject mc = Quest.GetMainButtonObject( unitStatus );
			mc.DisableButton();
			mc.FlickDisable();
		}
		
		/// <summary>showTargetEnemyのトグル処理</summary>
		public void ToggleShowTargetEnemyIcon( UnitStatus target )
		{
			// Clicking a different enemy, or clicking when no target exists, always shows the
			// marker. Clicking the current target toggles it, so two clicks on the same enemy hide
			// it again.
			UnitStatus targetEnemy = Quest.battle.GetTargetEnemy();
			if( targetEnemy == null || targetEnemy.deckPosition != target.deckPosition )
			{
				Quest.battle.showTargetEnemyIcon = true;
			}
			else
			{
				Quest.battle.showTargetEnemyIcon = !Quest.battle.showTargetEnemyIcon;
			}
			
			Quest.battle.SetTargetEnemy( target );
			Quest.InvokeChangeTargetEnemy( true );
			
			SoundManager.Instance.PlaySE( "SE041" );
		}

		/// <summary>通常攻撃開始</summary>
		public void StartNormalAttack( UnitStatus attacker )
		{
			// The unit is marked as started before anything else. OnDeleteBattleState checks that
			// flag, so lifting paralysis cannot rebind the button mid-action.
			attacker.SetStartAction( true );
			
			//ボタンのイベントを無効化する。
			GameObject mainButton = Quest.GetMainButtonGo( attacker );
			// Only the button is disabled. Flick handlers stay bound, but both skill paths check
			// CanUseSkill first.
			mainButton.GetComponent<MainButtonObject>().DisableButton();
			
			//通常攻撃を開始。
			Quest.StartCoroutine( PlayerAction( attacker, null, null ) );
			
			// PlayerAction is started without waiting, so this records the action at once. Two
			// nulls mean a normal attack.
			Quest.battle.SetLastAction( null, null );
		}

		/// <summary>スキル１の発動を開始</summary>
		public void StartSkill1( UnitStatus actor )
		{
			// Returns before any state changes when the unit has no skill or cannot use it.
			if( actor.USkills.Count == 0 ) return;
			UserCardSkillStructure uskill = actor.USkills[0];
			
			if( !actor.CanUseSkill( uskill ) ) return;
			
			actor.SetStartAction( true );
			
			//ボタンのイベントを無効化する。
			GameObject mainButton = Quest.GetMainButtonGo( actor );
			mainButton.GetComponent<MainButtonObject>().DisableButton();
			
			//MPを消費して、スキル攻撃開始。
			actor.UpdateMp( -25 * uskill.UseMp );
			Quest.StartCoroutine( PlayerAction( actor, uskill, null ) );
			
			Quest.battle.SetLastAction( uskill.Skill, null );
		}

		/// <summary>スキル２の発動を開始</summary>
		public void StartSkill2( UnitStatus actor )
		{
			// Skill 2 is the second entry in USkills, so at least two skills are required.
			if( actor.USkills.Count <= 1 ) return;
			UserCardSkillStructure uskill = actor.USkills[1];
			
			if( !actor.CanUseSkill( uskill ) ) return;
			
			actor.SetStartAction( true );
			
			//ボタンのイベントを無効化する。
			GameObject mainButton = Quest.GetMainButtonGo( actor );
			mainButton.GetComponent<MainButtonObject>().DisableButton();
			
			//MPを消費して、スキル攻撃開始。
			actor.UpdateMp( -25 * uskill.UseMp );
			Quest.StartCoroutine( PlayerAction( actor, uskill, null ) );
			
			Quest.battle.SetLastAction( uskill.Skill, null );
		}
		
		/// <summary>リーダースキル発動を開始</summary>
		public void StartLeaderSkill( UnitStatus actor, int gameScore )
		{
			// Returns without changes when leader skills are unavailable or the unit's card has no
			// leader skill.
			if( !Quest.battle.CanUseLeaderSkill ) return;
			
			LeaderCardSkillStructure leaderSkill = actor.ucard.LeaderSkill;
			if( leaderSkill == null ) return;
			
			// The score is kept in a field because beforeAction, doAction and endAction each
			// rebuild the leader actions from it.
			LeaderSkillGameScore = gameScore;
			
			//最大値から対象外のスキルゲージを消費する。
			Quest.battle.UpdateLeaderSkillGauge( -100 );
			
			//ブロッキング状態のリセット
			Quest.battle.currentBlockComboCount = 0;
			BlockingCombo bc = Quest.go_BlockingCombo.GetComponent<BlockingCombo>();
			// The combo count is reset to 0, and the combo text is updated with that value in a
			// coroutine that is not awaited.
			Quest.StartCoroutine( bc.UpdateComboText( false, Quest.battle.currentBlockComboCount ) );
			
			//リーダースキルゲージの状態をリセットする。
			Quest.battle.isLeaderSkillChargeFinish = false;
			
			//キャラごとにリーダースキルアクションを実行する。
			Quest.StartCoroutine( StartLeaderSkillActions( actor, leaderSkill ) );
			
			Quest.battle.SetLastAction( null, leaderSkill );
		}
		/// <summary>
		/// Starts a PlayerAction for every unit on the actor's side, each 0.1 seconds after the one
		/// before, without waiting for any of them to finish. The first living unit acts for real.
		/// Every other living unit and every dead unit is flagged as a dummy, so startAction shows
		/// no leader effect for it.
		/// </summary>
		public IEnumerator StartLeaderSkillActions( UnitStatus actor, LeaderCardSkillStructure leaderSkill )
		{
			//まずは生存者から
			List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits( actor.IsPlayerUnit, true );
			for( int i = 0; i < unitStatuses.Count; i++ )
			{
				if( i != 0 )
				{
					//リーダー以外は全てダミーアクションにする。単なる視覚的なもの。dispPropertyが0でなければダミーアクションとして行動することができるようにする。
					UnitObject charaObj = Quest.GetUnitObject( unitStatuses[i] );
					charaObj.IsDammyAction = true;
				}
				
				Quest.StartCoroutine( PlayerAction( unitStatuses[i], null, leaderSkill ) );
				yield return new WaitForSeconds( 0.1f );
			}
			
			//次に、死者。死人には鞭を打つ的な？w
			List<UnitStatus> deadUnitStatuses = Quest.battle.GetDeadUnits( actor.IsPlayerUnit );
			for( int i = 0; i < deadUnitStatuses.Count; i++ )
			{
				//全てダミーアクションにする。単なる視覚的なもの。dispPropertyが0でなければダミーアクションとして行動することができるようにする。
				UnitObject charaObj = Quest.GetUnitObject( deadUnitStatuses[i] );
				charaObj.IsDammyAction = true;
				
				Quest.StartCoroutine( PlayerAction( deadUnitStatuses[i], null, leaderSkill ) );
				yield return new WaitForSeconds( 0.1f );
			}
			
			yield return null;
		}
		
		/// <summary>ユニットの行動プロセスを実行</summary>
		public IEnumerator PlayerAction( UnitStatus unitStatus, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill )
		{
			// Waits for the whole action to finish. Leader-skill units are ended in bulk further
			// down instead of one at a time.
			yield return Quest.StartCoroutine( ProcessAction( unitStatus, uskill, leaderSkill ) );
			if( leaderSkill == null ) unitStatus.SetEndAction( true );
			
			if( uskill != null )
			{
				// The count is clamped at 0 so that extra decrements cannot push it negative.
				ActionWaitUnitCount--;
				if( ActionWaitUnitCount <= 0 ) ActionWaitUnitCount = 0;
				
				Quest.SkillCutinUnitStatuses.Remove( unitStatus );
				// After leaving the cut-in list, the unit waits until the cut-in object is gone
				// and no other skill user is still waiting before it hides its special-action
				// display.
				while( Quest.go_SkillCutin != null || ( ActionWaitUnitCount > 0 ) )
				{
					yield return null;
				}
				yield return Quest.StartCoroutine( Quest.HideUnitSpecialAction( unitStatus, true ) );
			}
			if( leaderSkill != null )
			{
				yield return Quest.StartCoroutine( Quest.HideUnitSpecialAction( unitStatus, true ) );
				
				for( int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++ )
				{
					UnitStatus status = Quest.battle.OwnUnitStatuses[i];
					UnitObject charaObj = Quest.GetUnitObject( status );
					charaObj.IsDammyAction = false;
					// Every own unit that can still act is ended, so a leader skill uses up the
					// remaining actions of the turn. The dummy flags set by
					// StartLeaderSkillActions are cleared for all own units.
					if( status.IsActable ) status.SetEndAction( true );
				}
			}
			
			yield break;
		}
		
		/// <summary>
		/// 対象ユニットオブジェクトリストの取得
		/// </summary>
		public List<UnitObject> GetTargetUnitObjects( UnitStatus unitStatus, string selectKey )
		{
			// Maps a target key to unit objects. "all" and "whole_field" are exact matches, and
			// the prefixed keys use StartsWith, so "all_op" and "all_type…" never reach the "all"
			// branch. An unrecognised key returns an empty list, which ProcessAction treats as
			// nothing to do.
			bool isPlayerUnit = unitStatus.IsPlayerUnit;
			List<UnitObject> targetUnitObjects = new List<UnitObject>();
			if( selectKey == "self" )
			{
				UnitObject unitObject = Quest.GetUnitObject( unitStatus );
				targetUnitObjects.Add( unitObject );
			}
			else if( selectKey == "all" )
			{
				bool playerUnit = isPlayerUnit;
				List<UnitStatus> targets = Quest.battle.GetAliveUnits( playerUnit, true );
				targetUnitObjects = Quest.GetUnitObjects( targets );
			}
			else if( selectKey == "op" )
			{
				// Passing !isPlayerUnit selects the other side. A non-player actor gets its target
				// from GetEnemyAttackTarget. A player actor uses GetAttackTarget with the
				// "default" mode. A null result leaves the list empty.
				bool isOppnentTarget = !isPlayerUnit;
				UnitStatus target;
				//対象ユニットの取得
				if( isOppnentTarget ) target = Quest.battle.GetEnemyAttackTarget();
				else target = Quest.battle.GetAttackTarget( isOppnentTarget, "default" );
				if( target != null )
				{
					UnitObject targetUnitObject = Quest.GetUnitObject( target );
					targetUnitObjects.Add( targetUnitObject );
				}
			}
			else if( selectKey == "all_op" )
			{
				bool isOppnentTarget = !isPlayerUnit;
				List<UnitStatus> targets = Quest.battle.GetAliveUnits( isOppnentTarget, true );
				targetUnitObjects = Quest.GetUnitObjects( targets );
			}
			else if( selectKey.StartsWith( "all_type" ) )
			{
				bool playerUnit = isPlayerUnit;
				// Keeps only living units on the actor's own side whose card type id appears in
				// the ids parsed from the key.
				List<string> typeIds = BattleOperationManager.ExtractTypeIds( selectKey );
				List<UnitStatus> targets = new List<UnitStatus>();
				List<UnitStatus> aliveTargets = Quest.battle.GetAliveUnits( playerUnit, true );
				for( int i = 0; i < aliveTargets.Count; i++ )
				{
					string typeid = aliveTargets[i].ucard.Card.Type.Id;
					if( typeIds.Contains( typeid ) )
					{
						targets.Add( aliveTargets[i] );
					}
				}
				targetUnitObjects = Quest.GetUnitObjects( targets );
			}
			else if( selectKey.StartsWith( "random2_op" ) )
			{
				bool isOppnentTarget = !isPlayerUnit;
				// Takes up to 2, 3 or 4 living opponents as a wrapped run of consecutive entries
				// (see GetSampleUnitStatuses).
				List<UnitStatus> aliveTargets = GetSampleUnitStatuses( Quest.battle.GetAliveUnits( isOppnentTarget, true ), 2 );
				targetUnitObjects = Quest.GetUnitObjects( aliveTargets );
			}
			else if( selectKey.StartsWith( "random3_op" ) )
			{
				bool isOppnentTarget = !isPlayerUnit;
				List<UnitStatus> aliveTargets = GetSampleUnitStatuses( Quest.battle.GetAliveUnits( isOppnentTarget, true ), 3 );
				targetUnitObjects = Quest.GetUnitObjects( aliveTargets );
			}
			else if( selectKey.StartsWith( "random4_op" ) )
			{
				bool isOppnentTarget = !isPlayerUnit;
				List<UnitStatus> aliveTargets = GetSampleUnitStatuses( Quest.battle.GetAliveUnits( isOppnentTarget, true ), 4 );
				targetUnitObjects = Quest.GetUnitObjects( aliveTargets );
			}
			else if( selectKey == "whole_field" )
			{
				List<UnitStatus> targets = Quest.battle.GetAliveUnits( true, true );
				targets.AddRange( Quest.battle.GetAliveUnits( false, true ) );
				targetUnitObjects = Quest.GetUnitObjects( targets );
			}
			else if( selectKey.StartsWith( "whole_type" ) )
			{
				// Applies the same type filter as "all_type", but over living units on both sides.
				List<string> typeIds = BattleOperationManager.ExtractWholeTypeIds( selectKey );
				
				List<UnitStatus> aliveTargets = Quest.battle.GetAliveUnits( true, true );
				aliveTargets.AddRange( Quest.battle.GetAliveUnits( false, true ) );
				
				List<UnitStatus> targets = new List<UnitStatus>();
				for( int i = 0; i < aliveTargets.Count; i++ )
				{
					string typeid = aliveTargets[i].ucard.Card.Type.Id;
					if( typeIds.Contains( typeid ) )
					{
						targets.Add( aliveTargets[i] );
					}
				}
				targetUnitObjects = Quest.GetUnitObjects( targets );
			}
			return targetUnitObjects;
		}
		public List<UnitStatus> GetSampleUnitStatuses( List<UnitStatus> targets, int sampleNum )
		{
			List<UnitStatus> targetResults = new List<UnitStatus>();
			// Picks one random start index and takes consecutive entries, wrapping past the end.
			// With 5 targets, start 3 and sampleNum 3, it takes indices 3, 4 and 0. If sampleNum
			// is larger than the list, the extra steps are skipped: with 2 targets, start 1 and
			// sampleNum 3, it takes 1 and 0. An empty list gives an empty result.
			int rndIndex = Singleton<G>.Instance.RND.Next( 0, targets.Count );
			for( int i = 0; i < sampleNum; i++ )
			{
				if( i >= targets.Count ) continue;
				if( rndIndex + i >= targets.Count )
				{
					int index = rndIndex + i - targets.Count;
					targetResults.Add( targets[index] );
				}
				else
				{
					int index = rndIndex + i;
					targetResults.Add( targets[index] );
				}
			}
			return targetResults;
		}
		
		/// <summary>行動プロセス</summary>
		public IEnumerator ProcessAction( UnitStatus unitStatus, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill )
		{
			//対象のunitObjectを取得して、移動中にしておく。
			UnitObject unitObject = Quest.GetUnitObject( unitStatus );
			// IsMoving stays true until endAction or the empty-target branch clears it. IsEnd will
			// not finish the phase while it is set.
			unitObject.IsMoving = true;
			
			//行動対象を収集(今は決め打ち)
			string targetSelectKey = "op";
			// The key defaults to a single opponent. A skill key replaces it, and a leader-skill
			// key replaces both.
			if( uskill != null ) targetSelectKey = uskill.Skill.TargetSelectKey;
			if( leaderSkill != null ) targetSelectKey = leaderSkill.TargetSelectKey;
			List<UnitObject> targetUnitObjects = GetTargetUnitObjects( unitStatus, targetSelectKey );
			
			//targetCharacterObjectが空だったら、何もしない。
			if( targetUnitObjects.Count <= 0 )
			{
				unitObject.IsMoving = false;
				unitObject.moveManager.SetWaitMotion();
				yield break;
			}
			
			//攻撃かどうか判定
			bool isAttackAction = false;
			// A normal attack always counts as an attack. A skill or leader skill does so only
			// when its AttackCount is above 0. Otherwise it takes the effect-animation path below.
			if( uskill == null && leaderSkill == null ) isAttackAction = true;
			else if( uskill != null && uskill.Skill.AttackCount > 0 ) isAttackAction = true;
			else if( leaderSkill != null && leaderSkill.AttackCount > 0 ) isAttackAction = true;
			else isAttackAction = false;
			
			// Dead units only reach this point through the leader-skill replay. They skip the
			// special-action display and cut-in and just wait 1.2 seconds.
			if( !unitStatus.IsDead )
			{
				//攻撃行動を取る時
				if( uskill != null || leaderSkill != null )
				{
					//必殺技アクションを表示する
					yield return Quest.StartCoroutine( Quest.ShowUnitSpecialAction( unitStatus ) );
					yield return new WaitForSeconds( 0.6f );
				}
				
				//プレイヤーのスキル攻撃の場合は
				if( unitStatus.IsPlayerUnit && uskill != null )
				{
					// Each player skill user resets the count, then waits while an earlier user
					// has asked later users to hold back.
					ActionWaitUnitCount = 0;
					while( IsNextCutinWait )
					{
						yield return null;
					}
					if( Quest.go_SkillCutin != null )
					{
						SkillCutin skillCutin = Quest.go_SkillCutin.GetComponent<SkillCutin>();
						//カットインの演出中に次のキャラがスキルを発動していた場合は、スキル使用キャラを切り替える。（複数人分表示）
						if( Quest.SkillCutinUnitStatuses.Count == 1 )
						{
							skillCutin.ChangeTextSkillUnits();
						}
						// If the current cut-in is closing or can show only one unit, later users
						// are held back until it is gone.
						if( skillCutin.IsSkillCutinDestroy || skillCutin.IsSingleCutin )
						{
							IsNextCutinWait = true;
							while( Quest.go_SkillCutin != null )
							{
								yield return null;
							}
						}
					}
					// Waits for the units of the previous cut-in to finish. PlayerAction removes
					// each one from the list as it completes.
					while( ( Quest.SkillCutinUnitStatuses.Count != 0 ) && ( Quest.go_SkillCutin == null ) )
					{
						if( !IsNextCutinWait ) IsNextCutinWait = true;
						yield return null;
					}
					
					//カットインを表示する
					ActionWaitUnitCount++;
					// The first unit to arrive with no cut-in on screen clears the hold, joins the
					// list and shows a new cut-in. Later arrivals only join the list of the cut-in
					// already showing.
					if( Quest.go_SkillCutin == null && ActionWaitUnitCount == 1 )
					{
						IsNextCutinWait = false;
						
						Quest.SkillCutinUnitStatuses.Add( unitStatus );
						yield return Quest.StartCoroutine( Quest.ShowSkillCutin( unitStatus, uskill ) );
					}
					else
					{
						Quest.SkillCutinUnitStatuses.Add( unitStatus );
					}
					if( Quest.go_SkillCutin != null )
					{
						SkillCutin skillCutin = Quest.go_SkillCutin.GetComponent<SkillCutin>();
						//早めにカットインを上に抜ける
						if( !skillCutin.IsSkillCutinDestroy )
						{
							// If the cut-in is not already closing, the unit waits for it to
							// leave, plus 0.05 seconds, before showing its skill effect.
							while( Quest.go_SkillCutin != null )
							{
								yield return null;
							}
							float skillActionWaitTime = 0.05f;
							yield return new WaitForSeconds( skillActionWaitTime );
						}
					}
				}
				//攻撃エフェクト表示
				if( uskill != null || leaderSkill != null )
				{
					if( EnviromentOption.GetInstance().BackEffectActive )
					{
						Quest.StartCoroutine( unitObject.showUseSkillEffect() );
						yield return new WaitForSeconds( 0.6f );
					}
				}
			}
			else
			{
				//死亡している場合でも、キャラに行動させる間を空けておきたい。
				yield return new WaitForSeconds( 1.2f );
			}
			
			//攻撃開始時
			//敵を到達を予想して、予想与ダメージを与えておく。
			beforeAction( unitObject, targetUnitObjects, uskill, leaderSkill, isAttackAction );
			
			if( isAttackAction )
			{
				unitObject.AttackAnimation( targetUnitObjects, uskill, leaderSkill );
				
				//ループ回数
				int animationLoopCount = unitObject.MoveSetting.AttackAnimationLoopCount;
				// The number of loops comes from the unit's move settings unless a leader skill or
				// skill supplies an AttackCount. If both were present, the skill's count would win
				// because it is assigned last.
				if( leaderSkill != null ) animationLoopCount = leaderSkill.AttackCount;
				if( uskill != null ) animationLoopCount = uskill.Skill.AttackCount;
				
				//アニメーションレポート分ループ
				for( int i = 0; i < animationLoopCount; i++ )
				{
					//時間分ループ
					for( int j = 0; j < unitObject.MoveSetting.AttackCount; j++ )
					{
						// The effect is started once, at the first "start" state. After that,
						// doAction runs once per "attack" state. For example, 2 loops of a move
						// with AttackCount 3 give 6 doAction calls.
						if( i == 0 && j == 0 )
						{
							//startInTheMiddleOfTheAttackになるまで待つ。
							while( unitObject.AttackingState != "start" ) yield return null;
							
							startAction( unitObject, targetUnitObjects, uskill, leaderSkill );
							yield return null;
						}
						
						//attackInTheAttackになるまで待つ。
						while( unitObject.AttackingState != "attack" ) yield return null;
						
						doAction( unitObject, targetUnitObjects, uskill, leaderSkill );
						yield return null;
					}
				}
				
				//endAttackになるまで待つ。
				while( unitObject.AttackingState != "end" ) yield return null;
				
				endAction( unitObject, targetUnitObjects, uskill, leaderSkill );
				yield return null;
			}
			else
			{
				// Non-attack skills go through a single start, effect and end cycle, with one
				// doAction call.
				unitObject.EffectAnimation( targetUnitObjects, uskill, leaderSkill );

				//startInTheMiddleOfTheAttackになるまで待つ。
				while( unitObject.AttackingState != "start" ) yield return null;
				
				startAction( unitObject, targetUnitObjects, uskill, leaderSkill );
				yield return null;
				
				//attackInTheAttackになるまで待つ。
				while( unitObject.AttackingState != "effect" ) yield return null;
				
				doAction( unitObject, targetUnitObjects, uskill, leaderSkill );
				yield return null;
				
				//endAttackになるまで待つ。
				while( unitObject.AttackingState != "end" ) yield return null;
				
				endAction( unitObject, targetUnitObjects, uskill, leaderSkill );
				yield return null;
			}
			//行動終了
			while( unitObject.IsMoving ) yield return null;
			
			yield break;
		}
		
		/// <summary>攻撃開始時にAfterAttackedイベントに登録</summary>
		public virtual void beforeAction( UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill, bool isAttackAction )
		{
			Logger.Log( "before action" );

			// Damage is computed with NoRandomNess set, so the prediction does not depend on
			// random rolls. For example, two attack actions computing 120.7 and 80.5 add
			// (int)201.2 = 201 to the target's expectedDamage, and targettingCount increases by 1.
			UnitStatus actor = unitObject.Structure;

			//実行アクションリストの収集
			List<BattleActionBase> actions = null;

			if( uskill == null && leaderSkill == null )
			{
				actions = BattleActionBase.GetNormalAttackActions( unitObject.Structure );
			}
			else if( uskill != null )
			{
				actions = uskill.Skill.GetActions();
			}
			else if( leaderSkill != null )
			{
				actions = leaderSkill.GetActions( LeaderSkillGameScore );
			}

			for( int i = 0; i < actions.Count; i++ )
			{
				// Skill actions get the skill's level factor, matching what doAction and endAction
				// apply.
				if( uskill != null ) actions[i].factorPlus = uskill.CurrentLevelFactor;
			}
			
			if( actions == null ) return;
			for( int i = 0; i < targetUnitObjects.Count; i++ )
			{
				UnitObject target = targetUnitObjects[i];
				//ダメージ系アクションがあれば
				double damage = 0;
				for( int j = 0; j < actions.Count; j++ )
				{
					if( actions[j].ActionType != "attack" ) continue;
					AttackAction aa = (AttackAction)actions[j];
					aa.NoRandomNess = true;
					damage += aa.CalcDamage( Quest.battle, actor, target.Structure );
				}
				
				//予想ダメージ量を更新しておく。
				target.Structure.expectedDamage += ( int ) damage;
				target.Structure.targettingCount++;
			}
		}
		
		/// <summary>必殺エフェクトの表示開始</summary>
		public virtual void startAction( UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill )
		{
			Logger.Log( "start action" );
			
			QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance();
			
			//演出周りの設定
			BattleEffectStructure effect = null;
			if( uskill == null && leaderSkill == null )
			{
				// Normal attacks and skills play the attack voice. Leader skills play none, and
				// dummy leader units get no effect at all.
				unitObject.playAttackVoice();
				effect = effectManager.GetNormalAttackEffect( unitObject.Structure );
			}
			else if( uskill != null )
			{
				unitObject.playAttackVoice();
				effect = effectManager.GetSkillEffect( uskill );
			}
			else if( leaderSkill != null )
			{
				if( !unitObject.IsDammyAction ) effect = effectManager.GetLeaderCardSkillEffect( leaderSkill );
			}
			if( effect != null )
			{
				//効果音
				if( !string.IsNullOrEmpty( effect.SoundEffect ) ) SoundManager.Instance.PlaySE( effect.SoundEffect );
				
				//エフェクトのタイプによる挙動
				if( effect.EffectType == "local" )
				{
					for( int i = 0; i < targetUnitObjects.Count; i++ )
					{
						Quest.StartCoroutine( Quest.GenerateEffectNearUnit( effect, targetUnitObjects[i] ) );
					}
				}
				else if( effect.EffectType == "partial" )
				{
					Quest.StartCoroutine( Quest.GeneratePartialEffect( effect, targetUnitObjects[0].Structure.IsPlayerUnit ) );
				}
				else
				{
					Quest.StartCoroutine( Quest.GenerateGlobalEffect( effect, targetUnitObjects[0].Structure.IsPlayerUnit ) );
				}
			}
		}
		
		/// <summary>攻撃中に行う実処理</summary>
		public virtual void doAction( UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill )
		{	
			//各アクションプロセスの収集
			List<BattleActionBase> actions = null;
			if( uskill == null && leaderSkill == null )
			{
				actions = BattleActionBase.GetNormalAttackActions( unitObject.Structure );
			}
			else if( uskill != null )
			{
				actions = uskill.Skill.GetActions();
			}
			else if( leaderSkill != null )
			{
				actions = leaderSkill.GetActions( LeaderSkillGameScore );
			}

			if( actions == null ) return;
			//アクションに必要な情報をセットする。
			int actionCount = unitObject.MoveSetting.AttackCount * unitObject.MoveSetting.AttackAnimationLoopCount;
			if( uskill != null ) actionCount = unitObject.MoveSetting.AttackCount * uskill.Skill.AttackCount;
			if( leaderSkill != null ) actionCount = unitObject.MoveSetting.AttackCount * leaderSkill.AttackCount;
			for( int i = 0; i < actions.Count; i++ )
			{
				//スキルアクションなら倍率を上乗せする。
				if( uskill != null ) actions[i].factorPlus = uskill.CurrentLevelFactor;
				actions[i].ActionCount = actionCount;
			}
			UnitStatus activeUnit = unitObject.Structure;
			
			//攻撃のターゲットに対してアクションを実行する。
			for( int i = 0; i < targetUnitObjects.Count; i++ )
			{
				UnitObject targetUnitObject = targetUnitObjects[i];
				//今回必殺スパークが入ったかどうか
				targetUnitObject.Structure.IsSparked = targetUnitObject.Structure.IsSparkAttack( unitObject.Structure );

				// アクションプロセスの処理
				List<ActionLog> logs = Quest.battle.ProcessAction( activeUnit, targetUnitObject.Structure, actions );
				
				//アクションプロセスによる行動結果処理
				targetUnitObject.Structure.AfterAttacked( logs, unitObject.Structure );
			}
		}
		
		/// <summary>必殺エフェクトの表示終了</summary>
		public virtual void endAction( UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill )
		{
			Logger.Log( "end attack" );
			// Clearing IsMoving here lets ProcessAction's final wait end and lets IsEnd move on.
			unitObject.IsMoving = false;

			//アクションクラスの取得
			List<BattleActionBase> actions = null;
			if( uskill == null && leaderSkill == null )
			{
				actions = BattleActionBase.GetNormalAttackActions( unitObject.Structure );
			}
			else if( uskill != null )
			{
				actions = uskill.Skill.GetActions();
			}
			else if( leaderSkill != null )
			{
				actions = leaderSkill.GetActions( LeaderSkillGameScore );
			}

			for( int i = 0; i < actions.Count; i++ )
			{
				if( uskill != null ) actions[i].factorPlus = uskill.CurrentLevelFactor;
			}
			
			//beforeAttackで付加した効果を元に戻しておく。
			if( actions != null )
			{
				for( int i = 0; i < targetUnitObjects.Count; i++ )
				{
					//ダメージ系アクションがあれば
					double damage = 0;
					for( int j = 0; j < actions.Count; j++ )
					{
						if( actions[j].ActionType != "attack" ) continue;
						AttackAction aa = (AttackAction)actions[j];
						aa.NoRandomNess = true;
						damage += aa.CalcDamage( Quest.battle, unitObject.Structure, targetUnitObjects[i].Structure );
					}
					
					//予想ダメージ量を元に戻しておく。
					targetUnitObjects[i].Structure.expectedDamage -= ( int ) damage;
					targetUnitObjects[i].Structure.targettingCount--;
				}
			}
		}
			
		/// <summary>敵が攻撃された時</summary>
		public void OnEnemyAttacked( UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus )
		{
			Logger.Log( "EnemyIsAttacked" );
			UnitObject attacker = Quest.GetUnitObject( attackerUnitStatus );
			UnitObject charaObj = Quest.GetUnitObject( unitStatus );
			
			for( int i = 0; i < actionLogs.Count; i++ )
			{
				// Only "attack" logs trigger the sound, the drop roll and the critical or spark
				// text. Other log types are ignored.
				if( actionLogs[i].LogType == "attack" )
				{
					attacker.playAttackSE();
					
					//ドロップオブジェクトを取得する。
					DroppedObjectStructure dos = Quest.battle.GetAttackReward( unitStatus, actionLogs[i] );
					if( dos != null )
					{
						Quest.AppearDroppedObject( dos, charaObj, actionLogs[i] );
					}
					
					if( actionLogs[i].IsCritical )
					{
						Quest.StartCoroutine( charaObj.showCriticalText() );
					}
					if( actionLogs[i].IsSparked )
					{
						Quest.StartCoroutine( charaObj.showSparkText() );
					}
				}
			}
		}
		/// <summary>ユニットの状態が消された時</summary>
		public void OnDeleteBattleState( UnitStatus unitStatus, BattleStateBase battleState )
		{
			// Only the removal of paralysis re-enables a unit's buttons, and only for a unit that
			// has not acted yet this turn. Other removed states leave them as they are.
			if( ( battleState != null ) && ( battleState.GetType() == typeof( Palsy ) ) && !unitStatus.IsStartAction )
			{
				// SetMainButtonEvents removes before it adds, so repeated calls here do not
				// duplicate handlers.
				SetMainButtonEvents( unitStatus );
			}
		}
		
		/// <summary>敵が倒れた時</summary>
		public void OnEnemyDead( UnitStatus unitStatus )
		{
			//targetEnemyを更新する
			Quest.battle.InitTargetEnemy();
			// The target is re-picked so that the marker moves off the dead enemy.
			Quest.InvokeChangeTargetEnemy( false );
			
			if( Quest.user.St.EndTutorial )
			{
				//ドロップ秘宝を出す可能性がある場合は出す
				int sInfo = Quest.battle.GetSecretBox( unitStatus );
				// A result of -1 means there is no secret box. A secret box or a dropped card ends
				// the handler early, so at most one of these two drops appears, and the treasure
				// box below is then skipped.
				if( sInfo != -1 )
				{
					GameObject go = Quest.GetUnitGo( unitStatus );
					Quest.AppearDroppedSecretTreasureBox( sInfo, go.transform );
					return;
				}
				else
				{
					//(秘宝のBOXが見つからなかったら)書の切片がカードボックスから手に入れることが出来ない場合は手に入れる
					UserCardStructure card = Quest.battle.GetRandomCard( unitStatus );
					if( card != null )
					{
						GameObject go = Quest.GetUnitGo( unitStatus );
						Quest.AppearDroppedCard( card, go.transform );
						return;
					}
				}
			}
			
			//宝箱を出す可能性がある場合は出す（元の位置に出す）
			var treasureBoxReward = Quest.battle.GetTreasureBox( unitStatus );
			if( treasureBoxReward != null )
			{
				GameObject go = Quest.GetUnitGo( unitStatus );
				Quest.AppearDroppedTreasureBox( treasureBoxReward, go.transform, unitStatus.deckPosition );
			}
		}
		
		/// <summary>状態の終了判定</summary>
		public override bool IsEnd()
		{
			//ターン移行演出中は処理しない
			if( Quest.go_TurnTitle != null ) return false;
			
			// The phase cannot end while any enemy is about to die, any own unit is still moving,
			// or any own unit is showing a special action. Only after that are turn skip, all
			// enemies dead or all own units finished checked.
			for( int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++ )
			{
				if( Quest.battle.EnemyUnitStatuses[i].IsWillDead ) return false;
			}
			//アニメーション中は進めない。
			for( int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++ )
			{
				UnitObject unitObject = Quest.GetUnitObject( Quest.battle.OwnUnitStatuses[i] );
				if( unitObject.IsMoving ) return false;
			}
			for( int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++ )
			{
				if( Quest.battle.OwnUnitStatuses[i].IsSpecialAction ) return false;
			}
			
			//攻撃状態を終了したらすぐに通常を終了する。
			if( Quest.battle.isTurnSkip ) return true;
			//敵が全員倒されたら終了する。
			if( Quest.battle.AllEnemyDead() ) return true;
			//味方の全員が行動を終了したら終了する。
			if( Quest.battle.AllOwnEndAction() ) return true;
			
			return false;
		}
		/// <summary>状態終了時に呼ばれる処理</summary>
		public override void OnEnd()
		{
			Logger.Log( "end : UserAttackSceneStateAction" );

			//移動アニメーション中に終了すると、現在位置で終わったとみなされてしまうため、すべての味方ユニットの移動が終了したら、
			//アニメーションの終了化とみなす。
			
			//targetEnemyを削除する
			for( int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++ )
			{
				UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];
				
				UnitObject unitObject = Quest.GetUnitObject( unitStatus );
				// Removes every handler Start added to enemies, so clicks and events from this
				// phase stop reaching this object.
				unitObject.clickHandler -= ToggleShowTargetEnemyIcon;
				
				//敵ユニットの通知先を削除する
				unitStatus.attackedHandler -= OnEnemyAttacked;
				unitStatus.deadHandler -= OnEnemyDead;
			}
			
			//自軍ユニットの終了化を行う。
			List<UnitStatus> unitStatues = Quest.battle.GetAliveUnits( true, true );
			for( int i = 0; i < unitStatues.Count; i++ )
			{
				unitStatues[i].delBattleStateHandler -= OnDeleteBattleState;
			}
			
			//すでにアクションをしたキャラを行動することが出来ないようにして、ボタンを戻す。
			for( int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++ )
			{
				UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
				// The action-started flag is reset on every own unit, and all three button
				// handlers are removed, so the next attack phase starts with no leftover bindings.
				unitStatus.IsStartAction = false;
				unitStatus.delBattleStateHandler -= OnDeleteBattleState;
				
				MainButtonObject mc = Quest.GetMainButtonObject( unitStatus );
				mc.clickHandler -= StartNormalAttack;
				mc.flickRightHandler -= StartSkill1;
				mc.flickLeftHandler -= StartSkill2;
				mc.DisableButton();
			}
			
			//targetEnemyIconを削除する
			Quest.InvokeHideTargetEnemyIcon();
			
			//DropするアイテムがあるGatheringDropItemに移行する
			if( Quest.DroppedObjectCount > 0 )
			{
				// Pending drops are collected first, even when every enemy is dead. Without drops,
				// the state moves to the turn update if all enemies are dead, and to the enemy
				// attack otherwise.
				nextState = QuestBattleSceneState.GatheringDropItem;
			}
			else if( Quest.battle.AllEnemyDead() )
			{
				//enemyが全員死んでいるなら、ターン更新処理に移行
				nextState = QuestBattleSceneState.UpdateTurn;
			}
			else
			{
				nextState = QuestBattleSceneState.EnemyAttack;
			}
		}
	}
}
