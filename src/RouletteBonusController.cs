/*
 * Runs a roulette bonus screen. On init it picks a roulette definition for the current user.
 * Opening the box loads each slot's reward image and label. Start sends the roulette key to the
 * server through doRouletteBonus and, on success, steps a selector around the slots with growing
 * delays until it lands on the returned lucky number. It then shows a reward popup. The step chain
 * shares selecterMoveCnt, posSelecter, selecterSpeed and selecterFactor, which the success
 * callback resets before the first step. A tap-blocking box stays active from the request until
 * the popup opens.
 */
using UnityEngine;
using System.Collections;
using Models;
using Utility;

public class RouletteBonusController : C.drataLorSceneBehaviour
{
    /// <summary>
    /// ルーレットの表示される要素数 (これ変えるとやばいかも)
    /// </summary>
    const int ROULETTE_ITEM_MAX = 8;

    /// <summary>
    /// Receives a SendMessage by method name when the box opens; with Unity's default options, a
    /// missing receiver method is logged as an error.
    /// </summary>
    public GameObject RootControllerObj;

    /// <summary>
    /// 表示オブジェクト
    /// </summary>
    public GameObject RouletteBoxObj;
    public GameObject PresentNumObj;
    public GameObject RouletteRemainCntObj;
    public GameObject SelecterObj;
    public GameObject DisableTapBoxObj;
    /// <summary>
    /// Slot objects in roulette order; at least eight are needed, and each must have the
    /// Icon/Sprite/Label, Icon/Sprite/sprite and Icon/Loading children used below.
    /// </summary>
    public System.Collections.Generic.List<GameObject> RouletteItems;
    /// <summary>
    /// Steps still to take; the chain stops on the call that finds it below zero.
    /// </summary>
    int selecterMoveCnt;
    /// <summary>
    /// Total steps taken this spin; modulo eight it gives the slot the selector sits on.
    /// </summary>
    int posSelecter;

    /// <summary>
    /// Replaced in makeRouletteList; if no definition qualifies, this empty default instance stays.
    /// </summary>
    RouletteBonusStructure RouletteList = new RouletteBonusStructure();
    /// <summary>
    /// Its St carries the roulette key in and the LuckyNumber out, which is used as a zero-based
    /// slot index.
    /// </summary>
    DoRouletteBonus doRouletteBonus = new DoRouletteBonus();

    string msgText = string.Empty;

    /// <summary>
    /// Delay in seconds before the next step, grown on each step.
    /// </summary>
    float selecterSpeed = 0.01f;
    int selecterFactor = 1;            // 回転ごとの減速係数

    /// <summary>
    /// 初期化
    /// </summary>
    public override void AfterInit()
    {
        makeRouletteList();
    }


    /// <summary>
    /// ルーレット画面を閉じる
    /// </summary>
    /// <param name="go"></param>
    private void tapRouletteBackground(GameObject go)
    {
        // Hides only the box; this controller's object stays active.
        RouletteBoxObj.SetActive(false);
    }


    /// <summary>
    /// ルーレット画面を開く
    /// </summary>
    /// <param name="go"></param>
    private void tapRouletteButton(GameObject go)
    {
        // Runs before the box is shown and its images start loading.
        RootControllerObj.SendMessage("delayStatusBoxInactive");
        RouletteBoxObj.SetActive(true);
        drawRouletteItemImg();
    }


    /// <summary>
    /// ルーレットを回す
    /// </summary>
    /// <param name="go"></param>
    private void tapStartRouletteButton(GameObject go)
    {
        // Resets the selector before the request starts; the success callback resets it again.
        initSelecterPos();
        StartCoroutine(rouletteStart());
    }

    private System.Collections.IEnumerator rouletteStart()
    {
        // Blocks taps for the whole spin; it is lifted in openConfirmMsgBox, or at once when the
        // request fails.
        DisableTapBoxObj.SetActive(true);

        doRouletteBonus.St.RouletteKey = System.Convert.ToInt32(RouletteList.RouletteId);

        // The request coroutine runs on G.Instance, while this coroutine waits for it to finish.
        yield return G.Instance.StartCoroutine
        (
         doRouletteBonus.Process
         (
          new System.Action<bool>
          (
           delegate (bool result)
           {
               if (result)
               {
                   // Fixed starting delay for each spin. Example: the first step adds 0.0005 to
                   // give 0.0015, the second adds 0.001 to give 0.0025, so the slowing grows
                   // quadratically.
                   selecterSpeed = 0.001f;
                   initSelecterPos();
                   selecterFactor = 1;
                   SelecterObj.transform.position = new Vector3(RouletteItems[0].transform.position.x, RouletteItems[0].transform.position.y, RouletteItems[0].transform.position.z);
                   // The lucky number indexes both RouletteItems and the reward list, so it must
                   // be in 0..7.
                   selecterMove(System.Convert.ToInt32(doRouletteBonus.St.LuckyNumber));
                   // Counts are read from shared user state as soon as success is reported, before
                   // the spin finishes.
                   countDraw();
               }
               else
               {
                   // On failure no spin runs, so the blocker is lifted here.
                   DisableTapBoxObj.SetActive(false);
               }
           }
          )
         )
        );
        yield return null;
    }


