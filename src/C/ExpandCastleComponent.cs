/*
 * Drives one facility building on the expand screen: it loads the building texture and the
 * assigned demon's dot sprite from asset bundles, shows a construction signage with remaining time
 * and a progress gauge, and builds a ring menu whose entries depend on the construction state.
 * Init must run first to store the facility data and the scene's ExpandIndexController, and ReInit
 * or UpdateView then renders from that data. Taps on the building or the demon center the view,
 * then finish a construction whose time has run out, open the ring menu, or play the demon's
 * attack motion and voice. Harvesting runs from a gauge popup, through a close event, to a reward
 * animation that triggers the server request. The data, the download flags, expandIndexController
 * and harvestAnimationObject are shared by all these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using Models;
using Utility;
using Utility.Server;
using C.Expand.Object;

namespace C
{
    public class ExpandCastleComponent : drataLorBehaviour
    {
        /// <summary>
        /// Bit set that records which of the two asset loads have finished. A bit is also set when
        /// there is nothing to load or the load returns null, so a set bit means finished, not
        /// succeeded.
        /// </summary>
        [Flags]
        private enum Flags
        {
            None = 0,
            DemonSpriteDownloaded = 1,
            BuildingTextureDownloaded = 2,
        }
        /// <summary>
        /// Seconds between ShakeRixine steps in UpdateRixine; at 0.08 the offset flips about 12.5
        /// times a second.
        /// </summary>
        private const float updateRixineInterval = 0.08f;

        /// <summary>
        /// Set by SetData and read by almost every method here, so Init or ReInit must run before
        /// any tap, render or signage update.
        /// </summary>
        private UserFacilityStructure data;
        /// <summary>
        /// Cached from the data in SetData; null means no demon is assigned, and RenderDotImage
        /// then only marks its flag.
        /// </summary>
        private CardStructure assignedCard;
        public GameObject assignedDemonSprite;
        public GameObject buildingTexture;          // 建物本体のテクスチャ
        public GameObject namePlate;
        public GameObject nameText;

        public GameObject goRingMenu;

        public GameObject Signage;
        public GameObject SignageRemainTimeGauge;
        public GameObject SignageRemainTimeText;
        /// <summary>
        /// Non-null while a harvest animation clone exists; DoHarvest refuses to start another
        /// until FinishHarvest clears it.
        /// </summary>
        private GameObject harvestAnimationObject;

        public GameObject MiniRixine;

        public GameObject ConstructionCompleteEffectPrefab;

        /// <summary>
        /// True while the one-shot attack animation plays; OnUpdate turns it back off once the
        /// animation stops.
        /// </summary>
        private bool playingMotion = false;
        /// <summary>
        /// Name of the last voice clip that loaded and played, which StopVoice needs; stays null
        /// until a clip arrives.
        /// </summary>
        private string voiceAudioName = null;

        /// <summary>
        /// ドット絵の読み込みが完了したかどうか
        /// </summary>
        bool dotLoadEnd = false;
        /// <summary>
        /// Gem cost taken from the data when SetData runs; the harvest popup text and the gem check
        /// before harvesting both read this cached value, so it only changes on the next SetData.
        /// </summary>
        private int needGemNum = 0;

        /// <summary>
        /// Fetched in SetupRingMenu, which runs only outside visitor mode; the ring handlers and
        /// the owner tap path rely on it being set.
        /// </summary>
        private RingMenuController Ring = null;
        private GameObject facilityDescriptionPopup = null;
        private GameObject facilityLevelupPopup = null;

        /// <summary>
        /// Its parent is where the construction complete effect is attached, so it must be non-null
        /// before that effect plays.
        /// </summary>
        private GameObject sceneController;
        private ExpandIndexController expandIndexController;

        private Flags flags;

        // 頻繁な更新を避けるための時間
        private float elapsedTimeSinceLastRixineUpdate = 0;

        /// <summary>
        /// Swaps every child sprite of MiniRixine between the two guide sprites; any name other
        /// than "guide01" becomes "guide01".
        /// </summary>
        void SwitchRixine()
        {
            Transform rixineParent = MiniRixine.transform;
            int count = rixineParent.childCount;
            for (int i = 0; i < count; i++)
            {
                Transform child = rixineParent.GetChild(i);
                GameObject rixine = child.gameObject;
                UISprite sprite = rixine.GetComponent<UISprite>();
                if (sprite.spriteName == "guide01")
                    sprite.spriteName = "guide02";
                else
                {
                    sprite.spriteName = "guide01";
                }
            }
        }

        /// <summary>
        /// Bobs MiniRixine vertically: a y above 0 goes to 0, and a y of 0 or below goes to 2.5, so
        /// repeated calls alternate 0, 2.5, 0. x is reset to 0 each time and z is kept.
        /// </summary>
        void ShakeRixine()
        {
            Transform rixineParent = MiniRixine.transform;
            Vector3 rixinePos = rixineParent.localPosition;

            float xpos;
            float ypos;

            float currentX = rixinePos.x;
            float currentY = rixinePos.y;

            xpos = 0;
            if (currentY > 0)
            {
                ypos = 0;
            }
            else
            {
                ypos = 2.5f;
            }

            rixineParent.localPosition = new Vector3(xpos, ypos, rixinePos.z);
        }

        public string GetFacilityId()
        {
            return this.data.FacilityId;
        }

        /// <summary>
        /// 建物の高さを返す
        /// </summary>
        /// <returns></returns>
        public float GetHeight()
        {
            // No current construction gives a height of 0.
            ConstructionStructure construction = data.GetCurrentConstruction();
            if (construction == null)
            {
                return 0;
            }
            return construction.Height;
        }

        /// <summary>
        /// 画像ダウンロード完了しているかを返す
        /// </summary>
        /// <returns></returns>
        public bool DownloadCompleted()
        {
            // Masks both bits and compares against the combined mask, so the result is true only
            // when both loads have finished, in either order.
            return (this.flags & (Flags.DemonSpriteDownloaded | Flags.BuildingTextureDownloaded)) == (Flags.DemonSpriteDownloaded | Flags.BuildingTextureDownloaded);
        }

        /// <summary>
        /// ドラッグパネルのcontensに設定する
        /// </summary>
        /// <param name="targetDraggablePanel"></param>
        public void AddDragPanelContents(UIDraggablePanel targetDraggablePanel)
        {
            UIDragPanelContents dragContents = buildingTexture.AddComponent<UIDragPanelContents>();
            dragContents.draggablePanel = targetDraggablePanel;
        }

        /// <summary>
        /// Refreshes the signage immediately, then every 30 seconds while _UpdateSignage returns
        /// true. The loop ends once the data no longer reports construction and no time remains.
        /// Each DisplaySignage call on a building under construction starts another of these
        /// coroutines.
        /// </summary>
        IEnumerator ProgressSignage()
        {
            while (this._UpdateSignage())
            {
                yield return new WaitForSeconds(30f);
            }
            yield return null;
        }

        TimeSpan GetConstructionRemainTime()
        {
            DateTime endDt = data.GetConstructionCompletionTime();
            // Becomes negative once the completion time has passed; it is measured against the
            // local clock from DateTime.Now.
            TimeSpan remainTime = endDt - DateTime.Now;
            return remainTime;
        }

        public bool _UpdateSignage()
        {
            TimeSpan remainTime = GetConstructionRemainTime();
            this.UpdateSignage(remainTime);
            bool isUnderConstruction = this.data.IsUnderConstruction();
            // Keeps the signage coroutine alive while either the data still reports construction
            // or time is still left.
            return isUnderConstruction || remainTime > TimeSpan.Zero;
        }

        /// <summary>
        /// A negative remainTime skips the calculation and shows 0 hours, 0 minutes and a full
        /// gauge of 100.
        /// </summary>
        public void UpdateSignage(TimeSpan remainTime)
        {
            int hour = 0;
            int min = 0;
            int progress = 100;
            if (remainTime >= TimeSpan.Zero)
            {
                // Example: 2h 30m 10s left gives TotalHours 2.50, so hour is 2; TotalMinutes
                // 150.17 minus 120 is 30.17, rounded up to 31 minutes.
                hour = (int)System.Math.Floor(remainTime.TotalHours);
                min = (int)System.Math.Ceiling(remainTime.TotalMinutes - (60 * hour));
                if (min >= 60)
                {
                    // 59分59秒を切り上げたりすると発生しうる
                    int quo = min / 60;
                    // The carry moves whole hours out of min; for example 60 minutes gives quo 1,
                    // so hour gains 1 and min becomes 0.
                    hour += quo;
                    min -= quo * 60;
                }
                TimeSpan totalConstTime = this.data.ExpandDt.GetDateTime() - data.ExpandStartDt.GetDateTime();
                double totalConstSec = totalConstTime.TotalSeconds;
                double remainTotalSec = remainTime.TotalSeconds;
                // Progress is the floored elapsed share of the ExpandStartDt to ExpandDt span.
                // Example: a 4h total (14400 s) with 9010 s left gives (14400 - 9010) * 100 /
                // 14400 = 37.43, so 37.
                progress = (int)System.Math.Floor((totalConstSec - remainTotalSec) * 100 / totalConstSec);
            }
            string timeText = String.Format("あと{0}時間{1}分", hour, min);
            UpdateText(SignageRemainTimeText, timeText);
            // The gauge component is optional; without a UIFillProgressBar only the text is
            // updated.
            UIFillProgressBar progBar = SignageRemainTimeGauge.GetComponent<UIFillProgressBar>();
            if (progBar != null)
            {
                progBar.SetValueCurrent(progress);
            }
        }

        /// <summary>
        /// Besides showing the timer, this toggles Signage.activeSelf, which UpdateRixine reads to
        /// decide whether MiniRixine bobs.
        /// </summary>
        public void DisplaySignage()
        {
            bool signageVosib = this.data.IsUnderConstruction();
            if (signageVosib == false)
            {
                Signage.SetActive(false);
                return;
            }
            this.Signage.SetActive(true);
            StartCoroutine(ProgressSignage());
        }

        /// <summary>
        /// Clears the load and motion state before any rendering, so DownloadCompleted stays false
        /// and demon taps are ignored until the loads finish.
        /// </summary>
        void Awake()
        {
            this.dotLoadEnd = false;
            playingMotion = false;
            this.flags = Flags.None;
        }

        /// <summary>
        /// Needs expandIndexController, which SetSceneController sets during Init.
        /// </summary>
        bool IsVisitorMode()
        {
            return expandIndexController.IsVisitorMode();
        }

        /// <summary>
        /// A null controller leaves expandIndexController unset.
        /// </summary>
        private void SetSceneController(GameObject controller)
        {
            sceneController = controller;
            if (sceneController != null)
            {
                expandIndexController = sceneController.GetComponent<ExpandIndexController>();
            }
        }

        private void SetupRingMenu()
        {
            // Each string pair is a sprite name followed by the name of a handler method in this
            // class, so renaming a handler means updating these strings. The count argument
            // matches the number of pairs: 3 while under construction, 5 while producing (adding
            // immediate harvest), and 4 otherwise.
            Ring = goRingMenu.GetComponent<RingMenuController>();
            if (data.IsUnderConstruction())
            {
                //建設中:建物リングメニュー
                Ring.MenuOptionSetting(
                    buildingTexture,
                    3, false,
                    new string[]   {"ringmenu_07", "ConfirmCompleteConstructionImmediate",
                                    "ringmenu_04", "OnClickFacilityDescription",
                                    "ringmenu_06", "OnClickAbortConstruction"}
                );
            }
            else if (data.IsCurrentConstructionProducing())
            {
                //産出中:キャラリング
                Ring.MenuOptionSetting(
                    buildingTexture,
                    5, true,
                    new string[]   {"ringmenu_01", "OnClickGetProductImmediate",
                                    "ringmenu_02", "OnClickUcardChange",
                                    "ringmenu_03", "OnClickChangeConstruction",
                                    "ringmenu_04", "OnClickFacilityDescription",
                                    "ringmenu_05", "OnClickLevelUpConfirm"}
                );
            }
            else
            {
                //完成：キャラリング
                Ring.MenuOptionSetting(
                    buildingTexture,
                    4, true,
                    new string[]   {"ringmenu_02", "OnClickUcardChange",
                                    "ringmenu_03", "OnClickChangeConstruction",
                                    "ringmenu_04", "OnClickFacilityDescription",
                                    "ringmenu_05", "OnClickLevelUpConfirm"}
                );
            }

            // Creates the menu for this GameObject, which holds the handler methods named above.
            Ring.CreateMenu(this.gameObject);
        }

        /// <summary>
        /// Takes a snapshot of the gem cost and the assigned card; ReInit calls this again when the
        /// data changes.
        /// </summary>
        public void SetData(UserFacilityStructure facilityStructure)
        {
            this.data = facilityStructure;
            this.needGemNum = data.GetRequiredGemAmountToHarvestImmediately();
            this.assignedCard = this.data.GetAssignedCard();
        }

        public void Init(
            UserFacilityStructure facilityStructure,
            GameObject controller,
            GameObject facilityPopup,
            GameObject facilityLevelPopup
        )
        {
            // The data goes first because SetZorder reads the facility id; the controller must be
            // set before any visitor mode check.
            SetData(facilityStructure);
            SetSceneController(controller);
            this.facilityDescriptionPopup = facilityPopup;
            this.facilityLevelupPopup = facilityLevelPopup;
            SetupButtonEvent();

            // リワード初期化
            Transform rewardObj = base.transform.FindChild("Reward");
            // A "Reward" child is optional and is only hidden when present.
            if (rewardObj != null)
            {
                rewardObj.gameObject.SetActive(false);
            }

            SetZorder();
        }

        /// <summary>
        /// Sets the building texture's z from the facility id: "1" gives 0, "2" gives 5 and "3"
        /// gives 10, while any other id leaves z unchanged.
        /// </summary>
        void SetZorder()
        {
            string facilityId = data.FacilityId;
            Transform buildingTr = this.buildingTexture.transform;
            if ("1".Equals(facilityId))
            {
                Vector3 pos = buildingTr.localPosition;
                pos.z = 0;
                buildingTr.localPosition = pos;
            }
            else if ("2".Equals(facilityId))
            {
                Vector3 pos = buildingTr.localPosition;
                pos.z = 5;
                buildingTr.localPosition = pos;
            }
            else if ("3".Equals(facilityId))
            {
                Vector3 pos = buildingTr.localPosition;
                pos.z = 10;
                buildingTr.localPosition = pos;
            }
        }

        /// <summary>
        /// Asks for confirmation only when there is a gem cost; a cost of 0 completes at once. OK
        /// runs OnClickCompleteConstructionImmediate and cancel does nothing.
        /// </summary>
        public void ConfirmCompleteConstructionImmediate()
        {
            Ring.hideMenu();
            int gemNum = data.GetRequiredGemAmountToBuildImmediately();
            if (gemNum > 0)
            {
                PopupArea.Instance.Show2(string.Format(FormatText.EXPAND_BUILD_IMMEDIATELY_NOTICE, gemNum), "OK", OnClickCompleteConstructionImmediate, "キャンセル", null);
            }
            else
            {
                OnClickCompleteConstructionImmediate();
            }
        }

        /// <summary>
        /// 建設をすぐに完了するリクエスト
        /// </summary>
        public void OnClickCompleteConstructionImmediate()
        {
            Logger.Log("Complete Construction Immediate");
            Ring.hideMenu();
            // 未完成でジェムを消費するかを調べる
            TimeSpan remainTime = GetConstructionRemainTime();
            // Whether gems are spent depends on the remaining time at this moment, not on the cost
            // shown in the confirmation popup.
            bool useGem = remainTime > TimeSpan.Zero;

            ExpandFinish action = new ExpandFinish();
            action.St.FacilityId = this.data.FacilityId;
            action.St.ConstructionId = this.data.ExpandConstructionId;
            action.St.UseGem = useGem;
            // The effect plays only on success, but the index controller reinitializes either way.
            StartCoroutine(action.Process(delegate (bool result)
            {
                if (result)
                {
                    this.PlayConstructionCompleteEffect();
                }
                expandIndexController.ReInit();
            }));
        }

        /// <summary>
        /// Sends the harvest request, spending gems when it runs before the next harvest time. The
        /// overlay belt is switched off while the request runs and back on after it returns.
        /// </summary>
        IEnumerator ExpandUpwellFinish()
        {
            Models.ExpandUpwellFinish expandUpwellFinish = new Models.ExpandUpwellFinish();
            expandUpwellFinish.St.UfacilityKey = this.data.FacilityId;
            expandUpwellFinish.St.UseGem = DateTime.Now < data.GetNextHarvestTime().GetDateTime();

            Overlayer.Instance.ConnectOverlayBeltActive(false);
            yield return Singleton<G>.Instance.StartCoroutine(expandUpwellFinish.Process(delegate (bool result)
            {
                Logger.Log(expandUpwellFinish.St.UseGemNum.ToString() + "after");
                this.expandIndexController.ReInit();
            }));
            Overlayer.Instance.ConnectOverlayBeltActive(true);
        }

        /// <summary>
        /// DoHarvest hands this to HarvestAnime.SetProcessor, so the harvest request starts from
        /// the animation rather than from the popup.
        /// </summary>
        void RunUpwellFinish()
        {
            StartCoroutine(ExpandUpwellFinish());
        }

        /// <summary>
        /// 領域からすぐに回収する
        /// </summary>
        public void OnClickGetProductImmediate()
        {
            Logger.Log("Get Product Immediate");
            Ring.hideMenu();

            ExpandIndexController expandIndexController = this.expandIndexController;
            if (expandIndexController == null)
            {
                return;
            }
            ChoosePopupWithGauge popup = expandIndexController.HarvestPopup.GetComponent<ChoosePopupWithGauge>();
            if (popup == null)
            {
                return;
            }
            string message = FormatText.EXPAND_HARVEST_NOT_NEED_GEM;
            string message2 = String.Format(FormatText.EXPAND_CURRENT_GEM, Singleton<G>.Instance.User.St.Gem);
            GameObject popupObject = base.gameObject;
            string yesButtonMethod = "CloseHarvestPopupAndRequest";
            string noButtonMethod = "CloseHarvestPopup";
            string yesButtonLabel = "受け取る";
            string noButtonLabel = "キャンセル";

            int meantimeBetweenHarvestInMinute = data.GetMeantimeBetweenHarvestInMinute();
            DateTime nextHarvest = data.GetNextHarvestTime().GetDateTime();
            int timeH = 0;
            int timeM = 0;
            int progress = 100;
            if (DateTime.Now < nextHarvest)
            {
                TimeSpan remainTimeToHarvest = nextHarvest - DateTime.Now;
                double remainTimeToHarvestMinutes = remainTimeToHarvest.TotalMinutes;
                // Example: a 60-minute interval with 15.5 minutes left gives (60 - 15.5) * 100 /
                // 60 = 74.17, so 74, and the minutes round up to 16.
                progress = (int)System.Math.Floor((double)((meantimeBetweenHarvestInMinute - remainTimeToHarvestMinutes) * 100 / meantimeBetweenHarvestInMinute));
                timeH = remainTimeToHarvest.Hours;
                timeM = (int)System.Math.Ceiling(remainTimeToHarvestMinutes - (60 * timeH));
                if (timeM >= 60)
                {
                    // 59分59秒を切り上げたりすると発生しうる
                    int quo = timeM / 60;
                    timeH += quo;
                    timeM -= quo * 60;
                }
                message = String.Format(FormatText.EXPAND_HARVEST_IMMEDIATELY_NOTICE, this.needGemNum);
            }
            string message3 = String.Format(FormatText.EXPAND_REMAIN_TIME_TO_HARVEST, timeH, timeM);
            popup.Open(message, message2, popupObject, yesButtonMethod, noButtonMethod, yesButtonLabel, noButtonLabel, progress, message3);
        }

        /// <summary>
        /// 確認画面を閉じる
        /// </summary>
        private void CloseHarvestPopup()
        {
            expandIndexController.HarvestPopup.SendMessage("Close");
        }


        /// <summary>
        /// Subscribes to the popup's close event before sending Close, so the harvest starts only
        /// after the popup has finished closing.
        /// </summary>
        private void CloseHarvestPopupAndRequest()
        {
            ChoosePopupWithGauge popup = expandIndexController.HarvestPopup.GetComponent<ChoosePopupWithGauge>();
            if (popup != null)
            {
                popup.RaiseCloseEvent += _CloseHarvestPopupAndRequest;
            }

            expandIndexController.HarvestPopup.SendMessage("Close");
        }

        /// <summary>
        /// 確認画面を閉じ、アニメーション開始
        /// </summary>
        private void _CloseHarvestPopupAndRequest(GameObject source)
        {
            ChoosePopupWithGauge popup = expandIndexController.HarvestPopup.GetComponent<ChoosePopupWithGauge>();
            if (popup != null)
            {
                popup.RaiseCloseEvent -= _CloseHarvestPopupAndRequest;
            }

            // Compares against the cached needGemNum only while the harvest time has not yet
            // arrived.
            if (DateTime.Now < data.GetNextHarvestTime().GetDateTime() && needGemNum > Singleton<G>.Instance.User.St.Gem)
            {
                PopupArea.Instance.Show(FormatText.EXPAND_LESS_JEM, null);
                return;
            }
            DoHarvest(base.gameObject);
        }

        /// <summary>
        /// 領域の建設を取りやめる
        /// </summary>
        private void AbortConstruction()
        {
            Logger.Log("Abort Construction");
            Ring.hideMenu();
            ExpandCancel expandCancel = new ExpandCancel();
            expandCancel.St.FacilityId = this.data.FacilityId;
            expandCancel.St.ConstructionId = this.data.ExpandConstructionId;
            StartCoroutine(expandCancel.Process(delegate (bool result)
            {
                List<ConstructionMaterialTableStructure> RevertItemData = expandCancel.St.RevertItemData;
                if (RevertItemData != null)
                {
                    StringBuilder rewardMessage = new StringBuilder();
                    rewardMessage.Append(FormatText.EXPAND_CANCEL_CONSTRUCTION);
                    for (int i = 0; i < RevertItemData.Count; i++)
                    {
                        ConstructionMaterialTableStructure constMaterial = RevertItemData[i];
                        // Each material is written as name, "x", then count, with no spaces,
                        // followed by a line break; a material "Stone" with Num 3 becomes
                        // "Stonex3".
                        rewardMessage.AppendLine(String.Format("{0}x{1}", constMaterial.Item.Name, constMaterial.Num));
                    }
                    if (rewardMessage.Length > 0)
                    {
                        PopupArea.Instance.Show(rewardMessage.ToString(), null);
                    }
                }
                expandIndexController.ReInit();
            }));
        }

        public void OnClickAbortConstruction(GameObject source)
        {
            // The first button aborts the construction; the second closes the popup without a
            // callback.
            PopupArea.Instance.Show2(FormatText.EXPAND_CANCEL_CONSTRUCTION_CONFIRM, "中断する", AbortConstruction, "継続する", null);
        }

        /// <summary>
        /// 施設の変更画面へ遷移する
        /// </summary>
        /// <param name="source"></param>
        public void OnClickChangeConstruction(GameObject source)
        {
            Ring.hideMenu();
            // Stores the facility id under this key for the next scene before switching to the
            // facility change scene.
            Singleton<G>.Instance.Storage.Set("selectChangeOwnerFacilityId", this.data.FacilityId);
            // 施設の変更
            StartCoroutine(ChangeScene("ExpandFacilityChange", "default"));
        }

        public void OnClickUcardChange(GameObject source)
        {
            Ring.hideMenu();
            // Uses the same storage key as OnClickChangeConstruction but loads the U_CARD change
            // scene.
            Singleton<G>.Instance.Storage.Set("selectChangeOwnerFacilityId", this.data.FacilityId);
            // U_CARDの変更
            StartCoroutine(ChangeScene("ExpandFacilityUcardChange", "default"));
        }

        public void OnClickFacilityDescription(GameObject source)
        {
            Ring.hideMenu();
            // Shows the facility data together with the user card currently assigned to it.
            ExpandFacilityPopup factilityPopup = facilityDescriptionPopup.GetComponent<ExpandFacilityPopup>();
            Vector3 from = Vector3.zero;
            from.z = -350;
            factilityPopup.Open(
                data,
                from,
                from,
                0.2f,
                data.GetAssignedUserCard()
            );
        }

        public void OnClickLevelUpConfirm(GameObject source)
        {
            Ring.hideMenu();
            ExpandFacilityLevelPopup factilityPopup = facilityLevelupPopup.GetComponent<ExpandFacilityLevelPopup>();
            // ReInitScene is passed as the callback, so the whole expand index refreshes after the
            // level-up popup finishes.
            factilityPopup.Init(
                data.GetCurrentUserConstruction(),
                new System.Action(ReInitScene)
            );
            factilityPopup.Open();
        }

        /// <summary>
        /// Reached when a tap finds construction flagged but its time already over. It sends the
        /// finish request without gems, then plays the effect and reinitializes without checking
        /// the result.
        /// </summary>
        void DoneConstruction()
        {
            ExpandFinish expandFinish = new ExpandFinish();
            expandFinish.St.FacilityId = this.data.FacilityId;
            expandFinish.St.ConstructionId = this.data.ExpandConstructionId;
            expandFinish.St.UseGem = false;
            StartCoroutine(expandFinish.Process(delegate (bool result)
            {
                Debug.Log(expandFinish.St.UseGemNum.ToString());

                PlayConstructionCompleteEffect();
                expandIndexController.ReInit();
            }));
        }

        /// <summary>
        /// 建物完成時のエフェクトを表示
        /// </summary>
        private void PlayConstructionCompleteEffect()
        {
            var effect = base.GetInstantiate(this.ConstructionCompleteEffectPrefab);
            // Setting transform.parent keeps the world transform, so the local position and scale
            // are reset afterwards to place the effect at z -300 with unit scale.
            effect.transform.parent = sceneController.transform.parent;
            effect.transform.localPosition = new Vector3(0, 0, -300);
            effect.transform.localScale = Vector3.one;
        }


        /// <summary>
        /// タップされたらこのobjにスクロールして調整
        /// </summary>
        public void Centering()
        {
            // どれだけずれてるか
            Vector3 constPos = base.transform.position;
            Vector3 center = Vector3.zero;
            // This offset moves the building's world position to the origin; the controller turns
            // it into a displacement for the draggable panel.
            Vector3 diffPos = center - constPos;
            // ずらす
            ExpandIndexController expandCtrl = this.expandIndexController;
            if (expandCtrl == null)
            {
                return;
            }
            Vector3 expectVector = expandCtrl.GetDraggablePanelDisplacement(diffPos, base.transform.parent.gameObject);
            expandCtrl.MoveDraggablePanel(expectVector);
        }

        /// <summary>
        /// 建物とデーモンのタップイベントを設定
        /// </summary>
        public void SetupButtonEvent()
        {
            // Both tap targets send to this GameObject. The demon's button sits on the sprite's
            // parent, the same object whose UIButtonMessage PartyUnitTapEvent disables and
            // OnUpdate re-enables.
            SetButtonEvent(this.buildingTexture, "OnClick", base.gameObject, "OnClickBuilding", false);

            SetButtonEvent(
                this.assignedDemonSprite.transform.parent.gameObject, "OnClick", this.gameObject, "OnClickDemon", false
            );
        }

        /// <summary>
        /// 建物テクスチャ押下時の処理
        /// </summary>
        /// <param name="source"></param>
        public void OnClickBuilding(GameObject source)
        {
            // Centering happens even for visitors, who get nothing further from the building.
            Centering();
            if (IsVisitorMode())
            {
                return;
            }
            // A construction whose time has run out is finished here instead of opening the menu.
            bool isUnderConstructionButDone = this.data.IsUnderConstruction() && GetConstructionRemainTime() <= TimeSpan.Zero;
            if (isUnderConstructionButDone)
            {
                DoneConstruction();
                return;
            }
            Ring.ShowMenu(buildingTexture);
            // これないとメニューでかすぎ
            Vector3 scalePara = this.expandIndexController.GetLayerScale();
            // Uses the inverse of the layer scale, so a layer scale of 2 gives the menu a scale of
            // 0.5 and keeps its on-screen size.
            Vector3 vect = new Vector3(1 / scalePara.x, 1 / scalePara.y, 1 / scalePara.z);
            goRingMenu.transform.localScale = vect;
        }

        /// <summary>
        /// デーモン押下時の処理
        /// </summary>
        /// <param name="source"></param>
        public void OnClickDemon(GameObject source)
        {
            // Visitors only get the demon's motion; owners get the motion plus the ring menu,
            // unless a finished construction is completed first.
            Centering();
            if (IsVisitorMode())
            {
                this.PartyUnitTapEvent(source);
                return;
            }
            bool isUnderConstructionButDone = this.data.IsUnderConstruction() && GetConstructionRemainTime() <= TimeSpan.Zero;
            if (isUnderConstructionButDone)
            {
                DoneConstruction();
                return;
            }
            PartyUnitTapEvent(source);
            this.Ring.ShowMenu(buildingTexture);
            // これないとメニューでかすぎ
            Vector3 scalePara = this.expandIndexController.GetLayerScale();
            Vector3 vect = new Vector3(1 / scalePara.x, 1 / scalePara.y, 1 / scalePara.z);
            goRingMenu.transform.localScale = vect;
        }

        /// <summary>
        /// Once the one-shot attack stops, this restores the looping wait animation at 6 fps and
        /// re-enables the demon's button, then advances the Rixine timer every frame.
        /// </summary>
        public override void OnUpdate()
        {
            if (playingMotion)
            {
                UISpriteAnimation anim = this.assignedDemonSprite.GetComponent<UISpriteAnimation>();
                if (!anim.isPlaying)
                {
                    anim.loop = true;
                    anim.namePrefix = "wait";
                    anim.framesPerSecond = 6;
                    anim.Reset();
                    playingMotion = false;
                    this.assignedDemonSprite.transform.parent.GetComponent<UIButtonMessage>().enabled = true;
                }
            }
            this.UpdateRixine();
        }

        /// <summary>
        /// Subtracts the interval instead of zeroing, so leftover time carries over; a 0.1 s frame
        /// shakes once and keeps 0.02 s. A frame shakes at most once, however long it was.
        /// </summary>
        public void UpdateRixine()
        {
            if (!this.Signage.activeSelf)
            {
                this.elapsedTimeSinceLastRixineUpdate = 0;
                return;
            }
            this.elapsedTimeSinceLastRixineUpdate += Time.deltaTime;
            if (this.elapsedTimeSinceLastRixineUpdate >= ExpandCastleComponent.updateRixineInterval)
            {
                this.ShakeRixine();
                this.elapsedTimeSinceLastRixineUpdate -= ExpandCastleComponent.updateRixineInterval;
            }
        }

        /// <summary>
        /// データを更新して表示し直す
        /// </summary>
        public void ReInit(UserFacilityStructure userFacilityStructure)
        {
            // Replaces the cached data first so the view renders from the new values.
            SetData(userFacilityStructure);
            UpdateView();
        }

        /// <summary>
        /// 表示を初期化
        /// </summary>
        public void UpdateView()
        {
            // The download flags are cleared only in Awake, so after the first render
            // DownloadCompleted stays true through later reloads. The ring menu is built only
            // outside visitor mode.
            this.gameObject.SetActive(true);

            RenderDotImage(this.assignedDemonSprite, this.assignedCard);

            RenderBuildingImage(this.buildingTexture, GetBuildingAssetBundleStructure());

            this.DisplaySignage();
            if (!this.IsVisitorMode())
            {
                this.SetupRingMenu();
            }
        }

        /// <summary>
        /// 施設表示に使うアセットバンドルを取得
        /// </summary>
        /// <returns></returns>
        private AssetBundleInfoStructure GetBuildingAssetBundleStructure()
        {
            // Returns null when there is no current construction or no bundle info for its key;
            // RenderBuildingImage treats null as nothing to load.
            ConstructionStructure construction = this.data.GetCurrentConstruction();
            if (construction == null)
            {
                return null;
            }
            AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get(construction.TopVisualAbInfoKey);
            return abInfo;
        }

        /// <summary>
        /// The flag is set before the null texture check, so a failed load still counts as
        /// finished. The texture is shown at half its pixel size, for example 512x256 becomes a
        /// scale of 256x128. The name plate and demon position are computed after that scale is set
        /// because both read it.
        /// </summary>
        private void RenderBuildingImage(GameObject image, AssetBundleInfoStructure abInfo)
        {
            if (abInfo == null)
            {
                this.flags |= Flags.BuildingTextureDownloaded;
                return;
            }
            AssetBundleRequestManager<Texture2D> requestManager = new AssetBundleRequestManager<Texture2D>(abInfo);
            requestManager.SetCallback(
                delegate (Texture2D texture)
                {
                    this.flags |= Flags.BuildingTextureDownloaded;
                    if (texture == null)
                    {
                        return;
                    }

                    SetUITexture(image, texture, Singleton<G>.Instance.transparentAddColorShader);
                    UITexture uiTex = image.GetComponent<UITexture>();
                    if (uiTex != null)
                    {
                        uiTex.color = Color.black;  // 透かし表示効果により、常に加算色とする
                    }

                    image.transform.localScale = new Vector3(texture.width * 0.5f, texture.height * 0.5f, 1);
                    DisplayBuildingName();

                    AdjustAssignedDemonPosition();
                }
            );
            StartCoroutine(requestManager.Load(null, true, true));
        }

        /// <summary>
        /// ドット絵を取得して適用
        /// </summary>
        /// <param name="cardImage"></param>
        /// <param name="card"></param>
        private void RenderDotImage(GameObject cardImage, CardStructure card)
        {
            if (card == null)
            {
                this.flags |= Flags.DemonSpriteDownloaded;
                return;
            }

            AssetBundleInfoStructure abInfo = card.DotImagesAssetBundleInfo;
            if (abInfo == null)
            {
                this.flags |= Flags.DemonSpriteDownloaded;
                return;
            }

            AssetBundleRequestManager<Material> requestManager = new AssetBundleRequestManager<Material>(abInfo);
            requestManager.SetCallback(
                delegate (Material material)
            {
                this.flags |= Flags.DemonSpriteDownloaded;
                if (material == null)
                {
                    return;
                }

                SetUISpriteAnimation(cardImage, material, abInfo, card.MoveSetting.AttackWaitFrame, "wait");

                Vector3 moveSetting = cardImage.transform.parent.localPosition;
                moveSetting.x = card.MoveSetting.CenterPositionX;
                moveSetting.y = card.MoveSetting.CenterPositionY;
                cardImage.transform.parent.localPosition = moveSetting;
                cardImage.transform.parent.localScale = new Vector3(card.MoveSetting.UnitMagnification,
                                                                    card.MoveSetting.UnitMagnification, 1);

                this.dotLoadEnd = true;

                SetDemonCollider();
            }
            );
            StartCoroutine(requestManager.Load(null, false, true));
        }

        private void SetDemonCollider()
        {
            // Reuses an existing collider or adds one. The center is the negated parent offset,
            // and the size is a square of the card's UnitHeight.
            BoxCollider collider = this.assignedDemonSprite.transform.parent.GetComponent<BoxCollider>();
            if (collider == null)
            {
                collider = this.assignedDemonSprite.transform.parent.gameObject.AddComponent<BoxCollider>();
            }

            collider.center = -this.assignedDemonSprite.transform.parent.localPosition;
            float colliderSize = this.assignedCard.MoveSetting.UnitHeight;
            collider.size = new Vector3(colliderSize, colliderSize, 1);
        }

        private void DisplayBuildingName()
        {
            ConstructionStructure building = this.data.GetCurrentConstruction();
            if (building == null)
            {
                return;
            }

            string buildingName = building.Name;
            string facilityId = data.FacilityId;
            // Ids "1" and "2" hide the plate, "3" uses a fixed name, and any other id uses the
            // construction's name.
            if (facilityId == "1" || facilityId == "2")
            {
                this.namePlate.SetActive(false);
                return;
            }
            else if (facilityId == "3")
            {
                buildingName = "魔王城";
            }
            UpdateText(this.nameText, buildingName);
            Vector3 namePlatePos = this.namePlate.transform.localPosition;
            // The plate sits at half the building's y scale; a scale.y of 128 places it at y 64.
            namePlatePos.y = this.buildingTexture.transform.localScale.y * 0.5f;
            this.namePlate.transform.localPosition = namePlatePos;

            namePlate.SetActive(true);
        }

        /// <summary>
        /// Reached only from the building texture callback, which runs only when a current
        /// construction existed. It moves the demon's grandparent to a fraction of the building's
        /// scale; a scale of (256, 128) with a relative position of (0.25, 0.5) gives (64, 64).
        /// </summary>
        private void AdjustAssignedDemonPosition()
        {
            Transform demonPosObj = this.assignedDemonSprite.transform.parent.parent;
            Vector3 demonPosObjPos = demonPosObj.localPosition;

            Vector2 para = data.GetCurrentConstruction().GetAssignedDemonRelativePosition();

            demonPosObjPos.y = this.buildingTexture.transform.localScale.y * para.y;
            demonPosObjPos.x = this.buildingTexture.transform.localScale.x * para.x;
            demonPosObj.localPosition = demonPosObjPos;
        }

        /// <summary>
        /// Ignored until the dot sprite has loaded. The button is disabled before the playingMotion
        /// check, so a tap during a running motion leaves it disabled until OnUpdate re-enables it.
        /// A new motion plays the attack frames once at 10 fps and starts the card's voice.
        /// </summary>
        private void PartyUnitTapEvent(GameObject go)
        {
            if (!dotLoadEnd)
            {
                return;
            }
            go.GetComponent<UIButtonMessage>().enabled = false;
            if (playingMotion)
                return;


            if (this.assignedDemonSprite == null)
                return;

            if (this.assignedDemonSprite.GetComponent<UISprite>().mainTexture == null)
            {
                return;
            }

            StartVoice(this.assignedCard);

            UISpriteAnimation anim = this.assignedDemonSprite.GetComponent<UISpriteAnimation>();
            anim.loop = false;
            anim.namePrefix = "attack";
            anim.framesPerSecond = 10;
            anim.Reset();

            playingMotion = true;
        }

        /// <summary>
        /// 施設デーモンのボイスリソースを再生
        /// </summary>
        /// <param name="card"></param>
        private void StartVoice(CardStructure card)
        {
            AssetBundleInfoStructure abInfo = card.Voice4AbInfo;
            if (abInfo == null)
            {
                return;
            }

            AssetBundleRequestManager<AudioClip> requestManager = new AssetBundleRequestManager<AudioClip>(abInfo);
            requestManager.SetCallback(
                delegate (AudioClip audio)
                {
                    if (audio == null)
                    {
                        return;
                    }
                    SoundManager.Instance.PlayVoice(audio);
                    voiceAudioName = audio.name;
                }
            );
            StartCoroutine(requestManager.Load(null, false, true));
        }

        private void StopVoice()
        {
            if (!string.IsNullOrEmpty(voiceAudioName))
            {
                SoundManager.Instance.StopVoice(voiceAudioName);
            }
        }

        public void SceneShieldSetActive(bool isActive)
        {
            expandIndexController.SetShieldActive(isActive);
        }

        private void DoHarvestCheckTime(GameObject source)
        {
            StartCoroutine(_DoHarvestCheckTime(source));
        }

        /// <summary>
        /// Exits silently before the harvest time. Otherwise it centers the view, waits a quarter
        /// second, opens the product object if the source has one, and harvests.
        /// </summary>
        private IEnumerator _DoHarvestCheckTime(GameObject source)
        {
            if (this.data.GetNextHarvestTime().GetDateTime() > DateTime.Now)
            {
                yield break;
            }
            this.Centering();
            yield return new WaitForSeconds(0.25f);  // 表示のずれを考慮した待機時間
            ExpandFacilityProductObject obj = source.GetComponent<ExpandFacilityProductObject>();
            if (obj != null)
            {
                obj.OpenObjects(source);
            }
            this.DoHarvest(source);
        }

        private void DoHarvest(GameObject source)
        {
            // Blocks overlapping harvests while a previous animation clone still exists.
            if (this.harvestAnimationObject != null)
            {
                return;
            }
            // The shield stays on until FinishHarvest turns it off.
            SceneShieldSetActive(true);

            GameObject clone = GetInstantiate(expandIndexController.HarvestPrefab);
            this.harvestAnimationObject = clone;

            Vector3 scalePara = expandIndexController.GetLayerScale();
            float num = 1 / scalePara.x;

            clone.SetActive(true);
            clone.transform.parent = source.transform;
            clone.transform.localPosition = Vector3.zero;
            // Inverse of the layer's x scale, so a layer scale of 2 gives the clone a scale of
            // 0.5.
            clone.transform.localScale = Vector3.one * num;

            HarvestAnime anim = clone.GetComponent<HarvestAnime>();
            List<HarvestAnime.HarvestItems> Collections = new List<HarvestAnime.HarvestItems>();

            Dictionary<string, int> itemReward = new Dictionary<string, int>();
            Dictionary<string, int> cardReward = new Dictionary<string, int>();
            // Rewards with the same id are merged; two item rewards of 3 and 2 for one item id
            // become a single entry of 5. Card and item rewards are counted separately.
            foreach (RewardData reward in this.data.GetCurrentReward())
            {
                RewardObject rewardData = reward.ToRewardObject();
                if (rewardData is CardRewardObject)
                {
                    CardRewardObject obj = (CardRewardObject)rewardData;
                    if (cardReward.ContainsKey(reward.card_id))
                    {
                        cardReward[reward.card_id] += obj.GetAmount();
                    }
                    else
                    {
                        cardReward.Add(reward.card_id, obj.GetAmount());
                    }
                }
                else if (rewardData is ItemRewardObject)
                {
                    ItemRewardObject obj = (ItemRewardObject)rewardData;
                    if (itemReward.ContainsKey(reward.item_id))
                    {
                        itemReward[reward.item_id] += obj.GetAmount();
                    }
                    else
                    {
                        itemReward.Add(reward.item_id, obj.GetAmount());
                    }
                }
            }

            foreach (KeyValuePair<string, int> pair in cardReward)
            {
                CardStructure card = CardStructure.Get(pair.Key);
                if (card == null)
                {
                    continue;
                }
                else
                {
                    AssetBundleInfoStructure abInfo3 = card.DotImagesAssetBundleInfo;
                    if (abInfo3 == null)
                    {
                        continue;
                    }
                    // Card rewards use the card's own dot bundle with the "wait00" sprite; cards
                    // that are unknown or have no bundle are skipped.
                    Collections.Add(new HarvestAnime.HarvestItems(abInfo3, "wait00", pair.Value, false));
                }
            }


            AssetBundleInfoStructure itemAtlasInfo = FacilityFieldStructure.GetDropItemAtlasAbInfo();
            foreach (KeyValuePair<string, int> pair in itemReward)
            {
                ItemStructure item = ItemStructure.Get(pair.Key);
                if (item == null)
                {
                    continue;
                }

                string spriteName = FacilityFieldStructure.ExtractSpriteName(item.Image30x30AssetBundleInfoKey);
                // Item rewards share one drop-item atlas, with the sprite name taken from the
                // item's 30x30 image key; unknown item ids are skipped.
                Collections.Add(new HarvestAnime.HarvestItems(itemAtlasInfo, spriteName, pair.Value, false));
            }

            anim.SetProcessor(RunUpwellFinish);
            // The animation calls RunUpwellFinish as its processor and later calls FinishHarvest
            // by name on this GameObject.
            anim.init(Collections, this.gameObject, "FinishHarvest");
        }

        /// <summary>
        /// Clears harvestAnimationObject so the next harvest can start.
        /// </summary>
        private void FinishHarvest()
        {
            this.SceneShieldSetActive(false);
            PopupArea.Instance.Show(FormatText.EXPAND_FINISH_HARVEST, null);
            if (harvestAnimationObject != null)
            {
                Destroy(this.harvestAnimationObject);
                this.harvestAnimationObject = null;
            }
        }

        /// <summary>
        /// インジケータ表示のためにRingMenuControllerへアクセスするため
        /// </summary>
        /// <param name="scale"></param>
        public void SetRingMenuScale(Vector3 scale)
        {
            // Overrides the inverse layer scale that the tap handlers set, until the next tap sets
            // it again.
            goRingMenu.transform.localScale = scale;
        }

        public void ReInitScene()
        {
            // Passed to the level-up popup as its completion callback.
            expandIndexController.ReInit();
        }
    }
}
