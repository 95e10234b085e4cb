/*
 * Shows a dropped card under a unit and flies it to a collecting object. Init caches the battle
 * and resource-manager singletons, parents the card and places it. Appear moves it beneath the
 * unit. StartGatheringBy flies the "image/cubes" child to the target, shrinks the "image/Circle"
 * child to zero, passes the card's UserCardStructure to the callback and deactivates the object.
 * Reset restores both children so the object can be reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using System.Collections;


namespace C.NewQuestBattle.ViewModel {
    public class DroppedCard : drataLorSceneBehaviour {
        private const string cubePath   = "image/cubes";
        private const string circlePath = "image/Circle";
        private static readonly Vector3 circleInitialScale = new Vector3(1f, 0.4f, 1f);

        public C.NewQuestBattle.Model.QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public Models.UserCardStructure Structure;

        public DroppedCard()
        {
        }

        public void Init(Models.UserCardStructure ucard, Transform parentTransform)
        {
            this.battle = C.NewQuestBattle.Model.QuestBattle.GetInstance();
            this.resourceManager = C.NewQuestBattle.Util.QuestBattleResourceManager.GetInstance();

            this.Structure = ucard;
            base.transform.parent = parentTransform;
            base.transform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
            base.transform.localPosition = new Vector3(0, 100f, -1f);
            this.UpdateView();
        }

        public void UpdateView()
        {
        }

        /// <summary>
        /// Expects a UnitObject on the given transform. The card takes the unit's x, offsets y by
        /// 20 minus half the unit height (a height of 100 gives -30), and lowers z by 1.
        /// </summary>
        public IEnumerator Appear(Transform transform)
        {
            Vector3 basePos = transform.localPosition;
            UnitObject unit = transform.GetComponent<UnitObject> ();

            float y = -(unit.MoveSetting.UnitHeight / 2f) + 20f;
            base.transform.localPosition = new Vector3 (basePos.x, basePos.y + y, basePos.z - 1f);
            yield return null;
        }

        public IEnumerator StartGatheringBy(GameObject go, System.Action<GameObject, Models.UserCardStructure> callback)
        {
            yield return new WaitForSeconds(0.5f);
            // After the fixed 0.5 second pause the flight takes 0.8 to 1.1 seconds. No "islocal"
            // is passed, so the target is a world position, and iTween calls "DoDestroy" on the
            // cube when the move completes.
            float time = 0.5f + UnityEngine.Random.Range(0.3f, 0.6f);
            Vector3 targetPos = go.transform.position;
            GameObject tgt = base.gameObject.transform.FindChild(cubePath).gameObject;
            iTween.MoveTo(tgt, iTween.Hash("x", targetPos.x, "y", targetPos.y, "time", time, "oncomplete", "DoDestroy", "easetype", iTween.EaseType.easeInBack));

            TweenScale ts = base.gameObject.transform.FindChild(circlePath).GetComponent<TweenScale>();
            if (ts != null)
            {
                ts.from = circleInitialScale;
                ts.to = Vector3.zero;
                ts.delay = 0f;
                ts.duration = 0.15f;
                ts.Reset();
                ts.enabled = true;
            }

            // The callback and deactivation wait the full flight time so they happen as the cube
            // arrives.
            yield return new WaitForSeconds(time);

            if (callback != null)
            {
                callback(go, this.Structure);
            }

            base.gameObject.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Stops any running flight on the cube before moving it back to the origin, and restores
        /// the circle scale that StartGatheringBy shrank to zero.
        /// </summary>
        public void Reset()
        {
            Transform cube = base.gameObject.transform.FindChild(cubePath);
            iTween.Stop(cube.gameObject);
            cube.transform.localPosition = Vector3.zero;

            Transform circle = base.gameObject.transform.FindChild(circlePath);
            circle.transform.localScale = circleInitialScale;
        }
    }
}
