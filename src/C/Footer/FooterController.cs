/*
 * Keeps two footer badges current: one counts friend requests plus gifts, the other counts
 * remaining gacha uses. AfterInit refreshes both, and OnUpdate refreshes them again whenever
 * accumulated frame time exceeds updateInterval. A badge with no object assigned is skipped by the
 * refresh, and nothing is drawn while the user has no Id.
 */
using Models;
using UnityEngine;

namespace C.Footer {
	public class FooterController : drataLorBehaviour {
		public GameObject friendReqCountObj;
		public GameObject friendGachaPtCountObj;

		public float updateInterval;
		/// <summary>
		/// Starting at 10 makes the first OnUpdate refresh at once when updateInterval is below 10.
		/// With an interval of 5, later refreshes come roughly every 5 seconds.
		/// </summary>
		public float updateDelta = 10f;

		public override void AfterInit() {
			initAll ();
		}
		
		public override void OnUpdate() {
			if (updateDelta > updateInterval) {
				updateDelta = 0f;
				initAll ();
				
			} else {
				updateDelta+= UnityEngine.Time.deltaTime;
			}	
		}

		private void initAll(){
			initFriendReqCount ();
			initFriendGachaPtCount ();
		}

		/// <summary>
		/// 友達リクエスト
		/// </summary>
		private void initFriendReqCount(){
			if (friendReqCountObj == null) {
				return;
			}
			DrawFriendRequestAndGiftCount();
		}


		/// <summary>
		/// リクエストの更新
		/// </summary>
		public void drawFriendReqCount() {
			DrawFriendRequestAndGiftCount();
		}

		public void DrawFriendRequestAndGiftCount()
		{
			if (Models.User.GetInstance ().St.Id == null) {
				return;
			}
			var reqCnt = Utility.Singleton< Utility.G >.Instance.User.St.GetAllFriendRequestsToUser().Count;
			var giftCnt = Utility.Singleton< Utility.G >.Instance.User.St.Ugifts.Count;
			
			// Two requests and one gift show "3". When both counts are zero, the badge is hidden.
			if( reqCnt <= 0 && giftCnt <= 0 )
			{
				friendReqCountObj.SetActive (false);
			}
			else
			{
				var countTotal = reqCnt + giftCnt;
				friendReqCountObj.SetActive (true);
				friendReqCountObj.transform.FindChild ("Num").GetComponent<UILabel>().text = countTotal.ToString();
			}			
		}


		/// <summary>
		/// ガチャ交換数のカウントの初期処理
		/// </summary>
		private void initFriendGachaPtCount(){
			if (friendGachaPtCountObj == null) {
				return;
			}

			drawFriendGachaPtCount ();
		}

		/// <summary>
		/// ガチャ交換数のカウントの更新
		/// </summary>
		public void drawFriendGachaPtCount() {
			if (Models.User.GetInstance ().St.Id == null) {
				return;
			}
			
			var availableGachaATypeList = GachaStructure.FindAvailable(User.GetInstance().St);
			
			// Only the first available gacha type is counted. The label shows GetRestDoCountPlus
			// rather than the raw count.
			var currentCount = availableGachaATypeList[0].GetGachaType ().GetRestDoCount(User.GetInstance().St);

			if (currentCount <= 0) {
				friendGachaPtCountObj.SetActive(false);
			} else {
				friendGachaPtCountObj.SetActive(true);
				friendGachaPtCountObj.transform.FindChild ("Num").GetComponent<UILabel>().text = availableGachaATypeList[0].GetGachaType ().GetRestDoCountPlus(User.GetInstance().St);
			}

		}

		public void footerMenuBtnTap(GameObject go){
			// Records the tap as a true "FooterBtnTap" flag in storage; the tapped object itself
			// is not used.
			Utility.Singleton< Utility.G >.Instance.Storage.Set("FooterBtnTap",true);
		}
	}
}
