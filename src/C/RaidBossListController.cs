/*
 * Builds the paged list of raid boss battles the player can still join and opens the chosen one.
 * AfterInit puts the player's own found battle first and the rescue requests after it, drops
 * battles whose escape time has run out, and sizes the pager. InitListView creates one hidden row
 * object per page slot, and setPageBossList fills or hides those same rows each time the pager
 * redraws. Clicking a row hands its GameObject to goShow, which checks the timer again before
 * storing the battle under "SelectedRaidBossBattle" and switching scenes. Each row is a
 * RaidBossListViewObject that renders one battle and refreshes its countdown twice a second.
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
	public class RaidBossListController : drataLorSceneBehaviour
	{
		public GameObject go_BtnBack;

		/** バトルリスト　表示エリア **/
		public GameObject go_listObjectRoot;	// ListObject主とPrefab
		public GameObject go_AreaContents;
		public GameObject go_AreaHeader;
		public GameObject go_Pager;

		/** ページャ **/
		public ListPager listPager;

		// メインリストPrefab
		public GameObject prefab_bbListView;

		// その他
		public User user;
		public C.Object.VirticalListViewController listViewController;
		private List<RaidBossBattleStructure> RaidBossBattleList = new List<RaidBossBattleStructure>();
		/// <summary>
		/// Holds two counts: index 0 is 1 when a found battle exists and 0 otherwise, and index 1
		/// is the number of rescue requests.
		/// </summary>
		private List<int> BbList = new List<int>();
		/// <summary>
		/// Rows per page, passed to the pager, whose perPage then decides how many reusable row
		/// objects InitListView creates.
		/// </summary>
		private int PAGER_LIST_COUNT = 10;

		public override void AfterInit()
		{
			listViewController = this.go_listObjectRoot.GetComponent<C.Object.VirticalListViewController>();
			user = G.Instance.User;
			if (user.St.RaidBoss == null || !user.St.RaidBoss.IsEventTime) { //イベント終了後にイベント内のバトルが出てくるため、ここで防ぐ
				PopupArea.Instance.Show(FormatText.EVENT_FINISH, () => {
					G.Instance.StartCoroutine(ChangeScene("Mypage", string.Empty));
				});
				return;
			}

			/** データをまとめる処理 **/
				int Length = 0;
				// The player's own found battle, when present, goes first, so it is shown at the
				// top of page 1.
				if (user.St.RaidBoss.FindBb != null) {
					Length = 1;
					RaidBossBattleList.Add(user.St.RaidBoss.FindBb);
				}

				BbList.Add(Length);
				BbList.Add(user.St.RaidBoss.RescueRequestBbList.Count);

				RaidBossBattleList.AddRange(user.St.RaidBoss.RescueRequestBbList);
				// Length counts entries before expired battles are removed below, and the pager is
				// sized from it; one found battle plus 4 rescue requests gives 5.
				Length += BbList[1];

				var list = new List<RaidBossBattleStructure>();
				for (int i = 0; i < RaidBossBattleList.Count; i++)
				{
					RaidBossBattleStructure rb = RaidBossBattleList[i];
					// A zero or negative EscapeDelta means the boss has already escaped, so the
					// battle is left out.
					if (rb.EscapeDelta <= new TimeSpan() ) { continue; } //ダメ
					list.Add(rb);
				}

				RaidBossBattleList = list;

			// With no battle left to join, the scene goes straight to Mypage and no pager or rows
			// are set up.
			if (RaidBossBattleList.Count <= 0)
			{
				G.Instance.StartCoroutine(ChangeScene("Mypage", string.Empty));
				return;
			}

			this.SetupEvents();

			this.InitPager(Length);

			UpdateView();
		}

		public void SetupEvents()
		{
			SetButtonEvent(this.go_BtnBack, "OnClick", this.gameObject, "goBack", false);
		}

		public void InitPager(int maxNum)
		{
			var perPage = PAGER_LIST_COUNT;

			listPager = go_Pager.GetComponent<ListPager>();
			listPager.Init(maxNum, perPage);
			listPager.UpdateView();

			/** 描画を行う関数を登録します **/
			listPager.updateListViewHandler += this.setPageBossList;
		}

		/** 画面を更新する **/
		public void UpdateView()
		{
			this.StartCoroutine(this.InitListView());
		}

		public IEnumerator InitListView()
		{
            // Rows are created per page slot, not per battle, and are reused for every page; the
            // coroutine yields one frame after each row.
            for (int i = 0; i < this.listPager.perPage; i++)
			{
				GameObject go = GetInstantiate(prefab_bbListView);
				RaidBossListViewObject bbListView = go.GetComponent<RaidBossListViewObject>();
				this.listViewController.AddListGameObject(go);

				// goShow receives this GameObject and reads the battle from its
				// RaidBossListViewObject, so the prefab must carry that component.
				SetButtonEvent(go, "OnClick", this.gameObject, "goShow", true);

				//ListViewのGameObjectを画面から隠します
				go.SetActive(false);

				yield return null;
			}

			// The pager is asked to draw only after every slot exists, because drawBossList looks
			// slots up by index.
			this.StartCoroutine(this.listPager.UpdatePage());

			yield break;
		}

		public IEnumerator setPageBossList(int update, int page, int perPage)
		{
			for (int idx = 0; idx < perPage; idx++) {
				// Each slot is drawn in its own coroutine, and this method ends without waiting
				// for them.
				this.StartCoroutine(this.drawBossList(idx, page, perPage));
			}

			yield break;
		}

		private IEnumerator drawBossList(int idx, int page, int perPage)
		{
			// Maps a slot to a list position with 1-based pages: page 2, perPage 10, idx 3 gives
			// 10 * 1 + 3 = 13.
			int index = perPage * (page - 1) + idx;

			GameObject go = listViewController.GetGameObjectByIndex(idx);

			// Slots past the end of the list are hidden; with 13 battles, slots 3 to 9 of page 2
			// stay hidden.
			if (index >= RaidBossBattleList.Count)
			{
				go.SetActive(false);
			}
			else
			{
				go.SetActive(true);

				RaidBossBattleStructure bb = RaidBossBattleList[index];
				RaidBossListViewObject bbListView = go.GetComponent<RaidBossListViewObject>();
				bbListView.Init(bb);
				bbListView.SetPosition(idx, this.listViewController);
				bbListView.UpdateView();
			}

			yield return null;
		}

		public IEnumerator goEventTop() {
			Overlayer.Instance.ShowWebViewWithUrl("/html_raid_boss/top");
			yield return null;
		}

		public IEnumerator goShow(GameObject go)
		{
			RaidBossListViewObject bbListView = go.GetComponent<RaidBossListViewObject>();
			var bb = bbListView.GetStructure();

			// The timer is checked again because time passes while the list stays on screen.
			if (bb.EscapeDelta <= new TimeSpan()) { //討伐時間切れ
				PopupArea.Instance.Show(FormatText.RAID_RUN, "OK", () => {
					//ダメだったから一覧表示で地図に戻る
					string SceneName = "RaidBossList";
					// The list is reloaded while other active battles remain, otherwise the player
					// goes to Mypage.
					if (user.St.GetActiveRaidBossList.Count <= 0) {
						SceneName = "Mypage";
					}
					G.Instance.StartCoroutine(ChangeScene(SceneName, string.Empty));
				});

				yield break;
			}

			// RaidBossLogListController later reads the battle back from this key, and any
			// previously selected quest is cleared.
			G.Instance.Storage.Set("SelectedRaidBossBattle", bb);
			G.Instance.Storage.Remove("QuestSelectedQuest");

			this.StartCoroutine(this.ChangeScene("RaidBossShow", string.Empty));

			yield return null;
		}

		public IEnumerator goBack()
		{
			yield return this.StartCoroutine(this.ChangeScene("QuestIndex", "default"));
		}
	}

	/// <summary>
	/// Renders one battle: Init must be given the battle before UpdateView, which reads Structure
	/// throughout and starts the countdown timer.
	/// </summary>
	public class RaidBossListViewObject : C.Object.ListObjectBase
	{
		public GameObject go_BossName;
		public GameObject go_BossLevel;
		public GameObject go_BossHp;
		public GameObject go_BossGaugeHp;
		public GameObject go_BossFinder;
		public GameObject go_BossEscapeDelta;
		public GameObject go_BossImage;
		public GameObject go_BossType;
		public GameObject go_BossCombo;
		public GameObject go_NewParts;

		public GameObject go_Reward;
		public GameObject go_BossResult;

		public GameObject go_FrameN;
		public GameObject go_FrameR;
		public GameObject go_Box;
		protected RaidBossBattleStructure Structure;

		public void Init(RaidBossBattleStructure st)
		{
			this.Structure = st;
		}

		public RaidBossBattleStructure GetStructure()
		{
			return this.Structure;
		}

		public void UpdateView() {
			//自分が始めてならNEWパーツ表示
			var Member = this.Structure.GetMember(G.Instance.User.St.Id);
			if (Member != null && Member.BattleCount == 0) { //父か旧データのパターンはここに来ないかもですが一応判定
				go_NewParts.SetActive(true);
			} else {
				go_NewParts.SetActive(false);
			}

			var Boss = this.Structure.Boss;
			// A rank above 1 switches on the rare frame, otherwise the normal frame; only the
			// chosen frame is touched here.
			if (Boss.Rank > 1) { //レア
				go_FrameR.SetActive(true);
			} else {
				go_FrameN.SetActive(true);
			}

			UpdateText(go_BossName, Boss.Name);
			// The bracketed hex codes are NGUI colour tags that tint the count and then switch
			// back to white.
			UpdateText(go_BossCombo, string.Format("[41e057]{0}[ffffff]コンボ", this.Structure.CurrentComboCount));	//サーバー側で再計算する形により最新情報反映に
			UpdateText(go_BossLevel, this.Structure.BossLevel);
			go_BossType.GetComponent<UISprite>().spriteName = Boss.BossEnemyCard.Type.IconSpriteName;
			if (this.Structure.IsFinder(G.Instance.User.St)) {
				UpdateText(go_BossFinder, "発見者：[ffff99]自分[ffffff]");
			} else {
				UpdateText(go_BossFinder, string.Format("発見者：[ffff99]{0}[ffffff]", this.Structure.FinderNickname));
			}
			UpdateText(go_BossHp, string.Format("{0}/{1}", this.Structure.BossToughness, this.Structure.MaxBossToughness));	//サーバー側で再計算する形により最新情報反映に
			// The gauge is given a fraction of toughness left, e.g. 300 of 1200 gives 0.25.
			go_BossGaugeHp.SendMessage("SetValueF", (float)this.Structure.BossToughness/(float)this.Structure.MaxBossToughness); //サーバー側で再計算する形により最新情報反映に

			// Refreshes the countdown at once and then every 0.5 seconds.
			InvokeRepeating("updateBossEscapeDelta", 0.0f, 0.5f);

			this.updateImage();
		}

		public void updateBossEscapeDelta() {
			var diff = this.Structure.EscapeDelta;
			string s = string.Empty;
			// Picks a format by time left: over 24 hours shows whole days (50 hours gives "2日"),
			// at least an hour shows hours and minutes (5 h 7 m gives "05:07"), and anything less
			// shows minutes and seconds (4 m 9 s gives "04:09").
			if (diff <= new TimeSpan()) {
				s = "00:00";
			} else if (diff.TotalHours > 24) {
				s = string.Format("{0}日", diff.Days);
			} else if (diff.Hours > 0) {
				s = string.Format("{0}:{1}", diff.Hours.ToString("d2"), diff.Minutes.ToString("d2"));
			} else {
				s = string.Format("{0}:{1}", diff.Minutes.ToString("d2"), diff.Seconds.ToString("d2"));
			}

			UpdateText(go_BossEscapeDelta, s);
		}

		public void updateImage()
		{
			AssetBundleInfoStructure bundle = null;
			if (this.Structure != null)
			{
				var Boss = this.Structure.Boss;
				if (Boss != null)
				{
					bundle = Boss.BossEnemyCard.Card.Image128x128AbInfo;
				}
			}

			// Without a boss card image there is nothing to load, and the image is left as it is.
			if (bundle == null)
			{
				return;
			}

			AssetBundleRequestManager<Texture2D> abManager = new AssetBundleRequestManager<Texture2D>(bundle);
			// The texture arrives later through this callback; a null texture leaves the image
			// untouched, and the UITexture is enabled only once a texture is set.
			abManager.SetCallback((Texture2D texture) => {
				if (texture == null)
				{
					return;
				}

				go_BossImage.GetComponent<UITexture>().enabled = true;
				SetUITexture(go_BossImage, texture);
			});
			// The load runs as a coroutine on G.Instance rather than on this row.
			G.Instance.StartCoroutine(abManager.Load());
		}
	}
}
