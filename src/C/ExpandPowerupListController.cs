/*
 * Lists the user's expand facilities sorted by Id and opens a facility detail popup for a tapped
 * one. addItems creates one list item per facility, one per frame, and binds each click to
 * showDetail. showDetail passes the item's facility and its assigned card to the
 * ExpandFacilityPopup.
 */
namespace C
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Models;
    using C.Info.Object;
    using C.UItem.Object;
    using C.Object;
    using UIScripts.CommonParts;
    using C.Expand.Object;

    public class ExpandPowerupListController : drataLorSceneBehaviour
    {
        public GameObject goItems;
        public GameObject goItemPrefab;
        public GameObject goPopup;

        public ListViewControllerBase listViewController;

        private User user;

		private ExpandFacilityPopup popUpScript;

		public override void AfterInit()
		{
			this.listViewController = this.goItems.GetComponent<C.Object.VirticalListViewController> ();

			this.user = Utility.Singleton<Utility.G>.Instance.User;
			this.popUpScript = goPopup.GetComponent<ExpandFacilityPopup>();

			//UI作成
			UpdateView ();

		}

		public void UpdateView()
		{
			StartCoroutine(addItems ());
		}

		private IEnumerator addItems()
		{
			// Sorting a copy leaves the user's own facility list in its original order;
			// string.Compare is culture-sensitive.
			var ufacilities = new List<UserFacilityStructure>(this.user.St.Expand.Ufacilities);

			ufacilities.Sort((UserFacilityStructure a, UserFacilityStructure b)=>
				{
					return string.Compare(a.Id,b.Id);
				});


			for (int i = 0; i < ufacilities.Count; i++) 
			{
				GameObject go = this.GetInstantiate(this.goItemPrefab);
				// Items are named item0, item1 and so on in sorted order.
				go.name = ("item" + i);
				ExpandPowerUpListItem popListItem = go.GetComponent<ExpandPowerUpListItem>();
				int goIndex = this.listViewController.AddListGameObject (go);
				popListItem.init(ufacilities[i]);
				popListItem.SetPosition(goIndex,this.listViewController);
				popListItem.UpdateView();
				this.SetButtonEvent(popListItem.gameObject,"OnClick",base.gameObject,"showDetail",true);
				yield return null;
			}

			yield return null;
		}

		void showDetail(GameObject go)
		{
			ExpandPowerUpListItem popListItem = go.GetComponent<ExpandPowerUpListItem>();
			// Clicks from objects with no ExpandPowerUpListItem or no facility data are ignored.
			if(popListItem == null)
			{
				return;
			}

			UserFacilityStructure userFacilityStructure = popListItem.GetUserFacilityStructure();
			if(userFacilityStructure == null)
			{
				return;
			}

			Vector3 cameraPos = Vector3.zero;
			// The same position (0, 17, -300) is passed as both camera arguments of Open.
			cameraPos.z = -300.0f;
			cameraPos.y = 17.0f;
			popUpScript.Open(userFacilityStructure,cameraPos,cameraPos,0.2f,userFacilityStructure.GetAssignedUserCard());
		}
    }
}
