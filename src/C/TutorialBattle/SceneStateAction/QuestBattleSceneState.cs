/*
 * Lists the tutorial battle scene states: fewer than the quest battle has, plus TutorialDefault.
 * The numbers differ from the quest battle's; UserAttack is 4 here and 7 there.
 */
namespace C.TutorialBattle.SceneStateAction
{
    public enum QuestBattleSceneState
    {
        Loading,
        InitView,
        AppearUserDeck,
        AppearEnemyDeck,
        UserAttack,
        GatheringDropItem,
        EnemyAttack,
        UpdateTurn,
        NextBattle,
        OpenDroppedBox,
        TutorialDefault,
        Clear,
        None,
    }
}
