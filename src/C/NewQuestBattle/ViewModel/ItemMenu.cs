/*
 * Drives a battle popup that lists the deck's items, lets the player pick one, and applies it
 * either to all own units or to one chosen unit. Init must run first: it fetches the battle and
 * resource singletons, wires button callbacks by method name, and records each Contents child's
 * local position for showTween to use as its rest position. Appear refreshes the item slots,
 * clears any selection and plays the show tween. A slot click goes through selectDeckItem, which
 * either rejects the item, opens unit selection or asks for confirmation, and both useItem
 * overloads end by refreshing counts with UpdateView. closePopup fades out, and the background
 * fade's finish callback deactivates the object through hidePopup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.NewQuestBattle.ViewModel
{
    public class ItemMenu : drataLorBehaviour
    {
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public GameObject go_BackBtn;
        public GameObject go_SelectedDeckItemDesc;
        public GameObject go_SelectItemFrame;
        public List<GameObject> go_DeckItems;
        public List<GameObject> go_DeckOverlayBtns;

        /// <summary>
        /// The chosen deck slot, or null when none is chosen; both useItem overloads read it, so
        /// they need a selection to be set.
        /// </summary>
        public DeckItemStructure selectedDeckItem;

        /// <summary>
        /// One entry per Contents child, stored in child order by Init; showTween reads it by the
        /// same child index, so the children must not be reordered or added after Init.
        /// </summary>
        private List<Vector3> ContentsPosList = new List<Vector3>();

        public void Init()
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();

            setButtonEvents();
            // Positions are read here, before any tween has moved the children, so they are the
            // layout's rest positions.
            var contents = this.gameObject.transform.FindChild("Contents");
            for(int i = 0; i < contents.childCount; i++)
            {
                ContentsPosList.Add(contents.GetChild(i).localPosition);
            }
        }

        public IEnumerator Appear()
        {
            gameObject.SetActive(true);
            UpdateView();
            // Runs after UpdateView so every unit button starts disabled and overlaid until an
            // item is chosen.
            clearSelectedDeckItem();
            showTween(true);
            ToggleStateIcons();   // Magia対象アイコン
            SetMainButtonOverlay();
            yield return null;
        }

        public void ToggleStateIcons()
        {
            var flag = battle.showTargetEnemyIcon;
            for (int i = 0; i < battle.OwnUnitStatuses.Count; i++)
            {
                var playerUnit = battle.OwnUnitStatuses[i];
                var targetUnit = battle.GetTargetEnemy();
                var uiobj = NewQuestBattleMain.Instance.GetMainButtonObject(playerUnit);

                // The icon is cleared when there is no target enemy, the battle's flag is off, or
                // the unit already has at least one state; only otherwise is the target shown on
                // the unit's main button.
                if (targetUnit == null || (!flag) || (playerUnit.GetAllState().Count >= 1))
                {
                    uiobj.clearShowTargetSpeciality();
                    continue;
                }
                uiobj.showTargetSpeciality(targetUnit);
            }
        }

        public void setButtonEvents()
        {
            SetButtonEvent(go_BackBtn, "OnClick", this.gameObject, "closePopup", true);
            // The back button gets two click handlers, so closing also turns every main button
            // overlay back on.
            SetButtonEvent(go_BackBtn, "OnClick", this.gameObject, "SetMainButtonOverlay", true);

            var items = battle.uideck.Items();
            for (var i = 0; i < items.Count; i++)
            {
                // Empty slots get no handler, so selectDeckItem never fires for them; slot i maps
                // to go_DeckItems[i], so that list needs at least as many entries as the deck has
                // slots.
                if (items[i] == null) continue;
                var go = go_DeckItems[i];
                SetButtonEvent(go, "OnClick", this.gameObject, "selectDeckItem", true);
            }
            setDeckOverlayBtnsEvent();
        }

        public void SetMainButtonOverlay()
        {
            for (int i = 0; i < battle.OwnUnitStatuses.Count; i++)
            {
                var playerUnit = battle.OwnUnitStatuses[i];
                var uiobj = NewQuestBattleMain.Instance.GetMainButtonObject(playerUnit);
                // The main button's child is named "OverLay", spelled differently from the
                // "Overlay" child on the deck overlay buttons; FindChild needs the exact name.
                uiobj.gameObject.transform.FindChild("OverLay").gameObject.SetActive(true);
            }
        }

        public void setDeckOverlayBtnsEvent()
        {
            for (int i = 0; i < battle.OwnUnitStatuses.Count; i++)
            {
                var unit = battle.OwnUnitStatuses[i];
                // Buttons are indexed by the unit's deckPosition, not by its place in
                // OwnUnitStatuses.
                var go = go_DeckOverlayBtns[unit.deckPosition];
                SetButtonEvent(go, "OnClick", this.gameObject, "selectUnit", true);
            }
        }

        public void UpdateView()
        {
            var items = battle.uideck.Items();
            for (var i = 0; i < items.Count; i++)
            {
                var deckItemStructure = items[i];
                var imgobj = go_DeckItems[i].transform.FindChild("Image").gameObject;
                var grayimgobj = go_DeckItems[i].transform.FindChild("GrayImage").gameObject;
                var notfoundobj = go_DeckItems[i].transform.FindChild("NotSet").gameObject;
                var numobj = go_DeckItems[i].transform.FindChild("Num").gameObject;
                var titleobj = go_DeckItems[i].transform.FindChild("Label").gameObject;
                if (deckItemStructure == null)
                {
                    grayimgobj.SetActive(true);
                    notfoundobj.SetActive(true);
                    imgobj.SetActive(false);
                    numobj.SetActive(false);
                    titleobj.SetActive(false);
                }
                else
                {
                    // Count left is the deck amount minus what the battle has used, e.g. ItemNum 3
                    // with 1 used shows "×2".
                    var remaining = deckItemStructure.ItemNum - battle.GetUsedItemNum(deckItemStructure.Item);
                    UpdateText(numobj, string.Format("×{0}", remaining.ToString()));
                    UpdateText(titleobj, deckItemStructure.Item.Name);

                    var tex = resourceManager.GetTexture(deckItemStructure.Item.ImageAssetBundleInfo.Id);
                    SetUITexture(imgobj, tex);
                    grayimgobj.SetActive(false);
                    notfoundobj.SetActive(false);
                    imgobj.SetActive(true);
                    numobj.SetActive(true);
                    titleobj.SetActive(true);
                    // At zero the slot stops taking clicks and its image is dimmed to 60% gray.
                    if (remaining == 0)
                    {
                        go_DeckItems[i].GetComponent<BoxCollider>().enabled = false;
                        var texture = go_DeckItems[i].transform.FindChild("Image").GetComponent<UITexture>();
                        if (texture != null)
                        {
                            texture.color = new Color(0.6f, 0.6f, 0.6f);
                        }
                    }
                }

            }
        }

        public void closePopup(GameObject go)
        {
            // The go argument is unused; the main screen runs its menu animation, icons are
            // refreshed, then the fade-out starts.
            StartCoroutine(NewQuestBattleMain.Instance.ToggleUseItemMenuAnimation());
            ToggleStateIcons();   //Magia対象アイコン
            showTween(false);
        }

        public void hidePopup()
        {
            gameObject.SetActive(false);
        }

        public void selectDeckItem(GameObject go)
        {
            // The slot index comes from the object name: "Item3" becomes 3 - 1 = 2, so slots must
            // be named "Item" plus a 1-based number, or int.Parse throws.
            var i = int.Parse(go.name.Replace("Item", string.Empty)) - 1;
            updateSelectedDeckItem(i);
            if (selectedDeckItem == null) return;
            // Three outcomes: an item no own unit can take resets the overlays and selection and
            // shows a message; "select1" opens per-unit choice; "all" asks for confirmation. Any
            // other key leaves the item selected with nothing else done.
            if (!battle.CanUseItemToUnits(selectedDeckItem.Item, battle.OwnUnitStatuses))
            {
                SetMainButtonOverlay();
                clearSelectedDeckItem();
                PopupArea.Instance.Show(FormatText.CAN_NOT_USE_ITEM);
            }
            else if (selectedDeckItem.Item.TargetSelectKey == "select1")
            {
                UpdateSelectableUnits();
            }
            else if (selectedDeckItem.Item.TargetSelectKey == "all")
            {
                PopupArea.Instance.Show2(string.Format(FormatText.CONFIRM_USE_ITEM, selectedDeckItem.Item.Name),
                    "はい", delegate()
                    {
                        // The delegate reads selectedDeckItem when "yes" is pressed, not when the
                        // dialog opened.
                        useItem(selectedDeckItem.Item);
                    }, "いいえ", delegate()
                    {
                    });
            }
        }

        public void updateSelectedDeckItem(int index)
        {
            selectedDeckItem = battle.uideck.Items()[index];
            UpdateText(go_SelectedDeckItemDesc, selectedDeckItem.Item.Desc);
            go_SelectItemFrame.SetActive(true);
            // The selection frame is moved onto the chosen slot.
            go_SelectItemFrame.transform.localPosition = go_DeckItems[index].transform.localPosition;
        }

        public void clearSelectedDeckItem()
        {
            selectedDeckItem = null;
            go_SelectItemFrame.SetActive(false);
            UpdateText(go_SelectedDeckItemDesc, string.Empty);
            // Every unit button is disabled and overlaid, so no unit can be clicked until
            // UpdateSelectableUnits opens some again.
            for (int i = 0; i < go_DeckOverlayBtns.Count; i++)
            {
                go_DeckOverlayBtns[i].GetComponent<BoxCollider>().enabled = false;
                go_DeckOverlayBtns[i].transform.FindChild("Overlay").gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Linear search by deck position; returns null when no own unit sits there.
        /// </summary>
        public UnitStatus GetUnitStatusByDeckPosition(int deckPosition)
        {
            for (int i = 0; i < battle.OwnUnitStatuses.Count; i++)
            {
                if (battle.OwnUnitStatuses[i].deckPosition == deckPosition)
                {
                    return battle.OwnUnitStatuses[i];
                }
            }
            return null;
        }

        public void selectUnit(GameObject go)
        {
            // "ButtonUnit02" becomes "2", then 2 - 1 = 1, so the button name carries the 1-based
            // deck position after "ButtonUnit0".
            var i = int.Parse(go.name.Replace("ButtonUnit0", string.Empty)) - 1;
            var playerUnit = GetUnitStatusByDeckPosition(i);
            // These buttons are only enabled by UpdateSelectableUnits after an item was chosen,
            // and clearSelectedDeckItem disables them again, which keeps selectedDeckItem set
            // here.
            useItem(selectedDeckItem.Item, playerUnit);
        }

        public void UpdateSelectableUnits()
        {
            // reset
            for (int i = 0; i < go_DeckOverlayBtns.Count; i++)
            {
                var go = go_DeckOverlayBtns[i];
                go.transform.FindChild("Overlay").gameObject.SetActive(true);
                go.GetComponent<BoxCollider>().enabled = false;
            }

            // Every main button overlay is turned on; a unit's deck button is unlocked only if the
            // item can be used on it, and among those units the main overlay is removed only for
            // ones that cannot act.
            for (int j = 0; j < battle.OwnUnitStatuses.Count; j++)
            {
                var playerUnit = battle.OwnUnitStatuses[j];
                var uiobj = NewQuestBattleMain.Instance.GetMainButtonObject(playerUnit);
                var go = go_DeckOverlayBtns[playerUnit.deckPosition];
                uiobj.gameObject.transform.FindChild("OverLay").gameObject.SetActive(true);
                if (battle.CanUseItemToUnit(selectedDeckItem.Item, playerUnit))
                {
                    go.transform.FindChild("Overlay").gameObject.SetActive(false);
                    go.GetComponent<BoxCollider>().enabled = true;
                    if (!playerUnit.IsActable)
                    {
                        uiobj.gameObject.transform.FindChild("OverLay").gameObject.SetActive(false);
                    }
                }
            }
        }

        public void useItem(ItemStructure item)
        {
            // Applies the item to every own unit; the sound plays whatever the effect setting,
            // unlike in the single-unit overload.
            var logs = battle.UseItem(item, battle.OwnUnitStatuses);
            SoundManager.Instance.PlaySE("SE013");

            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                foreach (var unitStatus in battle.OwnUnitStatuses)
                {
                    var go = go_DeckOverlayBtns[unitStatus.deckPosition];
                    // One effect prefab is placed under each unit's overlay button at a fixed
                    // scale and offset.
                    var obj = (GameObject)Instantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/UseItem"));
                    obj.transform.parent = go.transform;
                    obj.transform.localScale = new Vector3(2.4f, 2.0f, 1.0f);
                    obj.transform.localPosition = new Vector3(0.0f, -35.0f, -10.0f);
                }
            }

            // The selection is dropped once no unit can take the item or the count is used up,
            // e.g. ItemNum 2 with 2 used gives 0; UpdateView then redraws the counts.
            var remaining = selectedDeckItem.ItemNum - battle.GetUsedItemNum(selectedDeckItem.Item);
            if (!battle.CanUseItemToUnits(selectedDeckItem.Item, battle.OwnUnitStatuses) || remaining <= 0)
            {
                clearSelectedDeckItem();
            }
            UpdateView();
        }

        public void useItem(ItemStructure item, UnitStatus unitStatus)
        {
            // The single target is wrapped in a one-element list for the same battle call used by
            // the all-units path.
            var logs = battle.UseItem(item, new List<UnitStatus>(new UnitStatus[] { unitStatus }));

            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                SoundManager.Instance.PlaySE("SE013");
                var go = go_DeckOverlayBtns[unitStatus.deckPosition];
                var obj = (GameObject)Instantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/UseItem"));
                obj.transform.parent = go.transform;
                obj.transform.localScale = new Vector3(2.4f, 2.0f, 1.0f);
                obj.transform.localPosition = new Vector3(0.0f, -35.0f, -10.0f);
            }

            var remaining = selectedDeckItem.ItemNum - battle.GetUsedItemNum(selectedDeckItem.Item);
            if (!battle.CanUseItemToUnits(selectedDeckItem.Item, battle.OwnUnitStatuses) || remaining <= 0)
            {
                clearSelectedDeckItem();
            }
            else
            {
                // If the item stays usable, the eligible units are worked out again, since the
                // unit just treated may no longer qualify.
                UpdateSelectableUnits();
            }
            UpdateView();
        }
        /*表示アニメーション用共通関数*/

        private void setTweenPos(GameObject tgt, Vector3 defPos, Vector3 Add, float actTime, bool InOut)
        {
            // InOut true slides from the offset position to defPos (in), false from defPos to the
            // offset (out). An existing tween is disabled, retargeted, reset and re-enabled so it
            // restarts; actTime is only used when a new tween has to be created.
            var Tween = tgt.GetComponent<TweenPosition>();
            if (Tween != null)
            {
                Tween.enabled = false;
                Tween.from = (InOut) ? Add : defPos;
                Tween.to = (InOut) ? defPos : Add;
                Tween.Reset();
                Tween.enabled = true;
            }
            else
            {
                Tween = TweenPosition.Begin(tgt, actTime, (InOut) ? defPos : Add);
                Tween.from = (InOut) ? Add : defPos;
            }
        }

        private void showTween(bool vis)
        {
            const float AniTime_move = 0.1f;
            const float AniTime_alpha = 0.035f;
            const float YAdd_move = 14.0f;
            var Background = this.gameObject.transform.FindChild("Background").gameObject;
            var Contents = this.gameObject.transform.FindChild("Contents");

            if (vis)
            {
                for (int i = 0; i < Contents.childCount; i++)
                {
                    var TgtObj = Contents.GetChild(i).gameObject;
                    // The unit buttons and back button are left in place; the other children slide
                    // by a 14-unit upward offset.
                    if (TgtObj.name.IndexOf("UnitItemButtons") != -1) continue;
                    if (TgtObj.name.IndexOf("ButtonBack") != -1) continue;

                    // Reads ContentsPosList by child index, so Init must have run.
                    setTweenPos(TgtObj, ContentsPosList[i], ContentsPosList[i] + (new Vector3(0.0f, YAdd_move, 0.0f)), AniTime_move, true);

                }

                var Tween = this.gameObject.GetComponent<TweenAlpha>();
                if (Tween != null)
                {
                    Tween.enabled = false;
                    Tween.from = 0.0f;
                    Tween.to = 1.0f;
                    Tween.Reset();
                    Tween.enabled = true;
                }
                else
                {
                    // A newly created fade-in lasts 0.1 + 0.035 = 0.135 seconds, slightly longer
                    // than the slide.
                    Tween = TweenAlpha.Begin(this.gameObject, AniTime_move + AniTime_alpha, 1.0f);
                    Tween.from = 0.0f;
                }

                Tween = Background.GetComponent<TweenAlpha>();
                if (Tween != null)
                {
                    Tween.enabled = false;
                    Tween.from = 0.0f;
                    Tween.to = 0.8f;
                    // Clears the hidePopup callback a previous hide left on this reused tween,
                    // which would otherwise deactivate the popup right after it shows.
                    Tween.callWhenFinished = "";
                    Tween.Reset();
                    Tween.enabled = true;
                }
                else
                {
                    Tween = TweenAlpha.Begin(Background, AniTime_move, 0.8f);
                    Tween.from = 0.0f;
                }

            }
            else
            {
                for (int i = 0; i < Contents.childCount; i++)
                {
                    var TgtObj = Contents.GetChild(i).gameObject;
                    if (TgtObj.name.IndexOf("UnitItemButtons") != -1) continue;
                    if (TgtObj.name.IndexOf("ButtonBack") != -1) continue;

                    setTweenPos(TgtObj, ContentsPosList[i], ContentsPosList[i] + (new Vector3(0.0f, YAdd_move, 0.0f)), AniTime_move, false);

                }

                var Tween = this.gameObject.GetComponent<TweenAlpha>();
                if (Tween != null)
                {
                    Tween.enabled = false;
                    Tween.from = 1.0f;
                    Tween.to = 0.0f;
                    Tween.Reset();
                    Tween.enabled = true;
                }
                else
                {
                    // A newly created fade-out lasts 0.1 - 0.035 = 0.065 seconds, shorter than the
                    // slide.
                    Tween = TweenAlpha.Begin(this.gameObject, AniTime_move - AniTime_alpha, 0.0f);
                    Tween.from = 1.0f;
                }

                Tween = Background.GetComponent<TweenAlpha>();
                if (Tween != null)
                {
                    Tween.enabled = false;
                    Tween.from = 0.8f;
                    Tween.to = 0.0f;
                    // When the background fade ends, hidePopup deactivates the popup; this is how
                    // closePopup finally hides it.
                    Tween.callWhenFinished = "hidePopup";
                    Tween.eventReceiver = this.gameObject;
                    Tween.Reset();
                    Tween.enabled = true;
                }
                else
                {
                    Tween = TweenAlpha.Begin(Background, AniTime_move, 0.0f);
                    Tween.from = 0.8f;
                    Tween.callWhenFinished = "hidePopup";
                    Tween.eventReceiver = this.gameObject;
                }

            }
        }
    }
}
