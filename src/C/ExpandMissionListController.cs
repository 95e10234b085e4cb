/*
 * Lists expand missions sorted by clear status and order, each with a reward icon and a click
 * action. UpdateView sorts the missions and loads the first reward texture of each visible
 * mission; when loading ends, renderCubeCompoundItems creates one row per visible mission.
 * Clicking a claimable row sends a receive request and, on success, plays an effect and shows a
 * reward popup whose close rebuilds the list through ReInit. Clicking a row that cannot yet be
 * claimed shows its restriction text.
 */
namespace C
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Utility;
    using Utility.Server;
    using Models;
	using C.Object;
	using C.Expand.Object;

    public class ExpandMissionListController : drataLorSceneBehaviour
    {
        public GameObject ListObjectRoot;
        public GameObject showContentsInner;
        public GameObject go_BoxColider;

        public GameObject MissionListPrefab;

		public GameObject MissionRewardEffectPrefab;

        /// <summary>
        /// Local position of the reward effect inside this object's parent.
        /// </summary>
        public static Vector3 DEFAULT_MISSION_REWARD_EFFECT_POS = new Vector3(0.0f, 105.0f, -1800.0f);

        public User user;

        public VirticalListViewController listViewController;

        public List<ExpandMissionStructure> ExpandMissions = new List<ExpandMissionStructure>();

        void Awake()
        {
        }

        public override void AfterInit()
        {
            this.listViewController = this.ListObjectRoot.GetComponent<C.Object.VirticalListViewController>();
            this.listViewController.SetupScrollAreaButtonEvent(go_BoxColider,false);
            this.user = Utility.Singleton<Utility.G>.Instance.User;
			this.ExpandMissions = ExpandMissionStructure.All ();

            
            // ミッションの表示
            UpdateView();
        }

		/// <summary>
		/// The existing rows are cleared first, since UpdateView only adds rows.
		/// </summary>
		private void ReInit()
		{
			this.listViewController.ClearGameObjects ();
			UpdateView ();
		}

        // 対象のタブに表示するミッションを更新する
        public void UpdateView()
        {
			this.ExpandMissions.Sort (this.sortMissionList);
            LoadMissionRewardItemTexture();
        }

		/// <summary>
		/// Orders by GetClearStatusNum ascending, then by Order ascending: a mission with status 0
		/// comes before one with status 1 whatever their Order, and equal status and Order compare
		/// as 0.
		/// </summary>
		private int sortMissionList(ExpandMissionStructure a, ExpandMissionStructure b)
		{
			if (a.GetClearStatusNum(this.user.St) > b.GetClearStatusNum(this.user.St))
			{
				return 1;
			}
			if (a.GetClearStatusNum(this.user.St) < b.GetClearStatusNum(this.user.St))
			{
				return -1;
			}
			if (a.Order > b.Order)
			{
				return 1;
			}
			if (a.Order < b.Order)
			{
				return -1;
			}
			return 0;
		}

        public void LoadMissionRewardItemTexture()
        {
            var manager = new Utility.ResourceManager();
			var list = new List<AssetBundleInfoStructure>();

			var cnt = this.ExpandMissions.Count;
			 
			for (var i = 0; i < cnt; i ++)
			{
				ExpandMissionStructure mission = this.ExpandMissions [i];

				// Missions whose view restrictions are not met are skipped here and again when
				// rows are built, so they get neither a texture nor a row.
				if (!mission.AllViewRestrictionIsCleared (Singleton<G>.Instance.User.St))
					continue;

				// Only missions with reward data add a texture, always taken from the first reward
				// object.
				if (mission.RewardDatas.Count == 0) continue;

				var ro = mission.RewardObjects[0];
				list.Add (ro.GetImageAssetBundleInfo());
			}

            StartCoroutine(manager.LoadTexture2D(list,()=>
            {
                // Runs on G's coroutine runner once all textures are loaded; the same manager is
                // passed on so each row's Initialize receives it.
                Singleton<G>.Instance.StartCoroutine(this.renderCubeCompoundItems(manager));
            }));
        }

        private IEnumerator renderCubeCompoundItems(Utility.ResourceManager manager)
        {
            var tradeList = CubeTradeStructure.All();

            int cnt = this.ExpandMissions.Count;
            for (int i = 0; i < cnt; i++)
            {
                ExpandMissionStructure mission = this.ExpandMissions [i];

				if (!mission.AllViewRestrictionIsCleared (Singleton<G>.Instance.User.St))
					continue;

                GameObject go = this.GetInstantiate(this.MissionListPrefab);
				// AddListGameObject returns the row's index, which SetPosition uses to place the
				// row.
				int goIndex = this.listViewController.AddListGameObject (go);

                var missionObject = go.GetComponent<C.Expand.Object.ExpandMissionListObject>();
                missionObject.SetPosition (goIndex, this.listViewController);
                missionObject.Initialize (mission,manager);

				bool canReceive = mission.AllRestrictionIsCleared(this.user.St);
				bool isClear = this.user.St.IsReceivedExpandMissionReward(mission.Id);
				missionObject.SetStatus (canReceive,isClear);
				missionObject.UpdateView ();

				// Unclaimed claimable rows get onClickGetReword, unclaimed rows not yet claimable
				// get onClickRestrincion, and rows already received get no click handler.
				if((!isClear) && canReceive)
				{
					this.SetButtonEvent(missionObject.gameObject,"OnClick",base.gameObject,"onClickGetReword",true);
				}
				else if((!isClear))
				{
					this.SetButtonEvent(missionObject.gameObject,"OnClick",base.gameObject,"onClickRestrincion",true);
				}
            }

            yield return null;
        }

        /**
         * ミッションリストを選択
         * */
		private void onClickGetReword(GameObject go)
		{
			var st = go.GetComponent<C.Expand.Object.ExpandMissionListObject>().getStructure();
			Singleton<G>.Instance.StartCoroutine(RequestReward(st));
		}

		private void onClickRestrincion(GameObject go)
		{
			var st = go.GetComponent<C.Expand.Object.ExpandMissionListObject>().getStructure();
			PopupArea.Instance.Show(st.GetRestrictionSummaryText ("\n"), null);
		}

		IEnumerator RequestReward(ExpandMissionStructure mission)
		{
			var request = new ExpandMissionReceive();
			request.St.MissionId = mission.Id;



			// The popup message is built before the request, from the first reward's summary
			// placed between the two fixed texts.
			var ReceiveReward = mission.RewardObjects [0];
			var message = FormatText.EXPAND_RECEIVE_MISSION_REWARD_TITLE + "\n" + ReceiveReward.GetSummary () + "\n" + FormatText.EXPAND_RECEIVE_MISSION_REWARD;

			yield return Singleton<G>.Instance.StartCoroutine(request.Process((result) => 
			{
				// On failure nothing is shown. On success the effect is placed under this object's
				// parent at unit scale and destroyed when the reward popup closes; ReInit then
				// rebuilds and re-sorts the list so the claimed mission shows its new status.
				if (result) 
				{
					GameObject receiveEffect = this.GetInstantiate(this.MissionRewardEffectPrefab);
					receiveEffect.transform.parent = this.transform.parent;
					receiveEffect.transform.localPosition = DEFAULT_MISSION_REWARD_EFFECT_POS;
					receiveEffect.transform.localScale = Vector3.one;
					receiveEffect.SetActive(true);

					PopupArea.Instance.ShowPicG (ReceiveReward.GetImageAssetBundleInfo (),message, () => 
					{
						Destroy(receiveEffect);
						ReInit ();
					});

				}
			}));
		}
    }
}
