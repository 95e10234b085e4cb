/*
 * Reusable panel that shows a caller-supplied card list as 16-slot flick-paged pages and forwards
 * taps and long taps to subscribers through events. AfterInit runs its setup only once, guarded by
 * initialized: it builds the grid, a pager sized to zero, the flick manager and all slots in one
 * frame. SetUcardList runs that setup if it has not happened yet, then replaces the list, resizes
 * the pager and jumps to page 1, which redraws the slots through SetPageItems and DrawItem. A card
 * is drawn under a black screen when IsAvailable rejects it because it is locked, in the deck,
 * owned by a facility, or refused by an optional caller predicate. Slot colliders start disabled
 * and change only through EnableItemCollider and DisableItemCollider.
 */
using C.Object;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UIScripts.CommonParts;
using UnityEngine;
using Utility;

namespace C
{
  /// <summary>
  /// カード一覧機能のキャラクター一覧パネル
  /// </summary>
  public class UcardListPanelController : drataLorBehaviour
  {
    /// <summary>
    /// タップイベントハンドラのデリゲート
    /// </summary>
    public delegate void TapEventHandler(GameObject sender);

    //! 所持カードソートキー
    private const string UcardSortKey = "Level";

    //! タップイベントハンドラ
    public event Action<GameObject> ClickEventHandler;

    //! 長押しイベントハンドラ
    public event Action<GameObject> LongTapEventHandler;

    //! 一覧パネル
    public GameObject UcardZone;

    //! ページ切り替え用タッチパネル
    public GameObject go_Pager; // ページャーオブジェクト

    //! ページセット用タッチパネル
    public GameObject go_BoxColider;

    //! カードユニット
    public GameObject Unit;
    /// <summary>
    /// Filled in AfterInit, so anything that touches these before initialization finds them null.
    /// </summary>
    private TableListViewController listViewController;//テーブルオブジェクト
    private ListPager listPager;
    private FlickListManager flickListManager;

    //! ユーザデータ
    private UserStructure user;

    //! 表示するカードの母集団リスト
    private List<UserCardStructure> indicatedUcards;

    //! 初期化フラグ
    private bool initialized;

    //! カード情報からカードの使用可能不可能を判断するための関数
    private Func<UserCardStructure, bool> IsCardAvailable;

    /// <summary>
    /// カードの使用可能不可能を判断するための関数を設定する
    /// </summary>
    /// <param name="func">カード情報から使用可能不可能を判断するための関数</param>
    public void SetCriterionFunctionOfAvailability(System.Func<UserCardStructure, bool> func)
    {
      // Checked last in IsAvailable, after the fixed checks, and can only narrow the set of usable
      // cards.
      this.IsCardAvailable = func;
    }

    /// <summary>
    /// カードの使用可能不可能を判断するための関数を初期化する
    /// </summary>
    public void ResetCriterionFunctionOfAvailability()
    {
      // A null predicate means no extra restriction.
      this.IsCardAvailable = null;
    }

    /// <summary>
    /// レベル比較関数
    /// 既存コードと整合性を取る為に、_id降順でセカンドソートする
    /// </summary>
    /// <param name="x">比較値</param>
    /// <param name="y">比較値</param>
    /// <returns>比較結果</returns>
    public static int CompareLevel(UserCardStructure x, UserCardStructure y)
    {
      // Orders cards by ascending level, so it can be passed to List.Sort; for example levels 10
      // and 12 give -2, which puts x first.
      if (x.Level != y.Level)
      {
        return x.Level - y.Level;
      }

      // Equal levels fall back to an ascending ordinal comparison of Id, which keeps the order
      // stable and deterministic.
      return string.CompareOrdinal(x.Id, y.Id);
    }

    /// <summary>
    /// ページャを表示する
    /// </summary>
    public void EnablePager()
    {
      this.SetEnablePager(true);
    }

    /// <summary>
    /// ページャを非表示にする
    /// </summary>
    public void DisablePager()
    {
      this.SetEnablePager(false);
    }

    /// <summary>
    /// ページャの表示を設定する
    /// </summary>
    /// <param name="isEnable">表示状態</param>
    private void SetEnablePager(bool isEnable)
    {
      this.go_Pager.SetActive(isEnable);
    }

    /// <summary>
    /// アイテムの当たり判定を有効にする
    /// </summary>
    public void EnableItemCollider()
    {
      this.SetEnableItemCollider(true);
    }

    /// <summary>
    /// アイテムの当たり判定を無効にする
    /// </summary>
    public void DisableItemCollider()
    {
      this.SetEnableItemCollider(false);
    }

    /// <summary>
    /// アイテムの当たり判定の状態を設定する
    /// </summary>
    /// <param name="isEnable">状態</param>
    private void SetEnableItemCollider(bool isEnable)
    {
      // Covers every pooled slot, including hidden ones.
      var items = this.listViewController.GetGameObjects();
      foreach (var item in items)
      {
        var collider = item.GetComponent<Collider>();
        if (collider != null)
        {
          collider.enabled = isEnable;
        }
      }
    }

