/*
 * Opens the leader skill mini-game. StageStart loads stage data, then builds hidden target and
 * enemy objects under the game field and empties the header's time gauge. Last it runs an intro
 * coroutine that plays a transition, switches the music, fades in the view, grows the target spot
 * and finally sets turnAction.IsOnEnd. Init stores the current background music in
 * GameMain.beforeBGM before the intro coroutine changes it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace C.TutorialBattle.LeaderSkillGame
{
    public class StartGame : Stages
    {
        public void StageStart()
        {
            // Order matters: Init reads stageObjects positions, and stageObjects is only created
            // by LoadStageData.
            LoadStageData();
            Init();
            StartCoroutine(StartAnimation());
        }

        public void Init()
        {
            GameMain.go_Target = (GameObject)GameObject.Instantiate(TutorialBattleController.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/Target"));
            GameMain.go_Target.transform.parent = GameMain.go_GameField.transform; 
            GameMain.go_Target.transform.localPosition = stageObjects.TargetPosition;
            GameMain.go_Target.transform.localScale = new Vector3(420f, 420f, 1f);
            GameMain.go_Target.SetActive(false);
            var cardType = GameMain.unitStatus.ucard.Card.Type;
            // The target's sprite follows the leader card's type key through GetTargetSpriteName.
            GameMain.go_Target.GetComponent<UISprite>().spriteName = GetTargetSpriteName(cardType);

            GameMain.go_Enemy = (GameObject)GameObject.Instantiate(TutorialBattleController.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/Enemy"));
            GameMain.go_Enemy.transform.parent = GameMain.go_GameField.transform;
            GameMain.go_Enemy.transform.localPosition = stageObjects.EnemyPosition;
            GameMain.go_Enemy.transform.localScale = stageObjects.EnemyScale;
            GameMain.go_Enemy.SetActive(false);
            GameObject header = GameMain.go_Header;
            header.transform.localPosition = new Vector3(0, 90f, -120f);
            UIFillProgressBar timeGaugeProgress = header.transform.FindChild("Gauge").gameObject.GetComponent<UIFillProgressBar>();
            UILabel timeGaugeLabel = header.transform.FindChild("Gauge/Num").gameObject.GetComponent<UILabel>();
            timeGaugeProgress.valueCurrent = 0;
            timeGaugeLabel.text = string.Empty;

            GameMain.go_Overlay.SetActive(false);

            // Read here, before StartAnimation starts the "ArenaBattle" change, so it holds the
            // music that was playing beforehand.
            GameMain.beforeBGM = SoundManager.Instance.GetCurrentBGM();
        }

        /// <summary>
        /// Picks the target sprite from the card type's key. The fire case shares the default
        /// branch, so a key not listed, or a null key, also gives "Magiabreak_MagicFire": "water"
        /// gives "Magiabreak_MagicWater", while an unlisted "light" falls back to fire.
        /// </summary>
        public string GetTargetSpriteName(Models.CardTypeStructure cardType)
        {
            string spriteName = string.Empty;
            switch (cardType.KeyName)
            {
                case "fire":
                default:
                    spriteName = "Magiabreak_MagicFire";
                    break;
                case "water":
                    spriteName = "Magiabreak_MagicWater";
                    break;
                case "earth":
                    spriteName = "Magiabreak_MagicEarth";
                    break;
                case "thunder":
                    spriteName = "Magiabreak_MagicThunder";
                    break;
                case "ha":
                    spriteName = "Magiabreak_MagicHa";
                    break;
                case "ja":
                    spriteName = "Magiabreak_MagicJa";
                    break;
            }
            return spriteName;
        }

        /// <summary>
        /// Intro timeline, about 2.4 seconds in all: sound at 0, music change and background at
        /// 0.4, transition removed and view shown at 0.6, stage text from 0.6, fade-in from 1.3
        /// over 0.3, target spot at 1.5, IsOnEnd at 1.8, text removed at 2.4.
        /// </summary>
        public IEnumerator StartAnimation()
        {
            var transition = createTransition();
            SoundManager.Instance.PlaySE("SE017");
            yield return new WaitForSeconds(0.4f);

            // Started as its own coroutine, so the timeline does not wait for the music change to
            // finish.
            StartCoroutine(SoundManager.Instance.ChangeBGM("ArenaBattle"));
            GameMain.go_GameBackground.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            Destroy(transition);
            GameMain.go_ViewArea.SetActive(true);
            // Alpha is zeroed first so the later TweenAlpha fades the background from invisible to
            // full.
            GameMain.go_ViewBackground.GetComponent<UIPanel>().alpha = 0f;
            var text = createTextStage1();
            yield return new WaitForSeconds(0.7f);
            TweenAlpha.Begin(GameMain.go_ViewBackground, 0.3f, 1f);
            yield return new WaitForSeconds(0.2f);
            showTargetSpot();
            yield return new WaitForSeconds(0.3f);
            // Set while the stage text is still on screen; the text stays another 0.6 seconds.
            GameMain.turnAction.IsOnEnd = true;
            yield return new WaitForSeconds(0.6f);
            Destroy(text);
            yield return null;
        }

        private GameObject createTransition()
        {
            GameObject transition = (GameObject)GameObject.Instantiate(TutorialBattleController.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Transition"));
            // Parented to the mini-game root rather than the view area, which is still inactive
            // when this is called.
            transition.transform.parent = GameMain.go_LeaderSkillGame.transform;
            transition.transform.localPosition = new Vector3(0f, 0f, 0f);
            transition.transform.localScale = new Vector3(240f, 240f, 1f);
            return transition;
        }

        private GameObject createTextStage1()
        {
            GameObject text = (GameObject)GameObject.Instantiate(TutorialBattleController.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TextStage1"));
            // Parented to the view area, which StartAnimation has just activated.
            text.transform.parent = GameMain.go_ViewArea.transform;
            text.transform.localPosition = new Vector3(0, 0, -100f);
            text.transform.localScale = new Vector3(2f, 2f, 1f);
            return text;
        }

        private void showTargetSpot()
        {
            // Scale is reset to 1 before activation, so each call grows the spot from 1 to 150 on
            // x and y over 0.6 seconds, leaving z at 1.
            GameMain.go_TargetSpot.transform.localScale = new Vector3(1, 1, 1);
            GameMain.go_TargetSpot.SetActive(true);
            iTween.ScaleTo(GameMain.go_TargetSpot, iTween.Hash("x", 150, "y", 150, "islocal", true, "time", 0.6f));
        }
    }
}
