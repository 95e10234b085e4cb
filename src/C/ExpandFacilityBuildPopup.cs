/*
 * Shows a popup for starting construction of an expansion facility. Open stores the data, shows
 * either the Yes/No pair or a single OK button depending on the buildOK flag, and grows the popup
 * from one point to another with a position tween and a scale tween. UpdateView loads the building
 * picture asynchronously and lays out one material icon per required item, plus the gold cost.
 * Pressing Yes sends an ExpandStart request; on success the popup closes and, if a build-start
 * effect is assigned, that effect plays and its callback moves to the ExpandIndex scene. Close
 * runs the tweens in reverse, and Disable tidies up when the scale tween ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Models;
using UnityEngine;
using Utility;
using Utility.Server;

namespace C
{
    public class ExpandFacilityBuildPopup : drataLorBehaviour
    {
        public GameObject HeaderText;
        public GameObject facilityGroup;
        public GameObject facilityName;
        public GameObject facilityEffect;
        public GameObject facilityPicture;
        public GameObject facilityText;

        public GameObject buttonOk;

        public GameObject buttonYes;
        public GameObject buttonNo;
        public GameObject ButtonTitle;
        public GameObject BuildStartEffect;

        public GameObject ExpandMaterialObject;

        /// <summary>
        /// Tween endpoints and duration saved by Open, so Close can animate the same path
        /// backwards.
        /// </summary>
        private Vector3 originatingPoint;
        private Vector3 displayPoint;
        private float openDuration = 0.0f;

        /// <summary>
        /// Set by Open and read by UpdateView and ExpandBuildFacility, so Open must run before
        /// either of them.
        /// </summary>
        private UserFacilityStructure userFacility;
        private FacilityStructure facility;
        private ConstructionStructure construction;
        private Texture2D buildingTexture;

        public GameObject materialObjects;
        public GameObject materialPrefab;
        public GameObject moneyLabel;

        private List<ConstructionMaterialTableStructure> materialDatas;
        /// <summary>
        /// Set once the build-start effect plays; from then on Disable keeps the popup object
        /// active.
        /// </summary>
        private bool isShowBuildStartEffect = false;

        public override void AfterInit()
        {
            // Yes sends the build request through BuildClose; OK and No only close the popup.
            SetButtonEvent(buttonOk, "OnClick", gameObject, "Close");
            SetButtonEvent(buttonYes, "buttonYes", gameObject, "BuildClose");
            SetButtonEvent(buttonNo, "buttonNo", gameObject, "Close");

        }
        /// <summary>
        /// Uses the data stored by Open. The texts and materials are set at once, while the picture
        /// arrives later through the asset bundle callback.
        /// </summary>
        void UpdateView()
        {
            AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get(construction.TopVisualAbInfoKey);
            this.RenderBuildingImage(facilityPicture, abInfo);

            UpdateText(facilityGroup, "施設グループ：" + facility.Name);
            UpdateText(facilityName, "施設名：" + construction.Name);
            string effectText = userFacility.GetEffectDescription(construction);
            UpdateText(facilityEffect, effectText);
            UpdateText(facilityText, construction.Desc);

            DrawMaterials();
        }
        public void viewBuildConditionsList()
        {
        }
        public void BuildClose()
        {

            // Runs on the shared G instance rather than on this component, so the request keeps
            // going after Close deactivates the popup.
            Singleton<G>.Instance.StartCoroutine(ExpandBuildFacility());
        }
        public IEnumerator ExpandBuildFacility()
        {
            ExpandStart ExpandBuild = new ExpandStart();
            ExpandBuild.St.FacilityId = facility.Id;
            ExpandBuild.St.ConstructionId = construction.Id;

            // On success, Close starts the closing tweens and showBuildStartEffect then sets its
            // flag in the same call, so the flag is in place by the time the scale tween finishes
            // and Disable reads it. On failure a message popup is shown, and the popup closes when
            // that message is dismissed.
            yield return Singleton<G>.Instance.StartCoroutine(ExpandBuild.Process(delegate(bool result)
            {
                if (result)
                {
                    this.Close();
                    showBuildStartEffect();
                }
                else
                {
                    PopupArea.Instance.Show("通信に失敗しました。", delegate()
                   {
                       this.Close();
                   });

                }
            }));
        }

        private void showBuildStartEffect()
        {
            // With no effect assigned the flag stays false, so the popup just closes and no scene
            // change follows.
            if (BuildStartEffect != null)
            {
                BuildStartEffect.SetActive(true);
                BuildStart _buildStart = BuildStartEffect.GetComponent<BuildStart>();
                // When its animation ends, the effect calls moveIndexScene on this object.
                _buildStart.CallBackSetting(this.gameObject, "moveIndexScene");
                _buildStart.startAnime();
                this.isShowBuildStartEffect = true;
            }

        }

        public void moveIndexScene()
        {
            // Starts the coroutine on this component, which is why Disable leaves the popup active
            // once the effect has been shown; Unity does not start coroutines on inactive objects.
            StartCoroutine(ChangeScene("ExpandIndex"));
        }
        public void Close()
        {
            // Reverses the opening motion: the popup moves from displayPoint back to
            // originatingPoint and shrinks from full size to zero over the same duration.
            TweenPosition tween = TweenPosition.Begin(this.gameObject, openDuration, displayPoint);
            {
                tween.from = displayPoint;
                tween.to = originatingPoint;
                tween.duration = openDuration;
                tween.method = UITweener.Method.EaseOut;
                tween.style = UITweener.Style.Once;
            }

            TweenScale tween_scale = TweenScale.Begin(this.gameObject, openDuration, Vector3.one);
            {
                tween_scale.from = Vector3.one;
                tween_scale.to = Vector3.zero;
                tween_scale.duration = openDuration;
                tween_scale.method = UITweener.Method.EaseOut;
                tween_scale.style = UITweener.Style.Once;
                // Only the scale tween reports back; when it finishes, Disable runs on this
                // object.
                tween_scale.eventReceiver = this.gameObject;
                tween_scale.callWhenFinished = "Disable";
            }
        }

        public void Disable()
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed while the
            // loop walks the children.
            for (int i = 0, end = this.materialObjects.transform.childCount; i < end; ++i)
            {
                GameObject material = this.materialObjects.transform.GetChild(i).gameObject;
                Destroy(material);
            }

            // All three buttons are hidden here; Open turns on the ones that match its buildOK
            // argument.
            buttonYes.SetActive(false);
            buttonNo.SetActive(false);
            buttonOk.SetActive(false);
            if (!isShowBuildStartEffect)
            {

                gameObject.SetActive(false);
            }

        }

        public void Open(UserFacilityStructure uFacility, FacilityStructure structure, ConstructionStructure cs, Vector3 pos0, Vector3 pos1, float duration, bool buildOK)
        {
            userFacility = uFacility;
            facility = structure;
            construction = cs;

            string txt = "資材が足りません";
            // buildOK true shows Yes and No with the level-up header; false shows only OK with the
            // not-enough-materials header.
            if (buildOK)
                txt = "施設レベルアップ";

            buttonYes.SetActive(buildOK);
            buttonYes.collider.enabled = buildOK;
            buttonNo.SetActive(buildOK);
            buttonOk.SetActive(!buildOK);

            UpdateText(HeaderText, txt);

            originatingPoint = pos0;
            displayPoint = pos1;
            openDuration = duration;

            // Begin receives the start point, then from and to are set explicitly, so the popup
            // always travels from originatingPoint to displayPoint while growing from zero scale.
            TweenPosition tween = TweenPosition.Begin(this.gameObject, openDuration, originatingPoint);
            {
                tween.from = originatingPoint;
                tween.to = displayPoint;
                tween.duration = openDuration;
                tween.method = UITweener.Method.EaseOut;
                tween.style = UITweener.Style.Once;
            }

            TweenScale tween_scale = TweenScale.Begin(this.gameObject, openDuration, Vector3.zero);
            {
                tween_scale.from = Vector3.zero;
                tween_scale.to = Vector3.one;
                tween_scale.duration = openDuration;
                tween_scale.method = UITweener.Method.EaseOut;
                tween_scale.style = UITweener.Style.Once;
            }

            gameObject.SetActive(true);
            // Runs after the three structures above are stored, since UpdateView reads all of
            // them.
            UpdateView();
        }
        void RenderBuildingImage(GameObject image, AssetBundleInfoStructure abInfo)
        {
            if (abInfo == null)
            {
                return;
            }

            // The texture loads asynchronously on the G instance and the callback sets it once it
            // arrives; a null abInfo leaves the picture unchanged.
            AssetBundleRequestManager<Texture2D> _requestManager = new AssetBundleRequestManager<Texture2D>(abInfo);
            _requestManager.SetCallback(
                (Texture2D texture) =>
                {
                    _SetUITexture(image, texture);
                });

            Singleton<G>.Instance.StartCoroutine(_requestManager.Load());
        }
        private void _SetUITexture(GameObject image, Texture2D texture, Shader shader = null)
        {
            if (texture == null)
            {
                return;
            }

            if (shader == null)
            {
                SetUITexture(image, texture);
            }
            else
            {
                SetUITexture(image, texture, shader);
            }

            // Halves the texture size. If either half exceeds 128, both halves are divided by the
            // larger half over 128, so the longer side becomes 128 and the aspect ratio holds.
            // Example: 512x256 gives 256 and 128, a factor of 2, and a scale of (128, 64); 200x100
            // gives (100, 50) unchanged.
            float mapinfo_scale = 0.5f;

            float r = texture.width * mapinfo_scale;
            float r2 = texture.height * mapinfo_scale;

            mapinfo_scale = 1f;


            if (r > 128 || r2 > 128)
            {
                if (r > r2)
                    mapinfo_scale = r / 128;
                else
                    mapinfo_scale = r2 / 128;
            }

            image.transform.localScale = new Vector3(r / mapinfo_scale, r2 / mapinfo_scale, 1);
        }

        private void DrawMaterials()
        {
            // A null material list draws nothing and also leaves the gold label as it was.
            if (construction.ExpandItemsList == null)
                return;
            Transform parent = materialObjects.transform;
            if (parent == null)
                return;


            // Icons sit 75 units apart, centred on the parent. With 3 items offsetX is -75, giving
            // x = -75, 0, 75; with one item it is 0.
            int id = construction.ExpandItemsList.Count;
            float offsetX = -75f * (id - 1) / 2;

            int counter = 0;
            foreach (ConstructionMaterialTableStructure mData in construction.ExpandItemsList)
            {
                if (mData == null)
                    continue;

                GameObject obj = GetInstantiate(materialPrefab);
                obj.transform.parent = parent;
                obj.transform.localPosition = new Vector3(offsetX + 75 * counter, 0, 0);
                obj.transform.localScale = Vector3.one;
                
                // Each icon's component is initialised with its material data before the object is
                // activated and asked to draw its image.
                C.Expand.Object.ExpandMaterialObject script = obj.GetComponent<C.Expand.Object.ExpandMaterialObject>();
                script.Init(mData);
                obj.SetActive(true);
                script.UpdateImage();
                ++counter;
            }

            // A gold cost of zero or less hides the money label.
            int gold = construction.ExpandGold;
            if(gold > 0)
            {
                //金額がある
                moneyLabel.SetActive(true);
                string itemNumber = string.Format("必要資金： {0}ゴールド", gold);
                UpdateText(moneyLabel, itemNumber);
            }
            else
            {
                moneyLabel.SetActive(false);
            }
        }


    }
}
