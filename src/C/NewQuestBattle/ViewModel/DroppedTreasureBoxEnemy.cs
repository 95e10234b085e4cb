/*
 * Variant of the dropped box whose model is an enemy card. Setup, tapping and placement match the
 * plain box, and Init turns on a second effect under the open child when background effects are
 * enabled. Appear also records the unit's position in enemyPosition. Open plays a longer timed
 * sequence that ends by switching the background music.
 */
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class DroppedTreasureBoxEnemy : drataLorSceneBehaviour
    {
        public QuestBattle battle;                 // battleモデル
        public QuestBattleResourceManager resourceManager;  // リソースマネージャ

        public Models.EnemyCardStructure Structure;      // モデル
        /// <summary>
        /// Holds the unit's local position as set by Appear, taken before the downward offset is
        /// added, so it is not the box's final position.
        /// </summary>
        public Vector3 enemyPosition;   // 配置していた位置

        public int deckPosition;   // デッキポジション

        public event ClickDropTreasureBoxEnemyHandler clickHandler;

        public void Init(
            Models.EnemyCardStructure enemyCard,
            Transform parentTransform,
            int deckPosition)
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();

            Structure = enemyCard;
            this.deckPosition = deckPosition;

            transform.parent = parentTransform;
            transform.localScale = new Vector3(1f, 1f, 1f);

            UpdateView();

            DisableButtonEvent();
            SetButtonEvent(gameObject, "OnClick", gameObject, "OnClicked", true);

            // エフェクトの表示ON
            if (Models.EnviromentOption.GetInstance().BackEffectActive)
            {
                transform.FindChild("TreasureMimicOpen/QuestTresureEffect").gameObject.SetActive(true);
                transform.FindChild("TreasureMimicOpen/QuestMimicEffect").gameObject.SetActive(true);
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
            // Without a subscriber the tap does nothing. Otherwise the collider is switched off
            // first, so the box cannot be tapped again while the handler runs.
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

        /// <summary>
        /// Takes about 5.2 seconds in all. The open model shows at once, and after 1.2 s the jingle
        /// plays and the Warning prefab appears. Four seconds later the music changes and the
        /// warning is removed.
        /// </summary>
        public IEnumerator Open()
        {
            SoundManager.Instance.PlaySE("SE013");

            transform.FindChild("TouchObject").gameObject.SetActive(false);
            transform.FindChild("TreasureMimicClose").gameObject.SetActive(false);
            transform.FindChild("TreasureMimicOpen").gameObject.SetActive(true);

            yield return new WaitForSeconds(1.2f);

            SoundManager.Instance.PlaySE("Jingle002");

            GameObject go = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Animation/Warning"));

            // The warning is parented to the box's parent, so it is a sibling placed at a fixed
            // point in that space rather than following the box.
            go.transform.parent = this.transform.parent;
            go.transform.localPosition = new Vector3(0f, 100f, -500f);
            go.transform.localScale = new Vector3(1f, 1f, 1f);

            yield return new WaitForSeconds(4f);

            SoundManager.Instance.PlayBGM("ArenaBattle");
            Object.Destroy(go);

            yield return null;
        }

        public IEnumerator Appear(Transform transform)
        {
            Vector3 basePos = transform.localPosition;
            // Stored before the offset is added. The offset works as in the plain box, e.g.
            // UnitHeight 60 gives -30 + 20 = -10.
            enemyPosition = basePos;

            UnitObject unit = transform.GetComponent<UnitObject>();
            float y = -((float)unit.MoveSetting.UnitHeight / 2) + 20f;

            this.transform.localPosition = new Vector3(basePos.x, basePos.y + y, basePos.z);

            yield return null;
        }
    }
}
