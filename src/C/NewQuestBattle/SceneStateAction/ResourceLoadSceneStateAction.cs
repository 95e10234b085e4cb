/*
 * Loads battle resources through the shared QuestBattleResourceManager. On success the next state
 * becomes InitView and isEnd is set. On failure retryLoading starts on Utility.G.Instance and
 * repeats the same load, starting another attempt after each failure until one succeeds. IsEnd
 * stays false through all retries.
 */
using System.Collections;
using C.NewQuestBattle.Util;
using UnityEngine;

namespace C.NewQuestBattle.SceneStateAction
{
    /// <summary>
    /// ロード画面ステート
    /// </summary>
    public class ResourceLoadSceneStateAction : QuestBattleSceneStateActionBase
    {
        /// <summary>終了確認用</summary>
        private bool isEnd;

        public ResourceLoadSceneStateAction(NewQuestBattleMain context) : base(context) { }

        /// <summary>
        /// ステートを実行する前にやりたいこと書く
        /// </summary>
        public override IEnumerator Start()
        {
            Logger.Log("start : ResourceLoadSceneStateAction");

            // The manager is given the current battle before Load runs.
            Quest.resourceManager = QuestBattleResourceManager.GetInstance();
            Quest.resourceManager.battle = Quest.battle;

            yield return Quest.StartCoroutine(Quest.resourceManager.Load(result => {
                if (!result) {
                    // The retry is started on Utility.G.Instance rather than Quest. Start itself
                    // finishes after this first Load, whatever the result.
                    Utility.G.Instance.StartCoroutine(retryLoading());
                    return;
                }
                Logger.Log("END : ResourceLoadSceneStateAction");
                nextState = QuestBattleSceneState.InitView;
                isEnd = true;
            }));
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
        /// Same steps as Start, except that each failure logs and starts a new attempt.
        /// </summary>
        private IEnumerator retryLoading()
        {
            Quest.resourceManager = QuestBattleResourceManager.GetInstance();
            Quest.resourceManager.battle = Quest.battle;

            yield return Quest.StartCoroutine(Quest.resourceManager.Load(result => {
                if (!result) {
                    Logger.Log("RETRY : ResourceLoadSceneStateAction");
                    Utility.G.Instance.StartCoroutine(retryLoading());
                    return;
                }
                Logger.Log("END_RETRY : ResourceLoadSceneStateAction");
                nextState = QuestBattleSceneState.InitView;
                isEnd = true;
            }));
        }
    }
}
