/*
 * Declares two story scripts, QuestResult01 and QuestResult02, that override only StoryInit. Each
 * sets NoNoTapShield, NoMessageWin and NoSkipBtn to true and adds no animation of its own.
 */
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
    public class QuestResult01 : TutorialV2StoryBase
    {
        public QuestResult01()
        {
        }

        public override void StoryInit()
        {
            NoNoTapShield = true;
            NoMessageWin = true;
            NoSkipBtn = true;
        }
    }

    public class QuestResult02 : TutorialV2StoryBase
    {
        public QuestResult02()
        {
        }

        public override void StoryInit()
        {
            NoNoTapShield = true;
            NoMessageWin = true;
            NoSkipBtn = true;
        }
    }
}
