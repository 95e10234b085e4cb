/*
 * Base class and factory for the battle scene's states. Each state is created from a
 * QuestBattleSceneState value, holds the main battle object, and runs as Start (a coroutine), then
 * repeated IsEnd checks, then OnEnd, which stores the state to move to in nextState for
 * GetNextState to return. Subclasses override all three; the base versions only log a reminder,
 * and its IsEnd never returns true.
 */
using System.Collections;
using UnityEngine;

namespace C.NewQuestBattle.SceneStateAction
{
	public abstract class QuestBattleSceneStateActionBase
	{
		/// <summary>
		/// The shared battle main object, which every state reads battle data and views from and
		/// runs coroutines on.
		/// </summary>
		public NewQuestBattleMain Quest;

		// 次に遷移するシーン状態
		public QuestBattleSceneState nextState = QuestBattleSceneState.None;

		//
		public QuestBattleSceneStateActionBase (NewQuestBattleMain context)
		{
			Quest = context;
		}

		// 各シーンの開始処理
		public virtual IEnumerator Start ()
		{
			Logger.Log ("Please override void Start");
			yield return null;
		}

		// 各シーンの終了判定
		public virtual bool IsEnd ()
		{
			Logger.Log ("Please override void IsEnd");
			return false;
		}

		// 各シーンでの行動終了後処理
		public virtual void OnEnd ()
		{
			Logger.Log ("Please override void OnEnd");
		}

		//
		public QuestBattleSceneState GetNextState ()
		{
			return nextState;
		}

		//
		public static QuestBattleSceneStateActionBase GetCurrentSceneStateAction (QuestBattleSceneState state, NewQuestBattleMain context)
		{
			switch (state) {
			case QuestBattleSceneState.Loading:
				return new ResourceLoadSceneStateAction (context);
			case QuestBattleSceneState.InitView:
				return new InitViewSceneStateAction (context);
			case QuestBattleSceneState.AppearUserDeck:
				return new AppearUserDeckSceneStateAction (context);
			case QuestBattleSceneState.AppearEnemyDeck:
				return new AppearEnemyDeckSceneStateAction (context);
			case QuestBattleSceneState.ShowAbilityEffect:
				return new ShowAbilityEffectSceneStateAction (context);
			case QuestBattleSceneState.BerserkerUserAttack:
				return new BerserkUserAttackSceneStateAction (context);
			case QuestBattleSceneState.JumpUnitAttack:
				return new JumpUnitAttackSceneStateAction (context);
			case QuestBattleSceneState.UserAttack:
				return new UserAttackSceneStateAction (context);
			case QuestBattleSceneState.AutoUserAttack:
				return new AutoUserAttackSceneStateAction (context);
			case QuestBattleSceneState.GatheringDropItem:
				return new GatheringDropItemSceneStateAction (context);
			case QuestBattleSceneState.EnemyAttack:
				return new EnemyAttackSceneStateAction (context);
			case QuestBattleSceneState.UpdateTurn:
				return new UpdateTurnSceneStateAction (context);
			case QuestBattleSceneState.NextBattle:
				return new NextBattleSceneStateAction (context);
			case QuestBattleSceneState.OpenDroppedBox:
				return new OpenDroppedBoxSceneStateAction (context);
			case QuestBattleSceneState.ContinueConfirm:
				return new ContinueConfirmSceneStateAction (context);
			case QuestBattleSceneState.Clear:
				return new ClearSceneStateAction (context);
			// None and any value without a case yield null, which is how the Clear and
			// ContinueConfirm states end the flow.
			default:
				return null;
			}
		}
	}
}
