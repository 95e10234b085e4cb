/*
 * Shows info text and a single arrow with no dialogue. Tapping the arrow waits 0.2 s, hides the
 * arrow if it still exists, and calls onClickBtnRight on the scene's TutorialQuestShowController,
 * passing this story's GameObject.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialV2.StoryScript
{

    public class QuestShow02 : TutorialV2StoryBase
    {

        public override void StoryInit ()
        {
            NoNoTapShield = true;
            NoMessageWin = true;
            NoSkipBtn = true;
            
            ShowInfoText("ここをタップすると悪魔召喚に移動します!", -40, 160);
        }

        public override IEnumerator StartAnimation ()
        {
            StoryController.DummyFooter.SetActive(false);

            //矢印の追加
            var arrow = ShowArrow(new Vector3 (88, 178, -100), new Vector3(0,0,310), 1.0f, new Vector3(0f,0.62f,-10f), new Vector3(2f,2.0f,0f), "clickGachaButton", "OnClick");

            while(arrow!=null && arrow.activeSelf) yield return null;
        }
        public IEnumerator clickGachaButton(GameObject clickedArrow){
            yield return new WaitForSeconds(0.2f);
            
            // The 0.2 s wait runs before the arrow is hidden, and a null arrow is skipped instead
            // of being dereferenced.
            if(clickedArrow!=null) clickedArrow.SetActive(false);            
                
            var questShow = this.StoryController.SceneController.GetComponent<TutorialQuestShowController>();
            questShow.onClickBtnRight(this.gameObject);
            
            yield return null;
        }
    }
}