    /// <summary>
    /// ルーレットの当選場所を初期位置にする
    /// </summary>
    private void initSelecterPos()
    {
        SelecterObj.transform.position = new Vector3(RouletteItems[0].transform.position.x, RouletteItems[0].transform.position.y, RouletteItems[0].transform.position.z);
        posSelecter = 0;
    }


    /// <summary>
    /// ルーレットの当選場所を動かす
    /// </summary>
    /// <param name="itemIdx"></param>
    private void selecterMove(int itemIdx)
    {
        // The int overload of Random.Range excludes the upper bound, so this always yields 4 laps.
        selecterMoveCnt = Random.Range(4, 5);                        // 乱数は調整しだいで固定
        selecterMoveCnt *= ROULETTE_ITEM_MAX;                           // 選択位置は8個あるので周回数を掛ける
        selecterMoveCnt += itemIdx;                                     // 当選位置分動かす
        // The loop below steps while the count is zero or more, which takes one step beyond the
        // count. Example: lucky number 3 gives 32+3-1=34, so 35 steps leave posSelecter at 35. The
        // final call shows 35%8=3.
        selecterMoveCnt--;                                              // 後で１回動かい位置は１つ前になるので-1する

        Invoke("rotationSelecter", selecterSpeed);
    }


    /// <summary>
    /// ルーレット選択エリアを回転させる
    /// </summary>
    private void rotationSelecter()
    {
        selecterSpeed += 0.0005f * selecterFactor;
        // The slot is taken before posSelecter advances, so the first call redraws slot 0.
        int idx = posSelecter % ROULETTE_ITEM_MAX;

        SoundManager.Instance.PlaySE("SE041");
        SelecterObj.transform.position = new Vector3(RouletteItems[idx].transform.position.x, RouletteItems[idx].transform.position.y, RouletteItems[idx].transform.position.z);

        if (selecterMoveCnt >= 0)
        {
            selecterMoveCnt--;
            posSelecter++;
            selecterFactor++;
            Invoke("rotationSelecter", selecterSpeed);
        }
        else 
        {
            // Ends the slowdown; the next spin sets its own starting delay.
            selecterSpeed = 0.000f;
            // Pauses on the winning slot before the popup opens.
            Invoke("openConfirmMsgBox", 1.5f);
            
        }
    }


    /// <summary>
    /// 確認メッセージを表示する
    /// </summary>
    private void openConfirmMsgBox()
    {
        SoundManager.Instance.PlaySE("SE086");
        DisableTapBoxObj.SetActive(false);

        // If the reward type matches none of the five cases, msgText keeps its earlier value.
        makeConfirmMsg(doRouletteBonus.St.LuckyNumber);
        PopupArea.Instance.Show
        (
         msgText,
         "OK",
         delegate
         {
             RouletteBoxObj.SetActive(false);
             // When no spins remain, this whole controller's object is deactivated rather than
             // just the box.
             if (G.Instance.User.St.RouletteRemainCount <= 0)
             {
                 gameObject.SetActive(false);
             }
             // Leaves the selector on slot 0 for the next opening.
             initSelecterPos();
         }
        );
    }

    
    /// <summary>
    /// ユーザ情報のプレゼントボックスカウントとルーレット回数表示を更新する
    /// </summary>
    private void countDraw()
    {
        if (!PresentNumObj.activeSelf)
        {
            PresentNumObj.SetActive(true);
        }

        // Both labels show values from the user state held by G.Instance.
        PresentNumObj.GetComponent<UILabel>().text = G.Instance.User.St.NewPresentCount.ToString();
        RouletteRemainCntObj.GetComponent<UILabel>().text = G.Instance.User.St.RouletteRemainCount.ToString();
    }


    /// <summary>
    /// ルーレット情報のアイテムの画像を取ってきてセットする
    /// </summary>
    private void drawRouletteItemImg()
    {

        for (int i = 0; i < ROULETTE_ITEM_MAX; i++)
        {
            // All eight loads start together, so they may finish in any order; each callback
            // touches only its own slot.
            StartCoroutine(requestAssetBundle(i));
        }
        // Labels are set right away without waiting for the images.
        drawRouletteItemExplanText();
    }


    /// <summary>
    /// ルーレット情報のアイテムの説明テキストをセットする
    /// </summary>
    private void drawRouletteItemExplanText()
    {
        for (int i = 0; i < ROULETTE_ITEM_MAX; i++)
        {
            // Requires at least eight reward entries, in the same order as RouletteItems.
            string type = RouletteList.RouletteRewardDatas[i].ToRewardObject().GetRewardType();
            setItemDescText(i, type);
        }
    }

