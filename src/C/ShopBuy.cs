/*
 * Runs the store screen that sells the in-game stones through Google Play billing. AfterInit reads
 * the user, wires the back button, subscribes handlers to the static GoogleIABManager events and
 * builds the product list, and OnDestroy removes those same handlers and unbinds the service.
 * Tapping a row calls doBuy, which starts a purchase only when no other purchase is running. The
 * billing result arrives in purchaseSucceededEvent or purchaseFailed, and a success is checked
 * through PurchaseProduct before the item is consumed. The purchaseProcessState string works as a
 * small state machine, and its setter drives the connect overlay and the popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using C.Object;
using C.Shop.Object;

namespace C
{
  public class ShopBuy : drataLorSceneBehaviour
  {
    //画面上のオブジェクト
    public GameObject PanelRoot;
    public GameObject BuyButton;
    public GameObject MagicStoneNum;
    public GameObject BtnBack;
    public GameObject HeadlineBack;
    public GameObject MagicStoneRowPrefab;
    public GameObject LegalDocument;
    
    /// <summary>
    /// Starting at "end" lets the first doBuy pass its state check. Assigning the field directly
    /// skips the setter, so no success popup appears when the screen loads.
    /// </summary>
    private string _purchaseProcessState = "end";
    /// <summary>
    /// Always set the property, not the field, because the setter shows the UI for each state.
    /// "start" shows the overlay, and "end", "cancelled", "failed" and "not_supported" hide it and
    /// show a popup. "purchase_end" leaves the overlay up while the server call runs, and any other
    /// string is only stored.
    /// </summary>
    private string purchaseProcessState {
      get {
        return _purchaseProcessState;
      }
      set {
        _purchaseProcessState = value;
        if (_purchaseProcessState == "start") {
          //購入時の表示
          Overlayer.Instance.ConnectOverlayActive(true);
        } else if (_purchaseProcessState == "not_supported") {
          Overlayer.Instance.ConnectOverlayActive(false);
          PopupArea.Instance.Show(FormatText.PURCHASE_NOT_SUPPORT, null);
        } else if (_purchaseProcessState == "purchase_end") {
          //購入OKだがpurchaseApiCall中だった時の表示
        } else if (_purchaseProcessState == "end") {
          PopupArea.Instance.Show(FormatText.PURCHASE_SUCCCESS, null);
          Overlayer.Instance.ConnectOverlayActive(false);
        } else if (_purchaseProcessState == "cancelled") {
          PopupArea.Instance.Show(FormatText.PURCHASE_FAILED, null);
          Overlayer.Instance.ConnectOverlayActive(false);
        } else if (_purchaseProcessState == "failed") {
          PopupArea.Instance.Show(FormatText.PURCHASE_FAILED, null);
          Overlayer.Instance.ConnectOverlayActive(false);
        }
      }
    }
    private User user;
    /// <summary>
    /// Set by doBuy from the tapped row, and its Id is passed to GoogleIAB.purchaseProduct.
    /// </summary>
    private PurchaseProductStructure selectedProductInfo;

    //価格入りリストの格納
    public VirticalListViewController listViewController;
    
    public void billingSupportedEvent() {
      //billingがサポートされていたとき
    }
    public void billingNotSupportedEvent(string error) {
      //billingがサポートされていないとき
      purchaseProcessState = "not_supported";
    }
    /// <summary>
    /// The signature and original JSON are handed to PurchaseProduct, whose Process coroutine
    /// reports a bool. When it is true, the product is looked up by productId, tracked and counted,
    /// and the state becomes "end". consumeProduct runs after either result.
    /// </summary>
    public void purchaseSucceededEvent(GooglePurchase purchase) {
      purchaseProcessState = "purchase_end";
      var pp = new PurchaseProduct();
      pp.St.Signature = purchase.signature;
      pp.St.SignedData = purchase.originalJson;
      StartCoroutine(
        pp.Process((bool result)=> {
          if (result) {
            var p = PurchaseProductStructure.Get(purchase.productId);
            loggingPurchase(p);
            // After the first load this also restarts SetProducts, so the rows are rebuilt.
            updateMagicStoneNum();
            updateHeaderMagicStoneNum();
            purchaseProcessState = "end";

            //FoxPlugin
            FoxPlugin.addParameter("_price",p.price.ToString());
            FoxPlugin.sendLtv(2120,user.St.Id);
            FoxPlugin.sendEventPurchase("Android魔石購入", null, null, null, null, p.title, p.price, 1, "JPY"
            );
          }
          GoogleIAB.consumeProduct(purchase.productId);
        })
      );
    }
    public void purchaseFailed(string error, int response) {
      //エラー の時
      purchaseProcessState = "failed";
      Debug.LogError(System.String.Format("purchaseFailedEvent: {0}, {1}", response, error));
    }
    /// <summary>
    /// At startup, owned purchases that were never consumed are consumed here without going through
    /// PurchaseProduct. Consuming them lets the same product be bought again.
    /// </summary>
    public void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
      if (purchases.Count != 0) {
        foreach (var purchase in purchases) {
          GoogleIAB.consumeProduct(purchase.productId);
        }
      }
    }
    /// <summary>
    /// If the inventory cannot be read, the screen is left for ShopIndex.
    /// </summary>
    public void queryInventoryFailedEvent(string error)
    {
      StartCoroutine(ChangeScene("ShopIndex", String.Empty));
      Debug.LogError("queryInventoryFailedEvent: " + error);
    }

    public void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
      Logger.Log("consumePurchaseSucceededEvent: " + (purchase != null ? purchase.productId : null));
    }

    public void consumePurchaseFailedEvent(string error)
    {
      Debug.LogError("consumePurchaseFailedEvent: " + error);
    }

    /// <summary>
    /// Mirrors InitEvents. The events are static, so without these removals they would keep calling
    /// into this destroyed object.
    /// </summary>
    public void OnDestroy() {
      GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
      GoogleIABManager.queryInventoryFailedEvent    -= queryInventoryFailedEvent;

      GoogleIABManager.billingSupportedEvent        -= billingSupportedEvent;
      GoogleIABManager.billingNotSupportedEvent     -= billingNotSupportedEvent;

      GoogleIABManager.purchaseSucceededEvent       -= purchaseSucceededEvent;
      GoogleIABManager.purchaseFailedEvent          -= purchaseFailed;

      GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
      GoogleIABManager.consumePurchaseFailedEvent    -= consumePurchaseFailedEvent;

      GoogleIAB.unbindService();
    }
    
    public void InitEvents() {
      // Binds the billing service. This must happen before queryInventory and purchaseProduct are
      // called.
      GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

      // The inventory query waits 5 seconds. The handlers below are subscribed at once, so they
      // are in place before the query answers.
      StartCoroutine(setTimeOut(()=>{
        GoogleIAB.queryInventory(Constants.SKUS);
      },5.0f));
      GoogleIABManager.queryInventorySucceededEvent   += queryInventorySucceededEvent;
      GoogleIABManager.queryInventoryFailedEvent      += queryInventoryFailedEvent;

      GoogleIABManager.billingSupportedEvent          += billingSupportedEvent;
      GoogleIABManager.billingNotSupportedEvent       += billingNotSupportedEvent;

      GoogleIABManager.purchaseSucceededEvent         += purchaseSucceededEvent;
      GoogleIABManager.purchaseFailedEvent            += purchaseFailed;

      GoogleIABManager.consumePurchaseSucceededEvent  += consumePurchaseSucceededEvent;
      GoogleIABManager.consumePurchaseFailedEvent     += consumePurchaseFailedEvent;
    }

    /// <summary>
    /// listViewController must be set before SetProducts runs. isFirstLoad is set true first so
    /// that the updateMagicStoneNum call below only writes text and does not start a second
    /// SetProducts beside the one at the end.
    /// </summary>
    public override void AfterInit() {
      listViewController = PanelRoot.GetComponent<VirticalListViewController>();

      user = Utility.Singleton<Utility.G>.Instance.User;
      isFirstLoad = true;
      updateMagicStoneNum();
      setButtonEvents();
      InitEvents();
      StartCoroutine(SetProducts());
    }
    
    /// <summary>
    /// Waits the given seconds on a coroutine, then calls func once.
    /// </summary>
    protected IEnumerator setTimeOut( Action func, float seconds ) {
      yield return new WaitForSeconds( seconds );
      func();
    }

    private void setButtonEvents() {
      SetButtonEvent( BtnBack, "OnClick", this.gameObject, "OnClickBack", true );
    }
    
    /// <summary>
    /// Shows the coin count with the "個" suffix, so 30 coins shows as "30個". The first call only
    /// clears isFirstLoad, and every later call rebuilds the list.
    /// </summary>
    public void updateMagicStoneNum() {
      UpdateText(MagicStoneNum, user.St.Coin.ToString() + "個");
      if (!isFirstLoad) {
        StartCoroutine(SetProducts());
      } else {
        isFirstLoad = false;
      }
    }
    
    /// <summary>
    /// The header is refreshed only when HeaderInner has a HeaderController whose GetUserStatus is
    /// true.
    /// </summary>
    public void updateHeaderMagicStoneNum() {
      var go = GameObject.FindWithTag("Header").transform.FindChild("HeaderInner").gameObject;
      if (go) {
        var header = go.GetComponent<Header.HeaderController>();
        if (header && header.GetUserStatus) {
          header.updateStatus();
        }
      }
    }
    
    /// <summary>
    /// Waits one frame, clears the list, then adds one row per product in
    /// PurchaseProductStructure.All() order, yielding a frame after each row. The fade-in starts on
    /// all rows together once they exist, and the legal document goes last, below every row.
    /// </summary>
    public IEnumerator SetProducts() {
      yield return null;
      
      var magicStoneRows = new List<MagicStoneRow>();
      
      //Prefabを並び順通りに入れる
      listViewController.ClearGameObjects();
    
      foreach (var productInfo in PurchaseProductStructure.All()) {
        var go = GetInstantiate(MagicStoneRowPrefab);
        //downでも押せるようBtnオブジェクトを引数に渡してやってる
        var position = listViewController.AddListGameObject(go);
        var msr = go.GetComponent<MagicStoneRow>();
        msr.Init(productInfo);
        msr.SetPosition(position, listViewController);
        msr.UpdateView();
        // doBuy receives this button and reads MagicStoneRow from its parent, so the button must
        // be a direct child of the row.
        SetButtonEvent( msr.go_Btn, "OnClick", this.gameObject, "doBuy", true );
        magicStoneRows.Add(msr);
        yield return null;
      }

      var i = 0;
      while(i < magicStoneRows.Count) {
        magicStoneRows[i].StartTweenAlpha();
        i ++;
      }

      var LegalDocumentCopy = GetInstantiate(LegalDocument);
      listViewController.AddListGameObject(LegalDocumentCopy);
      LegalDocumentCopy.SetActive(true);

      // Both links are looked up inside the copy just added, not inside the prefab.
      SetTradeLink(LegalDocumentCopy.transform);
      SetFundLink(LegalDocumentCopy.transform);
    }
    
    //取引法に基づく表記
    private void SetTradeLink(Transform parent) {
      // If TradeLink or its ButtonSprite child is missing, the link is left without a click
      // handler and no error is raised.
      var tradeLink = parent.FindChild("TradeLink");
      if (tradeLink == null) {
        return;
      }
      var buttonSprite = tradeLink.FindChild("ButtonSprite");
      if (buttonSprite == null) {
        return;
      }
      SetButtonEvent( buttonSprite.gameObject, "OnClick", this.gameObject, "GoTradeLaw", true );
    }

    private void SetFundLink(Transform parent) {
      var fundLink = parent.FindChild("FundLink");
      if (fundLink == null) {
        return;
      }
      var buttonSprite = fundLink.FindChild("ButtonSprite");
      if (buttonSprite == null) {
        return;
      }
      SetButtonEvent( buttonSprite.gameObject, "OnClick", this.gameObject, "GoFundSettlement", true );
    }
    
    /// <summary>
    /// The tapped product is recorded first. A user who has reached the purchase limit gets the
    /// finished popup. A purchase starts only from "end", "cancelled" or "failed", so a second tap
    /// during "start" or "purchase_end" is ignored.
    /// </summary>
    public void doBuy(GameObject go) {
      var parent = go.transform.parent.gameObject;
      var magicStoneRow = parent.GetComponent<MagicStoneRow>();
      selectedProductInfo = magicStoneRow.GetStructure();
      if (!user.St.CanPurchaseCoin()) {
        PopupArea.Instance.Show(FormatText.PURCHASE_FINISHED, null);
        return;
      }
      if (purchaseProcessState != "end" && purchaseProcessState != "cancelled" && purchaseProcessState != "failed") {
        return;
      }
      purchaseProcessState = "start";
      GoogleIAB.purchaseProduct(selectedProductInfo.Id);
    }
    
    /// <summary>
    /// Sends the purchase, priced in JPY, to FiveRocks, along with an economy event that carries
    /// the product's coin amount.
    /// </summary>
    public void loggingPurchase(PurchaseProductStructure product) {
      FiveRocksUnity.FiveRocks.TrackPurchase(product.Id, "JPY",product.price, null);
      FiveRocksUnity.FiveRocks.TrackEvent("Economy", "BuyStone", "OnShop","Normal","stone",product.coin, null, 0L, null, 0L);
    }

    /// <summary>
    /// Goes back to GachaIndex when the player came from there, and to ShopIndex otherwise.
    /// </summary>
    public void OnClickBack() {
      string before_scene = SceneChangeManager.Instance.GetBeforeSceneName();
      if(before_scene == "GachaIndex") {
        StartCoroutine(ChangeScene(before_scene, "default"));
      } else {
        StartCoroutine(ChangeScene("ShopIndex", "default"));
      }
    }

    /// <summary>
    /// Opens the HelpDetail web view for this key. GoFundSettlement below does the same with
    /// another key.
    /// </summary>
    public void GoTradeLaw() {
      Dictionary<string, string> values = new Dictionary<string, string>() { { "key", "84" } };
      Overlayer.Instance.ShowWebView("HelpDetail", values);
    }

    public void GoFundSettlement() {
      Dictionary<string, string> values = new Dictionary<string, string>() { { "key", "83" } };
      Overlayer.Instance.ShowWebView("HelpDetail", values);
    }
    
    /// <summary>
    /// True from AfterInit until the first updateMagicStoneNum call clears it.
    /// </summary>
    private bool isFirstLoad;
  }
}
