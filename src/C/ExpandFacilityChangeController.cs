/*
 * Builds the scene that lists every construction of one expansion facility and lets the player act
 * on a row. AfterInit pops the selected facility id from the shared storage, finds the user's
 * record for that facility, and adds one list row per construction id of the facility master, each
 * wired to ShowPop. ShowPop chooses between a message, the change popup and the build popup based
 * on the row's state. BeginBuild and SendBeginBuild send a build request for the row remembered by
 * ShowPop. Leaving the scene returns to the facility list when that was the previous scene,
 * otherwise to ExpandIndex.
 */
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;
using Utility.Server;

namespace C
{
    public class ExpandFacilityChangeController : drataLorSceneBehaviour
    {
        public GameObject UIRoot;
        public GameObject UIInner;
        public GameObject UIPanel;
        public GameObject goExHeadline;
        public GameObject goHeadline;
        public GameObject goContents;
        public GameObject goBoxColider;
        public GameObject goBackButton;

        public GameObject FacilityTypeNameLabel;

        public GameObject Ovarlay;
        public GameObject ListObjectPrefab;

        public GameObject facilityDescriptionPopup;
        public GameObject facilityChangePopup;
        public GameObject facilityBuildPopup;

        public C.Object.VirticalListViewController listViewController;

        private User user;

        private List<UserFacilityStructure> facilityList;
        private FacilityListObject SelectFacilityListObject;

        private string ConstructionsType;

        public override void AfterInit()
        {
            // The change popup starts closed, as the scene holds it; Open shows it.
            facilityChangePopup.SetActive(false);
            ConstructionsType = string.Empty;
            var selectListString = Singleton<G>.Instance.Storage.Pop("selectChangeOwnerFacilityId") as string;
            // Without a selected facility id the scene has nothing to show, so it goes straight
            // back.
            if (selectListString == null)
            {
                onClickgoBackBtn();
                return;
            }
            listViewController = UIInner.GetComponent<C.Object.VirticalListViewController>();
            listViewController.SetupScrollAreaButtonEvent(goBoxColider);

            user = Singleton<G>.Instance.User;
            if (user.St.Expand.Ufacilities.Count > 0)
                facilityList = user.St.Expand.Ufacilities;
            else
                facilityList = new List<UserFacilityStructure>();

            // Stays null when the user has no record for this facility; the rows are still built,
            // with the null record.
            UserFacilityStructure uf_structure = null;
            for (var j = 0; j < this.facilityList.Count; j++)
            {
                var f  = facilityList[j];
                if (f.FacilityId == selectListString)
                {
                    //一致した
                    uf_structure = f;
                    break;
                }
            }

            var structure = FacilityStructure.Get(selectListString);
            FacilityTypeNameLabel.GetComponent<UILabel>().text= structure.Name + "スペース";

            //表示する
            for (var j = 0; j < structure.ConstructionsIds.Count; ++j)
            {
                // One row per construction id, in master order; every row receives the same user
                // record alongside its own construction.
                var cStructure = ConstructionStructure.Get(structure.ConstructionsIds[j]);

                var faslistObject = GetInstantiate(ListObjectPrefab);

                FacilityListObject flObj = faslistObject.GetComponent<FacilityListObject>();
                flObj.InitSetting(true);
                flObj.setFacilityStatus(structure, cStructure, uf_structure);
                flObj.setChangeFacilityFunc(gameObject, "changeFacilityChange");
                listViewController.AddListGameObject(faslistObject);

                // The row itself is the click target; ShowPop receives it and reads its
                // FacilityListObject.
                SetButtonEvent(faslistObject, "OnClick", gameObject, "ShowPop");
            }
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickgoBackBtn");
        }

        private void onClickgoBackBtn()
        {
            string sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // Any previous scene other than ExpandFacilityList sends the player to ExpandIndex.
            if(sceneName != "ExpandFacilityList")
            {
                sceneName = "ExpandIndex";
            }
            changeSceneCall(sceneName);
        }
        private void changeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName));

        }

        void onClickBuildBtn(GameObject go)
        {
            FacilityListObject listComponent = go.GetComponent<FacilityListObject>();
        }

        public void ShowPop(GameObject go)
        {
            // Cleared on every click and set again only for an unbuilt row, so BeginBuild acts
            // only on the last row that opened the build popup.
            this.SelectFacilityListObject = null;

            FacilityListObject flo = go.GetComponent<FacilityListObject>();
            // The deployed check runs first, so a deployed row only shows a message, even if it is
            // built.
            if(flo.isDeployed)
            {
                PopupArea.Instance.Show(string.Format("現在配置中の施設です。"), "閉じる", this.hidePop);
            }
            else if (flo.isBuild) //工事済み
            {
                ExpandFacilityChangePopup ep = facilityChangePopup.GetComponent<ExpandFacilityChangePopup>();
                // The change popup compares the user's current construction with the clicked row's
                // construction at the row's level.
                ep.Init(flo.UfStructure.GetCurrentUserConstruction(), flo.CnStructure, flo.FacilityLevel);
                ep.Open();
            }
            else if (!flo.isBuild) //未工事
            {
                this.SelectFacilityListObject = flo;
                ExpandFacilityBuildPopup fp = facilityBuildPopup.GetComponent<ExpandFacilityBuildPopup>();
                // The start and end points are equal, so only the scale animates, over 0.25
                // seconds; the row's isBuildOK decides whether Yes/No or OK is shown.
                fp.Open(flo.UfStructure, flo.FStructure, flo.CnStructure, new Vector3(0f, 0f, -400f), new Vector3(0f, 0f, -400f), 0.25f, flo.isBuildOK);
            }
        }

        public void hidePop()
        {
        }

        public void BeginBuild()
        {
            // With no unbuilt row selected there is nothing to send, so the scene is left instead.
            if (this.SelectFacilityListObject != null)
            {
                Singleton<G>.Instance.StartCoroutine(SendBeginBuild(this.SelectFacilityListObject));
            }
            else
            {
                onClickgoBackBtn();
            }
        }

        public IEnumerator SendBeginBuild(FacilityListObject flo)
        {
            ExpandStart ExpandBuild = new ExpandStart();
            // Sends the facility master id, as the build popup does.
            ExpandBuild.St.FacilityId = flo.FStructure.Id;
            ExpandBuild.St.ConstructionId = flo.CnStructure.Id;

            // Success and failure both end in a message popup whose dismissal leaves the scene; on
            // success the construction name is formatted into
            // FormatText.EXPAND_BUILD_FACILITY_RESULT.
            yield return Singleton<G>.Instance.StartCoroutine(ExpandBuild.Process(delegate(bool result)
                {
                    string message;
                    if (result)
                    {
                        message = string.Format(FormatText.EXPAND_BUILD_FACILITY_RESULT, flo.CnStructure.Name);
                    }
                    else
                    {
                        message = "通信に失敗しました。";
                    }
                    PopupArea.Instance.Show(message, delegate
                        {
                            this.onClickgoBackBtn();
                        });
                }));
        }

    }
}
