/*
 * Declares the tutorial battle callbacks for treasure box taps and for unit and main button taps
 * and flicks. They reuse the quest battle model's DroppedTreasureBox and UnitStatus.
 */
using C.NewQuestBattle.Model;

namespace C.TutorialBattle.ViewModel
{
    public delegate void ClickDropTreasureBoxHandler(DroppedTreasureBox treasureBox);
    public delegate void ClickMainButtonHandler(UnitStatus unitStatus);
    public delegate void ClickUnitHandler(UnitStatus unitStatus);
    public delegate void FlickLeftMainButtonHandler(UnitStatus unitStatus);
    public delegate void FlickRightMainButtonHandler(UnitStatus unitStatus);
}
