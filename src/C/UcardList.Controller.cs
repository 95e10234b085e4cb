/*
 * Runs the owned-card list screen: AfterInit reads the user, wires the back and sort buttons,
 * plays the entry slide, lays out a card grid and sizes a pager from the number of owned cards at
 * 16 per page. It then builds a fixed pool of 16 card slots, one per frame, and only afterwards
 * asks the pager to draw. Each later page change reaches setPageItems through the pager's
 * updateListViewHandler, which tweens the grid out, refills every slot from the sorted card list
 * at that page's offset, and tweens it back in. Tapping a slot stores the card, its absolute
 * sorted index and the sorted list in shared storage, then switches to the detail scene.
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
  /// カード一覧機能のコントローラクラス
  /// </summary>
  public class UcardListController : UcardListBase
  {
    //************* インスペクタアクセス ******************
    [SerializeField]
    public GameObject UcardZone;
    /// <summary>
    /// Collider area that receives flicks for paging, registered with the flick manager in
    /// AfterInit.
    /// </summary>
    [SerializeField]
    public GameObject go_BoxColider;
    [SerializeField]
    public GameObject go_Pager;
    [SerializeField]
    public GameObject goContents;
    [SerializeField]
    public GameObject goBackButton;
    [SerializeField]
    public GameObject goHeadline;
    [SerializeField]
    public GameObject Unit;
    //*****************************************************
    public TableListViewController listViewController;
    public ListPager listPager;
    public FlickListManager flickListManager;

    /// <summary>
    /// MonoBehaviourのStart時に呼び出される処理群
    /// </summary>
    public override void AfterInit()
    {
      //////////////////////////////////////////
      // ユーザ情報を取ってくる
      //////////////////////////////////////////
      User = G.Instance.User;

      //////////////////////////////////////////
      // イベント登録
      //////////////////////////////////////////
      // 戻るボタンのイベント登録
      setButtonEvents();
      // ソートボタンの初期化、押下時のイベント登録
      setupSortButtonObjects();

      //////////////////////////////////////////
      // シーン遷移時の整合アニメーションの設定
      //////////////////////////////////////////
      // 外部から遷移ではない場合のみのアニメーションの設定
      sceneStartAnimation();

      //////////////////////////////////////////
      // 初期表示で実行したいメソッドの呼び出し群
      //////////////////////////////////////////
      updateSortSelectImage(SortKey);
      SetUcardCountLabel(User.St.MaxUcardCount, User.St.CurrentUcardCount);

      /////////////////////////////////
      // ページャーユニットの初期化
      /////////////////////////////////

      // Pageユニットの初期化
      listViewController = UcardZone.GetComponent<TableListViewController>();

      // Grid geometry that SetPosition in drawItem uses to place each slot.
      listViewController.OffsetTop = 100.0f;
      listViewController.ObjectHeight = 75.0f;
      listViewController.ObjectWidth = 80.0f;
      listViewController.BreakCount = 4;

      // 現在所有しているカードの数から、ページャのページ数を算出する。
      int ucardsCount = User.St.GetSortedUcards(SortKey, false).Count;

      // 1Pageあたりの数
      int perPage = 16;

      // ページャーの作成
      listPager = go_Pager.GetComponent<ListPager>();
      // The pager only needs the total count here; the count is the same whichever sort direction
      // is used.
      listPager.Init(ucardsCount, perPage);
      // Restores the page that setPageItems saved under this scene name, so coming back from the
      // detail screen reopens the same page.
      listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());

      // 表示を更新
      listPager.UpdateView();
      // From here on, every page change in the pager redraws the slots through setPageItems.
      listPager.updateListViewHandler += setPageItems;
      flickListManager = gameObject.AddComponent<FlickListManager>();
      flickListManager.Init(listPager);
      flickListManager.SetFlickEventTrigger(go_BoxColider);

      // リストにコンテンツをセッティング
      StartCoroutine(InitListView(perPage));
    }

    /// <summary>
    /// ソート系の関数指定で更新してほしい場合に使われる
    /// </summary>
    public override void UpdateViewForSort()
    {
      // A new sort order always restarts from the first page.
      StartCoroutine(listPager.UpdatePage(1));
    }

    //********************* 初期化用コルーチン *********************
    /// <summary>
    /// List初期化用コルーチン
    /// </summary>
    /// <param name="perPage">1ページあたりのカードの数</param>
    /// <returns>0</returns>
    public IEnumerator InitListView(int perPage)
    {
      // Creates exactly perPage slots, and they are reused for every page; one yield per slot
      // spreads instantiation across frames.
      for (var i = 0; i < perPage; i++)
      {
        var go = GetInstantiate(Unit);

        //TableListViewController
        listViewController.AddListGameObject(go);

        //フリック
        var flickMessage = flickListManager.SetFlickEventTrigger(go);
        // Taps are routed by method name to showDetail on this object.
        flickMessage.SetClickEvent(gameObject, "showDetail");

        // Hidden until drawItem finds a card for this slot.
        go.SetActive(false);
        yield return null;
      }

      // First draw, started only once all slots exist, because drawItem reads slots by index.
      StartCoroutine(listPager.UpdatePage());
      yield break;
    }
    //*************************************************************

    /// <summary>
    /// インデックス指定でUserCardStructureを受け取る。
    /// </summary>
    /// <param name="index">インデックス</param>
    public UserCardStructure getUcardByIndex(int index)
    {
      // Sorts again on every call, and drawItem calls this once per slot.
      var ucards = User.St.GetSortedUcards(SortKey, IsAsc);
      if (ucards.Count > index)
      {
        return ucards[index];
      }

      // Running past the end returns null, which tells drawItem to hide the slot on a partly
      // filled last page.
      return null;
    }


    //********************* 表示更新用コルーチン *********************
    /// <summary>
    /// リストの表示を、UserCardStructureと連動させる。
    /// </summary>
    /// <param name="update">フリック方向.0の場合は無視</param>
    /// <param name="page">表示するページ</param>
    /// <param name="perPage">1ページあたりのUIの数</param>
    /// <returns>0</returns>
    public IEnumerator setPageItems(int update, int page, int perPage)
    {
      // 更新しないのなら的な
      if (update != 0)
      {
        //アウトのアニメーション文全部書く AllGameObject list
        for (var i = 0; i < perPage; i++)
        {
          // Every slot is expected to carry a GeneralCardObject, as built from Unit.
          var go = listViewController.GetGameObjectByIndex(i);
          var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
          StartCoroutine(uo.UpdateHide());
        }
        // Waits for the flick-out tween so that the contents are swapped while the grid is off
        // screen.
        yield return StartCoroutine(flickListManager.FlickOutTween(UcardZone, update));
      }

      // リストに存在するオブジェクトの数(現在リストに置かれている分)だけループして更新を行う。
      for (var i = 0; i < perPage; i++)
      {
        // ループを一度に実行してしまうとフレームが抜けて実行されるため、一度ずつコルーチンで呼び出す
        StartCoroutine(drawItem(i, page, perPage));
      }
      // The flick-in starts after the redraw coroutines are started, not after they finish.
      if (update != 0)
      {
        //インのアニメーション文全部書く どの順番で出すか指定できるようにする
        yield return StartCoroutine(flickListManager.FlickInTween(UcardZone, update));
      }

      // ページ番号を保存してリロード時に使えるようにする
      listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
      yield break;
    }

    /// <summary>
    /// アイテムを描画する
    /// </summary>
    /// <param name="idx">描画するインデックス</param>
    /// <returns></returns>
    private IEnumerator drawItem(int idx, int page, int perPage)
    {
      // idx is the slot position within the page, not the card index.
      var go = listViewController.GetGameObjectByIndex(idx); // 表示をするもの

      //該当するUcardStructureを探す
      var ucard = getUcardByIndex((perPage * (page - 1)) + idx);
      // Absolute card index = perPage*(page-1)+idx; for example page 3, slot 5, 16 per page gives
      // 32+5 = 37.
      if (ucard == null)
      {
        //ない場合は消しておく
        go.SetActive(false);
      }
      else
      {
        //ある場合は表示しておく。
        go.SetActive(true);

        //プロパティの変更
        var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
        uo.Init(ucard.Card);
        StartCoroutine(uo.UpdateHide());
        // Stored on the slot so showDetail can read the tapped card back.
        uo.UCardStructure = ucard;
        uo.SetPosition(idx, listViewController);
        // The display key is ViewKey, while the card order comes from SortKey.
        uo.SortKey = ViewKey;
        uo.UpdateImage();
        uo.UpdateView();
        uo.UpdatePartyImage(false);
      }

      // Re-enabled for every slot, hidden or not.
      go.GetComponent<BoxCollider>().enabled = true;
      yield return null;
    }

    /// <summary>
    /// UIオブジェクトの初期化を行う。
    /// </summary>
    /// <param name="go">初期化を行いたいUIオブジェクト</param>
    private void initItemObj(GameObject go)
    {
      
    }
    //**************************************************************

    /// <summary>
    /// 詳細画面へ切り替える
    /// </summary>
    /// <param name="go">イベントの発生したゲームオブジェクト</param>
    private void showDetail(GameObject go)
    {
      // Taps are ignored while the pager is changing pages.
      if (listPager.onChange)
      {
        return;
      }

      SoundManager.Instance.PlaySE("SE010");

      var script = go.GetComponent<C.Ucard.Object.GeneralCardObject>();

      var ucard = script.UCardStructure;
      G.Instance.Storage.Set("DetailViewStructure", ucard);
      G.Instance.Storage.Set("UcardShowController_detail_back_scene_key", "UcardList");
      // Uses the same absolute-index formula as drawItem, with Position as the slot index that
      // SetPosition gave it.
      var ucardIndex = listPager.perPage * (listPager.page - 1) + script.Position;
      G.Instance.Storage.Set("DetailViewSortIndex", ucardIndex.ToString());
      // Together with DetailViewSortIndex, this locates the tapped card within the list in its
      // current sort order.
      G.Instance.Storage.Set("DetailViewSortList", User.St.GetSortedUcards(SortKey, IsAsc));
      // カード詳細区画に遷移
      StartCoroutine(ChangeScene("UcardShow", "default"));
    }

    /// <summary>
    /// シーンの開始時のアニメーションを定義する。
    /// BaseSceneから遷移してきた場合はスライドモーションを行わない。
    /// </summary>
    private void sceneStartAnimation()
    {
      string beforceSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
      // The slide-in plays only when arriving from a scene other than these three.
      if (beforceSceneName != "BaseScene" && beforceSceneName != "UcardList" && beforceSceneName != "UcardShow")
      {
        this.MoveFromLeft(goHeadline, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
        this.MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
      }
    }

    /// <summary>
    /// 主にボタンのイベント設定の入る部分
    /// </summary>
    private void setButtonEvents()
    {
      // 戻るボタンのイベント
      SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickgoBackBtn", true);
    }

    private void onClickgoBackBtn(GameObject go)
    {
      this.MoveToLeft(goHeadline, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
      // When the slide-out ends, changeSceneCall is invoked by name with "UcardIndex".
      this.MoveToRight(goContents, "changeSceneCall", "UcardIndex", 330, 0, 0f, 0.4f);
    }

    private void changeSceneCall(string sceneName)
    {
      // Receives the scene name passed from the tween callback in onClickgoBackBtn.
      StartCoroutine(ChangeScene(sceneName, string.Empty));
    }
	}
}
