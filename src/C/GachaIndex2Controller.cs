/*
 * Drives a gacha selection screen. It builds a horizontal strip of slot icons, one per available
 * gacha. The user picks a gacha by dragging the strip, tapping an icon or pressing the arrow
 * buttons. Each pick goes through changeGachaSlot, which updates the banner text, the cost buttons
 * and the pull counter, then reloads a carousel of pickup visuals from asset bundles. The carousel
 * advances on its own through a shrinking gauge tween. Rank-up gachas add a vertical axis,
 * verticalId, over the ranks the user has not yet passed. A pull button opens a confirm popup, and
 * the request button sends a DoGacha request that changes scene on success. Input is gated by the
 * onChangeGachaSlot and ChangingRankVisual flags, the changeGuard collider and OnLoadAb. AfterInit
 * must bind the buttons before the InitSelectBaseSpots coroutine builds the icons and binds their
 * handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using UIScripts.CommonParts;
using Utility;
using Utility.Server;

namespace C
{
	public class GachaIndex2Controller : GachaBase
	{
		/// <summary>
		/// World-unit distance that a release must move away from the press point before
		/// TouchRemove treats it as a swipe.
		/// </summary>
		public const float CONFIRM_SLIDE_MOVING_START = 0.2f;
		/// <summary>
		/// Used as the duration of the scale tween when slot icons grow or shrink in
		/// changeGachaSlot.
		/// </summary>
		public const float CONFIRM_SLIDE_MOVING_END = 0.05f;
		public C.Object.TableListViewController listViewController = null;
		public ListPager listPager;
		public FlickListManager flickListManager;
		public GameObject GachaConfirmArea;
		public GameObject GachaInfoCharge;
		public GameObject go_BoxColider;
		public GameObject go_Pager;
		public GameObject FlickArea;
		public GameObject FlickBtns;
		public GameObject BaseFlickBtns;
		public GameObject GachaBasePrefab;
		public GameObject GachaBaseSpotPrefab;
		public GameObject GachaPicUpPrefab;
		public GameObject UseItemParts;
		public GameObject selectSpotIcons;
		public GameObject PicUpArea;
		public GameObject FreeGachaBtn;
		public GameObject CoinGachaBtn;
		public GameObject CubeGachaBtn;
		public GameObject changeGuard;
		public GameObject Gauge;
		public GameObject ShopBuyConfirm;
		public GameObject CubePageBtn;
		public GameObject GachaRateBtn;
		public GameObject GachaCount;
		public GameObject RankTitle;
		/// <summary>
		/// Filled by detectAvailGachaList with the same list instance as availGachaList. Positions
		/// in this list differ from gacha Order values, and the slot icons are named by Order.
		/// </summary>
		public List<GachaStructure> allgacha = null;
		/// <summary>
		/// Holds the Order of the selected gacha, not a list position. It is -1 when the stored
		/// selection is not in the available list.
		/// </summary>
		public int selectGachaIndex = 0;
		private DoGacha doGachaModel = null;
		/// <summary>
		/// Computed once on demand by getAvailGachaList. MoveBaseLeft and MoveBaseRight read the
		/// field directly, so they rely on it having been filled already.
		/// </summary>
		private List<GachaStructure> availGachaList = null;
		private GachaStructure selectGachaStructure = null;
		private GameObject selectGachaSpotIcon = null;
		public User User = null;
		private Vector3 touchPosition;
		private Vector3 touchRemovePosition;
		/// <summary>
		/// Index of the PicUp child that is currently centred in the carousel. It is reset to 0
		/// whenever the visuals are rebuilt.
		/// </summary>
		private int CenterId = 0;
		/// <summary>
		/// True from onPressBaseIcon until pushGachaSlot. While it is set, OnUpdate drags the icon
		/// strip with the pointer.
		/// </summary>
		private bool PressBaseIcon = false;
		/// <summary>
		/// Total world distance the pointer has travelled during the current press. pushGachaSlot
		/// uses it to tell a tap from a drag.
		/// </summary>
		private float moveRange = 0;
		public bool is10RenGacha = false;
		private bool isHalvesRenGacha = false;
		/// <summary>
		/// Local x of the rightmost slot icon. It starts at the first icon's position, -150, and
		/// clamps drag snapping in pushGachaSlot.
		/// </summary>
		private int MaxIconPosX = -150;
		/// <summary>
		/// Maps each icon's local x (-150, -100, -50, …) to its icon object, so a snapped strip
		/// position can be turned back into an icon.
		/// </summary>
		private Dictionary<int, GameObject> BaseIcons = new Dictionary<int, GameObject>();
		private bool seStartFlg = false;
		/// <summary>
		/// Busy flag set by changeGachaSlot. It is cleared at the end of InitGachaVisual, or at
		/// once when the selection does not change.
		/// </summary>
		private bool onChangeGachaSlot = false;
		/// <summary>
		/// Baseline positions of the single and multi pull buttons, taken from the coin button set.
		/// InitializeGachaCount applies them to all three button sets.
		/// </summary>
		private Vector3 ButtonGachaInitialPosition;
		private Vector3 ButtonRenGachaInitialPosition;
		/// <summary>
		/// Index into selectedGachaRankKeys. 0 is the user's current rank and higher values are
		/// later ranks.
		/// </summary>
		private int verticalId = 0;
		private List<KeyValuePair<int, string>> selectedGachaRankKeys;
		/// <summary>
		/// Stops a second rank slide coroutine from starting while one is still running.
		/// </summary>
		private bool ChangingRankVisual = false;
		private Transform previewPicupArea {
			get {
				// The container that holds one GachaVisual2 child per pickup visual.
				return this.PicUpArea.transform.FindChild ("PicUp");
			}
		}
		/// <summary>
		/// The list is computed from the user state on the first call. Every later call returns the
		/// same cached list.
		/// </summary>
		private List<GachaStructure> getAvailGachaList ()
		{
			if (this.availGachaList == null) {
				this.availGachaList = GachaStructure.FindAvailableAsDefaultStructure (this.User.St);
			}
			return this.availGachaList;
		}
		/// <summary>
		/// Returns null when index is not below the list count.
		/// </summary>
		private GachaStructure getGachaByIndex (int index)
		{
			if (allgacha.Count > index) {
				return allgacha [index];
			}
			return null;
		}
		/// <summary>
		/// Local x of the last icon created. changeGachaSlot uses it as a BaseIcons key when it
		/// falls back to the newest slot.
		/// </summary>
		int newestGachaSlotPos = -150;
		/// <summary>
		/// Reads the stored gacha key and falls back to the default gacha key when nothing usable
		/// is stored. It returns that gacha's Order only if the gacha is in the available list,
		/// otherwise -1.
		/// </summary>
		public int GetSelectedGachaIndex ()
		{
			GachaStructure gacha = GachaStructure.Get ((string)Singleton<Utility.G>.Instance.Storage.Get ("SelectedGachaKey"));
			if (gacha == null) {
				gacha = GachaStructure.Get (ConstantsStructure.Get ().DEFAULT_GACHA_KEY);
			}
			if (this.getAvailGachaList ().IndexOf (gacha) != -1) {
				return gacha.Order;
			} else {
				return -1;
			}
		}
		/// <summary>
		/// Stores the gacha id under the key that GetSelectedGachaIndex reads. InitGachaVisual
		/// calls this after each load, so the next visit reopens the same gacha.
		/// </summary>
		public void SetSelectedGacha (GachaStructure gacha)
		{
			Singleton<Utility.G>.Instance.Storage.Set ("SelectedGachaKey", gacha.Id);
		}
		/// <summary>
		/// User must be set first, because getAvailGachaList and the button setup read User.St.
		/// selectGachaIndex must be known before InitSelectBaseSpots, which uses it to pick the
		/// initial icon.
		/// </summary>
		public override void AfterInit ()
		{
			this.User = Singleton<Utility.G>.Instance.User;
			this.doGachaModel = new DoGacha ();
			this.selectGachaIndex = this.GetSelectedGachaIndex ();

			this.SettingGachaButtons ();
			SetupUseItemParts ();
			StartCoroutine(InitSelectBaseSpots ());
		}

		public override void OnUpdate ()
		{
			checkMoveRange ();
		}

		/// <summary>
		/// Binds every button on the screen to a handler on this object. The left carousel button
		/// calls MoveListRight, which steps CenterId back, and the right button calls MoveListLeft.
		/// </summary>
		private void initUpdateTargetRef () {
			Transform cubeP = this.CubeGachaBtn.transform;
			this.SetButtonEvent (cubeP.FindChild ("BtnGacha").gameObject, "OnClick", this.gameObject, "popupNewGachaConfirm", true);
			this.SetButtonEvent (cubeP.FindChild ("BtnRenGacha").gameObject, "OnClick", this.gameObject, "popupNewRenGachaConfirm", true);
			Transform freeP = this.FreeGachaBtn.transform;
			this.SetButtonEvent (freeP.FindChild ("BtnGacha").gameObject, "OnClick", this.gameObject, "popupNewGachaConfirm", true);
			this.SetButtonEvent (freeP.FindChild ("BtnRenGacha").gameObject, "OnClick", this.gameObject, "popupNewRenGachaConfirm", true);
			Transform coinP = this.CoinGachaBtn.transform.FindChild ("BtnGacha");
			Transform coinRenP = this.CoinGachaBtn.transform.FindChild ("BtnRenGacha");
			this.SetButtonEvent (coinP.gameObject, "OnClick", this.gameObject, "popupNewGachaConfirm", true);
			this.SetButtonEvent (coinRenP.gameObject, "OnClick", this.gameObject, "popupNewRenGachaConfirm", true);
			Transform flickP = this.FlickBtns.transform;
			this.SetButtonEvent (flickP.FindChild ("BtnLeft").gameObject, "OnClick", this.gameObject, "MoveListRight", false);
			this.SetButtonEvent (flickP.FindChild ("BtnRight").gameObject, "OnClick", this.gameObject, "MoveListLeft", false);
			this.SetButtonEvent (flickP.FindChild ("BtnUp").gameObject, "OnClick", this.gameObject, "MoveListUp", false);
			this.SetButtonEvent (flickP.FindChild ("BtnDown").gameObject, "OnClick", this.gameObject, "MoveListDown", false);
			Transform baseFlickP = this.BaseFlickBtns.transform;
			this.SetButtonEvent (baseFlickP.FindChild ("BtnLeft").gameObject, "OnClick", this.gameObject, "MoveBaseLeft", false);
			this.SetButtonEvent (baseFlickP.FindChild ("BtnRight").gameObject, "OnClick", this.gameObject, "MoveBaseRight", false);
			this.SetButtonEvent (this.CubePageBtn, "OnClick", this.gameObject, "gotoCubePage", true);
			this.SetButtonEvent (this.GachaRateBtn, "OnClick", this.gameObject, "gotoGachaRatePage", false);
			GameObject stoneGet = UseItemParts.transform.FindChild ("buyButton").gameObject;
			// The stone purchase button is only wired up when the user can buy coins. Otherwise it
			// is hidden.
			if (User.St.CanPurchaseCoin ()) {
				SetButtonEvent (stoneGet, "OnClick", this.gameObject, "ClickStoneGet", true);
			} else {
				stoneGet.SetActive (false);
			}

			// The coin button positions serve as the shared layout baseline for the coin, cube and
			// free button sets.
			ButtonGachaInitialPosition = coinP.localPosition;

			ButtonRenGachaInitialPosition = coinRenP.localPosition;
		}
		private void SettingGachaButtons ()
		{
			SetupGachaConfirmButtonEvent ();
			SetupShopBuyConfirm ();
			// Adds the press and release listeners that turn swipes on the pickup area into
			// carousel moves.
			this.addBtnMsgTouch (this.FlickArea);
			initUpdateTargetRef ();
		}
		/// <summary>
		/// Refreshes the stone, gacha point and summon cube counts, then asks the footer to redraw
		/// the friend point count. It needs an object tagged Footer with a FooterInner child that
		/// carries a FooterController.
		/// </summary>
		public void SetupUseItemParts ()
		{
			// 石
			this.UpdateText (UseItemParts.transform.FindChild ("Elements/StoneNum").gameObject, User.St.Coin.ToString ());
			// 召喚Pt
			this.UpdateText (UseItemParts.transform.FindChild ("Elements/PtNum").gameObject, User.St.GachaPt.ToString());
			// 合成素材
			this.UpdateText (UseItemParts.transform.FindChild ("Elements/CubeNum").gameObject, User.St.SummonCube.ToString());
			//友達Ptのデータ更新
			GameObject footerInner = GameObject.FindWithTag ("Footer").transform.FindChild ("FooterInner").gameObject;
			C.Footer.FooterController fc = footerInner.GetComponent<C.Footer.FooterController>();
			fc.drawFriendGachaPtCount();
		}
		void detectAvailGachaList ()
		{
			allgacha = this.getAvailGachaList ();
		}

		/// <summary>
		/// Builds the slot icons first, then selects the initial slot. The press and release
		/// handlers are bound only after all asset bundle loading ends, so the strip cannot be used
		/// while the first visuals load.
		/// </summary>
		private IEnumerator InitSelectBaseSpots () {
			this.detectAvailGachaList ();
			// ドットを生成
			List<GameObject> tmpPrefabList = new List<GameObject> ();
			int index = 0;
			GameObject targetGachaObject = null;
			for (int i = 0; i < this.allgacha.Count; i++) {
				GachaStructure gacha = this.allgacha [i];
				int gachaId = int.Parse(gacha.Id);
				// Entries whose Id parses to 9999 get no icon. index does not advance for them, so
				// the icon positions have no gaps.
				if (gachaId == 9999) {
					continue;
				}
				GameObject prefab = this.GetInstantiate (this.GachaBaseSpotPrefab);
				// The icon is named by Order. Later code parses the name with int.Parse to find
				// the gacha again, and FindChild(Order) relies on it too.
				prefab.name = gacha.Order.ToString ();
				prefab.transform.parent = this.selectSpotIcons.transform;
				// Icons sit 50 units apart from -150: the first at -150, the second at -100, the
				// third at -50, and so on.
				int x = -150 + 50 * index;
				prefab.transform.localPosition = new Vector3 (x, 10, -9f);
				prefab.transform.localScale = new Vector3 (1, 1, 1);
				this.BaseIcons.Add (x, prefab);
				MaxIconPosX = MaxIconPosX < x ? x : MaxIconPosX;
				UISprite icon = prefab.transform.FindChild ("Object/icon").GetComponent<UISprite>();
				// Ids below 1000 use a numbered sprite with a two-digit id, so id 7 gives
				// Gacha_Icon07. Other ids use the generic sprite and show the gacha name label.
				if( gachaId < 1000 ){
					icon.spriteName = string.Format ("Gacha_Icon{0}", gachaId.ToString("d2"));
					prefab.transform.FindChild ("Object/gachaName").gameObject.SetActive(false);
				}else{
					icon.spriteName = "Gacha_IconOther";
					GameObject gachaName = prefab.transform.FindChild ("Object/gachaName").gameObject;
					UpdateText(gachaName, gacha.Name);
					gachaName.SetActive(true);
				}
				// Grey tint for icons that are not selected. Only the icon whose Order matches
				// selectGachaIndex starts white.
				Color color = new Color (0.62f, 0.62f, 0.62f, 1f);

				if (this.selectGachaIndex == gacha.Order) {
					color = new Color (1f, 1f, 1f, 1f);
				}
				newestGachaSlotPos = x;
				prefab.transform.FindChild ("Object/event").gameObject.SetActive(gacha.IsEvent);
				icon.color = color;
				// The first icon is the default target, and a later icon replaces it if its Order
				// matches selectGachaIndex. When selectGachaIndex is -1, the first icon is chosen.
				if (targetGachaObject == null || this.selectGachaIndex == gacha.Order) {
					targetGachaObject = prefab;
				}
				tmpPrefabList.Add (prefab);
				index++;
			}
			this.changeGachaSlot (targetGachaObject);
			// Waits frame by frame until no asset bundle request is pending and every pickup
			// visual reports that it has loaded.
			while (OnLoadAb()) {
				//ロード完了まで
				yield return null;
			}
			int tmp = 0;
			// Repeats the same 9999 skip so that tmp stays in step with tmpPrefabList, which holds
			// only the created icons.
			for (int i = 0; i < this.allgacha.Count; i++) {
	            GachaStructure gacha = this.allgacha [i];
				int gachaId = int.Parse(gacha.Id);
				if (gachaId == 9999) {
					continue;
				}
			
				SetButtonEvent(tmpPrefabList[tmp], "OnPress", this.gameObject, "onPressBaseIcon", true);
				SetButtonEvent(tmpPrefabList[tmp], "OnRelease", this.gameObject, "pushGachaSlot", true);
				tmp++;
			}
			// The wide box collider behind the strip gets the same handlers. Dragging from empty
			// space therefore moves the strip as well.
			SetButtonEvent (go_BoxColider, "OnPress", this.gameObject, "onPressBaseIcon", true);
			SetButtonEvent (go_BoxColider, "OnRelease", this.gameObject, "pushGachaSlot", true);
			yield return null;
		}

		/// <summary>
		/// Records the start point and resets the drag distance. It then enlarges the pressed
		/// collider to 3200 by 480 so the pointer stays over it while dragging. The release event
		/// then comes back to the same object, and pushGachaSlot restores the size.
		/// </summary>
		private void onPressBaseIcon (GameObject go)
		{
			Vector3 mousePos = Input.mousePosition;
			// Both positions start at the press point. checkMoveRange then moves
			// touchRemovePosition each frame.
			this.touchRemovePosition = this.touchPosition = Camera.main.ScreenToWorldPoint (mousePos);
			this.PressBaseIcon = true;
			this.moveRange = 0;
			//スライド用あたり判定リサイズ
			BoxCollider bc = go.GetComponent<BoxCollider>();
			Vector3 size = bc.size;
			Vector3 center = bc.center;
			size.x = 3200;
			size.y = 480;
			if( this.go_BoxColider == go ){
				center.z = -40;
				center.y = -214;
			}else{
				center.z = -5;
				center.y = -242;
			}
			bc.size = size;
			bc.center = center;
		}

		/// <summary>
		/// Moves the strip by the world x change since the last frame, scaled by 200. A change of
		/// 0.1 world units moves the strip 20 local units. moveRange adds up the full 3D distance,
		/// so vertical movement also counts towards the drag threshold.
		/// </summary>
		private void checkMoveRange ()
		{
			if (this.PressBaseIcon) {
				Vector3 mousePos = Input.mousePosition;
				Vector3 worldPosition = Camera.main.ScreenToWorldPoint (mousePos);
				float moveDistance = (worldPosition.x - this.touchRemovePosition.x) * 200;
				float temp = Vector3.Distance (this.touchRemovePosition, worldPosition);
				this.touchRemovePosition = worldPosition;
				this.moveRange += temp;
				Vector3 spos = this.selectSpotIcons.transform.localPosition;
				spos.x += moveDistance;
				this.selectSpotIcons.transform.localPosition = spos;
			}
		}

		/// <summary>
		/// Ignored while content is loading. The restored collider sizes are a 3200 by 55 band for
		/// the background box and 50 by 50 for an icon.
		/// </summary>
		private void pushGachaSlot (GameObject go)
		{
			if (OnLoadAb()) {
				return;
			}
			//戻す
			BoxCollider bc = go.GetComponent<BoxCollider>();
			Vector3 center = bc.center;
			Vector3 size = bc.size;
			GameObject oo = go;
			if( this.go_BoxColider == go ){
				center.y = 0;
				center.z = 1;
				size.x = 3200;
				size.y = 55;
				size.z = 1;
				string gachaKey = string.Format("{0}", this.selectGachaIndex);
				// A release on the background box counts as a release on the currently selected
				// icon unless the drag snaps to another one.
				oo = this.selectSpotIcons.transform.FindChild(gachaKey).gameObject;
			}else{
				center.y = -25;
				center.z = 0;
				size.x = 50;
				size.y = 50;
			}
			bc.size = size;
			bc.center = center;
			this.PressBaseIcon = false;
			bool selectFlg = false;
			// Under 0.04 world units counts as a tap. A tap selects the icon if there was any
			// movement or the icon is not the current one. A perfectly still tap on the current
			// icon does nothing.
			if (this.moveRange < 0.04f) {
				//移動量がかなり少ない場合にOn推した場所が一致してるか調べる
				if (this.moveRange != 0 || this.selectGachaIndex != int.Parse (oo.name)) {
					selectFlg = true;
				}
			} else {
				selectFlg = true;
				// Snaps the dragged strip to a multiple of 50. It truncates towards zero, then
				// takes one extra step in the drag direction when that direction matches the sign
				// of the position. For example, strip x 123 dragged left gives b 100 and d 0, so
				// the key is -100, the second icon. Strip x -73 dragged left gives b -50 and d
				// -50, so the key is 100.
				float compare = this.touchRemovePosition.x - this.touchPosition.x;
				int a = (int)this.selectSpotIcons.transform.localPosition.x;
				//50の位置を調整
				int b = a / 50 * 50;
				int c = a % 50;
				int d = 0;
				if (a > 0) {
					if (compare > 0)
						d = 50;
				} else {
					if (compare < 0)
						d = -50;
				}
				
				b = b + d;
				a = b * -1;
				//なるべく近いgachaslotを割り出す
				if (a > this.MaxIconPosX) {
					a = this.MaxIconPosX;	
				} else if (a < -150) {
					a = -150;
				}
				if (this.BaseIcons.ContainsKey (a)) {
					oo = this.BaseIcons [a];
				}
			}
			if (selectFlg) {
				this.changeGachaSlot (oo);
			}
			// Resets the last pointer position to the press point. A later frame that runs before
			// the next press then sees no stale offset.
			this.touchRemovePosition = this.touchPosition;
		}

		/// <summary>
		/// Moves to the previous available gacha and wraps from the first to the last. It does
		/// nothing while loading or switching, or when the selection is not in the list. It also
		/// does nothing when the target has no icon, which is the case for skipped 9999 entries.
		/// </summary>
		public void MoveBaseLeft ()
		{
			if (OnLoadAb() || this.onChangeGachaSlot) {
				return;
			}
			SoundManager.Instance.PlaySE ("SE010");
			GachaStructure next = null;
			int index = this.availGachaList.IndexOf (this.selectGachaStructure);
			if (index == -1) {
				return;
			}
			if (index <= 0) {
				index = this.availGachaList.Count - 1;
			} else {
				index--;
			}
			next = this.availGachaList [index];
			Transform gachaBase = this.selectSpotIcons.transform.FindChild (next.Order.ToString ());
			if (gachaBase == null) {
				return;
			}
			this.changeGachaSlot (gachaBase.gameObject);
		}

		/// <summary>
		/// Moves to the next available gacha and wraps from the last back to the first. The guards
		/// are the same as in MoveBaseLeft.
		/// </summary>
		public void MoveBaseRight ()
		{
			if (OnLoadAb() || this.onChangeGachaSlot) {
				return;
			}
			SoundManager.Instance.PlaySE ("SE010");
			GachaStructure next = null;
			int index = this.availGachaList.IndexOf (this.selectGachaStructure);
			if (index == -1) {
				return;
			}
			if (index + 1 == this.availGachaList.Count) {
				index = 0;
			} else {
				index++;
			}
			next = this.availGachaList [index];
			Transform gachaBase = this.selectSpotIcons.transform.FindChild (next.Order.ToString ());
			if (gachaBase == null) {
				return;
			}
			this.changeGachaSlot (gachaBase.gameObject);
		}

		/// <summary>
		/// Central selection path. It updates the banner and the cost buttons for the chosen icon,
		/// tweens the strip so that icon is centred, and restyles the old and new icons. When the
		/// gacha actually changes, it starts the description, rank title and visual loads.
		/// </summary>
		void changeGachaSlot (GameObject go)
		{
			if (OnLoadAb()) {
				return;
			}
			if (this.onChangeGachaSlot) {
				return;
			}
			this.onChangeGachaSlot = true;
			GameObject base_go = go;
			bool selectGachaChange = true;
			int gacha_order = int.Parse (base_go.name);
			GachaStructure gachaStructure = GachaStructure.GetByOrder (gacha_order);
			if (gachaStructure == null) {
				return;
			}
			bool stepUpped = true;
			List<GachaStructure> availList = this.getAvailGachaList ();
			// If the icon's gacha is not in the available list, the selection falls back to the
			// newest slot icon and the last available gacha. When that icon is already selected,
			// nothing reloads.
			if (availList.IndexOf (gachaStructure) == -1) {
				stepUpped = true;
				int maxUserGachaAvailCount = availList.Count;
				base_go = BaseIcons[newestGachaSlotPos];
				gachaStructure = availList [maxUserGachaAvailCount - 1];
				gacha_order = int.Parse (base_go.name);
				if (selectGachaIndex == gacha_order) {
					selectGachaChange = false;
				}
			}
			int beforeSelectIndex = selectGachaIndex;
			this.selectGachaSpotIcon = base_go;
			this.selectGachaIndex = gacha_order;
			this.selectGachaStructure = gachaStructure;
			// The banner and buttons are only updated when an icon exists for the selected Order.
			if (this.selectSpotIcons.transform.FindChild (
				selectGachaStructure.Order.ToString ())) {
				//detail部分
				UISprite spriteComponent = this.PicUpArea.transform.FindChild ("banner/icon").GetComponent<UISprite> ();
				int gachaId = int.Parse (gachaStructure.Id);
				if (gachaId < 1000) {
					spriteComponent.spriteName = string.Format ("Gacha_Icon{0}", gachaId.ToString ("d2"));
					this.PicUpArea.transform.FindChild ("banner/gachaName").gameObject.SetActive (false);
				} else {
					spriteComponent.spriteName = "Gacha_IconOther";
					GameObject gachaName = this.PicUpArea.transform.FindChild ("banner/gachaName").gameObject;
					UpdateText (gachaName, gachaStructure.Name);
					gachaName.SetActive (true);
				}
				UILabel text = this.PicUpArea.transform.FindChild ("banner/text").GetComponent<UILabel> ();
				text.text = this.selectGachaStructure.GetCurrentDescStr ();
				// The cost type decides which button set is shown: coin when Coin is above 0,
				// otherwise summon cube when SummonCube is above 0, otherwise gacha points. Only
				// one set is active at a time.
				if (this.selectGachaStructure.Coin > 0) {
					// stepUpped is true here on both paths. It reaches checkPlayValue as selectOK.
					this.checkPlayValue (this.CoinGachaBtn, this.User.St.Coin, this.selectGachaStructure.Coin, stepUpped);
					CoinGachaBtn.SetActive (true);
					this.CubeGachaBtn.SetActive(false);
					this.FreeGachaBtn.SetActive(false);
					InitializeGachaCount(CoinGachaBtn);
				} else if (this.selectGachaStructure.SummonCube > 0) {
					this.checkPlayValue (this.CubeGachaBtn, this.User.St.SummonCube, this.selectGachaStructure.SummonCube, stepUpped);
					CoinGachaBtn.SetActive (false);
					this.CubeGachaBtn.SetActive(true);
					this.FreeGachaBtn.SetActive(false);
					InitializeGachaCount(CubeGachaBtn);
				} else {
					this.checkPlayValue (this.FreeGachaBtn, this.User.St.GachaPt, this.selectGachaStructure.GachaPt, stepUpped);
					CoinGachaBtn.SetActive (false);
					this.CubeGachaBtn.SetActive(false);
					this.FreeGachaBtn.SetActive(true);
					InitializeGachaCount(FreeGachaBtn);
				}
					
			}
			//base iconの移動部分
			TweenPosition tp = this.selectSpotIcons.GetComponent<TweenPosition> ();
			Vector3 to = this.selectGachaSpotIcon.transform.localPosition;
			to.x *= -1;
			if (tp != null) {
				tp.enabled = false;
				tp.from = this.selectSpotIcons.transform.localPosition;
				tp.to = to;
				tp.Reset ();
				tp.enabled = true;
			} else {
				tp = TweenPosition.Begin (this.selectSpotIcons, 0.15f, to);
				tp.from = this.selectSpotIcons.transform.localPosition;
			}
			// Only the new selection and the previous selection change. The new one grows to full
			// scale in white, and the old one shrinks to 0.8 in grey. The icon sprite takes the
			// target colour but keeps its own alpha, while the name label keeps its colour and
			// takes only the target alpha.
			for (int i = 0; i < this.selectSpotIcons.transform.childCount; i++) {
				GameObject spotIcon = this.selectSpotIcons.transform.GetChild (i).gameObject;
				int gacha_id = int.Parse (spotIcon.name);
				bool onColor = false;
				Vector3 target_scale = new Vector3 (0.8f, 0.8f, 1);
				Color target_color = new Color (0.5f, 0.5f, 0.5f, 0.5f);
				if (this.selectGachaIndex == gacha_id) {
					onColor = true;
					target_scale = new Vector3 (1f, 1f, 1f);
					target_color = new Color (1f, 1f, 1f, 1f);
				} else if (beforeSelectIndex == gacha_id) {
					onColor = true;
				}
				
				if (onColor && selectGachaChange) {
					GameObject obj = spotIcon.transform.FindChild ("Object").gameObject;
					TweenScale ts = obj.GetComponent<TweenScale> ();
					if (ts) {
						ts.enabled = false;
						ts.Reset ();
						ts.from = obj.transform.localScale;
						ts.to = target_scale;
						ts.enabled = true;
					} else {
						ts = TweenScale.Begin (obj, CONFIRM_SLIDE_MOVING_END, target_scale);
						ts.from = obj.transform.localScale;
					}
					GameObject icon = obj.transform.FindChild ("icon").gameObject;
					GameObject _event = obj.transform.FindChild ("event").gameObject;
					GameObject gachaName = obj.transform.FindChild ("gachaName").gameObject;
					UISprite iconComponent = icon.GetComponent<UISprite> ();
					Color tempColor = target_color;
					tempColor.a = iconComponent.color.a;
					iconComponent.color = tempColor;
					_event.GetComponent<UISprite>().color = tempColor;
					UILabel label = gachaName.GetComponent<UILabel> ();
					tempColor = label.color;
					tempColor.a = target_color.a;
					label.color = tempColor;

				}
			}
			// Every slot change starts from the user's current rank and rebuilds the rank key list
			// for the new gacha.
			verticalId = 0;
			this.selectedGachaRankKeys = GetUpperRankGachaKeys ();
			// The three loads run as separate coroutines. InitGachaVisual clears onChangeGachaSlot
			// when it finishes.
			if ( selectGachaChange) {
				InitializeRankGachaDesc ();
				StartCoroutine (InitializeRankTitle ());
				StartCoroutine (InitGachaVisual ());
			} else {
				onChangeGachaSlot = false;
			}
		}

		/// <summary>
		/// Shows the total pull counter for gachas with IsCount and spreads the buttons 30 units
		/// apart to make room for it. The starting position depends on whether the counter was
		/// already visible. A new counter tweens the buttons out over 1 second, a counter that
		/// stays places them at once, and a counter that goes away tweens them back.
		/// </summary>
		private void InitializeGachaCount(GameObject activeButton) {
			Vector3 offset = new Vector3 (30, 0, 0);

			GameObject btnGacha = activeButton.transform.FindChild ("BtnGacha").gameObject;
			GameObject btnRenGacha = activeButton.transform.FindChild ("BtnRenGacha").gameObject;

			bool alreadyActiveGachaCount = GachaCount.activeSelf;

			if (alreadyActiveGachaCount) {
				btnGacha.transform.localPosition = ButtonGachaInitialPosition - offset;
				btnRenGacha.transform.localPosition = ButtonRenGachaInitialPosition + offset;
			} else {
				btnGacha.transform.localPosition = ButtonGachaInitialPosition;
				btnRenGacha.transform.localPosition = ButtonRenGachaInitialPosition;
			}

			bool isAvailableGachaCount = selectGachaStructure.IsCount;
			if (isAvailableGachaCount) {
				GachaCount.SetActive (true);
				if (alreadyActiveGachaCount) {
					// 回数もあった場合

				} else {
					// 新規作成の場合
					TweenPosition.Begin (btnGacha, 1, btnGacha.transform.localPosition - offset);
					TweenPosition.Begin (btnRenGacha, 1, btnRenGacha.transform.localPosition + offset);
				}
			} else {
				GachaCount.SetActive (false);
				if (alreadyActiveGachaCount) {
					// 元に戻す

					TweenPosition.Begin(btnGacha, 1, ButtonGachaInitialPosition);
					TweenPosition.Begin(btnRenGacha, 1, ButtonRenGachaInitialPosition);
				} else {
					// TAKE NO ACTION
				}
			}

			// The counter's fade and scale pop replays on every call, even when the counter is
			// hidden.
			TweenAlpha tweenAlpha = TweenAlpha.Begin(GachaCount, 1, 1.0f);
			tweenAlpha.from = 0;
			TweenScale tweenScale = TweenScale.Begin(GachaCount, 1f, new Vector3(28, 28, 1));
			tweenScale.from = Vector3.zero;

			UserGachaStructure usergacha = Singleton<Utility.G>.Instance.User.St.GetUgacha (this.selectGachaStructure.Id);
			// A user with no record for this gacha shows a count of 0.
			int totalCount = usergacha != null ? usergacha.TotalCount : 0;

			UpdateText (GachaCount, string.Format ("現在\n{0}回目", totalCount));
		}

		/// <summary>
		/// Tints only the direct children of go, white when onColor is true and grey otherwise, on
		/// both sprites and labels.
		/// </summary>
		private void changeColor (GameObject go, bool onColor)
		{
			//初期色を指定
			for (int i = 0; i < go.transform.childCount; i++) {
				GameObject childGO = go.transform.GetChild (i).gameObject;
				Color color = onColor ? new Color (1, 1, 1) : new Color (0.5f, 0.5f, 0.5f);
				UISprite sprite = childGO.GetComponent<UISprite> ();
				if (sprite)	{
					sprite.color = color;
				}

				UILabel label = childGO.GetComponent<UILabel> ();
				if (label)	{
					label.color = color;
				}
			}
		}

		//表示したガチャガイドのコスト表示とガチャボタンの色を指定する
		private void checkPlayValue (GameObject go, int currentPt, int usePt, bool selectOK)
		{
			GachaStructure selectGachaStructure_ = this.selectGachaStructure;

			GameObject e_renGacha = go.transform.FindChild ("BtnGacha").gameObject;
			GameObject tmp = e_renGacha.transform.FindChild ("BtnGacha").gameObject;
			GachaType singleType = selectGachaStructure_.GetGachaType ();
			//doGacha可能回数を取得
			int allDoCount = singleType.GetRestDoCount (this.User.St);
			UpdateText (e_renGacha.transform.FindChild ("GachaCountText").gameObject, singleType.GetPullValue ().ToString ());
			if (allDoCount >= 1 && selectOK) {
				this.changeColor (e_renGacha, true);
				e_renGacha.GetComponent<BoxCollider> ().enabled = true;
			} else {
				this.changeColor (e_renGacha, false);
				e_renGacha.GetComponent<BoxCollider> ().enabled = false;
			}

			if (allDoCount > 0) {
				UpdateText (e_renGacha.transform.FindChild ("DoNum/DoNumText").gameObject, singleType.GetRestDoCountPlus (allDoCount));
				e_renGacha.transform.FindChild ("DoNum").gameObject.SetActive (true);
			} else {
				e_renGacha.transform.FindChild ("DoNum").gameObject.SetActive (false);
			}

			GameObject e_gacha = go.transform.FindChild ("BtnRenGacha").gameObject;
			GameObject renBtnGacha = e_gacha.transform.FindChild ("BtnGacha").gameObject;
			GachaType type = selectGachaStructure.Get10RenGachaType ();//ゲームが持つガチャ情報を取り出す
			int renDoCount = type.GetRestDoCount (this.User.St);//ガチャを引ける回数を取得
			int num = type.GetPullValue ();
			UpdateText (e_gacha.transform.FindChild ("GachaCountText").gameObject, num.ToString ());
			// The multi button is fully enabled only when currentPt covers the multi pull price,
			// selectOK is true, and the remaining single pulls reach the multi type's GetNumber.
			if (currentPt >= num && selectOK && allDoCount >= type.GetNumber()) {
				this.changeColor (e_gacha, true);
				this.isHalvesRenGacha = false;
				e_gacha.GetComponent<BoxCollider> ().enabled = true;

			} else {
				// Fallback when the full multi pull is not possible. With 2 to 9 pulls remaining,
				// the button offers that many pulls, priced at single price times count. A single
				// price of 5 with 3 pulls left shows 15 and the QuestBattle_Text3 sprite.
				int prevNum = singleType.GetPullValue() * allDoCount;
				int doCount = allDoCount;
				
				if (doCount>=2 && doCount<=9) {
					this.isHalvesRenGacha = true;
					this.changeColor(e_gacha, true);
					
					e_gacha.GetComponent<BoxCollider>().enabled = true;
					e_gacha.transform.FindChild("GachaCountText").GetComponent<UILabel>().text = prevNum.ToString();
					
					e_gacha.transform.FindChild("numImage1").GetComponent<UISprite>().alpha = 0;
					string spriteName = "QuestBattle_Text" + doCount.ToString();
					e_gacha.transform.FindChild("numImage2").GetComponent<UISprite>().spriteName = spriteName;
				} else {
					this.changeColor(e_gacha, false);
					e_gacha.GetComponent<BoxCollider>().enabled = false;
				}

			}

			// The remaining count badge for the multi button uses the multi type's own remaining
			// count.
			if (renDoCount > 0) {
				UpdateText (e_gacha.transform.FindChild ("DoNum/DoNumText").gameObject, type.GetRestDoCountPlus (renDoCount));
				e_gacha.transform.FindChild ("DoNum").gameObject.SetActive (true);
			} else {
				e_gacha.transform.FindChild ("DoNum").gameObject.SetActive (false);
			}
		}
		/// <summary>
		/// Returns true while any asset bundle request is pending, or while any pickup visual has
		/// not finished loading. It is the common gate for the input handlers and for checkDo. Each
		/// PicUp child is expected to carry a GachaVisual2.
		/// </summary>
		public bool OnLoadAb()
		{
			if( Singleton<Utility.G>.Instance.AbRequestCount > 0 ){
				return true;
			}
			Transform parent = this.previewPicupArea;
			if (parent.childCount <= 0) {
				return false;
			}
			for( int i = 0, n = parent.childCount; i < n; i++ ) {
				Transform trans = parent.GetChild(i);
				if( trans == null ) {
					continue;
				}
				C.Gacha.Object.GachaVisual2 gvisual2 = trans.GetComponent<C.Gacha.Object.GachaVisual2>();
				if( !gvisual2.AllLoadOk ){
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Unity destroys objects at the end of the frame, so the loop can still index every child.
		/// The final yield lets that frame end, so the old children are gone before LoadGachaVisual
		/// adds new ones starting at index 0.
		/// </summary>
		private IEnumerator destoryPicupCharacter ()
		{
			Transform parent = this.previewPicupArea;
			if (parent.childCount <= 0) {
				yield break;
			}
			int count = parent.childCount;
			for (int i = 0; i < count; i++) {
				Transform trans ;
				trans = parent.GetChild (i);
				if (trans == null) {
					continue;
				}
				C.Gacha.Object.GachaVisual2 gvisual2 = trans.GetComponent<C.Gacha.Object.GachaVisual2> ();
				GameObject.Destroy (parent.GetChild (i).gameObject);
			}
			yield return null;
		}
		/// <summary>
		/// Rebuilds the carousel for the selected gacha while the changeGuard collider blocks
		/// input. A rank-up gacha with rank keys takes its visuals, card ids and captions from the
		/// rank at verticalId, clamped to the valid range. At the end it saves the selection and
		/// releases both guards.
		/// </summary>
		public IEnumerator InitGachaVisual ()
		{
			this.changeGuard.GetComponent<BoxCollider>().enabled = true;
			Transform parent = this.previewPicupArea;
			yield return StartCoroutine (this.destoryPicupCharacter ());
			int index = 0;
			Debug.Log(string.Format("this.allGacha.Count {0}", this.allgacha.Count));
			Debug.Log (string.Format ("this.selectGachaIndex {0}", selectGachaIndex));
			GachaStructure gacha = this.selectGachaStructure;
			List<string> cardIds = gacha.RecommendCardIds;
			List<string> comments = gacha.CardCatchCopy;
			List<AssetBundleInfoStructure> assetBundleList = gacha.GachaVisualAssetBundleInfos;
			if( gacha.IsRankUpGacha() && this.selectedGachaRankKeys.Count > 0 ) {
				if( this.verticalId < 0 ){
					verticalId = 0;
				}else if( this.verticalId >= this.selectedGachaRankKeys.Count){
					verticalId = this.selectedGachaRankKeys.Count - 1;
				}
				string rankKey = this.selectedGachaRankKeys[verticalId].Value;
				assetBundleList = gacha.GetRankupGachaVisualAssetBundleInfos(rankKey);
				cardIds = gacha.GetRecommendCardIds(rankKey);
				comments = gacha.GetCardCatchCopy(rankKey);
			}
			yield return StartCoroutine(LoadGachaVisual(parent, assetBundleList, cardIds, comments));
			this.CenterId = 0;

			// Waits for the end of the frame before counting children. The flick buttons and the
			// gauge appear only with more than one visual, and only then does the auto-advance
			// timer start.
			yield return new WaitForEndOfFrame();
			this.FlickBtns.SetActive (false);
			this.Gauge.SetActive (false);
			if (parent.childCount > 1) {
				this.FlickBtns.SetActive (true);
				this.Gauge.SetActive(true);
				this.AutoChange ();
			}
			InitializeUpDownButton ();

			SetSelectedGacha (this.selectGachaStructure);

		this.onChangeGachaSlot = false;
		this.changeGuard.GetComponent<BoxCollider>().enabled = false;
		}
		/// <summary>
		/// Up shows when a higher rank remains and Down shows when verticalId is above 0. With 3
		/// rank keys, verticalId 1 shows both buttons and verticalId 2 shows only Down. Gachas
		/// without rank-up hide both.
		/// </summary>
		void InitializeUpDownButton() {
			if (this.selectGachaStructure.IsRankUpGacha ()) {
				if (verticalId + 1 < this.selectedGachaRankKeys.Count) {
					this.FlickBtns.transform.FindChild("BtnUp").gameObject.SetActive(true);
				} else {
					this.FlickBtns.transform.FindChild("BtnUp").gameObject.SetActive(false);
				}

				if (verticalId > 0) {
					this.FlickBtns.transform.FindChild("BtnDown").gameObject.SetActive(true);
				} else {
					this.FlickBtns.transform.FindChild("BtnDown").gameObject.SetActive(false);
				}
			} else {
				this.FlickBtns.transform.FindChild("BtnUp").gameObject.SetActive(false);
				this.FlickBtns.transform.FindChild("BtnDown").gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// Loads the visuals one after another, so each image finishes before the next prefab is
		/// made. Children are named by index and spaced 320 units apart (0, 320, 640…). A missing
		/// card id becomes empty. Captions are read by index without a check, so cardCatchCopy
		/// needs at least list.Count entries.
		/// </summary>
		private IEnumerator LoadGachaVisual (Transform parent, List<AssetBundleInfoStructure> list,List<string> cardIds, List<string> cardCatchCopy) 
		{
			for (int i = 0; i < list.Count; i++) {

				C.Gacha.Object.GachaVisual2 gvisual = null;
				AssetBundleInfoStructure abInfo = null;
				abInfo = list[i];
			string cardId = string.Empty;
				if (cardIds.Count > i) {
					cardId = cardIds[i];
				}
			string comment = cardCatchCopy[i];
				GameObject go = this.GetInstantiate(this.GachaPicUpPrefab);
				go.name = i.ToString();
				go.transform.parent = parent;
				go.transform.localPosition = new Vector3 (320 * i, 0, 0);
				go.transform.localScale = new Vector3 (1f, 1f, 1f);
				go.SetActive (true);
				gvisual = go.GetComponent<C.Gacha.Object.GachaVisual2>();
				gvisual.Init(cardId, abInfo, comment);
				yield return StartCoroutine(gvisual.UpdateImage());
				gvisual.UpdateView();
				yield return null;
			}
		}

		/// <summary>
		/// Applies the same verticalId clamp as InitGachaVisual before loading the rank title.
		/// Gachas without rank-up, or without rank keys, hide the title.
		/// </summary>
		private IEnumerator InitializeRankTitle() {
			GachaStructure gacha = this.selectGachaStructure;
			if (gacha.IsRankUpGacha () && this.selectedGachaRankKeys.Count > 0) {
				if (this.verticalId < 0) {
					verticalId = 0;
				} else if (this.verticalId >= this.selectedGachaRankKeys.Count) {
					verticalId = this.selectedGachaRankKeys.Count - 1;
				}
				string rankKey = this.selectedGachaRankKeys [verticalId].Value;

				yield return StartCoroutine (LoadRankTitle (RankTitle, this.selectGachaStructure.GetRankupRankVisualAssetBundleInfos (rankKey)));
			} else {
				RankTitle.SetActive (false);
			}
		}

		/// <summary>
		/// A missing bundle info or a null texture hides the title. Otherwise the texture is shown
		/// with a top-left pivot and scaled to half its pixel size, so a 200 by 100 texture gives a
		/// scale of 100 by 50.
		/// </summary>
		private IEnumerator LoadRankTitle(GameObject target, AssetBundleInfoStructure abInfo) {
			if (abInfo != null) {
				AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
				abRequest.SetCallback (delegate(Texture2D texture) {
					if (texture == null) {
						RankTitle.SetActive(false);
						return;
					}
					RankTitle.SetActive(true);
					UITexture utex = target.GetComponent<UITexture>();
					if (utex == null) {
						utex = target.AddComponent<UITexture>();
					}
					utex.pivot = UIWidget.Pivot.TopLeft;
					SetUITexture(target, texture);
					int width = texture.width;
					int height = texture.height;
					target.transform.localScale = new Vector3(width * 0.5f, height * 0.5f, 1f);
				});
				yield return StartCoroutine(abRequest.Load(null, false, true));
			} else {
				RankTitle.SetActive(false);
			}
		}

		/// <summary>
		/// Shows the description of the rank at verticalId for rank-up gachas, otherwise the
		/// current description. It reads selectedGachaRankKeys[verticalId] directly, so that entry
		/// must exist.
		/// </summary>
		private void InitializeRankGachaDesc() {
			GachaStructure gacha = this.selectGachaStructure;
			GameObject target = this.GachaConfirmArea.transform.FindChild ("Popup/Data").gameObject;
			UILabel label = this.PicUpArea.transform.FindChild ("banner/text").GetComponent<UILabel>();
			string desc = gacha.GetCurrentDescStr ();
			if( gacha.IsRankUpGacha() ) {
				string rankKey = this.selectedGachaRankKeys[verticalId].Value;
				desc = gacha.GetRankupGachaDescStr(rankKey);
			}
			label.text = desc;
		}

		/// <summary>
		/// The stone buy button inside the gacha confirm popup is bound only when coins can be
		/// bought, and hidden otherwise.
		/// </summary>
		public void SetupGachaConfirmButtonEvent ()
		{
			GameObject cancelGO = GachaConfirmArea.transform.FindChild ("Popup/Buttons/Cancel").gameObject;
			GameObject okGO = GachaConfirmArea.transform.FindChild ("Popup/Buttons/Request").gameObject;
			GameObject stoneBuyGO = GachaConfirmArea.transform.FindChild ("Popup/StoneBuyBtn").gameObject;
			this.SetButtonEvent (cancelGO, "OnClick", this.gameObject, "ClickGachaConfClose", true);
			this.SetButtonEvent (okGO, "OnClick", this.gameObject, "startDoGacha", true);
			if (User.St.CanPurchaseCoin ()) {
				this.SetButtonEvent (stoneBuyGO, "OnClick", this.gameObject, "gotoShop", true);
			} else {
				stoneBuyGO.SetActive (false);
			}
		}
		/// <summary>
		/// Binds the buttons of the shortage popup that ClickStoneGet opens. The shop button
		/// follows the same coin purchase rule.
		/// </summary>
		private void SetupShopBuyConfirm() {
			GameObject goStoneBuyGO = this.ShopBuyConfirm.transform.FindChild ("Popup/Buttons/StoneBuyBtn").gameObject;
			GameObject goInfoGO = this.ShopBuyConfirm.transform.FindChild ("Popup/Buttons/GoInfo").gameObject;
			GameObject goQuestGO = this.ShopBuyConfirm.transform.FindChild ("Popup/Buttons/GoQuest").gameObject;
			if( User.St.CanPurchaseCoin() ){
				this.SetButtonEvent (goStoneBuyGO, "OnClick", this.gameObject, "gotoShop", true);
			}else{
				goStoneBuyGO.SetActive(false);
			}
			this.SetButtonEvent (goInfoGO, "OnClick", this.gameObject, "gotoInfo", true);
			this.SetButtonEvent (goQuestGO, "OnClick", this.gameObject, "gotoQuest", true);
		}
		/// <summary>
		/// Pages back only when the pager reports a previous page.
		/// </summary>
		public void leftArrowButton ()
		{
			if (!this.listPager.HaveBackPage)
				return;
			StartCoroutine (this.listPager.UpdatePage (this.listPager.page - 1));
		}

		public void rightArrowButton ()
		{
			if (!this.listPager.HaveNextPage)
				return;
			StartCoroutine (this.listPager.UpdatePage (this.listPager.page + 1));
		}

		/// <summary>
		/// Picks the mode of a multi pull from the remaining single pulls. With 2 to 9 left it is a
		/// partial multi pull of that many, and any other count asks for the full multi pull.
		/// </summary>
		private void popupNewRenGachaConfirm (GameObject go)
		{
			GachaStructure selectGachaStructure_ = this.selectGachaStructure;
			if (selectGachaStructure_ == null) {
				return;
			}
			int allDoCount = selectGachaStructure_.GetGachaType().GetRestDoCount(User.St);
			if (allDoCount >= 2 && allDoCount <= 9) {
				this.isHalvesRenGacha = true;
				this.is10RenGacha = false;
			} else {
				this.is10RenGacha = true;
				this.isHalvesRenGacha = false;
			}
			this.showPopup (go);
		}
		private void popupNewGachaConfirm (GameObject go)
		{
			this.is10RenGacha = false;
			this.isHalvesRenGacha = false;
			this.showPopup (go);
		}
		/// <summary>
		/// For gacha point gachas the card count check runs first and can stop the popup. The
		/// confirm text then depends on the mode: a full pull uses MaxGachaCount, and a partial
		/// pull multiplies the price by the remaining count. With price 5 and 4 remaining, a
		/// partial pull shows 20 for 4 pulls and a DoNum of 1.
		/// </summary>
		void showPopup(GameObject go) {
			//validate
			GachaStructure _gacha = this.selectGachaStructure;
			if (_gacha != null) {
				if (_gacha.GetGachaType () is GachaTypeGachaPt) {
					if (!validateUcardCount (this.User)) {
						return;
					}
				}
			}
			int restDoCount;
			int usePrice;
			string gachaDoNum = string.Empty;
			string baseText = _gacha.GetGachaType().GetText();

			GachaType gachaType = _gacha.GetGachaType();
			if (is10RenGacha) {
				gachaType = _gacha.Get10RenGachaType();
			}
			restDoCount = gachaType.GetRestDoCount (this.User.St);
			usePrice = gachaType.GetPullValue ();
			// With no pulls remaining the popup does not open, except in partial mode, which was
			// chosen from the single type's count.
			if (restDoCount <= 0 && !isHalvesRenGacha) {
				//ガチャ想定以上の回数に到達した場合
				return;
			}
			if (isHalvesRenGacha) {
				gachaDoNum = "1";
			} else {
				gachaDoNum = gachaType.GetRestDoCountPlus (restDoCount);
			}
			GameObject gachaInfo = this.GachaConfirmArea.transform.FindChild ("Popup/Data").gameObject;
			GameObject title = gachaInfo.transform.FindChild("Title").gameObject;
			this.UpdateText (title, _gacha.Name);
			GameObject doGameObject = gachaInfo.transform.FindChild ("DoNum").gameObject;
			this.UpdateText (doGameObject, gachaDoNum);
			GameObject tex = gachaInfo.transform.FindChild ("Desc").gameObject;
			string confGachaNumText = _gacha.GetCurrentDescStr();
			if (is10RenGacha) {
				confGachaNumText = string.Format("[deb887]{0}{1}[ffffff]で{2}回連続悪魔召喚!!\nガチャを1回引きますか？", usePrice, baseText, _gacha.MaxGachaCount.ToString());
			} else if (isHalvesRenGacha) {
				string restDoCountPlus = restDoCount.ToString ();
				usePrice = int.Parse(restDoCountPlus) * usePrice;
				confGachaNumText = string.Format("[deb887]{0}{1}[ffffff]で{2}回連続悪魔召喚!!\nガチャを1回引きますか？", usePrice, baseText, restDoCountPlus);
			}
			this.UpdateText (tex, confGachaNumText);
			this.ClickGachaConf();
		}
		/// <summary>
		/// Disables the request button's messages before sending so a second tap cannot start
		/// another request. doGacha enables them again if the request fails.
		/// </summary>
		public void startDoGacha() {
			if (!checkDo ()) {
				return;
			}
			UIButtonMessage[] uibm = this.GachaConfirmArea.transform.FindChild ("Popup/Buttons/Request").GetComponents<UIButtonMessage> ();
			for (int i = 0; i<uibm.Length; i++) {
				uibm [i].enabled = false;
			}
			StartCoroutine (this.doGacha());
		}
		/// <summary>
		/// Checks the remaining count for the chosen mode, with partial mode using the single type,
		/// and then that no loading is in progress. Each failure shows a message and blocks the
		/// pull.
		/// </summary>
		private bool checkDo ()
		{
			GachaStructure _gacha = this.selectGachaStructure;
			if( _gacha == null ){
				return false;
			}
			int allDoCount;
			if (this.is10RenGacha) {
				allDoCount = _gacha.Get10RenGachaType().GetRestDoCount(User.St);
			} else {
				allDoCount = _gacha.GetGachaType().GetRestDoCount (this.User.St);
			}
			if( allDoCount <= 0 ){
				PopupArea.Instance.Show(_gacha.GetGachaType().GetText() + "が足りません。");
				return false;
			}
			if( OnLoadAb() ){
				PopupArea.Instance.Show("ただいまデータを受信中です。\nしばらくお待ちください。");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns the overload's enumerator directly, so the caller runs the request for the gacha
		/// selected at call time.
		/// </summary>
		public IEnumerator doGacha ()
		{
			GachaStructure _gacha = this.selectGachaStructure;
			return doGacha(_gacha);
		}
		/// <summary>
		/// The pull count sent is 10 for a full multi pull, the remaining single count for a
		/// partial one, and 1 otherwise. On success the log is saved, events are tracked and the
		/// scene changes to GachaDo.
		/// </summary>
		public IEnumerator doGacha (GachaStructure gacha)
		{
			if (gacha != null) {
				// request送信
				if (is10RenGacha) {
					doGachaModel.St.GachaCount = 10;
				} else if (isHalvesRenGacha){
					doGachaModel.St.GachaCount = gacha.GetGachaType().GetRestDoCount(User.St);
				} else {
					doGachaModel.St.GachaCount = 1;
				}
				doGachaModel.St.GachaKey = gacha.Id;
				doGachaModel.St.GachaType = gacha.GachaType;

				yield return StartCoroutine (doGachaModel.Process (delegate(bool result) {
					if (result == true) {
						SaveGachaLog (this.doGachaModel.St);
						this.saveGachaEventFiveRocks (this.doGachaModel.St);
						StartCoroutine (ChangeScene ("GachaDo", "default"));
					} else {
						UIButtonMessage[] uibm = this.GachaConfirmArea.transform.FindChild ("Popup/Buttons/Request").GetComponents<UIButtonMessage> ();
						for (int i = 0; i < uibm.Length; i++) {
							uibm [i].enabled = true;
						}
					}
				}));
				

			}
			yield return null;
		}
		/// <summary>
		/// Records the pull under the gacha type's text. When that text equals the coin name, a
		/// second stone use event records the single pull value.
		/// </summary>
		private void saveGachaEventFiveRocks (GachaLogStructure gachaLog)
		{
			GachaStructure gacha = GachaStructure.Get (gachaLog.GachaKey);
			if( gacha == null ){
				return;
			}
			GachaType gachaType = gacha.GetGachaType();
			FiveRocksUnity.FiveRocks.TrackEvent ("ガチャ", "ガチャったLOG", gachaType.GetText(), gacha.Key() + "-" + gacha.Name, gachaLog.GachaCount);
			if (gachaType.GetText() == ConstantsStructure.Get().COIN_NAME) {
				FiveRocksUnity.FiveRocks.TrackEvent ("基本機能", "石使用", "ガチャ", gacha.Name, gachaType.GetPullValue());
			}
		}
		private void ClickGachaConf(){
			this.OpenConfirm (this.GachaConfirmArea);
		}
		private void ClickStoneGet() {
			this.OpenConfirm (this.ShopBuyConfirm);
		}

		/// <summary>
		/// Leaving the confirm popup clears the partial mode flag so a later single pull is not
		/// treated as partial.
		/// </summary>
		private void ClickGachaConfClose(){
			this.isHalvesRenGacha = false;
			this.CloseConfirm(this.GachaConfirmArea);
		}
		private void ClickStoneGetClose() {
			this.CloseConfirm (this.ShopBuyConfirm);
		}
		/// <summary>
		/// The popup is activated when it opens. CloseConfirm leaves it active until the close
		/// tween calls hideuyConfirm.
		/// </summary>
		private void OpenConfirm(GameObject go){
			this.tweenBuyConfirm (go, true);
			go.SetActive (true);
		}

		private void CloseConfirm(GameObject go){
			this.tweenBuyConfirm (go, false);
		}

		/// <summary>
		/// On open the popup slides in from x 320 to 0 and the background fades from 0 to 0.8
		/// alpha. Closing reverses both and sets hideuyConfirm as the finish callback. The back
		/// button's collider is enabled only while open. New tweens last 0.2 seconds.
		/// </summary>
		private void tweenBuyConfirm(GameObject go, bool open) {
			if( go.transform.FindChild("Bg/BtnBack") ) {
				GameObject backGO = go.transform.FindChild("Bg/BtnBack").gameObject;
				backGO.GetComponent<BoxCollider>().enabled = open;
			}
			GameObject pop = go.transform.FindChild("Popup").gameObject;
			TweenPosition tweenPop = pop.GetComponent<TweenPosition>();
			if (tweenPop != null) {
				tweenPop.enabled = false;
				if (open) {
					tweenPop.to = new Vector3(0, 0, 0);
					tweenPop.from = new Vector3(320, 0, 0);
					tweenPop.callWhenFinished = string.Empty;
					tweenPop.eventReceiver = null;
				} else {
					tweenPop.to = new Vector3(320, 0, 0);
					tweenPop.from = new Vector3(0, 0, 0);
					tweenPop.callWhenFinished = "hideuyConfirm";
					tweenPop.eventReceiver = this.gameObject;
				}
				tweenPop.Reset ();
				tweenPop.enabled = true;
				
			} else {
				if (open) {
					tweenPop = TweenPosition.Begin (pop, 0.2f, new Vector3(0, 0, 0));
					tweenPop.from = new Vector3(320, 0, 0);
					tweenPop.callWhenFinished = string.Empty;
					tweenPop.eventReceiver = null;
				} else {
					tweenPop = TweenPosition.Begin (pop, 0.2f, new Vector3(320, 0, 0));
					tweenPop.from = new Vector3(0, 0, 0);
					tweenPop.callWhenFinished = "hideuyConfirm";
					tweenPop.eventReceiver = this.gameObject;
				}

			}
			GameObject bg = go.transform.FindChild("Bg").gameObject;
			TweenAlpha tweenAlpha = bg.GetComponent<TweenAlpha>();
			if (tweenAlpha) {
				tweenAlpha.enabled = false;
				if (open) {
					tweenAlpha.from = 0f;
					tweenAlpha.to = 0.8f;
				} else {
					tweenAlpha.from = 0.8f;
					tweenAlpha.to = 0f;
				}
				tweenAlpha.Reset ();
				tweenAlpha.enabled = true;
			} else {
				if (open) {
					tweenAlpha = TweenAlpha.Begin (bg, 0.2f, 0.8f);
					tweenAlpha.from = 0f;
				} else {
					tweenAlpha = TweenAlpha.Begin (bg, 0.2f, 0f);
					tweenAlpha.from = 0.8f;
				}
				
			}
			
		}
		/// <summary>
		/// Hides both popups whichever one closed. Only one of them is shown at a time.
		/// </summary>
		private void hideuyConfirm () {
			this.GachaConfirmArea.SetActive (false);
			this.ShopBuyConfirm.SetActive (false);
		}
		//UI
		private void gotoCubePage() {
			Models.GachaStructure gacha = this.selectGachaStructure;
			// The scene change coroutine runs on the global singleton rather than on this
			// component.
			Singleton<Utility.G>.Instance.StartCoroutine( ChangeScene ("UitemCubeCompoundList", "default") );
		}
		//ガチャ説明からお買い物画面
		private void gotoShop() {
			if (!User.St.CanPurchaseCoin ())
				return;
			Models.GachaStructure gacha = this.selectGachaStructure;
			Singleton<Utility.G>.Instance.StartCoroutine( ChangeScene ("ShopBuy", "default") );
		}
		private void gotoInfo() {
			Overlayer.Instance.ShowWebView ("InfoNotice");
		}
		private void gotoQuest() {
			Singleton<Utility.G>.Instance.StartCoroutine( ChangeScene ("QuestIndex", "default") );
		}
		/// <summary>
		/// Opens the rate web view with the selected gacha id as gacha_key.
		/// </summary>
		private void gotoGachaRatePage() {
			Dictionary<string, string> param = new Dictionary<string, string> {
					{"gacha_key", selectGachaStructure.Id}
			};
			Overlayer.Instance.ShowWebView ("GachaRate", param);
		}

		/// <summary>
		/// Adds two message components to the same object, one for press and one for release, which
		/// drive TouchStart and TouchRemove.
		/// </summary>
		private void addBtnMsgTouch (GameObject go1)
		{
			UIButtonMessage pressMessage = go1.AddComponent<UIButtonMessage> ();
			pressMessage.target = this.gameObject;
			pressMessage.functionName = "TouchStart";
			pressMessage.trigger = UIButtonMessage.Trigger.OnPress;
			UIButtonMessage releaseMessage = go1.AddComponent<UIButtonMessage> ();
			releaseMessage.target = this.gameObject;
			releaseMessage.functionName = "TouchRemove";
			releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;
		}

		public void TouchStart ()
		{
			Vector3 mousePos = Input.mousePosition;
			this.touchPosition = Camera.main.ScreenToWorldPoint (mousePos);
		}

		/// <summary>
		/// Horizontal swipes are checked before vertical ones, each needing more than 0.2 world
		/// units. Pressing at x 1.0 and releasing at 0.7 calls MoveListLeft. An upward swipe calls
		/// MoveListDown and a downward swipe calls MoveListUp.
		/// </summary>
		public void TouchRemove ()
		{
			Vector3 mousePos = Input.mousePosition;
			this.touchRemovePosition = Camera.main.ScreenToWorldPoint (mousePos);
			if (this.touchPosition.x - CONFIRM_SLIDE_MOVING_START > this.touchRemovePosition.x) {
				this.MoveListLeft ();
			} else if (this.touchPosition.x + CONFIRM_SLIDE_MOVING_START < this.touchRemovePosition.x) {
				this.MoveListRight ();
			}else if(this.touchRemovePosition.y - this.touchPosition.y>CONFIRM_SLIDE_MOVING_START){
				this.MoveListDown();
			}else if(this.touchRemovePosition.y - this.touchPosition.y<-CONFIRM_SLIDE_MOVING_START){
				this.MoveListUp();
			}
		}
		
		/// <summary>
		/// Slides the centred visual out to -320 and the next one in from 320, wrapping past the
		/// last back to 0. With 3 visuals, CenterId 2 becomes 0. The incoming tween hides the other
		/// visuals when it ends, and the auto-advance timer restarts.
		/// </summary>
		public void MoveListLeft ()
		{
			Transform parent = this.PicUpArea.transform.FindChild ("PicUp");
			if (parent.childCount > 1) {
				SoundManager.Instance.PlaySE ("SE012");
				if (this.CenterId >= this.PicUpArea.transform.FindChild ("PicUp").childCount) {
				} else {
					this.setTweenPosition (parent.GetChild (this.CenterId).gameObject, new Vector3 (0, 0, 0), new Vector3 (-320, 0, 0), 0.2f, false);
				}
				if (this.CenterId + 1 < this.PicUpArea.transform.FindChild ("PicUp").childCount) {
					this.CenterId++;
				} else {
					this.CenterId = 0;
				}
				if (this.CenterId >= this.PicUpArea.transform.FindChild ("PicUp").childCount) {
				} else {
					this.setTweenPosition (parent.GetChild (this.CenterId).gameObject, new Vector3 (320, 0, 0), new Vector3 (0, 0, 0), 0.2f, true);
				}
				this.AutoChange ();
			}
		}
		
		/// <summary>
		/// Mirror of MoveListLeft. The centred visual leaves to +320 and the previous one enters
		/// from -320, wrapping 0 to the last index.
		/// </summary>
		public void MoveListRight ()
		{
			Transform parent = this.PicUpArea.transform.FindChild ("PicUp");
			if (parent.childCount > 1) {
				SoundManager.Instance.PlaySE ("SE012");
				if (this.CenterId >= this.PicUpArea.transform.FindChild ("PicUp").childCount) {
				} else {
					this.setTweenPosition (parent.GetChild (this.CenterId).gameObject, new Vector3 (0, 0, 0), new Vector3 (320, 0, 0), 0.2f, false);
				}
				if (this.CenterId - 1 >= 0) {
					this.CenterId--;
				} else {
					this.CenterId = this.PicUpArea.transform.FindChild ("PicUp").childCount - 1;
				}
				if (this.CenterId >= this.PicUpArea.transform.FindChild ("PicUp").childCount) {
				} else {
					this.setTweenPosition (parent.GetChild (this.CenterId).gameObject, new Vector3 (-320, 0, 0), new Vector3 (0, 0, 0), 0.2f, true);
				}
				this.AutoChange ();
			}
		}

		/// <summary>
		/// Keeps only ranks whose order is at least the user's current rank order, sorted
		/// ascending, so entry 0 is the current rank. With orders 1, 2 and 3 and current order 2,
		/// the result is [(2,k2),(3,k3)]. Each order value must be a boxed int for the cast.
		/// </summary>
		private List<KeyValuePair<int, string>> GetUpperRankGachaKeys () {
			List<KeyValuePair<int, string>> selectedGachaRankKeys = new List<KeyValuePair<int, string>> ();
			if (!this.selectGachaStructure.IsRankUpGacha ()) {
				return selectedGachaRankKeys;
			}
			int currentRankOrder = this.selectGachaStructure.GetCurrentRankOrder ();
			foreach (KeyValuePair<string, Dictionary<string, object>> pair in this.selectGachaStructure.RankupStatus) {
				int rankOrder = (int)pair.Value ["order"];
				if (rankOrder < currentRankOrder) {
					continue;
				}
				selectedGachaRankKeys.Add (new KeyValuePair<int, string>(rankOrder, pair.Key));
			}
			selectedGachaRankKeys.Sort ((KeyValuePair<int, string> a, KeyValuePair<int, string> b) => {
				return a.Key - b.Key;
			});
			return selectedGachaRankKeys;
		}

		/// <summary>
		/// Runs checkPlayValue so the labels stay current, then greys out and disables both
		/// buttons. In the 2 to 9 partial case it also hides numImage1 again.
		/// </summary>
		private void DisableGachaButton(GameObject go, int currentPt, int usePt, bool selectOK) {
			checkPlayValue (go, currentPt, usePt, selectOK);
			GameObject btnGacha = go.transform.FindChild ("BtnGacha").gameObject;
			GameObject btnRenGacha = go.transform.FindChild ("BtnRenGacha").gameObject;
			changeColor (btnGacha, false);
			changeColor (btnRenGacha, false);
			btnGacha.GetComponent<BoxCollider> ().enabled = false;
			btnRenGacha.GetComponent<BoxCollider> ().enabled = false;
			int allDoCount = selectGachaStructure.GetGachaType().GetRestDoCount(User.St);
			if (allDoCount >= 2 && allDoCount <= 9) {
				btnRenGacha.transform.FindChild ("numImage1").GetComponent<UISprite>().alpha = 0;
			}
		}

		public void MoveListUp() {
			StartCoroutine (SlideDownVerticalGachaVisual ());

		}

		/// <summary>
		/// Moves to the next higher rank. The centred visual slides down 30 units and fades out.
		/// Leaving the current rank (verticalId 0) disables the pull buttons, which only stay
		/// active while the current rank is shown. After 0.3 seconds it advances verticalId and
		/// reloads the description, title and visuals.
		/// </summary>
		private IEnumerator SlideDownVerticalGachaVisual() {
			GachaStructure gacha = this.selectGachaStructure;
			if (!gacha.IsRankUpGacha ()) {
				yield break;
			}
			if (OnLoadAb ()) {
				yield break;
			}
			if (this.onChangeGachaSlot) {
				yield break;
			}
			int rankCount = this.selectedGachaRankKeys.Count;
			if (this.verticalId + 1 >= rankCount) {
				yield break;
			}
			if (ChangingRankVisual) {
				yield break;
			}
			ChangingRankVisual = true;
			this.changeGuard.GetComponent<BoxCollider> ().enabled = true;
			AutoChange ();
			Transform parent = this.PicUpArea.transform.FindChild ("PicUp");
			Transform child = parent.GetChild (CenterId);
			Transform effect = child.FindChild ("CardStatus/GachaUnitEffect");
			Transform etc = child.FindChild ("CardStatus/etc");
			this.setTweenPosition (child.gameObject, new Vector3 (0, 0, 0), new Vector3 (0, -30, 0), 0.2f, false);
			TweenAlpha ta = TweenAlpha.Begin (child.gameObject, 0.2f, 0f);
			ta = TweenAlpha.Begin (etc.gameObject, 0.2f, 0f);
			effect.gameObject.SetActive(false);
			if( this.verticalId == 0) {
				if( gacha.Coin > 0 ){
					DisableGachaButton (CoinGachaBtn, User.St.Coin, gacha.Coin, true);
				} else if (gacha.SummonCube > 0) {
					DisableGachaButton(CubeGachaBtn, User.St.SummonCube, gacha.SummonCube, true);
				}else{
					DisableGachaButton(FreeGachaBtn, User.St.GachaPt, gacha.GachaPt, true);
				}
			}
			yield return new WaitForSeconds(0.3f);
			verticalId ++;
			InitializeRankGachaDesc ();
			yield return StartCoroutine (InitializeRankTitle ());
			yield return StartCoroutine (InitGachaVisual ());
			this.changeGuard.GetComponent<BoxCollider> ().enabled = false;
			ChangingRankVisual = false;
		}

		public void MoveListDown() {
			StartCoroutine (SlideUpVerticalGachaVisual ());
		}

		/// <summary>
		/// Moves back one rank with the same guards and fade as the upward slide. When it arrives
		/// at the current rank, checkPlayValue restores the pull buttons for the gacha's cost type.
		/// </summary>
		private IEnumerator SlideUpVerticalGachaVisual() {
			GachaStructure gacha = this.selectGachaStructure;
			if (!gacha.IsRankUpGacha ()) {
				yield break;
			}
			if (OnLoadAb ()) {
				yield break;
			}
			if (this.onChangeGachaSlot) {
				yield break;
			}
			if (this.verticalId - 1 < 0) {
				yield break;
			}
			if (ChangingRankVisual) {
				yield break;
			}
			ChangingRankVisual = true;
			this.changeGuard.GetComponent<BoxCollider> ().enabled = true;
			AutoChange ();
			Transform parent = this.PicUpArea.transform.FindChild ("PicUp");
			Transform child = parent.GetChild (CenterId);
			Transform effect = child.FindChild ("CardStatus/GachaUnitEffect");
			Transform etc = child.FindChild ("CardStatus/etc");
			this.setTweenPosition (child.gameObject, new Vector3 (0, 0, 0), new Vector3 (0, 30, 0), 0.2f, false);
			TweenAlpha ta = TweenAlpha.Begin (child.gameObject, 0.2f, 0f);
			ta = TweenAlpha.Begin (etc.gameObject, 0.2f, 0f);
			effect.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.3f);
			verticalId --;
			InitializeRankGachaDesc ();
			yield return StartCoroutine (InitializeRankTitle ());
			yield return StartCoroutine (InitGachaVisual ());
			this.changeGuard.GetComponent<BoxCollider> ().enabled = false;
			if( this.verticalId == 0) {
				if( gacha.Coin > 0 ){
					checkPlayValue (CoinGachaBtn, User.St.Coin, gacha.Coin, true);
				} else if (gacha.SummonCube > 0) {
					checkPlayValue(CubeGachaBtn, User.St.SummonCube, gacha.SummonCube, true);
				}else{
					checkPlayValue(FreeGachaBtn, User.St.GachaPt, gacha.GachaPt, true);
				}
			}
			ChangingRankVisual = false;
		}

		/// <summary>
		/// Reactivates the object so a hidden carousel entry can slide back in. An existing tween
		/// is retargeted and keeps its own duration, and _duration applies only when a new tween is
		/// created. When hide is true, HidePicUpWin runs after the tween ends.
		/// </summary>
		private void setTweenPosition (GameObject go, Vector3 _from, Vector3 _to, float _duration, bool hide)
		{
			if( !go.activeSelf ){
				go.SetActive(true);
			}
			TweenPosition tween = go.GetComponent<TweenPosition> ();
			if (tween) {
				tween.enabled = false;
				if (hide) {
					tween.callWhenFinished = "HidePicUpWin";
					tween.eventReceiver = gameObject;
				} else {
					tween.callWhenFinished = string.Empty;
					tween.eventReceiver = null;
				}
				tween.Reset ();
				tween.from = _from;
				tween.to = _to;
				tween.enabled = true;
			} else {
				tween = TweenPosition.Begin (go, _duration, _to);
				tween.from = _from;
				if (hide) {
					tween.callWhenFinished = "HidePicUpWin";
					tween.eventReceiver = gameObject;
				} else {
					tween.callWhenFinished = string.Empty;
					tween.eventReceiver = null;
				}
			}
			
		}

		/// <summary>
		/// Restarts the gauge from x scale 262 down to 0, over 20 seconds when the tween is first
		/// created. When it finishes, RsetAutoChange steps the carousel, and that step calls
		/// AutoChange again. The cycle repeats, and any manual move resets the countdown.
		/// </summary>
		private void AutoChange ()
		{
			TweenScale tween = Gauge.GetComponent<TweenScale> ();
			Vector3 temp = Gauge.transform.localScale;
			temp.x = 262f;
			Vector3 endScale = temp;
			endScale.x = 0;
			if (tween) {
				tween.enabled = false;
				tween.Reset();
				tween.from = temp;
				tween.to = endScale;
				tween.callWhenFinished = "RsetAutoChange";
				tween.eventReceiver = gameObject;
				tween.enabled = true;
			} else {
				tween = TweenScale.Begin (Gauge, 20f, endScale);
				tween.from = temp;
				tween.callWhenFinished = "RsetAutoChange";
				tween.eventReceiver = gameObject;
			}
		}
		private void RsetAutoChange ()
		{
			this.MoveListRight ();
		}

		/// <summary>
		/// Deactivates every carousel child except the centred one once a slide-in ends.
		/// </summary>
		private void HidePicUpWin ()
		{
			Transform pickup = this.PicUpArea.transform.FindChild ("PicUp");
			for (int i = 0; i < pickup.childCount; i++) {
				if (i != this.CenterId) {
					GameObject picupobj = pickup.GetChild (i).gameObject;
					if (!picupobj.activeSelf) {
						continue;
					}
					picupobj.SetActive (false);
				}
			}
		}
	}
}
