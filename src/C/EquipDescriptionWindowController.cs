/*
 * Shows a popup describing one equipment item: its name, its description, four stat-modifier
 * lines, and a line saying which cards may equip it. Open fills the labels, activates the object
 * and tweens VisualObject from scale zero to one. AfterInit routes a release on Collision to
 * OnClickButtonClose. That method tweens the scale back to zero and then deactivates the object
 * through the tween's finish callback, Close. Open ignores calls while the object is active, so
 * new content only appears after a close.
 */
#region Using directives
using Models;
using System.Text;
using UnityEngine;
#endregion Using directives

namespace C
{
    /// <summary>
    /// 装備説明ウィンドウを制御するコントローラクラス。
    /// </summary>
    public class EquipDescriptionWindowController : drataLorBehaviour
    {
        /// <summary>
        /// テキスト(名前)
        /// </summary>
        public GameObject TextName;

        /// <summary>
        /// テキスト(説明)
        /// </summary>
        public GameObject TextDescription;

        /// <summary>
        /// 修正効果テキスト(力)
        /// </summary>
        public GameObject TextEffectPower;

        /// <summary>
        /// 修正効果テキスト(防御)
        /// </summary>
        public GameObject TextEffectDefense;

        /// <summary>
        /// 修正効果テキスト(回復)
        /// </summary>
        public GameObject TextEffectHeal;

        /// <summary>
        /// 修正効果テキスト(H.P)
        /// </summary>
        public GameObject TextEffectHp;

        /// <summary>
        /// 装備可能テキスト
        /// </summary>
        public GameObject TextAllow;

        /// <summary>
        /// コリジョン
        /// </summary>
        public GameObject Collision;

        /// <summary>
        /// 可視状態表現オブジェクト。
        /// 小さくしたり、大きくしたりする。
        /// </summary>
        public GameObject VisualObject;

        public override void AfterInit()
        {
            // The target method is passed as the string "OnClickButtonClose", so renaming that
            // method means updating this string too.
            SetButtonEvent(
                Collision,
                "OnRelease",
                gameObject,
                "OnClickButtonClose",
                false);

            return;
        }

        public void OnClickButtonClose(GameObject obj)
        {
            // The shrink takes 0.1 seconds, and setting from to one makes it start from full size
            // even if a grow tween is still running.
            TweenScale script = TweenScale.Begin(
                VisualObject,
                0.1f,
                Vector3.zero);

            if (script != null) {
                script.from = Vector3.one;
                script.eventReceiver = gameObject;
                // Close runs when the tween finishes, so the window stays visible until the shrink
                // completes; without a tween it closes at once.
                script.callWhenFinished = "Close";
            }
            else {
                Close();
            }

            return;
        }

        /// <summary>
        /// 終了します。
        /// </summary>
        void Close()
        {
            // Deactivating is what lets Open run again, since Open returns early while the object
            // is active.
            gameObject.SetActive(false);

            return;
        }

        /// <summary>
        /// Combines a multiplier and a flat bonus into one label. For example, factor 1.25 and plus
        /// 10 give adjust 25 and "+25%,+10"; factor 0.9 and plus 0 give "-10%"; factor 1.0 and plus
        /// 0 give "-". The factor is rounded to a whole percent first, so 1.004 counts as no
        /// change.
        /// </summary>
        string MakeEffectDescription(double factor, int plus)
        {
            // 補正値
            int adjust = (int)System.Math.Round(factor * 100.0) - 100;
            StringBuilder b = new StringBuilder();
            // A zero adjustment adds no percent part at all.
            if (adjust > 0) {
                b.AppendFormat("+{0}%", adjust);
            }
            else if (adjust < 0) {
                // マイナスは自動でつくので何もしなくて良いです
                b.AppendFormat("{0}%", adjust);
            }

            if (plus != 0) {
                // The comma appears only when a percent part came before it.
                if (b.Length > 0) {
                    b.Append(",");
                }

                if (plus > 0) {
                    b.AppendFormat("+{0}", plus);
                }
                else {
                    // Negative bonuses already carry their minus sign from formatting, so only
                    // positive ones get an explicit "+".
                    b.AppendFormat("{0}", plus);
                }
            }

            // The dash placeholder keeps the label from being empty when both modifiers are
            // neutral.
            if (b.Length == 0) {
                b.Append("-");
            }

            return b.ToString();
        }

