/*
 * Clears away the finished fight and moves either to the next enemy or to the clear screen. It
 * first resets the own units' action flags, the enemy units, the target and the drop parents. A
 * fight that is not the last switches to the next enemy and plays the win and next-battle
 * animations. The last fight plays the clear animation instead.
 */
using System.Collections;
using C.TutorialBattle.ViewModel;

namespace C.TutorialBattle.SceneStateAction
{
	public class NextBattleSceneStateAction: QuestBattleSceneStateActionBase
	{
		public NextBattleSceneStateAction(TutorialBattleController context):base(context)
		{
		}

		public NextBattle NextBattle
		{
			get {
				return Quest.go_NextBattleArea.GetComponent<NextBattle>();
			}
		}

		private bool isEnd = false;

		public override IEnumerator Start ()
		{
			for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; ++i) {
				Quest.battle.OwnUnitStatuses [i].IsStartAction = false;
			}
			
			Quest.ClearEnemyUnits ();
			Quest.battle.ClearTargetEnemy ();
			Quest.ClearDropsParents ();

			// 最終戦か否か
			if (!Quest.battle.IsLastEnemy)
			{
				nextState = QuestBattleSceneState.AppearEnemyDeck;

				// 次の敵に切り替える
				Quest.battle.SetNextEnemy();

				// 勝利アニメーション
				yield return Quest.StartCoroutine(Quest.ShowWinAnimation (3f));

				// 次のバトルの表示
				yield return Quest.StartCoroutine (NextBattle.Appear ());
			}
			else
			{
				nextState = QuestBattleSceneState.Clear;
				// ゲームクリア演出
				yield return Quest.StartCoroutine(Quest.ShowClearAnimation (4f));
			}

			// Set only after the chosen animations have finished, so IsEnd holds this state until
			// then.
			isEnd = true;

			yield return null;
		}
		
		public override bool IsEnd ()
		{
			return isEnd;
		}
		
		public override void OnEnd ()
		{
		}
	}
}
