/*
 * Shows a secret treasure box dropped under a unit and moves it to a slot beside a collecting
 * object. Init stores the box's index and the current box count and parents the box. Appear places
 * it below the unit. StartGatheringBy slides and resizes the box into its slot, plays a sound and
 * a pickup animation, and passes the index to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using System.Collections;


namespace C.NewQuestBattle.ViewModel {
    public class DroppedSecretTreasureBox : drataLorSceneBehaviour {
        public C.NewQuestBattle.Model.QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public int secretBoxIndex;
        public int secretBoxCount;

        public DroppedSecretTreasureBox()
        {
        }

        public void Init(int secretBoxIndex,int secretBoxCount,Transform parentTransform)
        {
            this.battle = C.NewQuestBattle.Model.QuestBattle.GetInstance();
            this.resourceManager = C.NewQuestBattle.Util.QuestBattleResourceManager.GetInstance();

            this.secretBoxIndex = secretBoxIndex;
            base.transform.parent = parentTransform;
            base.transform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
            this.secretBoxCount = secretBoxCount;
            this.UpdateView();
        }

        public void UpdateView()
        {
        }

        public IEnumerator Appear(Transform transform)
        {
            Vector3 basePos = transform.localPosition;
            UnitObject unit = transform.GetComponent<UnitObject> ();

            float y = -(unit.MoveSetting.UnitHeight / 2f) + 20f;
            base.transform.localPosition = new Vector3 (basePos.x, basePos.y + y, basePos.z - 1f);
            yield return null;
        }

        /// <summary>
        /// The slot comes from go's local position but is applied as this box's local position, so
        /// both must share a parent space. The x offset is 30 per box: a count of 1 lands on go's x
        /// and a count of 3 at +60, with z fixed at -20.
        /// </summary>
        public IEnumerator StartGatheringBy(GameObject go, System.Action<GameObject, int> callback)
        {
            yield return new WaitForSeconds(1f);
            float time = 0.2f + UnityEngine.Random.Range(0.3f, 0.6f);
            Vector3 targetPos = go.transform.localPosition;
            Vector3 truePos = new Vector3(targetPos.x - 30 + (30 * secretBoxCount), targetPos.y, -20f);
            iTween.MoveTo(base.gameObject, iTween.Hash(
                "x", truePos.x,
                "y", truePos.y,
                "time", time,
                "islocal",true,
                "easetype", iTween.EaseType.easeInQuad
            ));

            GameObject box = base.gameObject.transform.FindChild("TreasureClose").gameObject;

            iTween.ScaleTo(box, iTween.Hash(
                "x", 33,
                "y", 27.6f,
                "time", time,
                "easetype", iTween.EaseType.easeInQuad
                ));

            // After the 0.5 to 0.8 second move, the position is set exactly to the slot. The
            // GetNormal animation is created under the same parent at half scale, 2 units right
            // and 18 above the box, at z -150.
            yield return new WaitForSeconds(time);
            base.gameObject.transform.localPosition = truePos;
            SoundManager.Instance.PlaySE("SE029");
            GameObject getAnimation = (GameObject)Instantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Animation/GetNormal"));
            getAnimation.transform.parent = base.gameObject.transform.parent;
            getAnimation.transform.localPosition = new Vector3(2 + truePos.x, truePos.y + 18f, -150f);
            getAnimation.transform.localScale = new Vector3(0.5f, 0.5f, 1f);

            if (callback != null) {
                callback(go, secretBoxIndex);
            }
            yield return null;
        }
    }
}