        /// <summary>
        /// Builds the equip-restriction text from attribute ids and card ids, skipping any id whose
        /// lookup returns null. Attributes A and B alone give "A・B属性悪魔装備可能". Cards X and Y alone
        /// give "X・Y装備可能". If nothing resolves, the result is "全悪魔装備可能". A null equip gives an
        /// empty string.
        /// </summary>
        string MakeAllowDescription(EquipmentStructure equip)
        {
            if (equip == null) {
                return string.Empty;
            }

            StringBuilder b = new StringBuilder();
            if (equip.AllowedAttrIds != null) {
                foreach (string attrId in equip.AllowedAttrIds) {
                    CardTypeStructure attr = CardTypeStructure.Get(attrId);
                    if (attr == null) {
                        continue;
                    }

                    if (b.Length > 0) {
                        b.Append("・");
                    }
                    b.Append(string.Format("{0}", attr.Name));
                }
            }
            // The attribute suffix is added only when at least one attribute id resolved.
            if (b.Length > 0) {
                b.Append("属性悪魔");
            }

            bool asFirst = true;
            if (equip.AllowedCardIds != null) {
                foreach (string cardId in equip.AllowedCardIds) {
                    CardStructure card = CardStructure.Get(cardId);
                    if (card == null) {
                        continue;
                    }

                    if (asFirst && b.Length > 0) {
                        b.Append("、");
                    }
                    asFirst = false;

                    if (b.Length > 0) {
                        b.Append("・");
                    }
                    b.Append(string.Format("{0}", card.Name));
                }
            }

            // When no id resolved, or both lists are null, the text falls back to the all-cards
            // wording.
            if (b.Length == 0) {
                b.Append("全悪魔");
            }
            b.Append("装備可能");

            return b.ToString();
        }

        /// <summary>
        /// 指定した内容でウィンドウを開きます。
        /// </summary>
        /// <param name="equip">装備データ。</param>
        public void Open(EquipmentStructure equip) {
            // すでに開いているなら何もしない
            if (gameObject.activeSelf) {
                // The labels are not refreshed in this case; the window has to be closed before it
                // can show another item.
                return;
            }

            // 大きくしたり、小さくしたりする
            TweenScale script = TweenScale.Begin(
                VisualObject,
                0.1f,
                Vector3.one);

            // Starting from zero makes every open grow from nothing, even if a previous close
            // tween left some other scale.
            if (script != null) {
                script.from = Vector3.zero;
            }

            gameObject.SetActive(true);

            // equip is dereferenced here without a check, so callers must pass a non-null item.
            UpdateText(TextName, equip.Name);
            UpdateText(TextDescription, equip.Desc);

            EquipmentEffectStructure effect = equip.GetEffect();
            // When GetEffect returns null, the four effect labels keep whatever text an earlier
            // Open left in them.
            if (effect != null) {
                UpdateText(
                    TextEffectPower,
                    MakeEffectDescription(effect.AttackFactor, effect.AttackPlus));
                UpdateText(
                    TextEffectDefense,
                    MakeEffectDescription(effect.DefenseFactor, effect.DefensePlus));
                UpdateText(
                    TextEffectHeal,
                    MakeEffectDescription(effect.HealFactor, effect.HealPlus));
                UpdateText(
                    TextEffectHp,
                    MakeEffectDescription(effect.LifeFactor, effect.LifePlus));
            }

            UpdateText(
                TextAllow,
                MakeAllowDescription(equip));
        }
    }
}
