/*
 * Shows the item collection as a paged, flickable grid of 25 reusable cells, with a detail popup
 * for completed items. AfterInit configures the list view, sets up a ListPager with the item count
 * and saved page, hooks setPageItems to page changes and attaches a FlickListManager to the swipe
 * collider. InitListView then builds the cells. On each page change, setPageItems refills every
 * cell by page offset into ItemStructure.All() and saves the page; after a flick it also slides
 * the grid out and back in. Tapping a completed cell loads its image and then slides the popup in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UIScripts.CommonParts;

namespace C.UItem.Object
{
    using Models;
    using Utility;
    using Utility.Server;
    using UIScripts.CommonParts;

    /// <summary>
    /// アイテム図鑑画面
    /// </summary>
    public class InfoItemLibraryController : drataLorSceneBehaviour
    {

        public GameObject HeadlineBack;
        public GameObject Contents;
        public GameObject BtnBack;

        /// <summary> UIルートオブジェクト参照用 </summary>
        public GameObject UIRoot;

        /// <summary> リスト群をまとめるパネル格納用 </summary>
        public GameObject PanelRoot;

        /// <summary> スワイプ判定用のボックスコライダー格納用 </summary>
        public GameObject go_BoxColider;

        /// <summary> リストページャー格納用 </summary>
        public GameObject go_Pager;


        // ポップアップ関連
        public GameObject PopupView;
        public GameObject PopupArea;
        public GameObject PopupBg;
        public GameObject PopupItemName;
        public GameObject PopupItemDesc;
        public GameObject PopupItemInfo;
        public GameObject PopupItemImage;
        public GameObject BtnEnter;

        /// <summary> アイテムパーツプレハブ（完了したアイテムアリ） </summary>
        public GameObject ItemPrefab;

        /// <summary> アイテムパーツプレハブ（完了したアイテム無し） </summary>
        public GameObject UnknownItemPrefab;
        


        // 以下、C#用変数定義
        // ただし、Utility.G、UI.commonParts経由で別クラスにある物を流用する部分は除く。
        private User user;
        public List<ItemStructure> AllItemStructure;
        public C.Object.TableListViewController listViewController;

        public ListPager listPager;

        public FlickListManager flickListManager;

        /// <summary>
        ///  初期処理
        /// </summary>
        public override void AfterInit()
        {
            sceneChangeAnimation();
            setButtonEvents();

            // ユーザー情報取得
            user = Utility.Singleton<Utility.G>.Instance.User;

            // アイテム一覧を取得
            int allItemCount = ItemStructure.All().Count;

            // Must match the number of cells InitListView makes, since setPageItems walks list
            // view indices 0 to perPage-1.
            int perPage = 25;

            // アイテム格納用リストビューを取得
            listViewController = PanelRoot.GetComponent<C.Object.TableListViewController>();

            // リストビューの設定
            listViewController.OffsetTop = 120f;
            listViewController.ObjectHeight = 60f;
            listViewController.ObjectWidth = 60f;
            listViewController.BreakCount = 5;

            // リストページャーの取得 & 設定（全アイテム数・表示件数のセット ）
            listPager = go_Pager.GetComponent<ListPager>();
            listPager.Init(allItemCount, perPage);

            //以前表示していたリストページ情報の読込する。
            listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());

            // 表示するリストをビューアーに送る
            listPager.UpdateView();

            // ページが変更した時に、ページリスト情報を更新する関数を登録
            listPager.updateListViewHandler += setPageItems;

            //フリック管理マネージャー確保 && ボックスコライダーへイベント接続
            flickListManager = gameObject.AddComponent<FlickListManager>();

            flickListManager.Init(listPager); //フリックマネージャーにアイテムページ情報をセット

            //ボックスコライダーへフリックイベントを登録
            flickListManager.SetFlickEventTrigger(go_BoxColider);

            //ページに表示させるリストを設置
            StartCoroutine(InitListView(perPage));
        }

        /// <summary>
        /// 指定した表示数分、リスト用のパーツを生成・設置
        /// </summary>
        /// <param name="perPage"></param>
        public IEnumerator InitListView(int perPage)
        {
            // The cells are created once and reused for every page; drawItem only rebinds and
            // shows or hides them.
            for (int counter = 0; counter < perPage; counter++)
            {
                // アイテム用のパーツを生成
                GameObject go = GetInstantiate(ItemPrefab);

                //リストビューアーにパーツを設置
                listViewController.AddListGameObject(go);

                //パーツ生成時の処理を実行（フリック対応 & クリックイベント登録）
                UIFlickMessage flickMessage = flickListManager.SetFlickEventTrigger(go);
                // Each cell is registered with the flick manager as well as the collider, and its
                // click goes to showPopup, which ignores taps while the pager is changing page.
                flickMessage.SetClickEvent(gameObject, "showPopup");

                //非アクティブにしておく
                go.SetActive(false);
            }

            // 描画が完了するまで1フレームまつ
            yield return new WaitForEndOfFrame();

            // リストページャーの更新(フリックなし) -> setPageItems
            StartCoroutine(listPager.UpdatePage());
        }

        /// <summary>
        /// ページに表示するリストGameObjectの初期化
        /// </summary>
        /// <param name="update"></param>
        /// <param name="page"></param>
        /// <param name="perPage"></param>
        public IEnumerator setPageItems(int update, int page, int perPage)
        {
            // フリックあり（データ更新処理）
            if (update != 0)
            {
                // リストをすべて非表示にする
                for (int i = 0; i < perPage; i++)
                {
                    // A non-zero update means a flick, so the four child parts of every cell are
                    // hidden before the grid slides out.
                    GameObject go = listViewController.GetGameObjectByIndex(i);

                    initQuestionObj(go);
                }

                //画面外にリストビューを移動&削除
                yield return StartCoroutine(flickListManager.FlickOutTween(PanelRoot, update));
            }

            //ページ内のアイテムリストを決定
            for (int i = 0; i < perPage; i++)
            {
                //ゲームオブジェクト取得
                StartCoroutine(drawItem(i, page, perPage));
            }

            // フリックあり（データ更新処理）画面外からリストビューを移動
            if (update != 0)
            {
                // The drawItem coroutines started above have already filled each cell, since
                // StartCoroutine runs each one up to its yield at once; the grid therefore slides
                // in with the new page.
                yield return StartCoroutine(flickListManager.FlickInTween(PanelRoot, update));
            }

            //現在表示しているページ情を保存する。（戻る・進むボダン対応）
            listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
        }

        /// <summary>
        /// アイテムオブジェクトへ情報をインスタンス化
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="page"></param>
        /// <param name="perPage"></param>
        /// <returns></returns>
        private IEnumerator drawItem(int idx, int page, int perPage)
        {
            //idx番目のゲームオブジェクトを返す。
            GameObject go = listViewController.GetGameObjectByIndex(idx);

            //IDで使用するアイテムを特定し、情報を登録する。
            ItemStructure item = getItemByIndex(perPage * (page - 1) + idx);
            // The item index is perPage*(page-1)+idx, with pages counting from 1: on page 2, cell
            // 3 shows item 25+3 = 28. Past the end of the list the cell is hidden, so a last page
            // holding 10 items shows only cells 0 to 9.
            if (item == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);

                //図鑑のスクリプトを確保し、構造体とポジションをセットする。
                InfoItemObject io = go.GetComponent<InfoItemObject>();

                //石版・名前・数テキストを起動する。
                initQuestionObj(go);

                io.Init(item); //ストラクチャーをセット
                io.SetPosition(idx, listViewController); //ポジション情報をセット

                //表示するオブジェクトを決定する。
                if (user.St.IsCompleteItem(item))
                {
                    io.SetAsCompleted(); //完成アイテム
                }
                else
                {
                    io.SetAsQuestion();  //未完成アイテム
                }

                // Textureロード
                io.UpdateImage();
            }

            // Everything above runs synchronously when setPageItems starts this coroutine; this
            // single yield only ends it.
            yield return null;
        }

        /// <summary>
        /// 表示するリストパーツ（情報）の初期化
        /// </summary>
        /// <param name="go"></param>
        private void initQuestionObj(GameObject go)
        {
            // Each cell prefab must have children named Question, Thumb, Name and Num, or
            // FindChild returns null and the call throws.
            go.transform.FindChild("Question").gameObject.SetActive(false);
            go.transform.FindChild("Thumb").gameObject.SetActive(false);
            go.transform.FindChild("Name").gameObject.SetActive(false);
            go.transform.FindChild("Num").gameObject.SetActive(false);
        }

        /// <summary>
        /// アイテム構造体をインデックスで返す。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ItemStructure getItemByIndex(int index)
        {
            // The list is fetched anew on every call. An index at or past its Count yields null,
            // which drawItem treats as an empty cell.
            List<ItemStructure> item_list = ItemStructure.All();

            if (item_list.Count > index)
            {
                return item_list[index];
            }

            return null;
        }

        /// <summary>
        /// アイテム図鑑シーンが終了する際に、イベント接続を解除する。
        /// </summary>
        public void OnDestroy()
        {
            // listPager is null if AfterInit never ran, so the check avoids an exception on early
            // destruction. Otherwise this removes the handler added in AfterInit.
            if (listPager != null)
            {
                listPager.updateListViewHandler -= setPageItems;
            }
        }

        /// <summary>
        /// ポップアップ表示
        /// </summary>
        /// <param name="go"></param>
        private void showPopup(GameObject go)
        {
            //リストページがアニメーション中は、ボタンを機能させない。
            if (listPager.onChange == true)
            {
                return;
            }

            // 表示条件を満していれば表示
            InfoItemObject scr = go.GetComponent<InfoItemObject>();
            // Only completed cells open a popup. The bracketed prefix on the name is NGUI colour
            // markup.
            if (scr.GetIsCompleted)
            {
                Models.ItemStructure item = go.GetComponent<InfoItemObject>().GetStructure();
                this.PopupItemName.GetComponent<UILabel>().text = "[ffff99]" + item.Name;
                this.PopupItemDesc.GetComponent<UILabel>().text = item.Desc;
                this.PopupItemInfo.GetComponent<UILabel>().text = item.LibraryDesc;

                //イメージをロード
                loadImage(item);
            }
        }

        private void loadImage(Models.ItemStructure item)
        {
            AssetBundleInfoStructure info = item.ImageAssetBundleInfo;
            // With no asset bundle info, or a load that returns a null texture, the labels are
            // filled but the popup never opens.
            if (info == null)
            {
                return;
            }

            AssetBundleRequestManager<Texture2D> manager = new AssetBundleRequestManager<Texture2D>(info);
            manager.SetCallback(texture =>
            {
                if (texture == null)
                {
                    return;
                }
                UnityEngine.GameObject popup_image = this.PopupItemImage;
                SetUITexture(popup_image, texture);
                // The popup opens only once the texture has arrived, so it is never shown with its
                // image missing.
                showPopup();
            });
            StartCoroutine(manager.Load());
        }



        /// <summary>
        /// ポップアップを表示
        /// </summary>
        private void showPopup()
        {
            //ポップアップ時の効果音
            SoundManager.Instance.PlaySE("SE010");

            PopupView.SetActive(true);

            // The area slides in over 0.4 seconds while the background fades to 0.825 alpha over
            // 0.2 seconds.
            MoveFromRight(this.PopupArea, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            TweenAlpha popup_bg_alpha = TweenAlpha.Begin(this.PopupBg, 0.2f, 0.825f);
        }


        /// <summary>
        /// ポップアップを非表示にする
        /// </summary>
        private void closePopup(GameObject go)
        {
            TweenAlpha popup_bg_alpha = TweenAlpha.Begin(this.PopupBg, 0.4f, 0f);
            // PopupView stays active until the 0.4 second slide-out ends and endPopup runs, so the
            // closing animation stays visible.
            MoveToRight(this.PopupArea, "endPopup", string.Empty, 330, 0, 0f, 0.4f);
        }
        private void endPopup()
        {
            PopupView.SetActive(false);
        }


        public void sceneChangeAnimation()
        {
            string before_sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // BaseScene と InfoItemLibrary 以外から遷移してきた場合にフェードする。
            if (before_sceneName != "BaseScene"
                && before_sceneName != "InfoItemLibrary")
            {
                MoveFromLeft(HeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                MoveFromRight(Contents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            }
        }


        /// <summary>
        /// ボタンイベントセット
        /// </summary>
        private void setButtonEvents()
        {
            // BtnEnter is the only close route wired for the popup.
            SetButtonEvent(BtnEnter, "OnClick", this.gameObject, "closePopup");

            SetButtonEvent(BtnBack, "OnClick", this.gameObject, "onClickgoBackBtn"); // ←　ボタン
        }

        private void onClickgoBackBtn(GameObject go)
        {
            MoveToLeft(HeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
            // Going back slides the panels out and names changeSceneCall as the callback.
            // InfoIndex then sees InfoItemLibrary as the previous scene and slides its panels in.
            MoveToRight(Contents, "changeSceneCall", "InfoIndex", 330, 0, 0f, 0.4f);
        }

        private void changeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName));
        }
    }
}
