/*
 * Declares a coroutine animation callback and the stages of the leader skill game.
 */
using System.Collections;

namespace C.NewQuestBattle.LeaderSkillGame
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
