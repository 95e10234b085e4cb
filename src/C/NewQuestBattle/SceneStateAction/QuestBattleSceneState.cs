/*
 * Lists the quest battle scene states from loading to clear, with None last. The values are
 * implicit and run from 0 in declaration order, so inserting a member renumbers every later one.
 */
namespace C.NewQuestBattle.SceneStateAction
{
    public enum QuestBattleSceneState
    {
        Loading,
        InitView,
        AppearUserDeck,
        AppearEnemyDeck,
        ShowAbilityEffect,
        BerserkerUserAttack,
        JumpUnitAttack,
        UserAttack,
        AutoUserAttack,
        GatheringDropItem,
        EnemyAttack,
        UpdateTurn,
        NextBattle,
        OpenDroppedBox,
        ContinueConfirm,
        Clear,
        None,
    }
}
