/*
 * Runs the shop index scene. On start it hides the Noah row when configured and the magic stone
 * row when stones may not be bought, lifting the rows below each hidden one. It then binds buttons
 * by handler name and fills labels from the user's status. Row buttons open slide-in popups. Their
 * Enter buttons check limits and stone balance, close the popup and send a BuyShop or
 * RaidBossBattleCureBp request; on success the callback plays sounds, shows a result popup,
 * records a FiveRocks event and refreshes the counts. A stored flag shared by the magic stone row
 * and the back button decides where returning from ShopBuy leads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using FiveRocksUnity;

namespace C
{
    /// <summary>
    /// AfterInit, declared by the drataLorSceneBehaviour base, is the entry point, and the later
    /// steps all read the user cached there.
    /// </summary>
    public class ShopIndexController : drataLorSceneBehaviour
    {
        /// <summary>
        /// Rows of the shop list; the layout code compares their local y positions to find which
        /// rows sit below a hidden one.
        /// </summary>
        public GameObject go_BtnBack;
        public GameObject go_MagicStoneRow;
        public GameObject go_HpMaxRow;
        public GameObject go_CureBpRow;
        public GameObject go_UcardExtensionRow;
        public GameObject go_ItemExtensionRow;
        public GameObject go_NoahRow;

        /// <summary>
        /// Popup roots, each expected to hold a Popup child that slides, a Bg child that fades and
        /// a Popup/Label/Headline label.
        /// </summary>
        public GameObject go_HpMaxPopup;
        public GameObject go_CureBpPopup;
        public GameObject go_UcardExtensionPopup;
        public GameObject go_ItemExtensionPopup;

        /// <summary>
        /// Enter and Cancel buttons inside the popups, bound in setButtonEvents to the matching Do
        /// and Close methods.
        /// </summary>
        public GameObject go_BtnHpMaxEnter;
        public GameObject go_BtnHpMaxCancel;
        public GameObject go_BtnCureBpEnter;
        public GameObject go_BtnCureBpCancel;
        public GameObject go_BtnUcardExtensionEnter;
        public GameObject go_BtnUcardExtensionCancel;
        public GameObject go_BtnItemExtensionEnter;
        public GameObject go_BtnItemExtensionCancel;

        /// <summary>
        /// Labels for the stone balance, or for BP the chosen cure resource, refreshed by
        /// UpdateMagicStoneNum and UpdateRaidAttackPt.
        /// </summary>
        public GameObject go_MagicStoneNum;
        public GameObject go_HpMaxMagicStoneNum;
        public GameObject go_CureBpMagicStoneNum;
        public GameObject go_UcardMagicStoneNum;
        public GameObject go_ItemMagicStoneNum;

        public GameObject go_CurrentHp;
        public GameObject go_CurrentBp;

        public GameObject go_CurrentUcardCount;
        public GameObject go_CurrentItemCount;

        /// <summary>
        /// Set from User.GetInstance() in AfterInit and null before that, so no method that reads
        /// it may run earlier.
        /// </summary>
        private User user;

        static Dictionary<string, int> itemStructNum;
        static Dictionary<string, int> hpNum;
        
        public override void AfterInit()
        {
            // Must come first, because the layout, binding and label steps all read user.St.
            user = User.GetInstance();
            // Noah is hidden before the magic stone row. For example, with the stone row at 0,
            // Noah at -80 and the HP row at -160, hiding both moves the HP row to -80 and then to
            // 0.
            OffNoahBannar();
            OffMagicStoneRow();
            setButtonEvents();
            // UpdateView runs before UpdateMagicStoneNum so that, during a raid,
            // UpdateRaidAttackPt overwrites the cure BP row text with point counts; without a raid
            // the plain text from UpdateView stays.
            UpdateView();
            UpdateMagicStoneNum();
        }
        
        /// <summary>
        /// Moves a row up by diff only when it lies below targetY; rows at or above it stay. With
        /// targetY -80 and diff 80, a row at -160 moves to -80 while a row at 0 is left alone.
        /// </summary>
        private void SetRowPosition(GameObject targetRow, float targetY, float diff)
        {
            if (targetRow.transform.localPosition.y < targetY)
            {
                Vector3 movePos = targetRow.transform.localPosition;
                movePos.y += diff;
                targetRow.transform.localPosition = movePos;
            }
        }

        /// <summary>
        /// When the OFF_NOAH_BUTTON constant is set, lifts every row beneath the Noah row by 80 to
        /// close its gap, then deactivates it.
        /// </summary>
        private void OffNoahBannar()
        {
            if (ConstantsStructure.Get().OFF_NOAH_BUTTON)
            {
                float noahY = go_NoahRow.transform.localPosition.y;
                SetRowPosition(go_MagicStoneRow, noahY, 80);
                SetRowPosition(go_HpMaxRow, noahY, 80);
                SetRowPosition(go_CureBpRow, noahY, 80);
                SetRowPosition(go_UcardExtensionRow, noahY, 80);
                SetRowPosition(go_ItemExtensionRow, noahY, 80);
                go_NoahRow.SetActive(false);
            }
        }
        
        /// <summary>
        /// Same gap-closing step for the magic stone row when CanPurchaseCoin is false; it also
        /// moves the Noah row even if OffNoahBannar already hid it.
        /// </summary>
        private void OffMagicStoneRow()
        {
            if (!this.user.St.CanPurchaseCoin())
            {
                float magicStoneY = go_MagicStoneRow.transform.localPosition.y;
                SetRowPosition(go_NoahRow, magicStoneY, 80);
                SetRowPosition(go_HpMaxRow, magicStoneY, 80);
                SetRowPosition(go_CureBpRow, magicStoneY, 80);
                SetRowPosition(go_UcardExtensionRow, magicStoneY, 80);
                SetRowPosition(go_ItemExtensionRow, magicStoneY, 80);
                go_MagicStoneRow.SetActive(false);
            }
        }

        /// <summary>
        /// Handlers are given as method-name strings of this class, so renaming a handler means
        /// updating its string here.
        /// </summary>
        private void setButtonEvents()
        {
            // FindChild looks up each button by child name; if a child is missing, the .gameObject
            // access throws.
            var btnMagicStone = go_MagicStoneRow.transform.FindChild("BtnBuy").gameObject;
            var btnHpMax = go_HpMaxRow.transform.FindChild("BtnEnter").gameObject;
            var btnUcardExtension = go_UcardExtensionRow.transform.FindChild("BtnEnter").gameObject;
            var btnItemExtension = go_ItemExtensionRow.transform.FindChild("BtnEnter").gameObject;
            var btnCureBp = go_CureBpRow.transform.FindChild("BtnEnter").gameObject;
            var btnNoah = go_NoahRow.transform.FindChild("BtnEnter").gameObject;

            SetButtonEvent(go_BtnBack, "OnClick", gameObject, "onClickBtnBack", true);
            // Without stone purchasing the buy button is hidden instead of bound, and
            // onClickMagicStoneRow repeats the check as well.
            if (user.St.CanPurchaseCoin())
            {
                SetButtonEvent(btnMagicStone, "OnClick", gameObject, "onClickMagicStoneRow", true);
            }
            else
            {
                btnMagicStone.SetActive(false);
            }
            SetButtonEvent(btnHpMax, "OnClick", gameObject, "onClickHpMaxRow", true);
            // The cure BP button is bound only while a raid boss exists; otherwise UpdateView
            // greys it and it stays unbound.
            if (user.St.RaidBoss != null)
            {
                SetButtonEvent(btnCureBp, "OnClick", gameObject, "onClickCureBpRow", true);
            }
            SetButtonEvent(btnUcardExtension, "OnClick", gameObject, "onClickUcardExtensionRow", true);
            SetButtonEvent(btnItemExtension, "OnClick", gameObject, "onClickItemExtensionRow", true);
            SetButtonEvent(btnNoah, "OnClick", gameObject, "OpenNoah", true);

            SetButtonEvent(go_BtnHpMaxEnter, "OnClick", gameObject, "DoRecoverQuestPt", true);
            SetButtonEvent(go_BtnHpMaxCancel, "OnClick", gameObject, "CloseHpMaxPopup", true);
            SetButtonEvent(go_BtnCureBpEnter, "OnClick", gameObject, "DoRecoverAttackPt", true);
            SetButtonEvent(go_BtnCureBpCancel, "OnClick", gameObject, "CloseCureBpPopup", true);
            SetButtonEvent(go_BtnUcardExtensionEnter, "OnClick", gameObject, "DoExtendMaxUcardCount", true);
            SetButtonEvent(go_BtnUcardExtensionCancel, "OnClick", gameObject, "CloseUcardExtensionPopup", true);
            SetButtonEvent(go_BtnItemExtensionEnter, "OnClick", gameObject, "DoExtendMaxUitemCount", true);
            SetButtonEvent(go_BtnItemExtensionCancel, "OnClick", gameObject, "CloseItemExtensionPopup", true);
        }

        /// <summary>
        /// Sets the three popup headlines and, outside a raid, greys the cure BP button and gives
        /// its row text without counts.
        /// </summary>
        public void UpdateView()
        {
            var hpMaxDesc = go_HpMaxPopup.transform.FindChild("Popup/Label/Headline").gameObject;
            var ucardExtensionDesc = go_UcardExtensionPopup.transform.FindChild("Popup/Label/Headline").gameObject;
            var itemExtensionDesc = go_ItemExtensionPopup.transform.FindChild("Popup/Label/Headline").gameObject;

            UpdateText(hpMaxDesc, FormatText.SHOP_HP_MAX_POPUP_INFO);
            UpdateText(ucardExtensionDesc, FormatText.SHOP_UCARD_EXTENSION_POPUP_INFO);
            UpdateText(itemExtensionDesc, FormatText.SHOP_ITEM_EXTENSION_POPUP_INFO);

            // BP回復イベント中以外は無効化する。
            var btnCureBp = go_CureBpRow.transform.FindChild("BtnEnter").gameObject;
            if (user.St.RaidBoss == null)
            {
                // Tints only direct children of the button, not deeper descendants; each child
                // must carry a UIWidget or the colour assignment throws.
                var count = btnCureBp.transform.childCount;
                for (int i = 0; i < count; i++)
                {
                    var child = btnCureBp.transform.GetChild(i);
                    child.GetComponent<UIWidget>().color = new Color(0.5f, 0.5f, 0.5f);
                }
                var cureBpDesc = go_CureBpRow.transform.FindChild("BaseText/ItemDesc").gameObject;
                UpdateText(cureBpDesc, FormatText.SHOP_CURE_BP_INFO);
            }
        }

        /// <summary>
        /// Refreshes every count label from user.St. It runs at start and after each successful
        /// purchase or BP cure, so labels that depend on the balance belong here.
        /// </summary>
        public void UpdateMagicStoneNum()
        {
            var hpMaxDesc = go_HpMaxRow.transform.FindChild("BaseText/ItemDesc").gameObject;
            var ucardExtensionDesc = go_UcardExtensionRow.transform.FindChild("BaseText/ItemDesc").gameObject;
            var itemExtensionDesc = go_ItemExtensionRow.transform.FindChild("BaseText/ItemDesc").gameObject;

            var currentHp = user.St.CurrentQuestPt.ToString();
            var maxHp = user.St.MaxQuestPt.ToString();

            var currentUcard = user.St.CurrentUcardCount.ToString();
            var maxUcard = user.St.MaxUcardCount.ToString();

            // The used item count is the size of GetAllUitems(), not a stored counter.
            var currentItem = user.St.GetAllUitems().Count.ToString();
            var maxItem = user.St.MaxUitemCount.ToString();

            // Row texts read as prefix plus current/max; for example 3 and 10 give the prefix
            // followed by 3/10.
            UpdateText(hpMaxDesc, FormatText.SHOP_HP_MAX_INFO + currentHp + "/" + maxHp);
            UpdateText(ucardExtensionDesc, FormatText.SHOP_UCARD_EXTENSION_INFO + currentUcard + "/" + maxUcard);
            UpdateText(itemExtensionDesc, FormatText.SHOP_ITEM_EXTENSION_INFO + currentItem + "/" + maxItem);

            UpdateText(go_MagicStoneNum, user.St.Coin.ToString() + "個");
            UpdateText(go_HpMaxMagicStoneNum, "現在の魔石 所持数：" + user.St.Coin.ToString());
            UpdateText(go_UcardMagicStoneNum, "現在の魔石 所持数：" + user.St.Coin.ToString());
            UpdateText(go_ItemMagicStoneNum, "現在の魔石 所持数：" + user.St.Coin.ToString());
            UpdateText(go_CurrentHp, "現在の体力：" + currentHp);
            // The card and item labels show the current upper limit, not the used count.
            UpdateText(go_CurrentUcardCount, "現在の悪魔枠上限：" + maxUcard);
            UpdateText(go_CurrentItemCount, "現在のアイテム枠上限：" + maxItem);

            // UpdateRaidAttackPt dereferences RaidBoss, so it is called only under this check.
            if (user.St.RaidBoss != null)
            {
                UpdateRaidAttackPt();
            }
        }

        /// <summary>
        /// Fills the BP row and popup for the current raid, choosing which resource a cure would
        /// spend and showing it in the headline and balance label.
        /// </summary>
        public void UpdateRaidAttackPt()
        {
            var cureBpDesc = go_CureBpRow.transform.FindChild("BaseText/ItemDesc").gameObject;
            var cureBpDialogHeader = go_CureBpPopup.transform.FindChild("Popup/Label/Headline").gameObject;
            var currentAttackPt = user.St.RaidBoss.EventUser.CurrentAttackPt.ToString();
            var maxAttackPt = user.St.RaidBoss.EventUser.MaxAttackPt.ToString();

            var itemStruct = user.St.RaidBoss.BpCureItem;
            var itemNum = user.St.GetUitem(itemStruct);

            // Defaults to magic stones and the coin balance; a held cure item takes priority, in
            // the same order DoRecoverAttackPt checks them.
            var currentCost = user.St.Coin;
            var currentItemName = "魔石";
            var dialogMessage = "{0}を消費してBPを回復しますか？";

            // With 2 cure items the balance label shows the item name and 2; with 0 items it shows
            // magic stones and the coin count.
            if (itemNum.Num > 0)
            {
                currentCost = itemNum.Num;
                currentItemName = itemStruct.Name;
            }

            // Fills {0} in the question with the chosen resource name.
            var dialogMessageString = string.Format(dialogMessage, currentItemName);
            UpdateText(cureBpDialogHeader, dialogMessageString);

            UpdateText(cureBpDesc, FormatText.SHOP_CURE_BP_INFO + currentAttackPt + "/" + maxAttackPt);
            UpdateText(go_CureBpMagicStoneNum, string.Format("現在の{0} 所持数：{1}", currentItemName, currentCost));
            UpdateText(go_CurrentBp, "現在のBP：" + currentAttackPt);
        }

        #region ButtonEvents

        /// <summary>
        /// Leaves for InfoIndex or Mypage; any scene other than InfoIndex, including an unresolved
        /// ShopBuy, leads to Mypage.
        /// </summary>
        private void onClickBtnBack()
        {
            var sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            if (sceneName.Equals("ShopBuy"))
            {
                // Pop both tests whether the flag was stored and yields its value.
                var hasStack = Singleton<Utility.G>.Instance.Storage.Pop("PlayerComeToShopFromMyPage");
                // Null means no flag was stored, so sceneName stays ShopBuy and the Mypage
                // fallback applies.
                if (hasStack != null)
                {
                    // onClickMagicStoneRow stores a bool here: true sends the player to Mypage,
                    // false to InfoIndex.
                    var comeFromMypage = (bool)hasStack;
                    sceneName = comeFromMypage ? "Mypage" : "InfoIndex";
                }
            }

            if (sceneName.Equals("InfoIndex"))
            {
                StartCoroutine(ChangeScene("InfoIndex", "default"));
                return;
            }
            StartCoroutine(ChangeScene("Mypage", "default"));
            return;
        }

        /// <summary>
        /// Records where the player came from before opening ShopBuy, so onClickBtnBack can return
        /// there once ShopBuy comes back to this scene.
        /// </summary>
        private void onClickMagicStoneRow()
        {
            if (!user.St.CanPurchaseCoin())
            {
                return;
            }
            // シーン遷移履歴情報上1つ前から来ていた場合はフラグへ格納する。
            if (SceneChangeManager.Instance.SceneChangeLog.Count > 1)
            {
                // Reads index 0 of the log. The flag is written only for InfoIndex or Mypage, and
                // any other origin leaves storage untouched.
                var fromScene = SceneChangeManager.Instance.SceneChangeLog[0];
                if (fromScene.Equals("InfoIndex"))
                {
                    Singleton<Utility.G>.Instance.Storage.Set("PlayerComeToShopFromMyPage", false);
                }
                else if (fromScene.Equals("Mypage"))
                {
                    Singleton<Utility.G>.Instance.Storage.Set("PlayerComeToShopFromMyPage", true);
                }
            }
            // The scene change starts even when no flag was written.
            StartCoroutine(ChangeScene("ShopBuy", "default"));
        }

        private void onClickHpMaxRow()
        {
            this.StartCoroutine(ShowHpMaxPopup());
        }

        private void onClickCureBpRow()
        {
            this.StartCoroutine(ShowCureBpPopup());
        }

        private void onClickUcardExtensionRow()
        {
            this.StartCoroutine(ShowUcardExtensionPopup());
        }

        private void onClickItemExtensionRow()
        {
            this.StartCoroutine(ShowItemExtensionPopup());
        }

        /// <summary>
        /// Activates the root first so the tweens run on visible objects, fades Bg from 0 to 0.8
        /// alpha over 0.2 seconds and slides Popup in from the right. The four Show methods differ
        /// only in the popup they use.
        /// </summary>
        public IEnumerator ShowHpMaxPopup()
        {
            var popup = go_HpMaxPopup.transform.FindChild("Popup").gameObject;
            var bg = go_HpMaxPopup.transform.FindChild("Bg").gameObject;
            go_HpMaxPopup.SetActive(true);
            TweenAlpha.Begin(bg, 0.2f, 0.8f).from = 0;
            MoveFromRight(popup, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
            yield return null;
        }

        /// <summary>
        /// Fades Bg to 0 and slides Popup out to the right. The 0.4 second wait equals the slide
        /// duration, so the root is deactivated only after the slide ends; changing one means
        /// changing the other.
        /// </summary>
        public IEnumerator CloseHpMaxPopup()
        {
            var popup = go_HpMaxPopup.transform.FindChild("Popup").gameObject;
            var bg = go_HpMaxPopup.transform.FindChild("Bg").gameObject;
            TweenAlpha.Begin(bg, 0.2f, 0f);
            MoveToRight(popup, string.Empty, string.Empty, 330, 0, 0.0f, 0.4f);
            yield return new WaitForSeconds(0.4f);
            go_HpMaxPopup.SetActive(false);
            yield return null;
        }
        
        /// <summary>
        /// Checks run in order: quest points already full, then not enough stones. Either failure
        /// shows a message and leaves the popup open; on success the popup closes while the
        /// cure_quest_pt purchase is sent.
        /// </summary>
        public void DoRecoverQuestPt()
        {
            if (!user.St.CanRecoverQuestPt())
            {
                this.showPop(FormatText.SHOP_MAX_QUEST_PT, true);
                return;
            }
            if (!user.St.IsConsumeMagicStone(1))
            {
                this.showPop(FormatText.SHOP_NOT_ENOUGH_STONE, true);
                return;
            }
            StartCoroutine(this.CloseHpMaxPopup());
            this.BuyShop("cure_quest_pt");
        }

        /// <summary>
        /// Success result for cure_quest_pt, reached only through the BuyShop callback.
        /// </summary>
        private void resFuncRecoverQuestPt()
        {
            this.showPop(FormatText.SHOP_CURE_QUEST_PT, false);
            FiveRocks.TrackEvent("基本機能", "石使用", "回復", "体力回復", 1);
        }

        public IEnumerator ShowCureBpPopup()
        {
            var popup = go_CureBpPopup.transform.FindChild("Popup").gameObject;
            var bg = go_CureBpPopup.transform.FindChild("Bg").gameObject;
            go_CureBpPopup.SetActive(true);
            TweenAlpha.Begin(bg, 0.2f, 0.8f).from = 0;
            MoveFromRight(popup, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
            yield return null;
        }

        public IEnumerator CloseCureBpPopup()
        {
            var popup = go_CureBpPopup.transform.FindChild("Popup").gameObject;
            var bg = go_CureBpPopup.transform.FindChild("Bg").gameObject;
            TweenAlpha.Begin(bg, 0.2f, 0f);
            MoveToRight(popup, string.Empty, string.Empty, 330, 0, 0.0f, 0.4f);
            yield return new WaitForSeconds(0.4f);
            go_CureBpPopup.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Unlike the other Do methods, it sends RaidBossBattleCureBp instead of a shop id.
        /// </summary>
        public void DoRecoverAttackPt()
        {
            // Needed because RaidBoss is dereferenced in the next check.
            if (user.St.RaidBoss == null)
            {
                this.showPop("現在BP回復は\nご利用できません。", true);
                return;
            }
            // Requires one stone only when the user holds none of the cure item.
            if (user.St.GetUitem(user.St.RaidBoss.BpCureItem).Num <= 0 && !user.St.IsConsumeMagicStone(1))
            {
                this.showPop("魔石が足りません。", true);
                return;
            }
            StartCoroutine(this.CloseCureBpPopup());
            this.RecoveryAttackPt();
        }

        private void resFuncRecoverAttackPt()
        {
            this.showPop(FormatText.SHOP_CURE_BP, false);
            FiveRocks.TrackEvent("基本機能", "石使用", "回復", "BP回復", 1);
        }

        public IEnumerator ShowUcardExtensionPopup()
        {
            var popup = go_UcardExtensionPopup.transform.FindChild("Popup").gameObject;
            var bg = go_UcardExtensionPopup.transform.FindChild("Bg").gameObject;
            go_UcardExtensionPopup.SetActive(true);
            TweenAlpha.Begin(bg, 0.2f, 0.8f).from = 0;
            MoveFromRight(popup, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
            yield return null;
        }

        public IEnumerator CloseUcardExtensionPopup()
        {
            var popup = go_UcardExtensionPopup.transform.FindChild("Popup").gameObject;
            var bg = go_UcardExtensionPopup.transform.FindChild("Bg").gameObject;
            TweenAlpha.Begin(bg, 0.2f, 0f);
            MoveToRight(popup, string.Empty, string.Empty, 330, 0, 0.0f, 0.4f);
            yield return new WaitForSeconds(0.4f);
            go_UcardExtensionPopup.SetActive(false);
            yield return null;
        }
        
        /// <summary>
        /// Follows the same pattern as DoRecoverQuestPt but has no limit check; only the stone
        /// check gates the purchase.
        /// </summary>
        public void DoExtendMaxUcardCount()
        {
            if (!user.St.IsConsumeMagicStone(1))
            {
                this.showPop(FormatText.SHOP_NOT_ENOUGH_STONE, true);
                return;
            }
            StartCoroutine(this.CloseUcardExtensionPopup());
            this.BuyShop("expand_max_ucard_count");
        }

        private void resFuncExtendMaxUcard()
        {
            // Shows the old and new limit, taking the old one as the current MaxUcardCount minus
            // 5. With 105 after the purchase, the message gets 100 and 105.
            this.showPop(string.Format(FormatText.SHOP_UP_MAX_CARD_NUM, Singleton<Utility.G>.Instance.User.St.MaxUcardCount - 5, Singleton<Utility.G>.Instance.User.St.MaxUcardCount), false);
            FiveRocks.TrackEvent("基本機能", "石使用", "拡張", "悪魔枠拡張", 1);
        }

        public IEnumerator ShowItemExtensionPopup()
        {
            var popup = go_ItemExtensionPopup.transform.FindChild("Popup").gameObject;
            var bg = go_ItemExtensionPopup.transform.FindChild("Bg").gameObject;
            go_ItemExtensionPopup.SetActive(true);
            TweenAlpha.Begin(bg, 0.2f, 0.8f).from = 0;
            MoveFromRight(popup, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
            yield return null;
        }

        public IEnumerator CloseItemExtensionPopup()
        {
            var popup = go_ItemExtensionPopup.transform.FindChild("Popup").gameObject;
            var bg = go_ItemExtensionPopup.transform.FindChild("Bg").gameObject;
            TweenAlpha.Begin(bg, 0.2f, 0f);
            MoveToRight(popup, string.Empty, string.Empty, 330, 0, 0.0f, 0.4f);
            yield return new WaitForSeconds(0.4f);
            go_ItemExtensionPopup.SetActive(false);
            yield return null;
        }

        /// <summary>
        /// Item counterpart of DoExtendMaxUcardCount, sending expand_max_uitem_count.
        /// </summary>
        public void DoExtendMaxUitemCount()
        {
            if (!user.St.IsConsumeMagicStone(1))
            {
                this.showPop(FormatText.SHOP_NOT_ENOUGH_STONE, true);
                return;
            }
            StartCoroutine(this.CloseItemExtensionPopup());
            this.BuyShop("expand_max_uitem_count");
        }

        private void resFuncExtendMaxUitem()
        {
            // Uses the same minus-5 derivation as for cards, based on MaxUitemCount.
            this.showPop(string.Format(FormatText.SHOP_UP_MAX_ITEM_NUM, Singleton<Utility.G>.Instance.User.St.MaxUitemCount - 5, Singleton<Utility.G>.Instance.User.St.MaxUitemCount), false);
            FiveRocks.TrackEvent("基本機能", "石使用", "拡張", "アイテム拡張", 1);
        }

        /// <summary>
        /// Sends the purchase and reacts only to success; on failure nothing is shown or refreshed
        /// here. SE026 plays only for cure_quest_pt, while SE027 and the label refresh follow every
        /// successful id, including one with no case.
        /// </summary>
        public void BuyShop(string shopId)
        {
            var buyShop = new BuyShop();
            buyShop.St.ShopId = shopId;
            StartCoroutine(buyShop.Process((result) => {
                if (result)
                {
                    switch (shopId)
                    {
                        case "cure_quest_pt":
                            SoundManager.Instance.PlaySE("SE026");
                            this.resFuncRecoverQuestPt();
                            break;
                        case "expand_max_uitem_count":
                            this.resFuncExtendMaxUitem();
                            break;
                        case "expand_max_ucard_count":
                            this.resFuncExtendMaxUcard();
                            break;
                    }
                    SoundManager.Instance.PlaySE("SE027");
                    this.UpdateMagicStoneNum();
                }
            }));
        }

        /// <summary>
        /// The coroutine runs on the G singleton rather than this controller. On success it plays
        /// both sounds, shows the result and refreshes the labels, which also refreshes the BP
        /// counts.
        /// </summary>
        public void RecoveryAttackPt()
        {
            var cureBp = new RaidBossBattleCureBp();
            Singleton<Utility.G>.Instance.StartCoroutine(cureBp.Process((result) => {
                if (result)
                {
                    SoundManager.Instance.PlaySE("SE026");
                    SoundManager.Instance.PlaySE("SE027");
                    this.resFuncRecoverAttackPt();
                    this.UpdateMagicStoneNum();
                }
            }));
        }

        #endregion ButtonEvents

        #region Common Method

        /// <summary>
        /// When normal is true it calls PopupArea.Show, used here for error messages; false calls
        /// ShowG, used for success results.
        /// </summary>
        public void showPop(string msg, bool normal)
        {
            if (normal)
            {
                PopupArea.Instance.Show(msg, null);
            }
            else
            {
                PopupArea.Instance.ShowG(msg, null);
            }
        }

        /// <summary>
        /// When the offer flag is off it shows a message instead; otherwise it opens the offer with
        /// the user id in portrait orientation.
        /// </summary>
        public void OpenNoah()
        {
            if (!NoahUnity.Noah.Instance.GetOfferFlag())
            {
                this.showPop(FormatText.NO_OFFER_FLAG, true);
                return;
            }
            NoahUnity.Noah.Instance.Offer(Singleton<Utility.G>.Instance.User.St.Id, NoahUnity.Noah.Orientation.PORTRAIT);
        }

        #endregion // Common Method
    }
}
