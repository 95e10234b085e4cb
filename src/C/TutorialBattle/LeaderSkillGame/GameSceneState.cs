/*
 * Repeats the NewQuestBattle animation callback and game stages, in the same member order, inside
 * the tutorial namespace.
 */
using System.Collections;

namespace C.TutorialBattle.LeaderSkillGame
{
    public delegate IEnumerator AnimationHandler(object self);

    public enum GameSceneState
    {
        StartGame,
        Stage1,
        Stage2,
        Result,
        None,
    }
}
