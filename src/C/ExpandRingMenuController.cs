/*
 * Handles the ring menu actions for one user facility. init stores the facility data, ring menu
 * and two popups, and must run before any handler, because every handler reads them. Handlers hide
 * the ring and then open the description or level-up popup, store the facility id and change
 * scene, or send a finish or cancel request for the facility's current construction.
 */
namespace C
{
    using System;
    using System.Text;
    using UnityEngine;
    using Models;
    using C.Info.Object;
    using C.UItem.Object;
	using Utility.Server;
	using C.Object;

    public class ExpandRingMenuController : drataLorSceneBehaviour
    {
		private UserFacilityStructure data;
        private RingMenuController Ring;

		private GameObject facilityDescriptionPopup;
		private GameObject facilityLevelupPopup;


		public void init(UserFacilityStructure ufs,RingMenuController _ring
		                 ,GameObject _facilityDescriptionPopup
		                 ,GameObject _facilityLevelupPopup
		                )
		{
			data = ufs;
			this.Ring = _ring;
			this.facilityDescriptionPopup = _facilityDescriptionPopup;
			this.facilityLevelupPopup = _facilityLevelupPopup;
		}
			
		/// <summary>
		/// Positive while construction is still running: a completion ten minutes from now gives 10
		/// minutes, and a past completion gives a negative span.
		/// </summary>
		private TimeSpan GetConstructionRemainTime()
		{
			var finish  = data.GetConstructionCompletionTime();
			var res    = finish - DateTime.Now;
			return res;
		}

        public void OnClickGetProductImmediate()
        {
            Logger.Log("Get Product Immediate");
        }

        public void OnClickCompleteConstructionImmediate()
        {
            Logger.Log("Complete Construction Immediate");

			var remainTime = GetConstructionRemainTime();
			// Gems are requested only when time remains; a construction already past its
			// completion time is finished without them.
			bool useGem = remainTime > TimeSpan.Zero;

			var request = new ExpandFinish();
			request.St.FacilityId = data.FacilityId;
			request.St.ConstructionId = data.ExpandConstructionId;
			request.St.UseGem = useGem;

			StartCoroutine(request.Process(result=>
				{
                    // The result callback only logs the gem count read back from the request.
                    Debug.Log(request.St.UseGemNum.ToString());
				}));
        }

		public void OnClickUcardChange(GameObject source)
        {
            Ring.hideMenu();

			// The facility id is stored in G's Storage under selectChangeOwnerFacilityId before
			// the scene change starts.
			Utility.Singleton<Utility.G>.Instance.Storage.Set("selectChangeOwnerFacilityId",data.FacilityId);

			StartCoroutine(ChangeScene("ExpandFacilityUcardChange", "default"));
        }

		public void OnClickChangeConstruction(GameObject source)
        {
            Ring.hideMenu();

			Utility.Singleton<Utility.G>.Instance.Storage.Set("selectChangeOwnerFacilityId",data.FacilityId);

            StartCoroutine(ChangeScene("ExpandFacilityChange", "default"));
        }

		public void OnClickFacilityDescription(GameObject source)
		{
			this.Ring.hideMenu();


			var dealConPopup = this.facilityDescriptionPopup.GetComponent<ExpandFacilityPopup>();
			var cameraPos = Vector3.zero;
			// Only z is set, so both camera arguments are (0, 0, -350).
			cameraPos.z = -350.0f;

			dealConPopup.Open(this.data, cameraPos, cameraPos, 0.2f, data.GetAssignedUserCard());
		}

        public void OnClickLevelUpConfirm(GameObject source)
        {
            Ring.hideMenu();
			// The level-up popup is initialized with the current construction before it is opened.
			this.facilityLevelupPopup.GetComponent<ExpandFacilityLevelPopup>().Init(data.GetCurrentUserConstruction());
			this.facilityLevelupPopup.GetComponent<ExpandFacilityLevelPopup>().Open();
        }

        public void OnClickAbortConstruction(GameObject source)
        {
            Logger.Log("Abort Construction");

			var request = new ExpandCancel();
			request.St.FacilityId = data.FacilityId;
			request.St.ConstructionId = data.ExpandConstructionId;

			StartCoroutine(request.Process(result=>
				{
					// Nothing is shown when RevertItemData is null. Each returned item becomes one
					// line, so an item named Stone with Num 3 gives "Stonex3", and the popup
					// appears only if at least one line was built.
					var cm = request.St.RevertItemData;
					if (cm != null) 
					{
						StringBuilder sb = new StringBuilder();
						for (int i = 0; i < cm.Count; i++)
						{
							var item = cm [i];
							sb.AppendLine (string.Format ("{0}x{1}",item.Item.Name,item.Num));
						}
						if (sb.Length > 0) 
						{
							PopupArea.Instance.Show (sb.ToString (), null);
						}
					}
				}));
        }
    }
}
