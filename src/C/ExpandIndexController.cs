namespace C
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Utility;
    using Models;

    /// <summary>
    /// The castle screen: the facility objects on the zoomable layer (one made from CastlePrefab
    /// for each facility the layer lacks) show the user's facilities in order. When another
    /// user's facility list was left in Storage, the screen shows that list instead and may only
    /// be looked at.
    /// </summary>
    public class ExpandIndexController : drataLorSceneBehaviour
    {
        public GameObject Layer;
        public UIDraggablePanel DraggablePanel;
        public GameObject SceneShield;
        public GameObject HarvestPopup;
        public GameObject HarvestPrefab;
        public ExpandFacilityPopup FacilityPopup;
        public ExpandFacilityLevelPopup FacilityLevelPopup;
        public GameObject CastlePrefab;
        public ExpandHeaderController ExpandHeader;
        public ExpandInformationMessage InformationMessage;

        private List<UserFacilityStructure> visitorFacilities;
        private bool initFacilities;

        public override void AfterInit()
        {
            // The popups and the shield start closed; each opens itself when asked.
            FacilityPopup.gameObject.SetActive(false);
            FacilityLevelPopup.gameObject.SetActive(false);
            HarvestPopup.SetActive(false);
            ExpandHeader.transform.FindChild("GemPurchasePopup").gameObject.SetActive(false);
            SetShieldActive(false);
            var cached = G.Instance.Storage.Pop(StorageKeys.SelectUserFacilityList) as List<CachedUserFacilityStructure>;
            if (cached != null)
            {
                visitorFacilities = cached.ConvertAll<UserFacilityStructure>(facility => facility);
            }
            ReInit();
            GuideMessageStructure guide = IsVisitorMode() ? null : GuideMessageStructure.GetAvailableExpandGuideMessage();
            if (guide != null)
            {
                StartCoroutine(ShowInformation(guide));
            }
            else
            {
                InformationMessage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The guide tells what may be done now: she comes in, her balloon opens, then the text
        /// shows; a tap goes on, the skip button ends it.
        /// </summary>
        IEnumerator ShowInformation(GuideMessageStructure guide)
        {
            GameObject info = InformationMessage.gameObject;
            InformationMessage.Init();
            InformationMessage.setTalkTexts(new List<string> { guide.GuideFace + "," + guide.Message });
            Chain(InformationMessage.dotImage.GetComponent<TweenPosition>(), "inCharacter");
            Chain(InformationMessage.guideImage.GetComponent<TweenPosition>(), "BalloonOpen");
            Chain(InformationMessage.MsgBalloon.transform.Find("img").GetComponent<TweenScale>(), "textView");
            SetButtonEvent(info, "OnClick", info, "tapAction", false);
            SetButtonEvent(InformationMessage.SkipBtn, "OnClick", info, "skipInfo", false);
            while (!InformationMessage.Show())
            {
                yield return null;
            }
        }

        void Chain(UITweener tween, string next)
        {
            tween.enabled = false;
            tween.eventReceiver = InformationMessage.gameObject;
            tween.callWhenFinished = next;
        }

        public bool IsVisitorMode()
        {
            return visitorFacilities != null;
        }

        /// <summary>
        /// Shows every facility again from the latest data.
        /// </summary>
        public void ReInit()
        {
            List<UserFacilityStructure> facilities = IsVisitorMode() ? visitorFacilities : G.Instance.User.St.Expand.Ufacilities;
            ExpandCastleComponent[] castles = Layer.GetComponentsInChildren<ExpandCastleComponent>(true);
            for (int i = castles.Length; i < facilities.Count; i++)
            {
                GameObject castle = GetInstantiate(CastlePrefab);
                castle.name = "Facility" + facilities[i].FacilityId;
                castle.transform.parent = Layer.transform;
                castle.GetComponent<ExpandCastleComponent>();
            }
            if (castles.Length < facilities.Count)
            {
                castles = Layer.GetComponentsInChildren<ExpandCastleComponent>(true);
            }
            for (int i = 0; i < castles.Length && i < facilities.Count; i++)
            {
                if (!initFacilities)
                {
                    castles[i].Init(facilities[i], gameObject, FacilityPopup.gameObject, FacilityLevelPopup.gameObject);
                    castles[i].AddDragPanelContents(DraggablePanel);
                }
                castles[i].ReInit(facilities[i]);
            }
            initFacilities = true;
            // Requests that end here may have spent gold, coins or gems.
            if (ExpandHeader.IsEndAfterInit)
            {
                ExpandHeader.GemPurchaseCallback();
            }
        }

        public Vector3 GetLayerScale()
        {
            return Layer.transform.localScale;
        }

        public void SetShieldActive(bool isActive)
        {
            SceneShield.SetActive(isActive);
        }

        /// <summary>
        /// How far the panel moves to bring a world offset, measured on the given layer, to the
        /// centre: the offset in the layer's units times the layer's zoom.
        /// </summary>
        public Vector3 GetDraggablePanelDisplacement(Vector3 worldOffset, GameObject layer)
        {
            Vector3 local = layer.transform.InverseTransformPoint(worldOffset) - layer.transform.InverseTransformPoint(Vector3.zero);
            Vector3 scale = layer.transform.localScale;
            return new Vector3(local.x * scale.x, local.y * scale.y, 0f);
        }

        public void MoveDraggablePanel(Vector3 displacement)
        {
            SpringPanel.Begin(DraggablePanel.gameObject, DraggablePanel.transform.localPosition + displacement, 8f);
        }
    }
}
