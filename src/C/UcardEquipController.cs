/*
 * Drives the screen where one unit's hard-point slots are filled with equipment from the player's
 * stock. AfterInit counts how many copies of each equipment all units wear, picks the unit from
 * shared storage, builds the slots and stat panels, sorts the stock list and starts an
 * eight-per-page list with flicking. Touching a slot selects it, and touching it again empties it.
 * Touching a list item fills the selected slot after quantity, card and attribute checks, keeping
 * the counts, list labels and previewed stats in step. The decide button sends the slot contents
 * in order and returns to the unit selection scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Models;
using Utility;
using UIScripts.CommonParts;
using C.Object;
using C.Ucard.Object;

namespace C
{
    public class UcardEquipController : UcardListBase
    {
        #region publicInspectorAssign
        /// <summary>
        /// AfterInit takes the TableListViewController on this object as the list view, replacing
        /// any inspector value in listViewController. It is also the object flicked out and back in
        /// on page changes.
        /// </summary>
        public GameObject UcardZone;
        /// <summary>
        /// Passed to FlickListManager.SetFlickEventTrigger as the object that receives flick
        /// gestures.
        /// </summary>
        public GameObject go_BoxColider;
        /// <summary>
        /// Carries the ListPager that pages the stock list.
        /// </summary>
        public GameObject go_Pager;

        /// <summary>
        /// Parent under which InitHardPoint places one slot object per hard point.
        /// </summary>
        public GameObject goHardPointList;
        /// <summary>
        /// Its Label child holds stat labels named BaseHp, BasePower, BaseDef, BaseHeal, BaseCost
        /// and BaseLv, and it may hold a RankIcon sprite. TargetCardZone uses the same layout.
        /// </summary>
        public GameObject BaseCardZone;
        public GameObject TargetCardZone;
        public GameObject ButtonDecide;
        /// <summary>
        /// Expected to contain UnitLeft and UnitRight children, each with a DotCharacterObject that
        /// shows the selected unit.
        /// </summary>
        public GameObject CenterParts;
        public GameObject EquipDescriptionWindow;
        public GameObject goContents;
        public GameObject goBackButton;
        public GameObject goHeadline;

        /// <summary>
        /// ItemPrefab is instantiated once per list cell and HardPointPrefab once per slot.
        /// </summary>
        public GameObject ItemPrefab;
        public GameObject HardPointPrefab;

        /// <summary>
        /// Overwritten in AfterInit with the component on UcardZone.
        /// </summary>
        public TableListViewController listViewController;
        public ListPager listPager;
        public FlickListManager flickListManager;

        /// <summary>
        /// Optional. When it is absent the list is never sorted and no parameter numbers appear on
        /// the cells.
        /// </summary>
        public GameObject SortObject;
        #endregion

        #region privateInspectorAssign
        #endregion

        #region privateMembers
        /// <summary>
        /// Copy of the player's equipment list. SortItemList sorts it in place, so sorting never
        /// reorders User.St.UserEquipments itself, and drawItem reads each page out of it by index.
        /// </summary>
        private List<UserEquipmentStructure>    allItemList;                ///< 装備一覧
        /// <summary>
        /// Number of equipment entries at init, used as the pager's length.
        /// </summary>
        private int                             maxNum;                     ///< 装備最大数
        private List<string>                    facilityOwnerUcardIds;      ///< 施設遂行中のユニットのIDリスト
        /// <summary>
        /// Unit being edited. Its EquippedItemIds fill the slots and its stats fill both panels,
        /// and AfterInit stops early when no unit can be found.
        /// </summary>
        private UserCardStructure               selectedUcard;              ///< 選択されたユニット
        private CardStructure                   selectedCard;               ///< 選択されたユニットの種族
        /// <summary>
        /// Slot currently chosen. It is null until the first slot touch and stays chosen after the
        /// slot is emptied.
        /// </summary>
        private GameObject                      selectedEquipmentHolder;    ///< 選択された装備カード
        
        /// <summary>
        /// Slot objects in hard-point order. OnClickDecideButton sends the equipment ids in this
        /// same order.
        /// </summary>
        private List<GameObject>                equipmentHolder;            ///< 装備カードリスト

        /// <summary>
        /// Unadjusted stats, captured once in UpdateBaseCardZone. Every equipment effect is
        /// computed against them, in the sort comparers, in UpdateParamNumber and in the target
        /// panel.
        /// </summary>
        private int                             userCardRawHp;              ///< 未加工のユニットの状態
        private int                             userCardRawPower;           ///< 未加工のユニットの状態
        private int                             userCardRawDefense;         ///< 未加工のユニットの状態
        private int                             userCardRawHeal;            ///< 未加工のユニットの状態

        /// <summary>
        /// Effect of the equipment worn when the screen opened. UpdateTargetCardZone subtracts it
        /// from the shown stats, so the preview swaps in the new effect instead of adding to the
        /// old one.
        /// </summary>
        private int                             initialEffectHp;            ///< 装着済み装備の初期効果値
        private int                             initialEffectPower;         ///< 装着済み装備の初期効果値
        private int                             initialEffectDefense;       ///< 装着済み装備の初期効果値
        private int                             initialEffectHeal;          ///< 装着済み装備の初期効果値

        private GameObject                      footer;                     ///< フッター

        /// <summary>
        /// Maps an equipment id to how many copies all units currently wear, including the unsaved
        /// changes made on this screen. DoHaveEnough compares it with the owned number, and the
        /// list cells show it.
        /// </summary>
        private Dictionary<string, int>         equippedItemsDictionary;    ///< 装着している装備に関する情報を参照するためのディクショナリ
        #endregion

        /// <summary>
        /// 装備解説ウィンドウを開く
        /// </summary>
        /// <param name="obj">開く装備のオブジェクト</param>
        public void OpenEquipmentDescription(GameObject obj)
        {
            // Each lookup may fail quietly: a missing component, user equipment, master equipment
            // or window controller ends the call with no window shown.
            UserEquipmentObject userEquipmentObject = obj.GetComponent<UserEquipmentObject>();
            if (userEquipmentObject == null)
            {
                return;
            }
            
            UserEquipmentStructure userEquipment = userEquipmentObject.GetStructure();
            if (userEquipment == null)
            {
                return;
            }
            
            EquipmentStructure equipment = userEquipment.GetEquipment();
            if (equipment == null)
            {
                return;
            }
            
            EquipDescriptionWindowController equipDescriptionWindowController = EquipDescriptionWindow.GetComponent<EquipDescriptionWindowController>();
            if (equipDescriptionWindowController == null)
            {
                return;
            }
            equipDescriptionWindowController.Open(equipment);
        }
        
        /// <summary>
        /// 選択されたユニットのハードポイントに、指定された装備を配置できるかを返す<br/>
        /// </summary>
        /// <returns>指定された装備の数が装着数を上回るか？</returns>
        /// <param name="userEquipment">調べる装備</param>
        private bool DoHaveEnough(UserEquipmentStructure userEquipment)
        {
            if(userEquipment == null)
            {
                return false;
            }
            
            string equipmentId = userEquipment.Id;
            // Ids that AggregateEquippedItems never registered are refused.
            if (!equippedItemsDictionary.ContainsKey(equipmentId))
            {
                return false;
            }

            // At least one owned copy must still be unworn. Owning Num 2 with 2 worn across all
            // units gives 2 > 2, which is false; owning 3 gives true.
            int num = equippedItemsDictionary[equipmentId];
            return userEquipment.Num > num;
        }

        /// <summary>
        /// 選択されたユニットのハードポイントに、指定された装備を配置できるかを返す<br/>
        /// </summary>
        /// <returns>装備の許可属性にユニットの属性が含まれるか？</returns>
        /// <param name="userEquipment">調べる装備</param>
        private bool DoesAttributeMatch(UserEquipmentStructure userEquipment)
        {
            if (userEquipment == null)
            {
                return false;
            }

            EquipmentStructure equipment = userEquipment.GetEquipment();
            if (equipment == null)
            {
                return false;
            }

            // A null or empty allowed-attribute list means no restriction, so any unit passes.
            if (equipment.AllowedAttrIds == null)
            {
                return true;
            }

            if (equipment.AllowedAttrIds.Count == 0)
            {
                return true;
            }

            // Otherwise the selected unit's card type key must appear in the list.
            return equipment.AllowedAttrIds.Contains(selectedCard.TypeKey);
        }

        /// <summary>
        /// 選択されたユニットのハードポイントに、指定された装備を配置できるかを返す<br/>
        /// </summary>
        /// <returns>装備の許可カードにユニットのカードが含まれるか？</returns>
        /// <param name="userEquipment">調べる装備</param>
        private bool DoesCardMatch(UserEquipmentStructure userEquipment)
        {
            if (userEquipment == null)
            {
                return false;
            }

            EquipmentStructure equipment = userEquipment.GetEquipment();
            if (equipment == null)
            {
                return false;
            }

            // A null or empty allowed-card list leaves the item open to every card.
            if (equipment.AllowedCardIds == null)
            {
                return true;
            }

            if (equipment.AllowedCardIds.Count == 0)
            {
                return true;
            }

            // Otherwise the unit's CardId, not its own user-card Id, must be listed.
            return equipment.AllowedCardIds.Contains(selectedUcard.CardId);
        }

        
        /// <summary>
        /// ユニットが装備しているジュエルに関する情報を持つディクショナリを更新する 
        /// </summary>
        /// <param name="userEquipment">Selectedequipment.</param>
        private void AggregateEquippedItems(UserEquipmentStructure userEquipment)
        {
            // The table is rebuilt from User.St alone on each call, so calling it again gives the
            // same result whatever the argument.
            equippedItemsDictionary.Clear();

            // 所持している装備を装着数0で登録する
            foreach (UserEquipmentStructure e in User.St.UserEquipments)
            {
                // Every owned id starts at zero, so later indexer lookups such as the one in
                // drawItem always find a key for an owned item.
                if (!equippedItemsDictionary.ContainsKey(e.Id))
                {
                    equippedItemsDictionary.Add(e.Id, 0);
                }
            }
            
            // Counts worn copies across every unit, the selected one included. Empty slots are
            // skipped, and a worn id missing from the owned list still gets an entry. Example:
            // unit one wears A plus an empty slot and unit two wears A, which gives A = 2.
            foreach (UserCardStructure u in User.St.Ucards)
            {
                foreach (string id in u.EquippedItemIds)
                {
                    if (string.IsNullOrEmpty(id))
                    {
                        continue;
                    }

                    if (!equippedItemsDictionary.ContainsKey(id))
                    {
                        equippedItemsDictionary.Add(id, 0);
                    }
                    equippedItemsDictionary[id]++;
                }
            }
        }

        /// <summary>
        /// Setup runs in dependency order. The count table comes before anything reads it, and the
        /// slots are built before UpdateTargetCardZone walks them. UpdateBaseCardZone runs before
        /// sorting because the comparers use the raw stats it stores. The pager handler is
        /// registered before the list-view coroutine asks the pager to update.
        /// </summary>
        public override void AfterInit()
        {
            User = G.Instance.User;
            equippedItemsDictionary = new Dictionary<string, int>();
            // The table is built once per owned equipment entry. With no owned equipment it stays
            // empty, which matches the empty list drawn later.
            User.St.UserEquipments.ForEach((equipment) => { AggregateEquippedItems(equipment); });

            // フッターを隠す
            footer = GameObject.FindWithTag("Footer");
            if (footer != null)
            {
                footer.SetActive(false);
            }

            // UcardEquipCharaSelectからの遷移時であれば、選択済みユニットを参照する
            selectedUcard = G.Instance.Storage.Get(UcardEquipCharaSelectController.SELECT_EVO_BASE_CARD) as UserCardStructure;

            // 呼び出し元が設定されていない場合 (Debug)
            if (selectedUcard == null)
            {
                // Falls back to the first unit with at least one hard point. If there is none,
                // setup stops here and no slots, list or buttons are created.
                selectedUcard = User.St.Ucards.Find((ucard) => ucard.GetHardPointCount() > 0);
                if (selectedUcard == null)
                {
                    return;
                }
            }

            selectedCard = selectedUcard.Card;
            // The slots must exist before UpdateTargetCardZone, which sums their equipment.
            InitHardPoint();

            // 施設稼働中のUcardIds
            facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();

            // ボタンイベント登録
            setButtonEvents();

            setupSortButtonObjects();
        
            // Copied so that sorting leaves the user's own list untouched.
            allItemList = new List<UserEquipmentStructure>(User.St.UserEquipments);
            maxNum = allItemList.Count;
            SetUcardCountLabel(User.St.MaxUcardCount, maxNum);

            // Fills the raw stats that the sort comparers and effect previews rely on, so this
            // call has to come before SortItemList.
            UpdateBaseCardZone();
            UpdateTargetCardZone();
            
            // Applies the sort already chosen on the sort control, so the first page comes up
            // ordered.
            if (SortObject != null)
            {
                SortObjectController sortObjctController = SortObject.GetComponent<SortObjectController>();
                if(sortObjctController != null)
                {
                    SortItemList(sortObjctController.GetCurrentSortType());
                }
            }

            // listView
            listViewController = UcardZone.GetComponent<TableListViewController>();
            listViewController.OffsetTop = -50f;
            listViewController.ObjectHeight = 64f;
            listViewController.ObjectWidth = 80f;
            
            listViewController.BreakCount = 4;

            // listLength
            listPager = go_Pager.GetComponent<ListPager>();
            // Eight items per page, matching the eight cells created by InitListView(8) below.
            listPager.Init(maxNum, 8);
            // Restores the page that setPageItems last saved for this scene.
            listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
            listPager.UpdateView();
            // From here on, the pager calls setPageItems to draw its pages.
            listPager.updateListViewHandler += this.setPageItems;

            // フリック
            flickListManager = this.gameObject.AddComponent<FlickListManager>();
            // The flick manager is bound to this pager and listens for gestures on go_BoxColider.
            flickListManager.Init(listPager);
            flickListManager.SetFlickEventTrigger(go_BoxColider);

            // Eventより先に初期化を終わらせる
            StartCoroutine(InitListView(8));

            // The handler is passed by name as a string, so it must keep matching
            // OnClickDecideButton.
            SetButtonEvent(ButtonDecide, "OnClick", this.gameObject, "OnClickDecideButton", true);
        
            InitUnitImage();
        
            // ソート通知用イベント登録
            if (SortObject != null)
            {
                // Later sort changes re-sort the list and redraw it through OnSortChange.
                SortObjectController sortController = SortObject.GetComponent<SortObjectController>();
                if (sortController != null)
                {
                    sortController.SortChangeEvent += OnSortChange;
                }
            }
        }

        /// <summary>
        /// 装備ハードポイントの上に表示されている数字を更新する処理
        /// </summary>
        private void UpdateParamNumber()
        {
            // ソート状態取得
            SortObjectControllerSortType sortType = SortObjectControllerSortType.Undefined;
            
            // Without a sort control, or with an undefined sort, the numbers are left unchanged.
            if (SortObject != null)
            {
                SortObjectController sortController = SortObject.GetComponent<SortObjectController>();
                if (sortController != null)
                {
                    sortType = sortController.GetCurrentSortType();
                }
            }

            // 一致するソートタイプがないならBreak
            if (sortType == SortObjectControllerSortType.Undefined)
            {
                return;
            }

            // UI表示を最新にする
            List<GameObject> gameObjectList = listViewController.GetGameObjects();
            foreach (GameObject go in gameObjectList)
            {
                UserEquipmentObject uiObject = go.gameObject.GetComponent<UserEquipmentObject>();
                if (uiObject == null)
                {
                    continue;
                }
                
                var userEquipmentStructure = uiObject.GetUserEquipment();
                if (userEquipmentStructure == null)
                {
                    continue;
                }

                var eqStruct = userEquipmentStructure.GetEquipment();
                if (eqStruct == null)
                {
                    continue;
                }
                
                var effect = eqStruct.GetEffect();
                if (effect == null)
                {
                    continue;
                }
                
                // Power pairs with the attack effect, Defense with defense, Heal with heal and Hp
                // with life. For example, sorting by Power shows GetAttackEffect(userCardRawPower)
                // for each cell.
                switch (sortType)
                {
                    case SortObjectControllerSortType.Power:
                        uiObject.SetParamDelta(effect.GetAttackEffect(userCardRawPower));
                        break;

                    case SortObjectControllerSortType.Defense:
                        uiObject.SetParamDelta(effect.GetDefenseEffect(userCardRawDefense));
                        break;

                    case SortObjectControllerSortType.Heal:
                        uiObject.SetParamDelta(effect.GetHealEffect(userCardRawHeal));
                        break;

                    case SortObjectControllerSortType.Hp:
                        uiObject.SetParamDelta(effect.GetLifeEffect(userCardRawHp));
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// ソート切り替えイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="type">ソートタイプ</param>
        public void OnSortChange(GameObject sender, SortObjectControllerSortType type)
        {
            // Sorts first, then asks the pager to refresh so the new order is drawn on the current
            // page.
            SortItemList(type);
            StartCoroutine(listPager.UpdatePage());
        }

        /// <summary>
        /// 指定されたソートタイプに合致する順番にリストをソートする処理
        /// </summary>
        /// <param name="type">ソートタイプ</param>
        private void SortItemList(SortObjectControllerSortType type)
        {
            // List.Sort is not stable, so items that compare equal may swap places between sorts.
            // Any other type leaves the order unchanged.
            switch (type)
            {
                case SortObjectControllerSortType.Power:
                    allItemList.Sort((UserEquipmentStructure x, UserEquipmentStructure y) => { return ComparePower(x,y); } );
                    break;

                case SortObjectControllerSortType.Defense:
                    allItemList.Sort((UserEquipmentStructure x, UserEquipmentStructure y) => { return CompareDefense(x,y); } );
                    break;

                case SortObjectControllerSortType.Heal:
                    allItemList.Sort((UserEquipmentStructure x, UserEquipmentStructure y) => { return CompareHeal(x,y); } );
                    break;

                case SortObjectControllerSortType.Hp:
                    allItemList.Sort((UserEquipmentStructure x, UserEquipmentStructure y) => { return CompareHp(x,y); } );
                    break;

                default:
                    break;
            }
        }
        
        /// <summary>
        /// 比較関数
        /// </summary>
        /// <remarks>
        /// x,yの合計値を比較する
        /// 差があればそれを返し
        /// 差がなければ次ソート項目の差を返す
        /// -
        /// 比較関数はソートの過程で複数回呼ばれる。なので重たくしないように！
        /// </remarks>
        private int ComparePower(UserEquipmentStructure x, UserEquipmentStructure y)
        {
            // Returns x minus y, so List.Sort puts the smaller attack gain first.
            int comparedValue = 0;
            
            comparedValue += x.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower) - y.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower);
            if(comparedValue != 0)
            {
                return comparedValue;
            }
            
            // Ties fall back to the sum of the other three gain differences. Example: with equal
            // attack, x defense 5 against y heal 3 and everything else 0 gives 5 - 3 = 2, so x
            // goes after y.
            comparedValue += x.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense) - y.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense);
            comparedValue += x.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal) - y.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal);
            comparedValue += x.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp) - y.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp);
            return comparedValue;
        }

        /// <summary>
        /// 比較関数
        /// </summary>
        /// <remarks>
        /// x,yの合計値を比較する
        /// 差があればそれを返し
        /// 差がなければ次ソート項目の差を返す
        /// -
        /// 比較関数はソートの過程で複数回呼ばれる。なので重たくしないように！
        /// </remarks>
        private int CompareDefense(UserEquipmentStructure x, UserEquipmentStructure y)
        {
            // Same scheme as ComparePower with defense as the primary key. Ties use the summed
            // attack, heal and life differences, and the smaller defense gain comes first.
            int comparedValue = 0;
            
            comparedValue += x.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense) - y.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense);
            if (comparedValue != 0)
            {
                return comparedValue;
            }
            
            comparedValue += x.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower) - y.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower);
            comparedValue += x.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal) - y.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal);
            comparedValue += x.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp) - y.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp);
            return comparedValue;
        }

        /// <summary>
        /// 比較関数
        /// </summary>
        /// <remarks>
        /// x,yの合計値を比較する
        /// 差があればそれを返し
        /// 差がなければ次ソート項目の差を返す
        /// -
        /// 比較関数はソートの過程で複数回呼ばれる。なので重たくしないように！
        /// </remarks>
        private int CompareHeal(UserEquipmentStructure x, UserEquipmentStructure y)
        {
            // Same scheme with heal as the primary key. Ties use the summed attack, defense and
            // life differences.
            int comparedValue = 0;

            comparedValue += x.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal) - y.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal);
            if (comparedValue != 0)
            {
                return comparedValue;
            }

            comparedValue += x.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower) - y.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower);
            comparedValue += x.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense) - y.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense);
            comparedValue += x.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp) - y.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp);
            return comparedValue;
        }

        /// <summary>
        /// 比較関数
        /// </summary>
        /// <remarks>
        /// x,yの合計値を比較する
        /// 差があればそれを返し
        /// 差がなければ次ソート項目の差を返す
        /// -
        /// 比較関数はソートの過程で複数回呼ばれる。なので重たくしないように！
        /// </remarks>
        private int CompareHp(UserEquipmentStructure x, UserEquipmentStructure y)
        {
            // Same scheme with life as the primary key. Ties use the summed attack, defense and
            // heal differences.
            int comparedValue = 0;

            comparedValue += x.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp) - y.GetEquipment().GetEffect().GetLifeEffect(userCardRawHp);
            if (comparedValue != 0)
            {
                return comparedValue;
            }

            comparedValue += x.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower) - y.GetEquipment().GetEffect().GetAttackEffect(userCardRawPower);
            comparedValue += x.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense) - y.GetEquipment().GetEffect().GetDefenseEffect(userCardRawDefense);
            comparedValue += x.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal) - y.GetEquipment().GetEffect().GetHealEffect(userCardRawHeal);
            return comparedValue;
        }

        /// <summary>
        /// 決定ボタン押下時のハンドラ
        /// </summary>
        private void OnClickDecideButton()
        {
            // 装着情報の取得
            ModifyEquipment api = new ModifyEquipment();

            // The request identifies the unit by the user card's Id, not by its CardId.
            api.St.CardId = selectedUcard.Id;
            api.St.EquippedItemIds = new List<string>();

            // Adds one entry per slot in slot order, with null for an empty slot, so the request
            // carries positions as well as ids. Holders without an EquipmentObject add nothing.
            foreach (var holderObj in equipmentHolder)
            {
                EquipmentObject eqo = holderObj.GetComponent<EquipmentObject>();
                if (eqo == null)
                {
                    continue;
                }

                EquipmentStructure es = eqo.GetEquipment();
                if (es == null)
                {
                    api.St.EquippedItemIds.Add(null);
                    continue;
                }

                api.St.EquippedItemIds.Add(es.Id);
            }
            
            // The scene changes once the request's coroutine calls back. The result value is not
            // inspected here.
            StartCoroutine(api.Process((result) =>
            {
                changeSceneCall("UcardEquipCharaSelect");
            }));
        }

        /// <summary>
        /// Both the left and right unit images show the selected unit's card. A missing child or
        /// component silently skips that side.
        /// </summary>
        private void InitUnitImage()
        {
            Transform centerParts = CenterParts.transform;
            Transform unitLeft = centerParts.FindChild("UnitLeft");
            if (unitLeft != null)
            {
                // dotChara
                Transform dotChara = unitLeft.FindChild("DotCharacterObject");
                if (dotChara != null)
                {
                    DotCharacterImageObject obj = dotChara.GetComponent<DotCharacterImageObject>();
                    if (obj != null)
                    {
                        obj.Init(selectedCard);
                    }
                }
            }

            Transform unitRight = centerParts.FindChild("UnitRight");
            if (unitRight != null)
            {
                // dotChara
                Transform dotChara = unitRight.FindChild("DotCharacterObject");
                if (dotChara != null)
                {
                    DotCharacterImageObject obj = dotChara.GetComponent<DotCharacterImageObject>();
                    if (obj != null)
                    {
                        obj.Init(selectedCard);
                    }
                }
            }
        }

        /// <summary>
        /// 基準ユニットの状態を表示させる処理
        /// </summary>
        private void UpdateBaseCardZone()
        {
            // The raw and initial-effect values are stored here once and reused by every later
            // preview and sort, so this must run before them.
            userCardRawHp = selectedUcard.UnadjustedHp;
            userCardRawPower = selectedUcard.UnadjustedPower;
            userCardRawDefense = selectedUcard.UnadjustedDefence;
            userCardRawHeal = selectedUcard.UnadjustedHeal;
            
            // Holds the effect of what the unit currently wears. UpdateTargetCardZone subtracts it
            // so that the slots' new total replaces it.
            initialEffectHp = selectedUcard.GetEquipEffectValueHp();
            initialEffectPower = selectedUcard.GetEquipEffectValuePower();
            initialEffectDefense = selectedUcard.GetEquipEffectValueDefense();
            initialEffectHeal = selectedUcard.GetEquipEffectValueHeal();

            Transform trans = BaseCardZone.transform.FindChild("Label");
            if (trans == null)
            {
                return;
            }

            // Labels are matched by object name, and children with other names are left as they
            // are. The values shown are the unit's current stats, with equipment already included.
            for (int i = 0; i < trans.childCount; ++i)
            {
                Transform child = trans.GetChild(i);
                string name = child.name;

                if (name == "BaseDef")
                {
                    UpdateText(child.gameObject, selectedUcard.Defence.ToString());
                }
                else if (name == "BaseHeal")
                {
                    UpdateText(child.gameObject, selectedUcard.Heal.ToString());
                }
                else if (name == "BaseHp")
                {
                    UpdateText(child.gameObject, selectedUcard.Hp.ToString());
                }
                else if (name == "BasePower")
                {
                    UpdateText(child.gameObject, selectedUcard.Power.ToString());
                }
                else if (name == "BaseCost")
                {
                    UpdateText(child.gameObject, selectedUcard.BattlePt.ToString());
                }
                else if (name == "BaseLv")
                {
                    UpdateText(child.gameObject, selectedUcard.Level.ToString());
                }
            }

            Transform rankIcon = BaseCardZone.transform.FindChild("RankIcon");
            if (rankIcon != null)
            {
                // Shows the icon of the unit's card type.
                rankIcon.gameObject.GetComponent <UISprite>().spriteName = selectedCard.Type.IconSpriteName;
            }
        }

        /// <summary>
        /// 更新済ユニットの状態を表示させる処理
        /// </summary>
        private void UpdateTargetCardZone()
        {
            // 効果を集計する
            EquipmentEffectAccumulator accumulated = new EquipmentEffectAccumulator();

            // Merges the effects of every filled slot into one accumulator. Empty slots and
            // missing data add nothing.
            foreach (var holderObj in equipmentHolder)
            {
                EquipmentObject eqo = holderObj.GetComponent<EquipmentObject>();
                if (eqo == null)
                {
                    continue;
                }

                EquipmentStructure es = eqo.GetEquipment();
                if (es == null)
                {
                    continue;
                }

                EquipmentEffectStructure ees = es.GetEffect();
                if (ees == null)
                {
                    continue;
                }

                accumulated.Merge(ees);
            }

            Transform trans = TargetCardZone.transform.FindChild("Label");
            if (trans == null)
            {
                return;
            }

            // 集計結果を元にステータスを算出する
            int addHp = accumulated.GetLifeEffect(userCardRawHp);
            int addPower = accumulated.GetAttackEffect(userCardRawPower);
            int addDefense = accumulated.GetDefenseEffect(userCardRawDefense);
            int addHeal = accumulated.GetHealEffect(userCardRawHeal);


            // Shown stat = current stat - effect worn at open + effect of the slots now. Example:
            // Power 120, with 20 from equipment at open and 35 from the slots now, gives 35 - 20 +
            // 120 = 135.
            int sumHp = addHp - initialEffectHp + selectedUcard.Hp;
            int sumPower = addPower - initialEffectPower + selectedUcard.Power;
            int sumDefense = addDefense - initialEffectDefense + selectedUcard.Defence;
            int sumHeal = addHeal - initialEffectHeal + selectedUcard.Heal;

            for (int i = 0; i < trans.childCount; ++i)
            {
                Transform child = trans.GetChild(i);
                string name = child.name;

                // The colour prefix compares the effect at open with the slots' effect, not the
                // totals. Cost and level are shown unchanged because equipment does not alter them
                // here.
                if (name == "BaseDef")
                {
                    UpdateText(child.gameObject, GetStatusPrefix(initialEffectDefense, addDefense) + sumDefense.ToString());
                }
                else if (name == "BaseHeal")
                {
                    UpdateText(child.gameObject, GetStatusPrefix(initialEffectHeal, addHeal) + sumHeal.ToString());
                }
                else if (name == "BaseHp")
                {
                    UpdateText(child.gameObject, GetStatusPrefix(initialEffectHp, addHp) + sumHp.ToString());
                }
                else if (name == "BasePower")
                {
                    UpdateText(child.gameObject, GetStatusPrefix(initialEffectPower, addPower) + sumPower.ToString());
                }
                else if (name == "BaseCost")
                {
                    UpdateText(child.gameObject, selectedUcard.BattlePt.ToString());
                }
                else if (name == "BaseLv")
                {
                    UpdateText(child.gameObject, selectedUcard.Level.ToString());
                }
            }

            Transform rankIcon = TargetCardZone.transform.FindChild("RankIcon");
            if (rankIcon != null)
            {
                rankIcon.gameObject.GetComponent<UISprite>().spriteName = selectedCard.Type.IconSpriteName;
            }
        }

        /// <summary>
        /// 前後のステータスを比較し、ステータスを表示する為のプレフィックスを作成する
        /// </summary>
        /// <param name="originalValue">比較元</param>
        /// <param name="currentValue">比較先</param>
        private string GetStatusPrefix(int originalValue, int currentValue)
        {
            string prefix = string.Empty;

            // Returns NGUI colour markup: red when the new effect is lower than at open, the blue
            // code when it is higher, and nothing when they are equal. Example: 20 at open and 35
            // now gives the blue code.
            if (originalValue > currentValue)
            {
                prefix = "[ff0000]";
            }
            else if (originalValue < currentValue)
            {
                prefix = "[00aaff]";
            }
            return prefix;
        }

        /// <summary>
        /// ハードポイント初期化
        /// </summary>
        private void InitHardPoint()
        {
            // Spaces the slots 80 apart and shifts them so the row is centred. Three hard points
            // give width 80 and x positions -80, 0 and 80; one hard point gives 0.
            float width = 40f * (selectedUcard.GetHardPointCount() - 1);

            equipmentHolder = new List<GameObject>();

            for (int i = 0; i < selectedUcard.GetHardPointCount(); ++i)
            {
                GameObject go_hardPoint =  GetInstantiate(this.HardPointPrefab);
                equipmentHolder.Add(go_hardPoint);

                Transform tr = go_hardPoint.transform;
                tr.parent = goHardPointList.transform;
                tr.localScale = Vector3.one;
                tr.localPosition = new Vector3(-width + i * 80, 0, 0);
                
                EquipmentObject eo = go_hardPoint.GetComponent<EquipmentObject>();
                if (eo != null)
                {
                    EquipmentStructure es = null;

                    // Slots past the end of EquippedItemIds start empty.
                    if (i < selectedUcard.EquippedItemIds.Count)
                    {
                        es = EquipmentStructure.Get(selectedUcard.EquippedItemIds[i]);
                    }

                    // The slot reports touches by name to TouchCallback on this object.
                    eo.Init(es, i, this.gameObject, "TouchCallback");
                    eo.UpdateView();
                    eo.UpdateImage();
                }
            }
        }

        /// <summary>
        /// TouchCallback
        /// </summary>
        public void TouchCallback(GameObject obj)
        {
            // 解除
            if (object.ReferenceEquals(selectedEquipmentHolder, obj))
            {
                // ResetCursor
                EquipmentObject eo = selectedEquipmentHolder.GetComponent<EquipmentObject>();
                // Touching the slot that is already selected empties it. The slot stays selected,
                // so the next list tap fills it again.
                if (eo != null)
                {
                    EquipmentStructure equipment = eo.GetEquipment();
                    if (equipment != null)
                    {
                        // Returns the worn copy to the stock count, then refreshes the count label
                        // on any visible list cell with the same id. Cells on other pages pick up
                        // the new count later from drawItem.
                        equippedItemsDictionary[equipment.Id]--;

                        // 装着を解除したので数量を戻す
                        // データを持たないObjectは無視して良い 無視しなくてもreturnされるだけだが
                        List<GameObject> gameObjects = listViewController.GetGameObjects();
                        foreach (var go in gameObjects)
                        {
                            var ueObject = go.GetComponent<UserEquipmentObject>();
                            if (ueObject == null)
                            {
                                continue;
                            }
                            
                            var userEquipment = ueObject.GetUserEquipment();
                            if (userEquipment == null)
                            {
                                continue;
                            }
                            
                            if (userEquipment.Id == equipment.Id)
                            {
                                ueObject.ModifyEquippedNumber(equippedItemsDictionary[equipment.Id]);
                            }
                        }
                    }
                    
                    // The preview is recomputed after the slot is cleared, so its effect drops
                    // out.
                    eo.SetEquipment(null);
                    eo.UpdateView();
                    eo.UpdateImage();
                    UpdateTargetCardZone();
                }
            }
            else
            {
                // 別が選ばれた
                selectedEquipmentHolder = obj;

                // Only the touched slot gets the cursor and every other slot is told to reset.
                // Slots without a receiver ignore the message.
                foreach (GameObject go in equipmentHolder)
                {
                    if (object.ReferenceEquals(go, selectedEquipmentHolder))
                    {
                        go.SendMessage("SetCursor", SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        go.SendMessage("ResetCursor", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        /// <summary>
        /// UserEquipment側より送られたタッチイベント<br/>
        /// 選択中のハードポイントに、タッチされた装備を装着する
        /// </summary>
        /// <param name="obj">Object.</param>
        public void UserEquipmentTouchCallback(GameObject obj)
        {
            // 何も選ばれてないとき
            {
                // Nothing happens until a slot has been chosen.
                if (this.selectedEquipmentHolder == null)
                {
                    return;
                }

                if (this.selectedUcard == null)
                {
                    return;
                }
            }

            UserEquipmentObject userEquipmentObject = obj.GetComponent<UserEquipmentObject>();
            if (userEquipmentObject == null)
            {
                return;
            }
            
            EquipmentObject equipmentObject = selectedEquipmentHolder.GetComponent<EquipmentObject>();
            if (equipmentObject == null)
            {
                return;
            }

            // Checks run in this order: spare copies, allowed cards, then allowed attributes. The
            // first failure shows its popup and leaves the slot unchanged. The quantity check
            // still counts the slot's current item as worn.
            UserEquipmentStructure userEquipment = userEquipmentObject.GetUserEquipment();
            if (userEquipment == null)
            {
                return;
            }
            
            // 足りない
            if (!DoHaveEnough(userEquipment))
            {
                PopupArea.Instance.Show(FormatText.EQUIPMENT_DO_NOT_HAVE_ENOUGH, null);
                return;
            }

            // 選ぼうとしている装備の許可カードIDにユニットのカードが含まれない場合
            if (!DoesCardMatch(userEquipment))
            {
                PopupArea.Instance.Show(FormatText.EQUIPMENT_CANNOT_EQUIP, null);
                return;
            }

            // 選ぼうとしている装備とカード種族タイプの許可種族に一致しない場合
            if (!DoesAttributeMatch(userEquipment))
            {
                PopupArea.Instance.Show(FormatText.EQUIPMENT_CANNOT_EQUIP, null);
                return;
            }

            // 装着し直し
            EquipmentStructure oldEquipment = equipmentObject.GetEquipment();
            // 装着しているnullではない
            if (oldEquipment != null)
            {
                // When replacing, releases the old item's copy and updates the labels of visible
                // cells showing it, before the new item's copy is counted.
                equippedItemsDictionary[oldEquipment.Id]--;
                
                // 着脱して基準値を戻す
                // データを持たないObjectは無視して良い 無視しなくてもreturnされるだけだが
                List<GameObject> gameObjects = listViewController.GetGameObjects();
                foreach (var go in gameObjects)
                {
                    var ueObject = go.GetComponent<UserEquipmentObject>();
                    if (ueObject == null)
                    {
                        continue;
                    }
                    
                    var ue = ueObject.GetUserEquipment();
                    if (ue == null)
                    {
                        continue;
                    }
                    
                    if (ue.Id == oldEquipment.Id)
                    {
                        ueObject.ModifyEquippedNumber(equippedItemsDictionary[oldEquipment.Id]);
                    }
                }
            }

            // Counts the new copy and updates the touched cell's label. The key exists because
            // every owned id was registered at zero.
            equippedItemsDictionary[userEquipment.Id]++;
            userEquipmentObject.ModifyEquippedNumber(equippedItemsDictionary[userEquipment.Id]);

            // The slot keeps the master equipment, which OnClickDecideButton and
            // UpdateTargetCardZone read later.
            equipmentObject.SetEquipment(userEquipment.GetEquipment());
            equipmentObject.UpdateView();
            equipmentObject.UpdateImage();

            UpdateTargetCardZone();
        }

        // ====================== リストビュー初期化 ======================
        /// <summary>
        /// 基準となるユニットのリスト
        /// </summary>
        private List<UserCardStructure> GetBaseCandidates()
        {
            // Returns a new list holding every unit, so changes to the list itself leave
            // User.St.Ucards unaffected. The unit objects themselves are shared.
            List<UserCardStructure> allUcards = User.St.Ucards;
            List<UserCardStructure> matchedUcards = new List<UserCardStructure>();

            foreach (UserCardStructure ucard in allUcards)
            {
                matchedUcards.Add(ucard);
            }

            return matchedUcards;
        }

        /// <summary>
        /// アイテムリスト初期化
        /// </summary>
        public IEnumerator InitListView(int perPage)
        {
            // Creates perPage reusable cells, one per frame. Each reports taps to
            // UserEquipmentTouchCallback and long presses of 0.5 seconds to OnLongTapOnEquipment.
            // Cells start hidden until a page fills them.
            for (int i = 0; i < perPage; i++)
            {
                GameObject item = GetInstantiate(this.ItemPrefab);

                this.listViewController.AddListGameObject(item);
                UserEquipmentObject equipObj = item.GetComponent<UserEquipmentObject>();
                if (equipObj != null)
                {
                    equipObj.Init(this.gameObject, "UserEquipmentTouchCallback");
                }

                // 長押し
                UIButtonTouchMessage.SetLongTapButtonEvent(item, 0.5f, this.gameObject, "OnLongTapOnEquipment", null);
                
                // 初期は見えない状態にしておく
                item.SetActive(false);

                yield return null;
            }
            // Once all cells exist, asks the pager to refresh so the page is drawn into them.
            StartCoroutine(listPager.UpdatePage());
        }

        /// <summary>
        /// 装備画像長押しイベントの処理
        /// </summary>
        public void OnLongTapOnEquipment(GameObject source)
        {
            this.OpenEquipmentDescription(source);
        }

        /// <summary>
        ///ListPagerの中より呼ばれるやつ
        /// </summary>
        public IEnumerator setPageItems(int update, int page, int perPage)
        {
            // ページ切り替え時はアイテムを初期化してフリックアウトさせる
            if(update != 0)
            {
                // A non-zero update marks a page change and is passed on as the flick direction.
                // The cells are reset and flicked out before the new data goes in.
                for (int i = 0; i < perPage; i++)
                {
                    GameObject go = listViewController.GetGameObjectByIndex(i);
                    initItemObj(go);
                }
                yield return StartCoroutine(flickListManager.FlickOutTween(UcardZone, update));
            }

            // Fills the cells one at a time, each drawItem taking at least a frame.
            for (int i = 0; i < perPage; i++)
            {
                yield return StartCoroutine(drawItem(i, page, perPage));
            }
            
            // ページ切り替え時はアイテムを更新し終わったらフリックインさせる
            if(update != 0)
            {
                yield return StartCoroutine(flickListManager.FlickInTween(UcardZone, update));
            }
            
            // Saves the page under the scene name, which AfterInit restores when the screen opens
            // again.
            this.listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
            yield return null;
            
            // 装備パラメータ情報の表示
            UpdateParamNumber();
        }

        /// <summary>
        /// アイテム表示アニメーション
        /// </summary>
        private IEnumerator drawItem(int idx, int page, int perPage)
        {
            GameObject go = listViewController.GetGameObjectByIndex(idx);
            // Pages are 1-based: with perPage 8, page 2 and cell 3, the index is 8 * 1 + 3 = 11.
            // Past the end of the list, the cell is hidden.
            UserEquipmentStructure uitem = getUserItemByIndex(perPage * (page - 1) + idx);
            if (uitem == null)
            {
                go.SetActive(false);
                yield return null;
                yield break;
            }

            // 表示
            go.SetActive(true);
            
            UserEquipmentObject io = go.GetComponent<UserEquipmentObject>();

            initItemObj(go);

            // The cell is reset before it receives the new equipment, its position and its image.
            io.SetStructure(uitem);
            io.SetPosition(idx, listViewController);
            io.SetAsGrayReset();
            io.UpdateImage();

            // ここから集計して数表示
            io.ModifyEquippedNumber(equippedItemsDictionary[uitem.Id]);

            yield return null;
        }

        /// <summary>
        ///アイテムを初期化する
        /// </summary>
        /// <param name="go">Go.</param>
        private void initItemObj(GameObject go)
        {
            // ロードが終わってないかもしれないエレメントを隠す
            go.transform.FindChild("E").gameObject.SetActive(false);
            // Each named child must exist, because FindChild's result is used without a check.
            // Only the Num child is left visible.
            go.transform.FindChild("LoadBG").gameObject.SetActive(false);
            go.transform.FindChild("Name").gameObject.SetActive(false);
            go.transform.FindChild("Loading").gameObject.SetActive(false);
            go.transform.FindChild("Num").gameObject.SetActive(true);
        }

        /// <summary>
        /// インデックスからユーザー装備を取得
        /// </summary>
        public UserEquipmentStructure getUserItemByIndex(int index)
        {
            // Returns null at or beyond the end, which drawItem treats as an empty cell.
            if (allItemList.Count > index)
            {
                return allItemList[index];
            }
            return null;
        }

        /// <summary>
        /// ボタンイベント登録
        /// </summary>
        private void setButtonEvents()
        {
            // 戻る
            SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn", true);
        }

        /// <summary>
        /// ボタンイベント押下　戻る
        /// </summary>
        private void onClickgoBackBtn()
        {
            // Leaves without sending anything, so slot changes made on this screen are not sent.
            changeSceneCall("UcardEquipCharaSelect");
        }

        /// <summary>
        /// Shows the footer that AfterInit hid, then switches scene. Both the back path and the
        /// decide path use this.
        /// </summary>
        private void changeSceneCall(string sceneName)
        {
            // フッターを表示する
            if (footer != null)
            {
                footer.SetActive(true);
            }

            StartCoroutine(ChangeScene(sceneName, "default"));
        }
    }
}
