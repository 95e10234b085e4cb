/*
 * Shows one step of the blocking combo counter: the panel is sized and placed for a blocked or
 * non-blocked hit, base digits show the previous count, and large overlay digits with the new
 * count shrink onto them. On a block the "Blocking" and "Combo" labels bounce up and back; after
 * about 0.15 s the base digits switch to the new count. The overlays are hidden only if comboCount
 * still equals battle.currentBlockComboCount. Init must run first to set Quest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.TutorialBattle.ViewModel {
    public class BlockingCombo : drataLorBehaviour
    {
        /// <summary>
        /// Set by Init from the controller singleton; UpdateComboText reads the combo panel and the
        /// current combo count through it.
        /// </summary>
        private TutorialBattleController Quest;

        public void Init()
        {
            Quest = TutorialBattleController.Instance;
        }

        public IEnumerator UpdateComboText(bool blocked, int comboCount)
        {
            // Children are found by name on every call; a missing child leaves FindChild null and
            // the .gameObject access throws.
            GameObject go_comboNum = Quest.go_BlockingCombo.transform.FindChild("Num").gameObject;
            GameObject go_comboNum10 = Quest.go_BlockingCombo.transform.FindChild("Num10").gameObject;
            GameObject go_comboNumEffect = Quest.go_BlockingCombo.transform.FindChild("NumEffect").gameObject;
            GameObject go_comboNum10Effect = Quest.go_BlockingCombo.transform.FindChild("Num10Effect").gameObject;
            GameObject textBlocking = Quest.go_BlockingCombo.transform.FindChild("TextBlocking").gameObject;
            GameObject textCombo = Quest.go_BlockingCombo.transform.FindChild("TextCombo").gameObject;
            var comboNum = go_comboNum.GetComponent<UISprite>();
            var comboNum10 = go_comboNum10.GetComponent<UISprite>();
            var comboNumEffect = go_comboNumEffect.GetComponent<UISprite>();
            var comboNum10Effect = go_comboNum10Effect.GetComponent<UISprite>();
            var numSpriteName = "QuestBattle_Text0";
            var num10SpriteName = "QuestBattle_Text0";
            var numEffectSpriteName = "QuestBattle_Text0";
            var num10EffectSpriteName = "QuestBattle_Text0";
            int updateNum = 10;

            // Removes leftover iTween components from the overlay digits so an earlier call's
            // scale tween cannot fight the new one.
            var tween = go_comboNumEffect.GetComponent<iTween>();
            var tween10 = go_comboNum10Effect.GetComponent<iTween>();
            if (tween != null) {
                Destroy(tween);
            }
            if (tween10 != null) {
                Destroy(tween10);
            }

            //ブロックした時の演出
            if (blocked)
            {
                Quest.go_BlockingCombo.transform.localScale = new Vector3(1f, 1f, 1f);
                Quest.go_BlockingCombo.transform.localPosition = new Vector3(50, 50, -500);
                
            }
            else    //ブロック以外の演出
            {
                Quest.go_BlockingCombo.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                Quest.go_BlockingCombo.transform.localPosition = new Vector3(105, 30, -500);
            }

            //Textの位置調整
            textCombo.transform.localPosition =  new Vector3(62, -7, 0f);

            // At exactly 10 the tens sprite is left as it was, since the overlay covers it until
            // the end of the call.
            if (comboCount > 9)     //10の位がある時
            {
                //10のスプライトを今表示されているのを再設定
                if (comboCount != 10)
                {
                    go_comboNum10.SetActive(true);
                }
                textBlocking.transform.localPosition = new Vector3(-102, -7, 0f);
            }
            else    //10の位がない時
            {
                go_comboNum10.SetActive(false);
                textBlocking.transform.localPosition = new Vector3(-72, -7, 0f);
            }

            // Base digits show the previous count: a combo of 15 shows 14 under an overlay of 15.
            // At 10 both use 10, since 9 has no tens digit.
            int comboBeforeCount = comboCount - 1;
            if(comboCount == updateNum) {
                comboBeforeCount = comboCount;
            }

            // Clamped so the two-digit Substring split below always has two characters.
            if(comboCount > 99) {
                comboCount = 99;
                comboBeforeCount = 99;
            }
            if (comboCount > 9)     //10の位アリ
            {
                string count = comboBeforeCount.ToString();
                string countEffect = comboCount.ToString();
                // Index 1 is the ones digit and index 0 the tens digit; sprite names are
                // "QuestBattle_Text" followed by one digit.
                string num = count.Substring(1, 1);
                string num10 = count.Substring(0, 1);
                string numEffect = countEffect.Substring(1, 1);
                string num10Effect = countEffect.Substring(0, 1);

                numSpriteName = "QuestBattle_Text" + num;
                num10SpriteName = "QuestBattle_Text" + num10;
                numEffectSpriteName = "QuestBattle_Text" + numEffect;
                num10EffectSpriteName = "QuestBattle_Text" + num10Effect;

                comboNum.spriteName = numSpriteName;
                comboNum10.spriteName = num10SpriteName;
                comboNumEffect.spriteName = numEffectSpriteName;
                comboNum10Effect.spriteName = num10EffectSpriteName;
            }
            else //10の位ナシ
            {
                string count = comboBeforeCount.ToString();
                string countEffect = comboCount.ToString();
                numSpriteName = "QuestBattle_Text" + count;
                numEffectSpriteName = "QuestBattle_Text" + countEffect;
            
                comboNum.spriteName = numSpriteName;
                comboNumEffect.spriteName = numEffectSpriteName;
            }

            //上にかぶせているスプライトをアクティブにして表示する
            go_comboNumEffect.SetActive(true);
            // Overlays start at 117 x 123 and shrink to 39 x 41, a third of that, in 0.1 s.
            go_comboNumEffect.transform.localScale = new Vector3(117f, 123f, 1f);
            go_comboNum10Effect.transform.localScale = new Vector3(117f, 123f, 1f);

            //下のアニメーションの所で利用している
            iTween.ScaleTo(go_comboNumEffect, iTween.Hash(
                "x", 39,
                "y", 41,
                "islocal", true,
                "time", 0.1f,
                "easetype", iTween.EaseType.linear
            ));

            //初めて10セットになった時
            if(updateNum == comboCount) {
                // updateNum is a local that starts at 10 on every call, so this branch runs only
                // when comboCount is 10.
                updateNum += 10;
                go_comboNum10Effect.SetActive(true);
                iTween.ScaleTo(go_comboNum10Effect, iTween.Hash(
                    "x", 39,
                    "y", 41,
                    "islocal", true,
                    "time", 0.1f,
                    "easetype", iTween.EaseType.linear
                ));
            }
            else {
                go_comboNum10Effect.SetActive(false);
            }

            //Blockingの文字とComboの文字が揺れてるかんじにするエフェクト
            if (blocked)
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

            if (blocked)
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

            // When a newer combo has arrived the overlays stay on, as that newer call resets them
            // anyway.
            if (comboCount == Quest.battle.currentBlockComboCount)
            {
                //演出の終了
                go_comboNumEffect.SetActive(false);
                go_comboNum10Effect.SetActive(false);
            }

            // The base ones digit now shows the new count; at 10 both digits are rebuilt and the
            // tens sprite turned on.
            comboNum.spriteName = numEffectSpriteName;
            if (comboCount == 10) {         //10の値と被っている上にスプライト表示しているので10の位は消した後
                string count = comboCount.ToString();
                string num = count.Substring(1, 1);
                string num10 = count.Substring(0, 1);
                numSpriteName = "QuestBattle_Text" + num;
                num10SpriteName = "QuestBattle_Text" + num10;
                comboNum.spriteName = numSpriteName;
                comboNum10.spriteName = num10SpriteName;
                go_comboNum10.SetActive(true);
            }else {
                // For single-digit counts num10EffectSpriteName is still "QuestBattle_Text0", but
                // the tens sprite is hidden then.
                comboNum.spriteName = numEffectSpriteName;
                comboNum10.spriteName = num10EffectSpriteName;
            }

            yield return null;
        }

    }
}
