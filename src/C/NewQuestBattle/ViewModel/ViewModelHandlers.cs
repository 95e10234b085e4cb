/*
 * Declares the callbacks the battle view model raises for taps on units, the main button, the skip
 * button and dropped treasure boxes, and for left or right flicks of the main button.
 */
using C.NewQuestBattle.Model;

namespace C.NewQuestBattle.ViewModel
{
    public delegate void ClickDropTreasureBoxEnemyHandler(DroppedTreasureBoxEnemy treasureBoxEnemy);
    public delegate void ClickDropTreasureBoxHandler(DroppedTreasureBox treasureBox);
    public delegate void ClickMainButtonHandler(UnitStatus unitStatus);
    public delegate void ClickSkipButtonHandler();
    public delegate void ClickUnitHandler(UnitStatus unitStatus);
    public delegate void FlickLeftMainButtonHandler(UnitStatus unitStatus);
    public delegate void FlickRightMainButtonHandler(UnitStatus unitStatus);
}
