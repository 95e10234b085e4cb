/*
 * Base for the tutorial battle's state actions, each holding the controller in Quest. Subclasses
 * do their work in Start, report completion through IsEnd and pick the following state in OnEnd by
 * setting nextState, which GetNextState returns. GetCurrentSceneStateAction maps each state value
 * to a new action bound to the controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialBattle.SceneStateAction
{
    public abstract class QuestBattleSceneStateActionBase
    {
        public TutorialBattleController Quest;
        /// <summary>
        /// Stays None unless OnEnd sets it; ClearSceneStateAction sets None explicitly.
        /// </summary>
        public QuestBattleSceneState nextState = QuestBattleSceneState.None;

        public QuestBattleSceneStateActionBase(TutorialBattleController context)
        {
            Quest = context;
        }

        public virtual IEnumerator Start()
        {
            Logger.Log("Please override void Start");
            yield return null;
        }

        /// <summary>
        /// The default never reports completion, so a subclass that does not override IsEnd never
        /// ends.
        /// </summary>
        public virtual bool IsEnd()
        {
            Logger.Log("Please override void IsEnd");
            return false;
        }
            
        public virtual void OnEnd()
        {
            Logger.Log("Please override void OnEnd");
        }

        public QuestBattleSceneState GetNextState()
        {
            return nextState;
        }

        /// <summary>
        /// Builds a new action on every call, so per-state fields such as
        /// EnemyAttackSceneStateAction's maps start empty each time. A state with no case here,
        /// such as None, yields null.
        /// </summary>
        public static QuestBattleSceneStateActionBase GetCurrentSceneStateAction(QuestBattleSceneState state, TutorialBattleController context)
        {
            switch (state)
            {
                case QuestBattleSceneState.Loading:
                    return new ResourceLoadSceneStateAction(context);
                case QuestBattleSceneState.InitView:
                    return new InitViewSceneStateAction(context);
                case QuestBattleSceneState.AppearUserDeck:
                    return new AppearUserDeckSceneStateAction(context);
                case QuestBattleSceneState.AppearEnemyDeck:
                    return new AppearEnemyDeckSceneStateAction(context);
                case QuestBattleSceneState.UserAttack:
                    return new UserAttackSceneStateAction(context);
                case QuestBattleSceneState.GatheringDropItem:
                    return new GatheringDropItemSceneStateAction(context);
                case QuestBattleSceneState.EnemyAttack:
                    return new EnemyAttackSceneStateAction(context);
                case QuestBattleSceneState.UpdateTurn:
                    return new UpdateTurnSceneStateAction(context);
                case QuestBattleSceneState.NextBattle:
                    return new NextBattleSceneStateAction(context);
                case QuestBattleSceneState.OpenDroppedBox:
                    return new OpenDroppedBoxSceneStateAction(context);
                case QuestBattleSceneState.Clear:
                    return new ClearSceneStateAction(context);
                case QuestBattleSceneState.TutorialDefault:
                    return new TutorialDefaultSceneStateAction(context);
            }
            return null;
        }
    }
}
