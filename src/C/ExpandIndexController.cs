namespace C
{
    using System.Collections.Generic;
    using UnityEngine;
    using Utility;
    using Models;

    /// <summary>
    /// The castle screen: the facility objects placed on the zoomable layer show the user's
    /// facilities in order. When another user's facility list was left in Storage, the screen
    /// shows that list instead and may only be looked at.
    /// </summary>
    public class ExpandIndexController : drataLorSceneBehaviour
    {
        public GameObject Layer;
        public UIDraggablePanel DraggablePanel;
        public GameObject SceneShield;
        public GameObject HarvestPopup;
        public GameObject HarvestPrefab;
        public GameObject FacilityPopup;
        public GameObject FacilityLevelPopup;

        private List<UserFacilityStructure> visitorFacilities;
        private bool initFacilities;

        public override void AfterInit()
        {
            var cached = G.Instance.Storage.Pop(StorageKeys.SelectUserFacilityList) as List<CachedUserFacilityStructure>;
            if (cached != null)
            {
                visitorFacilities = cached.ConvertAll<UserFacilityStructure>(facility => facility);
            }
            ReInit();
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
            for (int i = 0; i < castles.Length && i < facilities.Count; i++)
            {
                if (!initFacilities)
                {
                    castles[i].Init(facilities[i], gameObject, FacilityPopup, FacilityLevelPopup);
                    castles[i].AddDragPanelContents(DraggablePanel);
                }
                castles[i].ReInit(facilities[i]);
            }
            initFacilities = true;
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