    /// <summary>
    /// 説明テキストをセットする
    /// </summary>
    /// <param name="itemIdx"></param>
    /// <param name="itemType"></param>
    private void setItemDescText(int itemIdx, string itemType)
    {
        UILabel text = RouletteItems[itemIdx].transform.FindChild("Icon/Sprite/Label").GetComponent<UILabel>();
        // A type outside these five leaves the label text unchanged.
        if (itemType.Equals("gold"))
        {
            GoldRewardObject gold = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as GoldRewardObject;
            text.text = gold.GetAmount().ToString();
        }
        else if (itemType.Equals("card"))
        {
            CardRewardObject card = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as CardRewardObject;
            CardStructure cs = card.GetContent().Card;
            // The bracketed hex codes are NGUI colour markup, so the rank is drawn in red and the
            // rest in white.
            text.text = "[ff0000]" + rankIntToString(System.Convert.ToInt32(cs.RankKey)) + "[ffffff]悪魔";
        }
        else if (itemType.Equals("item"))
        {
            ItemRewardObject item = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as ItemRewardObject;
            text.text = "[ff0000]" + item.GetName() + "[ffffff] " + item.GetAmount() + "個";
        }
        else if (itemType.Equals("coin"))
        {
            CoinRewardObject coin = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as CoinRewardObject;
            text.text = coin.GetAmount() + "個";
        }
        else if (itemType.Equals("cube"))
        {
            CubeRewardObject cube = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as CubeRewardObject;
            text.text = cube.GetAmount() + "個";
        }
    }


    /// <summary>
    /// 確認時に表示するメッセージを作成する
    /// </summary>
    /// <param name="itemIdx"></param>
    private void makeConfirmMsg(int itemIdx)
    {
        string itemType = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject().GetRewardType();

        if (itemType.Equals("gold"))
        {
            GoldRewardObject gold = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as GoldRewardObject;
            msgText = gold.GetAmount().ToString() + "Goldを獲得しました。";
        }
        else if (itemType.Equals("card"))
        {
            CardRewardObject card = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as CardRewardObject;
            CardStructure cs = card.GetContent().Card;
            msgText = rankIntToString(System.Convert.ToInt32(cs.RankKey)) + "悪魔を獲得しました。";
        }
        else if (itemType.Equals("item"))
        {
            ItemRewardObject item = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as ItemRewardObject;
            msgText = item.GetName() + item.GetAmount() + "個獲得しました。";
        }
        else if (itemType.Equals("coin"))
        {
            CoinRewardObject coin = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as CoinRewardObject;
            msgText = "魔石" + coin.GetAmount() + "個を獲得しました。";
        }
        else if (itemType.Equals("cube"))
        {
            CubeRewardObject cube = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject() as CubeRewardObject;
            msgText = "キューブ" + cube.GetAmount() + "個を獲得しました。";
        }
    }


	/// <summary>
	/// int型からstringへ
	/// </summary>
	/// <param name="rank"></param>
	/// <returns></returns>
	private string rankIntToString(int rank)
	{
        // Ranks 1 to 6 map to their labels; any other value falls back to "N".
        switch (rank)
        {
            case 1:
                return "N";
            case 2:
                return "N+";
            case 3:
                return "R+";
            case 4:
                return "SR";
            case 5:
                return "UR";
            case 6:
                return "LGR";
            default:
               return "N";
        }
	}
    

    /// <summary>
    /// リソースを取ってきて、あったら表示する
    /// </summary>
    /// <param name="itemIdx"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator requestAssetBundle(int itemIdx)
    {
        Models.AssetBundleInfoStructure abInfo = RouletteList.RouletteRewardDatas[itemIdx].ToRewardObject().GetImageAssetBundleInfo();
		Utility.Server.AssetBundleRequestManager< Texture2D > abRequest = new Utility.Server.AssetBundleRequestManager< Texture2D >(abInfo);
        
		// Without image info the coroutine ends and the slot's loading indicator stays visible.
		if (abInfo == null)
		{
		    yield break;
		}
        
        abRequest = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
        abRequest.SetCallback(new System.Action< Texture2D >(
            delegate (Texture2D texture)
		    {
	            // A missing texture also leaves the loading indicator shown.
	            if (texture == null)
		        {
		            return;
		        }
        
		        GameObject obj = RouletteItems[itemIdx].gameObject.transform.FindChild("Icon/Sprite/sprite").gameObject;
		        SetUITexture(obj, texture);
                RouletteItems[itemIdx].transform.FindChild("Icon/Loading").gameObject.SetActive(false);
            }
         )
        );
		// The load runs as its own coroutine; this one does not wait for it.
		StartCoroutine(abRequest.Load(null, false, true));
		yield return null;
    }

    
    /// <summary>
    /// ルーレット情報を作成する
    /// </summary>
    private void makeRouletteList()
    {
        // Every definition is checked, so the last one whose restrictions the user has cleared is
        // kept.
        foreach (RouletteBonusStructure rList in RouletteBonusStructure.All())
        {
            if (rList.AllRestrictionIsCleared(G.Instance.User.St))
            {
                RouletteList = rList;
            }
        }
        return;
    }
}
