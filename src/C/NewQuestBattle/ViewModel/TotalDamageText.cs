/*
 * A floating number that sums the values passed to Appear and shows the running total above an
 * anchor. Init places it, and each Appear adds to the total, recolors and pops the label, and
 * restarts its 3-second life. OnUpdate lifts the label, fades it in its last second and then
 * destroys it; a negative total is written to the quest history's max_battle_damage when it is
 * larger than the stored value.
 */
using C.NewQuestBattle.Model;
using UnityEngine;

namespace C.NewQuestBattle.ViewModel
{
    public class TotalDamageText : drataLorBehaviour
    {
        public float totalDamageCountTime;
        public float totalDamagePositionY = 0;
        public int totalDamage = 0;

        public Vector3 basePosition;
        public QuestBattle battle;

        bool isEnd = false;
        
        /// <summary>
        /// Becomes a sibling of the anchor and uses the anchor's local position as its base, so
        /// both share one coordinate space; it starts 10 units above the anchor.
        /// </summary>
        public void Init(Transform parentTransform)
        {
            battle = QuestBattle.GetInstance();
            this.basePosition = parentTransform.localPosition;
            base.transform.parent = parentTransform.parent;
            totalDamagePositionY += 10;
            transform.localPosition = new Vector3(basePosition.x, basePosition.y + totalDamagePositionY, -500);
        }


        public void Appear(int update, float time)
        {
            this.totalDamage += update;
            totalDamageCountTime = 0;
            // Zero or negative totals are orange and positive ones blue; both color and text
            // follow the running total, not the single update.
            if (this.totalDamage <= 0)
            {
                GetComponent<UILabel>().color = new Color(1.0f, 0.43f, 0.04f, 1.0f);
            }
            else
            {
                GetComponent<UILabel>().color = new Color(0.0f, 0.57f, 0.96f, 1.0f);
            }
            GetComponent<UILabel>().text = totalDamage + "";
            transform.localScale = new Vector3(20, 20, 1);

            iTween.ScaleTo(this.gameObject, iTween.Hash(
                "x", 40,
                "y", 40,
                "islocal", true,
                "time", 0.1f,
                "easetype", iTween.EaseType.linear
            ));

        }
        public override void OnUpdate()
        {
            if (!isEnd)
            {
                onUpdateTotalTotalToughnessText();
            }
        }

        void onUpdateTotalTotalToughnessText()
        {
            totalDamageCountTime += Time.deltaTime;
            // Rises 5 units per second, capped at 64 above the base. Appear resets the timer but
            // not the height, so repeated hits keep it climbing toward the cap.
            totalDamagePositionY += 5.0f * Time.deltaTime;
            if (totalDamagePositionY > 64)
            {
                totalDamagePositionY = 64;
            }
            transform.localPosition = new Vector3(this.basePosition.x, this.basePosition.y + totalDamagePositionY, -510);
            // Between 2 and 3 seconds, alpha drops by 1 per second, so a fully opaque label
            // reaches about 0 just as it is destroyed.
            if (totalDamageCountTime >= 2.0f)
            {
                UILabel label = GetComponent<UILabel>();
                if (label != null)
                {
                    Vector4 alpha = label.color;
                    if (alpha.w >= 0.0f)
                    {
                        label.color = new Color(alpha.x, alpha.y, alpha.z, alpha.w - 1.0f * Time.deltaTime);
                    }
                }
            }

            if (totalDamageCountTime >= 3.0f)
            {
                isEnd = true;
                totalDamageCountTime = 0;
                totalDamagePositionY = 0;
                // A total of -250 is stored as 250 if the current max_battle_damage is lower, for
                // example 200; positive totals are never recorded.
                if (totalDamage <= 0)
                {
                    if (battle != null && battle.userQuestHistory != null &&
                        battle.userQuestHistory.ContainsKey("max_battle_damage") && 
                        battle.userQuestHistory["max_battle_damage"] < (totalDamage * -1))
                    {
                        battle.userQuestHistory["max_battle_damage"] = (totalDamage * -1);
                    }
                }
                Destroy(gameObject);
            }
        }
    }
}