    /// <summary>
    /// MonoBehaviourのStart時に呼び出される処理群(初期化処理)
    /// </summary>
    public override void AfterInit()
    {
      // A repeated call returns here, so slots and the handler registration are not duplicated
      // when both Start and SetUcardList call this method.
      if (this.initialized)
      {
        return;
      }

      // ユーザ情報を取ってくる
      this.user = G.Instance.User.St;

      // Pageユニットの初期化
      this.listViewController = this.UcardZone.GetComponent<TableListViewController>();
      if (this.listViewController == null)
      {
        // Adds the component if the prefab lacks it, and does the same for FlickListManager below.
        this.listViewController = this.UcardZone.AddComponent<TableListViewController>();
      }

      this.listViewController.OffsetTop = 80.0f;
      this.listViewController.ObjectHeight = 75.0f;
      this.listViewController.ObjectWidth = 80.0f;
      this.listViewController.BreakCount = 4;
      // Sized to zero until SetUcardList supplies the real count through UpdateMaxNum.
      var maxCards = 0; // まだユーザデータが存在しないので、最大値は0とする
      var perPage = 16;

      // ページャーの作成
      this.listPager = this.go_Pager.GetComponent<ListPager>();
      this.listPager.Init(maxCards, perPage);

      // 表示を更新
      this.listPager.UpdateView();
      // Page changes from now on redraw through SetPageItems.
      this.listPager.updateListViewHandler += this.SetPageItems;

      this.flickListManager = this.gameObject.GetComponent<FlickListManager>();
      if (this.flickListManager == null)
      {
        this.flickListManager = this.gameObject.AddComponent<FlickListManager>();
      }

      this.flickListManager.Init(this.listPager);
      this.flickListManager.SetFlickEventTrigger(this.go_BoxColider);

      // リストにコンテンツをセッティング
      this.InitListView(perPage);

      // Set only after setup completes.
      this.initialized = true;
    }

    /// <summary>
    /// カード一覧を設定する
    /// </summary>
    /// <param name="ucards">設定するカードリスト</param>
    public void SetUcardList(List<UserCardStructure> ucards)
    {
      // Lets a caller supply cards before Start has run.
      if (!this.initialized)
      {
        this.AfterInit();
      }

      // Keeps the caller's list object itself, so later changes to it appear on the next redraw.
      this.indicatedUcards = ucards;
      this.listPager.UpdateMaxNum(this.indicatedUcards.Count);
      // Any new list always shows from page 1.
      StartCoroutine(this.listPager.UpdatePage(1));
    }

    /// <summary>
    /// List初期化用コルーチン
    /// </summary>
    /// <param name="perPage">1ページあたりのカードの数</param>
    public void InitListView(int perPage)
    {
      // Builds all slots within one frame, so they exist before SetUcardList can draw.
      for (var i = 0; i < perPage; i++)
      {
        var go = this.GetInstantiate(this.Unit);

        // 当たり判定を無効化
        var collider = go.GetComponent<Collider>();
        if (collider != null)
        {
          // Colliders stay off until a caller runs EnableItemCollider; DrawItem does not turn them
          // on.
          collider.enabled = false;
        }

        // TableListViewController
        this.listViewController.AddListGameObject(go);

        // フリック設定
        var flickMessage = this.flickListManager.SetFlickEventTrigger(go);
        // A tap calls OnClick by name, and a press held for TapRunPressSecond calls OnLongTap.
        flickMessage.SetClickEvent(this.gameObject, "OnClick");
        this.SetLongTapButtonEvent(go, TapRunPressSecond, this.gameObject, "OnLongTap", null);

        // Hidden until DrawItem finds a card for this slot.
        go.SetActive(false);
      }
    }

    /// <summary>
    /// リストの表示を、UserCardStructureと連動させる。
    /// </summary>
    /// <param name="update">フリック方向（0の場合はフリックなし）</param>
    /// <param name="page">表示するページ</param>
    /// <param name="perPage">1ページあたりのUIの数</param>
    /// <returns>コルーチン</returns>
    public IEnumerator SetPageItems(int update, int page, int perPage)
    {
      // 更新しないのなら的な
      if (update != 0)
      {
        // アウトのアニメーション文全部書く AllGameObject list
        for (var i = 0; i < perPage; i++)
        {
          var go = this.listViewController.GetGameObjectByIndex(i);
          var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
          StartCoroutine(uo.UpdateHide());
        }

        // The redraw waits for the flick-out to finish, so the swap happens off screen.
        yield return StartCoroutine(this.flickListManager.FlickOutTween(this.UcardZone, update));
      }

      // リストに存在するオブジェクトの数(現在リストに置かれている分)だけループして更新を行う。
      for (var i = 0; i < perPage; i++)
      {
        // ループを一度に実行してしまうとフレームが抜けて実行されるため、一度ずつコルーチンで呼び出す
        StartCoroutine(this.DrawItem(i, page, perPage));
      }

      // Runs only for flick-driven changes; the jump to page 1 from SetUcardList passes through
      // without tweens.
      if (update != 0)
      {
        //// インのアニメーション文全部書く どの順番で出すか指定できるようにする
        yield return StartCoroutine(this.flickListManager.FlickInTween(this.UcardZone, update));
      }

      // ページ番号を保存してリロード時に使えるようにする
      this.listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);

