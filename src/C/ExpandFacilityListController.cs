/*
 * Builds the expand facility list: it copies the user's expansion facilities, sorts them by Id,
 * and creates one list row per facility. All rows share one RingMenuController, which is created
 * under the overlay and given options for each row before CreateMenu runs once. Clicking a row
 * calls ShowMenu, which points the ring at that row and dims the overlay; the ring's hide callback
 * calls hideMenu to fade the dim out again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using Utility;
using Models;
using Utility.Server;

namespace C
{
    public class ExpandFacilityListController : drataLorSceneBehaviour
    {
        public GameObject UIRoot;
        public GameObject UIInner;
        public GameObject UIPanel;
        public GameObject goHeadline;
        public GameObject goContents;
        public GameObject goBoxColider;
        public GameObject goBackButton;
        public GameObject Ovarlay;

        private GameObject goRingMenu;
        private RingMenuController Ring;
        public GameObject ListObjectPrefab;
        public GameObject RingMenuPrefab;
        public GameObject facilityDescriptionPopup;
        public GameObject facilityLevelupPopup;

        public C.Object.VirticalListViewController listViewController;

        private User user;
        private List<UserFacilityStructure> facilityList;

        public override void AfterInit()
        {
            this.listViewController = this.UIInner.GetComponent<C.Object.VirticalListViewController>();
            this.listViewController.SetupScrollAreaButtonEvent(this.goBoxColider, false);

            user = Singleton<G>.Instance.User;
            // The list is copied, so sorting does not reorder User.St data; with no facilities it
            // is empty and the loop below creates no rows.
            if( user.St.Expand.Ufacilities.Count > 0 ) {
                this.facilityList = new List<UserFacilityStructure>( user.St.Expand.Ufacilities );
                // string.Compare orders Ids as text, not numbers: "1", "10", "2" stay in that
                // order.
                this.facilityList.Sort( delegate( UserFacilityStructure a, UserFacilityStructure b ){
                    return( string.Compare( a.Id, b.Id ) );
                });
            } else {
                this.facilityList = new List<UserFacilityStructure>();
            }
            goRingMenu = GetInstantiate(RingMenuPrefab);
            Ring = goRingMenu.GetComponent<RingMenuController>();
            // Reparenting keeps the world transform, so local position and scale are reset to sit
            // at the overlay's origin at natural size.
            Transform ringTransform = goRingMenu.transform;
            ringTransform.parent = this.Ovarlay.transform;
            ringTransform.localPosition = Vector3.zero;
            ringTransform.localScale = Vector3.one;
            for (int i = 0; i < this.facilityList.Count; i++)
            {
                GameObject fl = GetInstantiate(ListObjectPrefab);
                FacilityListObject flController = fl.GetComponent<FacilityListObject>();
                flController.InitSetting(false);
                flController.setFacilityStatus(this.facilityList[i]);

                ExpandRingMenuController rmController = fl.GetComponent<ExpandRingMenuController>();
                rmController.init( this.facilityList[i], Ring, facilityDescriptionPopup, facilityLevelupPopup );
                // A facility under construction gets only the description option; any other gets
                // card change, construction change and description.
                if( this.facilityList[i].IsUnderConstruction() ) {
                    Ring.MenuOptionSetting(fl, 1, false, "ringmenu_04", "OnClickFacilityDescription");
                }else{
                    Ring.MenuOptionSetting(fl, 3, true,
                                           "ringmenu_02", "OnClickUcardChange",
                                           "ringmenu_03", "OnClickChangeConstruction",
                                           "ringmenu_04", "OnClickFacilityDescription");
                }
                flController.setChangeFacilityFunc(this.gameObject, "changeFacilityChange");

                listViewController.AddListGameObject(fl);
                SetButtonEvent(fl, "OnClick", this.gameObject, "ShowMenu", true);
            }
            // CreateMenu must follow the loop, once every row has registered its options.
            Ring.CreateMenu(this.gameObject);
            Ring.setCallbackHideFunc(this.gameObject, "hideMenu");
            Ring.callbackHideFlag = true;
        }


        public void ShowMenu(GameObject go)
        {
            GameObject img = this.Ovarlay.transform.FindChild("img").gameObject;
            Ring.ParentObject = go;
            Ring.ShowMenu(go, img);
            TweenAlpha.Begin( img, 0.3f, 0.5f );
            img.SetActive(true);
        }

        public void hideMenu()
        {
            // The image fades to alpha 0 over 0.5 seconds but stays active, and the ring's parent
            // goes back to this controller.
            GameObject img = this.Ovarlay.transform.FindChild("img").gameObject;
            TweenAlpha.Begin( img, 0.5f, 0f );
            Ring.ParentObject = this.gameObject;
        }
    }
} // namespace C
