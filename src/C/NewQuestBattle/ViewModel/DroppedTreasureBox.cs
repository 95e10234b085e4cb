/*
 * Shows a reward box placed by a unit. Init binds the reward model and deck position, reparents
 * the box and leaves its collider off. Appear then positions it below a unit, and ShowTouchSuggest
 * with EnableButtonEvent make it tappable. A tap hands the box to clickHandler, and Open swaps the
 * closed child for the open one.
 */
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class DroppedTreasureBox : drataLorSceneBehaviour
    {
        public QuestBattle battle;                 // battleモデル
        public QuestBattleResourceManager resourceManager;  // リソースマネージャ

        public Models.QuestBattleRewardStructure Structure;      // モデル
        public int deckPosition;   // デッキポジション

        
        public GameObject go_DropsParent;

        public event ClickDropTreasureBoxHandler clickHandler;

        public void Init(
            Models.QuestBattleRewardStructure treasureBox,
            Transform parentTransform,
            int deckPosition)
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();

            Structure = treasureBox;
            this.deckPosition = deckPosition;

            transform.parent = parentTransform;
            transform.localScale = new Vector3(1f, 1f, 0f);

            UpdateView();

            // Taps are ignored until EnableButtonEvent is called. OnClicked is wired by name here,
            // so renaming that method must be matched in this string.
            DisableButtonEvent();
            SetButtonEvent(gameObject, "OnClick", gameObject, "OnClicked", true);

            // エフェクトの表示ON
            if ( Models.EnviromentOption.GetInstance().BackEffectActive )
            {
                transform.FindChild( "TreasureBoxOpen/QuestTresureEffect" ).gameObject.SetActive( true );
            }
        }

        public void UpdateView()
        {
            // タッチシンボル非表示
            transform.FindChild("TouchObject").gameObject.SetActive(false);
        }

        public void EnableButtonEvent()
        {
            GetComponent<BoxCollider>().enabled = true;
        }
        public void DisableButtonEvent()
        {
            GetComponent<BoxCollider>().enabled = false;
        }

        public void OnClicked()
        {
            // Without a subscriber the tap is ignored and the collider stays on. Otherwise the
            // collider is disabled before dispatch, so repeat taps are blocked until
            // EnableButtonEvent runs.
            if (clickHandler != null)
            {
                gameObject.GetComponent<BoxCollider>().enabled = false;
                clickHandler(this);
            }
        }

        public void ShowTouchSuggest()
        {
            transform.FindChild("TouchObject").gameObject.SetActive(true);
        }

        public IEnumerator Open()
        {
            SoundManager.Instance.PlaySE("SE013");

            transform.FindChild("TouchObject").gameObject.SetActive(false);
            transform.FindChild("TreasureBoxOpen").gameObject.SetActive(true);
            transform.FindChild("TreasureBoxClose").gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// The parameter is the unit's transform and hides this box's own, which is reached as
        /// this.transform. Example: UnitHeight 100 gives y = -50 + 20 = -30, placing the box 30
        /// below the unit's local y. The float cast keeps odd heights exact, so 101 gives -30.5.
        /// </summary>
        public IEnumerator Appear(Transform transform)
        {
            Vector3 basePos = transform.localPosition;

            UnitObject unit = transform.GetComponent<UnitObject>();
            float y = -((float)unit.MoveSetting.UnitHeight / 2) + 20f;

            this.transform.localPosition = new Vector3(basePos.x, basePos.y + y, basePos.z);

            yield return null;

        }
    }
}
