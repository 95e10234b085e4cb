/*
 * Loads the battle resources through the shared resource manager and moves to InitView once
 * loading succeeds. A failed load starts retryLoading, which repeats the same setup and load. Each
 * further failure starts another attempt, and only a successful callback sets isEnd.
 */
using System.Collections;
using Utility;

namespace C.TutorialBattle.SceneStateAction
{
	public class ResourceLoadSceneStateAction: QuestBattleSceneStateActionBase
	{
		public ResourceLoadSceneStateAction(TutorialBattleController context):base(context)
		{
		}

		/// <summary>
		/// Set only by the load callback on success, so IsEnd stays false through every retry.
		/// </summary>
		private bool isEnd = false;
		
		public override IEnumerator Start ()
		{
			Quest.resourceManager = C.TutorialBattle.Util.QuestBattleResourceManager.GetInstance();
			Quest.resourceManager.battle = Quest.battle;
			yield return Quest.StartCoroutine (Quest.resourceManager.Load(
				delegate(bool result) {
					if (!result)
					{
						Singleton<G>.Instance.StartCoroutine(retryLoading());
					}
					else
					{
						nextState = QuestBattleSceneState.InitView;
						isEnd = true;
					}
				})
			);
		}

		public override bool IsEnd ()
		{
			return isEnd;
		}

		private IEnumerator retryLoading()
		{
			Quest.resourceManager = C.TutorialBattle.Util.QuestBattleResourceManager.GetInstance();
			Quest.resourceManager.battle = Quest.battle;
			yield return Quest.StartCoroutine (Quest.resourceManager.Load(
				delegate(bool result) {
					if (!result)
					{
						Singleton<G>.Instance.StartCoroutine(retryLoading());
					}
					else
					{
						nextState = QuestBattleSceneState.InitView;
						isEnd = true;
					}
				})
			);
		}
	}
}
