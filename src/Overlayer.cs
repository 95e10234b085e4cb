/*
 * Gives scene code one shared access point for overlay objects. Instance finds and caches the
 * scene's Overlayer, and its methods toggle the connecting indicator and overlays, or hand popups
 * to PopupArea and web views to the WebViewManager on WebView. Update hides the connecting
 * indicator once it has stayed up too long.
 */
using System.Collections.Generic;
using C;
using Utility;
using Models;
using UnityEngine;

public class Overlayer : drataLorBehaviour {
    protected static Overlayer instance;

    public GameObject BlackOut;
    public GameObject Overlay;
    public GameObject Popup;
    public GameObject WebView;
    public GameObject ConnectOverlay;
    public GameObject Connecting;
    public GameObject NewPopup;

    public static Overlayer Instance {
        get {
            if (instance == null)
            {
                // The scene search runs only while the cache is null. If no Overlayer exists, the
                // error is logged and null is returned, so callers chaining on the result fail.
                instance = (Overlayer) FindObjectOfType(typeof(Overlayer));
                if (instance == null)
                {
                    Logger.LogError("Overlayer Instance Error");
                }
            }
            return instance;
        }
    }

    public void ConnectingActive(bool active) {
        Connecting.SetActive(active);
    }

    public void ConnectOverlayActive(bool active) {
        ConnectOverlay.SetActive(active);
    }

    public void ConnectOverlayBeltActive(bool active) {
        // FindChild looks only at direct children named "Overlay". When that child is absent, the
        // call does nothing.
        var child = ConnectOverlay.transform.FindChild("Overlay");
        if (child != null) {
            child.gameObject.SetActive(active);
        }
    }

    public void OverlayActive(bool active) {
        Overlay.SetActive(active);
    }

    private float connectTime;

    private void checkConnectTimeout(){
        if (!Connecting.activeSelf) {
            return;
        }
        connectTime += Time.deltaTime;
        // Both conditions must hold. At 60 fps the indicator passes 5.0 seconds after about 300
        // frames. If AbRequestCount is still above zero, the time keeps growing and the indicator
        // hides on the first frame the count reaches zero.
        if (connectTime > 5.0f && G.Instance.AbRequestCount == 0) {
            ConnectingActive(false);
            connectTime = 0.0f;
        }
    }

    void Update() {
        checkConnectTimeout();
    }

    public void ShowPopup(Dictionary<string, object> data) {
        // The indexer throws if "message" is missing. A non-string value becomes null through as,
        // and concatenates as nothing.
        Logger.Log("ShowPopup" + (data["message"] as string));
        PopupArea popup = Popup.GetComponent<PopupArea>();
        if (popup != null) {
            popup.Show(data);
        }
    }

    public void ShowWebView(string type,Dictionary<string,string> args){
        WebView.transform.FindChild("Background").gameObject.SetActive(true);
        WebView.GetComponent<WebViewManager>().Show(type,args);
    }

    public void ShowWebView(string type){
        WebView.transform.FindChild("Background").gameObject.SetActive(true);
        WebView.GetComponent<WebViewManager>().Show(type);
    }

    public void ShowWebViewWithUrl(string url){
        WebView.transform.FindChild("Background").gameObject.SetActive(true);
        // Only Url is set, so every other field of the info keeps its default when WebViewManager
        // shows it.
        var info = new WebViewInfoStructure();
        info.Url = url;
        WebView.GetComponent<WebViewManager>().Show(info);
    }

    public void CloseWebView(){
        WebView.GetComponent<WebViewManager>().Close();
    }
}
