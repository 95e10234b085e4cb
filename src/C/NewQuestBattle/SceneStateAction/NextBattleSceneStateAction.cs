/*
 * Prepares the move between battles within a quest. It clears per-battle unit flags, leftover
 * enemies, the target and drop parents. It then either loads the next enemy group, plays the win
 * animation and shows the next-battle panel, or, on the last group, plays the clear animation. The
 * isEnd flag is set only after these coroutines finish, so IsEnd holds the state until the
 * animations are done.
 */
using C.NewQuestBattle.Util;
using UnityEngine;
using System.Collections;
using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
    /// <summary>
    /// 次の戦闘初期化ステート.
    /// </summary>
    public class NextBattleSceneStateAction : QuestBattleSceneStateActionBase
    {
        /// <summary>終了確認用.</summary>
        private bool isEnd;

        public NextBattleSceneStateAction(NewQuestBattleMain context) : base(context) { }

        public ViewModel.NextBattle NextBattle
        {
            // The component is fetched from go_NextBattleArea on every access rather than being
            // cached.
            get { return Quest.go_NextBattleArea.GetComponent<ViewModel.NextBattle>(); }
        }

        /// <summary>
        /// ステートを実行する前にやりたいこと書く
        /// </summary>
        public override IEnumerator Start()
        {
            #region ロギング
            Logger.Log("start : NextBattleSceneStateAction");
            #endregion

            // ユニットのスタートアクションOKフラグリセット
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; ++i)
            {
                // Clearing IsStartAction on every own unit lets each unit act again in the coming
                // battle.
                Quest.battle.OwnUnitStatuses[i].IsStartAction = false;
            }

            // 居残り敵ユニットがいたら削除
            Quest.ClearEnemyUnits();

            Quest.battle.ClearTargetEnemy();
            // ドロップボックスデータ空に
            Quest.ClearDropsParents();


            // 最後の敵でなければ
            if (!Quest.battle.IsLastEnemy)
            {
                // IsLastEnemy is read before SetNextEnemy advances the group, so the check refers
                // to the battle just finished.
                nextState = QuestBattleSceneState.AppearEnemyDeck;

                Quest.battle.SetNextEnemy();

                yield return Quest.StartCoroutine(Quest.ShowWinAnimation(1.5f));

                var next = NextBattle;
                yield return Quest.StartCoroutine(next.Appear());
            }
            else
            {
                nextState = QuestBattleSceneState.Clear;

                yield return Quest.StartCoroutine(Quest.ShowClearAnimation(4f));
            }

            // Reached only after the awaited animation coroutines complete.
            isEnd = true;
            yield return null;
        }

        /// <summary>
        /// 自動遷移ステートだけど次のステートへの遷移条件を書いている
        /// </summary>
        /// <returns><c>true</c>, if end was ised, <c>false</c> otherwise.</returns>
        public override bool IsEnd()
        {
            return isEnd;
        }

        /// <summary>
        /// ステートの遷移が行われた時にステートが行うアクション
        /// </summary>
        public override void OnEnd()
        {
			#region ロギング
			Logger.Log("end : NextBattleSceneStateAction");
			#endregion
        }
    }
}
