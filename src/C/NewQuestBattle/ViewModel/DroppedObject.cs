/*
 * Base behaviour for dropped pickups. Init caches singletons, parents the object and loads the
 * item's 30x30 icon. Appear starts a randomised arc from beneath the target. StartGatheringBy
 * flies the pickup to the collector, hides it and passes its DroppedObjectStructure to the
 * callback. While active it spins on z for its first two turns and then stays upright. Subclasses
 * override ProcessRecycle and Reset for pooling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using System.Collections;
using Utility;

namespace C.NewQuestBattle.ViewModel {
    public class DroppedObject : drataLorSceneBehaviour {
        public C.NewQuestBattle.Model.QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public Models.DroppedObjectStructure Structure;

        private string dropType;
        private float rotateCnt = 0;
        private bool BoxDrop = false;

        public DroppedObject()
        {
        }

        /// <summary>
        /// At 1200 degrees per second the two turns (720 degrees) take about 0.6 seconds; after
        /// that, rotation is held at 0 every frame.
        /// </summary>
        public override void OnUpdate()
        {
            if(rotateCnt <= 360 * 2)
            {
                this.transform.localRotation = Quaternion.Euler(0, 0, rotateCnt);
                rotateCnt += 1200 * Time.deltaTime;
            }
            else
            {
                this.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
        }

        public void Init(Models.DroppedObjectStructure droppedObjectSt, Transform parentTransform, string dropType)
        {
            this.battle = C.NewQuestBattle.Model.QuestBattle.GetInstance();
            this.resourceManager = C.NewQuestBattle.Util.QuestBattleResourceManager.GetInstance();

            this.Structure = droppedObjectSt;
            this.dropType = dropType;
            base.transform.parent = parentTransform;
            base.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            this.UpdateView();
        }

        /// <summary>
        /// A missing item leaves the image unchanged, and an item without 30x30 asset info only
        /// logs a warning. Otherwise the texture is fetched from the resource manager by
        /// asset-bundle id and set on the "image/animation" child.
        /// </summary>
        public void UpdateView()
        {
            Models.ItemStructure item = this.Structure.GetItem();
            if (item != null) {
                Models.AssetBundleInfoStructure assetBundleInfo = item.Image30x30AssetBundleInfo;
                if (assetBundleInfo != null) {
                    Texture2D texture = resourceManager.GetTexture(assetBundleInfo.Id);
                    GameObject image = this.transform.FindChild("image/animation").gameObject;
                    this.SetUITexture(image, texture);
                } else {
                    Logger.LogWarning("null Image30x30AssetBundleInfo - " + item.Name);
                }
            }
        }

        /// <summary>
        /// Starts the drop arc as a separate coroutine and returns at once, so the caller does not
        /// wait for the flight.
        /// </summary>
        public IEnumerator Appear(Transform targetTransform, UnitObject targetUnitObject)
        {
            this.StartCoroutine (defaultDropAnimation(targetTransform,targetUnitObject));
            yield return null;
        }

        public IEnumerator defaultDropAnimation(Transform targetTransform,UnitObject targetUnitObject)
        {
            Vector3 basePos = targetTransform.localPosition;
            Vector3 beforeScale = base.transform.localScale;

            base.transform.localScale = beforeScale;
            // The drop starts 5 units below the unit's lower edge, which is half its height below
            // its position. A height of 0 counts as 50, and with no unit the drop starts 15 units
            // below the target.
            if (targetUnitObject != null)
            {
                float height = ((float)targetUnitObject.MoveSetting.UnitHeight);
                if (height == 0f)
                {
                    height = 50f;
                }
                base.transform.localPosition = new Vector3(basePos.x, basePos.y - height / 2 - 5, basePos.z - 1f);
            }
            else
            {
                base.transform.localPosition = new Vector3(basePos.x, basePos.y - 15, basePos.z - 1f);
            }

            // Example with dp at (0,0) and rp (10,-8): the object rises to (0,15), peaks at
            // (10,84), lands at (20,-2), hops to (21,0.6) and settles at (22,-2) over 0.7 to 0.9
            // seconds. rp lies within 25 units, so the landing is at most 55 units to the side.
            float time = UnityEngine.Random.Range(0.7f, 0.9f);
            Vector2 rp = UnityEngine.Random.insideUnitCircle * 25f;
            Vector3 dp = base.transform.localPosition;

            Vector3[] movepath = new Vector3[5];
            movepath[0].Set(dp.x, dp.y+15f, basePos.z - 1f);
            movepath[1].Set(dp.x + rp.x, dp.y + 84, basePos.z - 1f);
            movepath[2].Set(dp.x + rp.x * 2, dp.y + rp.y / 4, basePos.z - 1f);
            movepath[3].Set(dp.x + rp.x * 2.1f, dp.y + rp.y / 4+2.6f, basePos.z - 1f);
            movepath[4].Set(dp.x + rp.x * 2.2f, dp.y + rp.y / 4, basePos.z - 1f);
            iTween.MoveTo(base.gameObject, iTween.Hash(
                    "path", movepath,
                    "movetopath",false,
                    "islocal", true,
                    "time", time,
                    "easetype", iTween.EaseType.linear
                ));

            yield return null;
        }

        /// <summary>
        /// Alternative idle animation that bobs 8 units up and grows by 0.25 in x and y,
        /// ping-ponging every 0.7 seconds until the tweens are stopped.
        /// </summary>
        public IEnumerator itemDropAnimation(Transform targetTransform,UnitObject targetUnitObject)
        {
            Vector3 basePos = targetTransform.localPosition;
            Vector3 beforeScale = base.transform.localScale;

            base.transform.localScale = beforeScale;
            base.transform.localPosition = new Vector3(basePos.x, basePos.y, basePos.z - 1f);

            iTween.MoveTo(base.gameObject, iTween.Hash(
                    "y", basePos.y+8,
                    "islocal", true,
                    "time", 0.7f,
                    "looptype",iTween.LoopType.pingPong,
                    "easetype", iTween.EaseType.linear
                ));
            iTween.ScaleTo(base.gameObject, iTween.Hash(
                "x", beforeScale.x+0.25f,
                "y", beforeScale.y+0.25f,
                "islocal", true,
                "looptype", iTween.LoopType.pingPong,
                "time", 0.7f,
                "easetype", iTween.EaseType.linear
                ));

            yield return null;
        }

        /// <summary>
        /// Flies to the collector's world position in 0.2 to 0.35 seconds and waits 0.05 seconds
        /// beyond that so the move has finished. It then hides the object before passing Structure
        /// to the callback.
        /// </summary>
        public IEnumerator StartGatheringBy(GameObject go, System.Action<GameObject, Models.DroppedObjectStructure> callback)
        {
            float time = UnityEngine.Random.Range(0.2f, 0.35f);
            Vector3 targetPos = go.transform.position;

            iTween.MoveTo(base.gameObject, iTween.Hash(
                "x", targetPos.x,
                "y", targetPos.y,
                "time", time,
                "easetype", iTween.EaseType.easeInQuad
            ));
            yield return new WaitForSeconds(time + 0.05f);
            base.gameObject.SetActive(false);
            if (callback != null) {
                callback(go, this.Structure);
            }
            yield return null;
        }

        /// <summary>
        /// Both methods are empty here; each pickup type overrides them, and ProcessRecycle is
        /// where a subclass returns itself to its own pool.
        /// </summary>
        public virtual void ProcessRecycle()
        {
        }

        public virtual void Reset()
        {
        }
    }
}
