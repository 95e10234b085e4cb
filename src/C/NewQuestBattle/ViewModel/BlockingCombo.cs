/*
 * Drives the blocking-combo counter: each call to the UpdateComboText coroutine redraws a
 * two-digit combo number and animates it. Init must run first, because the method finds its digit
 * sprites and labels by child name under NewQuestBattleMain.Instance.go_BlockingCombo. The static
 * "Num"/"Num10" sprites show the previous count while "NumEffect"/"Num10Effect" pop in with the
 * new one, and then the static sprites switch to the new digits. Overlapping calls share these
 * sprites, so a call hides the effects only if its count still matches
 * battle.currentBlockComboCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using Utility;

namespace C.NewQuestBattle.ViewModel {
    public class BlockingCombo : drataLorBehaviour {
        private NewQuestBattleMain Quest;

        public BlockingCombo()
        {
        }

        public void Init()
        {
            this.Quest = NewQuestBattleMain.Instance;
        }

        /// <summary>
        /// Runs over about 0.15 seconds. When blocked is true it uses the full-size pose with the
        /// text bounce; otherwise it uses a half-size pose at another position. comboCount is the
        /// new count.
        /// </summary>
        public IEnumerator UpdateComboText(bool blocked, int comboCount)
        {
            GameObject go_comboNum = this.Quest.go_BlockingCombo.transform.FindChild("Num").gameObject;
            GameObject go_comboNum10 = this.Quest.go_BlockingCombo.transform.FindChild("Num10").gameObject;
            GameObject go_comboNumEffect = this.Quest.go_BlockingCombo.transform.FindChild("NumEffect").gameObject;
            GameObject go_comboNum10Effect = this.Quest.go_BlockingCombo.transform.FindChild("Num10Effect").gameObject;
            GameObject textBlocking = this.Quest.go_BlockingCombo.transform.FindChild("TextBlocking").gameObject;
            GameObject textCombo = this.Quest.go_BlockingCombo.transform.FindChild("TextCombo").gameObject;

            UISprite comboNum = go_comboNum.GetComponent<UISprite>();
            UISprite comboNum10 = go_comboNum10.GetComponent<UISprite>();
            UISprite comboNumEffect = go_comboNumEffect.GetComponent<UISprite>();
            UISprite comboNum10Effect = go_comboNum10Effect.GetComponent<UISprite>();
            string numSpriteName = "QuestBattle_Text0";
            string num10SpriteName = "QuestBattle_Text0";
            string numEffectSpriteName = "QuestBattle_Text0";
            string num10EffectSpriteName = "QuestBattle_Text0";
            int updateNum = 10;

            // Destroys any iTween left on the effect digits by an earlier call that is still
            // running, so the new scale-pop starts from the reset scale instead of competing with
            // the old tween.
            iTween tween = go_comboNumEffect.GetComponent<iTween>();
            iTween tween10 = go_comboNum10Effect.GetComponent<iTween>();
            if(tween != null)
            {
                UnityEngine.Object.Destroy(tween);
            }
            if(tween10 != null)
            {
                UnityEngine.Object.Destroy(tween10);
            }
            if(blocked)
            {
                this.Quest.go_BlockingCombo.transform.localScale = new Vector3(1f,1f,1f);
                this.Quest.go_BlockingCombo.transform.localPosition = new Vector3(50f, 50f, -500f);
            }
            else
            {
                this.Quest.go_BlockingCombo.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                this.Quest.go_BlockingCombo.transform.localPosition = new Vector3(105f, 30f, -500f);

            }

            textCombo.transform.localPosition = new Vector3(62f,-7f,0f);

            // From 10 upward the label moves 32 units further left to make room for the tens
            // digit. The static tens digit turns on only from 11, because at exactly 10 the tens
            // place first appears through the effect sprite and is switched on at the end.
            if(comboCount >= 10)
            {
                if(comboCount >= 11)
                {
                    go_comboNum10.SetActive(true);
                }
                textBlocking.transform.localPosition = new Vector3(-70f - 32f,-7,0);
            }
            else
            {
                go_comboNum10.SetActive(false);
                textBlocking.transform.localPosition = new Vector3(-72f,-7f,0f);
            }
            // The static digits show the previous count and the effect digits the new one, so 23
            // gives static "22" and effect "23". At 10 (updateNum) both use 10, because 9 has only
            // one digit and the two-digit split below would fail on it.
            int comboBeforeCount = comboCount - 1;
            if (comboCount == updateNum)
            {
                comboBeforeCount = comboCount;
            }
            // Clamping both values to 99 keeps them two digits long, which the
            // Substring(0,1)/(1,1) tens/ones split needs; beyond 99 the display stops changing.
            if (comboCount > 99)
                {
                    comboCount = 99;
                    comboBeforeCount = 99;
                }
            if (comboCount >= 10)
            {
                // Sprite names are "QuestBattle_Text" plus one digit, so 23 gives
                // "QuestBattle_Text2" for tens and "QuestBattle_Text3" for ones.
                string count = comboBeforeCount.ToString();
                string countEffect = comboCount.ToString();
                string num = count.Substring(1,1);
                string num10 = count.Substring(0,1);
                string numEffect = countEffect.Substring(1,1);
                string num10Effect = countEffect.Substring(0,1);
                numSpriteName = "QuestBattle_Text" + num;
                num10SpriteName = "QuestBattle_Text" + num10;
                numEffectSpriteName = "QuestBattle_Text" + numEffect;
                num10EffectSpriteName = "QuestBattle_Text" + num10Effect;

                comboNum.spriteName = numSpriteName;
                comboNum10.spriteName = num10SpriteName;
                comboNumEffect.spriteName = numEffectSpriteName;
                comboNum10Effect.spriteName = num10EffectSpriteName;
            }
            else
            {
                string count = comboBeforeCount.ToString();
                string countEffect = comboCount.ToString();
                numSpriteName = "QuestBattle_Text" + count;
                numEffectSpriteName = "QuestBattle_Text" + countEffect;

                comboNum.spriteName = numSpriteName;
                comboNumEffect.spriteName = numEffectSpriteName;
            }
                go_comboNumEffect.SetActive(true);
                // The effect digits start at three times their final size and shrink from 117x123
                // to 39x41 over 0.1 seconds.
                go_comboNumEffect.transform.localScale = new Vector3(117,123,1);
                go_comboNum10Effect.transform.localScale = new Vector3(117,123,1);

                iTween.ScaleTo(go_comboNumEffect, iTween.Hash(
                        "x", 39,
                        "y", 41,
                        "islocal", true,
                        "time", 0.1f,
                        "easetype", iTween.EaseType.linear
                    ));
                // updateNum is still 10 at this point, so the tens effect pops only when the count
                // is exactly 10 and stays hidden otherwise.
                if(updateNum == comboCount)
                {
                    updateNum+=10;
                    go_comboNum10Effect.SetActive(true);
                    iTween.ScaleTo(go_comboNum10Effect, iTween.Hash(
                            "x", 39,
                            "y", 41,
                            "islocal", true,
                            "time", 0.1f,
                            "easetype", iTween.EaseType.linear
                        ));
                }
                else
                {
                    go_comboNum10Effect.SetActive(false);
                }


                // When blocked, both labels move up to y 10 over 0.1 seconds and return to y -7
                // after the wait.
                if(blocked)
                {
                    iTween.MoveTo(textBlocking, iTween.Hash(
                        "y", 10,
                        "islocal", true,
                        "time", 0.1f,
                        "easetype", iTween.EaseType.linear
                    ));
                    iTween.MoveTo(textCombo, iTween.Hash(
                        "y", 10,
                        "islocal", true,
                        "time", 0.1f,
                        "easetype", iTween.EaseType.linear
                    ));
                }
            yield return new WaitForSeconds(0.1f);
                if(blocked)
                {
                    iTween.MoveTo(textBlocking, iTween.Hash(
                        "y", -7,
                        "islocal", true,
                        "time", 0.1f,
                        "easetype", iTween.EaseType.linear
                    ));
                    iTween.MoveTo(textCombo, iTween.Hash(
                        "y", -7,
                        "islocal", true,
                        "time", 0.1f,
                        "easetype", iTween.EaseType.linear
                    ));
                }

            yield return new WaitForSeconds(0.05f);
            // If a newer block has raised currentBlockComboCount in the meantime, this call leaves
            // the effect sprites for the newer call.
            if(comboCount == this.Quest.battle.currentBlockComboCount){
                go_comboNumEffect.SetActive(false);
                go_comboNum10Effect.SetActive(false);
            }
            // The static digits take the new count's sprites so they match once the effect
            // disappears.
            comboNum.spriteName = numEffectSpriteName;
            // At exactly 10 the static tens digit was left hidden above; here it gets "1"/"0" and
            // is switched on.
            if(comboCount == 10)
            {
                string count = comboCount.ToString();
                string num = count.Substring(1,1);
                string num10 = count.Substring(0,1);
                numSpriteName = "QuestBattle_Text" + num;
                num10SpriteName = "QuestBattle_Text" + num10;
                comboNum.spriteName = numSpriteName;
                comboNum10.spriteName = num10SpriteName;
                go_comboNum10.SetActive(true);
            }
            else
            {
                comboNum.spriteName = numEffectSpriteName;
                comboNum10.spriteName = num10EffectSpriteName;
            }

            yield return null;
        }
    }
}
