/*
 * Shows the log of the battle chosen on the raid boss list: that battle's card at the top and one
 * row per member below it. AfterInit refreshes the stored selection against the player's current
 * raid data before drawing, and leaves the scene when there is no raid data or the battle can no
 * longer be found. Clicking a member's detail button opens that member's profile and sets the
 * friend screen to return here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UIScripts.CommonParts;
using Models;
using Utility;
using Utility.Server;

namespace C
{
	public class RaidBossLogListController : drataLorSceneBehaviour
	{
		public GameObject go_BtnBack;
		public GameObject go_listObjectRoot;
		public GameObject go_EventTopBtn;
		public GameObject go_showBbArea;
		public GameObject prefab_attackLogListView;
		public GameObject prefab_bbListView;
		public User user;
		public RaidBossBattleStructure raidBb;
		public C.Object.VirticalListViewController listViewController;

		public override void AfterInit()
		{
			listViewController = this.go_listObjectRoot.GetComponent<C.Object.VirticalListViewController>();
			user = G.Instance.User;

			if (user.St.RaidBoss == null) {
				G.Instance.StartCoroutine(ChangeScene("Mypage", string.Empty));
				return;
			}

			raidBb = G.Instance.Storage.Get("SelectedRaidBossBattle") as RaidBossBattleStructure;
			if (raidBb != null) {
				// The stored copy is replaced by the current battle with the same Id and written
				// back; if the lookup gives null, the check below returns to RaidBossShow.
				raidBb = user.St.RaidBoss.GetRaidBb(raidBb.Id);
				G.Instance.Storage.Set("SelectedRaidBossBattle", raidBb);
			}

			if (raidBb == null ) {
				StartCoroutine(this.goBack());
				return;
			}

			this.SetupEvents();
			UpdateView();
		}

		public void SetupEvents()
		{
			SetButtonEvent(this.go_BtnBack, "OnClick", this.gameObject, "goBack", false);
			SetButtonEvent(this.go_EventTopBtn, "OnClick", this.gameObject, "goEventTop", false);
		}

		public IEnumerator goBack()
		{
			yield return this.StartCoroutine(this.ChangeScene("RaidBossShow", string.Empty));
		}

		public IEnumerator goEventTop() {
			Overlayer.Instance.ShowWebViewWithUrl("/html_raid_boss/top");
			yield return null;
		}

		public void UpdateView () {
			updateBb();
			updateBbMembers();
		}

		public IEnumerator showHelperDetail(GameObject go)
		{
			// The click can come from a child of the row, so the row component is searched for
			// upward from the clicked object; if none is found nothing happens.
			var listView = NGUITools.FindInParents<RaidBossAttackLogListViewObject>(go);

			if (listView == null)
			{
				yield break;
			}

			RaidBossBattleMemberStructure bbMember = listView.GetStructure();

			// Stored for the next scene: the scene name to come back to and the member's cached
			// user.
			G.Instance.Storage.Set("FriendNextSceneName", "RaidBossLog");
			G.Instance.Storage.Set("ShowFriendKey", bbMember.CachedUser);

			this.StartCoroutine(this.ChangeScene("FriendShow", "default"));
			yield return null;
		}

		public void updateBb() {
			GameObject go = GetInstantiate(prefab_bbListView);
			RaidBossListViewObject bbListView = go.GetComponent<RaidBossListViewObject>();
			// The card is placed beside go_showBbArea under its parent, at a fixed 120 units up,
			// with its scale reset to 1.
			go.transform.parent = go_showBbArea.transform.parent;
			go.transform.localPosition = new Vector3(0f,120f,0f);
			go.transform.localScale = new Vector3(1f, 1f, 1f);

			bbListView.Init(this.raidBb);
			bbListView.UpdateView();
		}

		public void updateBbMembers() {
			var memberList = raidBb.GetMembers();
			for(int i = 0; i < memberList.Count; i++) {
				var prefab = GetInstantiate(prefab_attackLogListView);
				// AddListGameObject returns the row's index, which SetPosition uses to place it in
				// the vertical list.
				var index = this.listViewController.AddListGameObject(prefab);

				RaidBossAttackLogListViewObject knightBattleResultList = prefab.GetComponent<RaidBossAttackLogListViewObject>();
				knightBattleResultList.SetPosition(index, this.listViewController);
				knightBattleResultList.Init(memberList[i]);
				knightBattleResultList.UpdateView();

				// Each row's detail button calls showHelperDetail with a GameObject, and that
				// method finds the row from it.
				SetButtonEvent(knightBattleResultList.go_btn_showDetail, "OnClick", this.gameObject, "showHelperDetail", true);
			}
		}
	}
}
