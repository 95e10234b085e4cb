/*
 * Builds the battle view, finishes at once because IsEnd is always true, and moves on to the user
 * deck appearance, first calling EndNowLoading when the quest's flag asks for it.
 */
using System.Collections;

namespace C.TutorialBattle.SceneStateAction
{
	public class InitViewSceneStateAction: QuestBattleSceneStateActionBase
	{
		public InitViewSceneStateAction(TutorialBattleController context):base(context)
		{
		}

		public override IEnumerator Start ()
		{
			Quest.InitView ();
			yield return null;
		}
		
		public override bool IsEnd ()
		{
			return true;
		}
		
		public override void OnEnd ()
		{
			if (Quest.endLoadingAfterInitView)
			{
				BlackOut.Instance.EndNowLoading();
			}

			nextState = QuestBattleSceneState.AppearUserDeck;
		}
	}
}