      yield return null;
    }

    /// <summary>
    /// アイテムを描画する
    /// </summary>
    /// <param name="idx">描画するカードのインデックス</param>
    /// <param name="page">表示するカードのページ</param>
    /// <param name="perPage">1ページあたりのUIの数</param>
    /// <returns>コルーチン</returns>
    private IEnumerator DrawItem(int idx, int page, int perPage)
    {
      var go = this.listViewController.GetGameObjectByIndex(idx); // 表示をするもの

      // 該当するUcardStructureを探す
      var ucard = this.GetUcardByIndex((perPage * (page - 1)) + idx);
      // The card index is perPage*(page-1)+idx; for example page 2, slot 0, 16 per page gives 16.
      if (ucard == null)
      {
        // ない場合は消しておく
        go.SetActive(false);
      }
      else
      {
        // ある場合は表示しておく。
        go.SetActive(true);

        // プロパティの変更
        var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
        uo.Init(ucard.Card);
        StartCoroutine(uo.UpdateHide());
        uo.UCardStructure = ucard;

        // 他シーンからの利用を考慮して、ソートキーの所持カードソートキーは利用できない。
        uo.SetPosition(idx, this.listViewController);
        // A fixed "Level" key is used, so the panel does not depend on any screen's own sort
        // setting.
        uo.SortKey = UcardSortKey;
        uo.UpdateImage();
        uo.UpdateView();
        uo.UpdatePartyImage(false);
        // The count label is hidden on every drawn card.
        this.UpdateCardLabel(uo);

        var blackScreen = false;

        if (!this.IsAvailable(ucard.Id))
        {
          // 選択できないカードはブラックスクリーンにしておく
          blackScreen = true;
        }

        // Set in both directions, because reused slots would otherwise keep a black screen from an
        // earlier card.
        uo.SetActiveBlackScreen(blackScreen);
        uo.visAddSkillUnit(false);
        uo.visAddSelectExpUnit(false);
      }

      yield return null;
    }

    /// <summary>
    /// 利用可能判定を行う。
    /// </summary>
    /// <param name="id">判定対象カードID</param>
    /// <returns>利用可能ならtrue</returns>
    private bool IsAvailable(string id)
    {
      // Looks the card up again by Id in the user data instead of using the list entry.
      var uCard = this.user.GetUcard(id);

      // Checks run in this order, and the first failed check makes the card unavailable.
      if (uCard.LockFlag)
      {
        return false;
      }

      if (this.user.IsDeckUcard(uCard))
      {
        return false;
      }

      // Facility owner ids are fetched again on every call, so once for each drawn card.
      var facilityUcardIds = this.user.GetFacilityOwnerCardIds();
      if (facilityUcardIds.Contains(uCard.Id))
      {
        return false;
      }

      // The optional caller predicate applies only after all fixed checks pass.
      if (this.IsCardAvailable != null && !this.IsCardAvailable(uCard))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// カードオブジェクトのラベルを更新する.
    /// </summary>
    /// <param name="cardObject">カードオブジェクト</param>
    private void UpdateCardLabel(C.Ucard.Object.GeneralCardObject cardObject)
    {
      // The label is always hidden here, whatever the card.
      cardObject.HideCountLabel();
    }

    /// <summary>
    /// インデックス指定でUserCardStructureを受け取る。
    /// </summary>
    /// <param name="index">インデックス</param>
    private UserCardStructure GetUcardByIndex(int index)
    {
      // Before SetUcardList has been called, every slot is hidden.
      if (this.indicatedUcards == null)
      {
        return null;
      }

      // An index at or past the end returns null, which makes DrawItem hide the slot.
      if (index < this.indicatedUcards.Count)
      {
        return this.indicatedUcards[index];
      }

      return null;
    }

    /// <summary>
    /// タップ時のイベントハンドラ.
    /// </summary>
    /// <param name="sender">タップされたオブジェクト</param>
    private void OnClick(GameObject sender)
    {
      // Copied to a local so the null check and the call use the same delegate.
      var handler = this.ClickEventHandler;
      if (handler != null)
      {
        handler(sender);
      }
    }

    /// <summary>
    /// 長押し時のイベントハンドラ
    /// </summary>
    /// <param name="sender">長押しされたオブジェクト</param>
    private void OnLongTap(GameObject sender)
    {
      // Same pattern as OnClick, for subscribers to long taps.
      var handler = this.LongTapEventHandler;
      if (handler != null)
      {
        handler(sender);
      }
    }
  }
}
