/*
 * Drives a single UniWebView on this GameObject. The Show overloads add a "user_id" taken from
 * G.Instance.User.St and resolve a type name through WebViewInfoStructure.Get. The last overload
 * builds the query, attaches handlers and loads the page from Urls.APP_SERVER_BASE. Update stops a
 * load that runs past timeoutSecs. OnLoadComplete reveals the page, sends user data and screen
 * width to the page's App object, and hides the main camera and UI root. The page replies through
 * OnReceivedMessage, keyed by message path. closeWebView undoes all of this.
 */
using System;
using System.Collections.Generic;
using C;
using Utility;
using Models;
using UnityEngine;
using LitJson;
using System.Security.Cryptography;
using System.Text;

public class WebViewManager : drataLorBehaviour {
    public GameObject BackGround;
    public int insertsTop = 40;
    public int insertsLeft;
    public int insertsBottom;
    public int insertsRight;

    /// <summary>
    /// Non-null from a Show until closeWebView runs, and used as the guard that allows only one
    /// view at a time.
    /// </summary>
    private UniWebView _webView;
    /// <summary>
    /// Measured from the most recent OnLoadBegin and checked every frame in Update.
    /// </summary>
    private float timeoutSecs = 15.0f;
    private float loadingTime;
    private bool nowLoading;
    public void onClickCloseBtn(GameObject go){
        Logger.Log("close webiew");
        closeWebView();

    }

    public override void Update(){
        if(nowLoading){
            loadingTime += Time.deltaTime;
            // After 15 seconds without OnLoadComplete, the load is stopped and the camera and UI
            // root come back. _webView stays set, so a later Show still returns early until
            // closeWebView runs.
            if(loadingTime >= timeoutSecs){
                nowLoading = false;
                loadingTime = 0.0f;
                Logger.Log("timeout");
                _webView.Stop();
                G.Instance.mainCamera.SetActive(true);
                G.Instance.UIRoot.SetActive(true);
            }
        }
    }

    public void Close(){
        closeWebView();
    }

    /// <summary>
    /// Callable with no active view: the null check skips the teardown of the view, but the name,
    /// background, connect overlay, camera and UI root are still reset.
    /// </summary>
    private void closeWebView(){
        if(_webView != null){
            _webView.Hide();
            GameObject.Destroy(_webView);

            _webView.OnReceivedMessage -= OnReceivedMessage;
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
            _webView.OnLoadBegin -= OnLoadBegin;
            _webView = null;
        }

        gameObject.name = "WebView";
        BackGround.SetActive(false);
        Overlayer.Instance.ConnectOverlayActive(false);
        G.Instance.mainCamera.SetActive(true);
        G.Instance.UIRoot.SetActive(true);

    }

    public void SetEdgeInserts(int top,int left,int bottom,int right){
        insertsTop = top;
        insertsLeft = left;
        insertsBottom = bottom;
        insertsRight = right;
    }

    public void Show(string type){
        string userId = string.Empty;
        // When St is null, user_id is sent as an empty value.
        if (G.Instance.User.St != null) {
            userId = G.Instance.User.St.Id;
        }
        var args = new Dictionary<string, string>{
            {"user_id", userId}
        };

        // An unknown type returns before anything is shown, so no overlay appears.
        var info = WebViewInfoStructure.Get(type);
        if(info == null){
            return;
        }
        Show(info,args);
    }

    public void Show(string type,Dictionary<string,string> args){
        string userId = string.Empty;
        if (G.Instance.User.St != null) {
            userId = G.Instance.User.St.Id;
        }
        // Overwrites any user_id the caller supplied, and changes the caller's own dictionary.
        args["user_id"] = userId;

        var info = WebViewInfoStructure.Get(type);
        if(info == null){
            return;
        }

        Show(info,args);
    }

    public void Show(WebViewInfoStructure info){
        string userId = string.Empty;
        if (G.Instance.User.St != null) {
            userId = G.Instance.User.St.Id;
        }
        var args = new Dictionary<string, string>{
            {"user_id", userId}
        };

        Show(info,args);
    }

    public void Show(WebViewInfoStructure info,Dictionary<string,string> args){
        // A Show arriving while a view exists is dropped along with its args.
        if(_webView != null){
            return;
        }

        Overlayer.Instance.ConnectOverlayActive(true);
        BackGround.SetActive(info.HeaderBgIsVisible);

        // Reuses a UniWebView already on this object and adds one only when none exists.
        _webView = GetComponent<UniWebView>();
        if (_webView == null) {
            _webView = gameObject.AddComponent<UniWebView>();
        }

        _webView.SetTransparentBackground(true);
        _webView.backButtonEnable = false;
        // Handlers are attached on every Show and removed in closeWebView, which keeps one
        // subscription per view.
        _webView.OnReceivedMessage += OnReceivedMessage;
        _webView.OnLoadComplete += OnLoadComplete;
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;
        _webView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;
        _webView.OnLoadBegin += OnLoadBegin;

        // Covers direct callers; the other overloads have already set this key.
        if(!args.ContainsKey("user_id")){
            string userId = string.Empty;
            if (G.Instance.User.St != null) {
                userId = G.Instance.User.St.Id;
            }
            args.Add("user_id",userId);
        }

        // Pairs are joined in the dictionary's enumeration order, with values inserted as given.
        // For example, user_id 42 and page 2 can produce "user_id=42&page=2".
        var query = new List<string>();
        foreach(var key in args.Keys){
            var value = args[key];
            var setStr = string.Format("{0}={1}",key,value);
            query.Add(setStr);
        }
        var queryStr = string.Join("&",query.ToArray());
        // For an info.Url of "/news" and the example args, the loaded address is APP_SERVER_BASE()
        // + "/news?user_id=42&page=2".
        _webView.Load(Urls.APP_SERVER_BASE() + info.Url + "?" + queryStr);
    }

    private void OnLoadBegin (UniWebView webView, string loadingUrl) {
		Logger.Log("loadingUrl : " + loadingUrl);
        // Every load start, including later navigations inside the page, restarts the timeout
        // window.
        nowLoading = true;
        loadingTime = 0.0f;
	}

    private void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
        Logger.Log("OnLoadComplete");
        // The overlay is hidden on both success and failure.
        Overlayer.Instance.ConnectOverlayActive(false);
        nowLoading = false;

        if (success) {
            webView.Show();
            // The JSON is placed inside a single-quoted JS string, which is why it goes through
            // escapeJsString. It is empty when there is no user.
            webView.EvaluatingJavaScript("App.SetUserData('" + escapeJsString(GetUserDataJson()) + "')");
            webView.EvaluatingJavaScript("App.SetScreenWidth('" + Screen.width + "')");
            // These stay off until closeWebView or the timeout in Update switches them back on.
            G.Instance.mainCamera.SetActive(false);
            G.Instance.UIRoot.SetActive(false);
        } else {
            PopupArea.Instance.Show("実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0007]");
            closeWebView();
        }
    }

    /// <summary>
    /// Returns empty when the user state or its id is null.
    /// </summary>
    public string GetUserDataJson() {
        if (G.Instance.User.St == null || G.Instance.User.St.Id == null) {
            return string.Empty;
        }

        // The hash is the lowercase hex of the SHA-256 of the UTF-8 bytes of WWWBase.GetUserId().
        // The 32 bytes become 64 characters, since x2 writes 0x0f as "0f".
        var webUserData = new WebViewUser();
        webUserData.Id = G.Instance.User.St.Id;
        webUserData.Nickname = G.Instance.User.St.Nickname;

        SHA256 check = new SHA256Managed();
        byte[] checkByte = check.ComputeHash(Encoding.UTF8.GetBytes(Utility.Server.WWWBase.GetUserId()));
        StringBuilder checkString = new StringBuilder ();
        for (int i = 0; i < checkByte.Length; i++) {
            checkString.Append(checkByte[i].ToString("x2"));
        }
        webUserData.Hash = checkString.ToString();

        // JsonMapper turns the Id, Nickname and Hash set above into the JSON object string.
        var userData = JsonMapper.ToJson(webUserData);
        return userData;
    }

    private static string escapeJsString(string value){
        if(string.IsNullOrEmpty(value)){
            return value;
        }
        // Backslashes are doubled first, so the backslashes added before quotes are not doubled
        // again. For example, it's becomes it\'s and a\b becomes a\\b.
        return value.Replace("\\","\\\\").Replace("'","\\'");
    }

    private void OnEvalJavaScriptFinished(UniWebView webView, string result) {
        Logger.Log("js result: " + result);
    }

    private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
		// Messages are matched on path. Unknown paths, and known paths missing a required arg, are
		// ignored and the view stays open.
		if (string.Equals(message.path, "close")) {
            closeWebView();
            return;
		} else if(string.Equals(message.path,"open_url")){
            if(!message.args.ContainsKey("url")){
                return;
            }
            var url = message.args["url"];
            URLOpener.OpenURL(url);
            return;
        } else if(string.Equals(message.path,"open_inquiry_mail")){
            openInquiryMail();
            return;
        } else if(string.Equals(message.path,"open_profile")){
            if(!message.args.ContainsKey("open_user_id")){
                return;
            }
            // Without user state the message is ignored and the view stays open.
            var stoneUserData = G.Instance.User.St;
            if(stoneUserData == null){
                return;
            }

            // The view closes before the target is chosen. The own id goes to InfoUser. Otherwise
            // the id is looked up as a friend, then as a helper, and only then searched for on the
            // server.
            closeWebView();
            string myUserId = stoneUserData.Id;
            string userId = message.args["open_user_id"];
            if(myUserId == userId){
                StartCoroutine(ChangeScene("InfoUser"));
                return;
            }

            var friend = stoneUserData.GetFriend(userId);
            if(friend != null){
                G.Instance.Storage.Set("ShowFriendKey",friend);
                StartCoroutine(ChangeScene("FriendShow"));
                return;
            }
            var helper = stoneUserData.GetHelper(userId);
            if(helper != null){
                G.Instance.Storage.Set("ShowFriendKey",helper);
                StartCoroutine(ChangeScene("FriendShow"));
                return;
            }

            SearchUser searchUser = new SearchUser();
            searchUser.St.SearchUserId = userId;
            // A failed search changes nothing more, and the view has already been closed.
            StartCoroutine(searchUser.Process(result => {
                if(!result){
                    return;
                }
                G.Instance.Storage.Set("ShowFriendKey",searchUser.St.SearchUser.ToCachedUserStructure());
                StartCoroutine(ChangeScene("FriendShow"));
                return;
            }));
        } else if(string.Equals(message.path,"change_scene")){
            if(!message.args.ContainsKey("scene_name")){
                return;
            }
            closeWebView();

            SceneRedirectManager redirect = new SceneRedirectManager();
            // The redirect flags must be set before RedirectToScene, which reads scene_name.
            if(message.args.ContainsKey("to_event_scene")){
                redirect.SetToEventScene();
            }
            if(message.args.ContainsKey("to_gacha_scene")){
                redirect.SetToGachaScene(message.args["to_gacha_scene"]);
            }

            redirect.RedirectToScene(message.args["scene_name"]);
        } else if(string.Equals(message.path,"send_request")){
            var request = new WebViewRequest();
            request.Init();
            request.St.Args = message.args;

            // The view stays open here. On success the page gets refreshed user data and then
            // RequestSuccess. On failure the view closes and the request's error message is shown.
            G.Instance.StartCoroutine(request.Process(result => {
                if(result){
                    webView.EvaluatingJavaScript("App.SetUserData('" + escapeJsString(GetUserDataJson()) + "')");
                    webView.EvaluatingJavaScript("App.RequestSuccess()");
                } else {
                    closeWebView();
                    PopupArea.Instance.Show(request.St.Error.Message);
                }
            }));
        } else if(string.Equals(message.path,"set_birthday")){
            // Age -1 counts as unset. Any other age closes the view without sending an update.
            if (G.Instance.User.St.Age != -1) {
                closeWebView();
                return;
            }
            if(!message.args.ContainsKey("year")){
                return;
            }
            if(!message.args.ContainsKey("month")){
                return;
            }
            int year;
            // A year or month that isn't numeric is ignored silently, and the view stays open.
            if(!int.TryParse(message.args["year"],out year)){
                return;
            }
            int month;
            if(!int.TryParse(message.args["month"],out month)){
                return;
            }

            var updateRequest = new UpdateUserInfo();
            updateRequest.noRetry = true;
            updateRequest.showErrorPopup = false;
            updateRequest.Init();
            updateRequest.St.BirthYear = year;
            updateRequest.St.BirthMonth = month;

            // The view closes before the request starts, so the result popup appears over the game
            // view.
            closeWebView();
            G.Instance.StartCoroutine(updateRequest.Process(result => {
                if(result){
                    PopupArea.Instance.Show("年齢の設定が完了しました。");
                } else {
                    PopupArea.Instance.Show(updateRequest.St.Error.Message);
                }
            }));
        } else if(string.Equals(message.path,"open_native_browser")) {

            string openType = string.Empty;
            if(!message.args.ContainsKey("open_type")) {
                Logger.Log("open_type erro");
                return;
            }
            openType = message.args["open_type"];
            // A present but empty open_type falls back to "InfoNotice".
            if(string.IsNullOrEmpty(openType)){
                openType = "InfoNotice";
            }
            var infoStructure =  WebViewInfoStructure.Get(openType);
            if(infoStructure == null){
                return;
            }

            string userId = string.Empty;
            if (G.Instance.User.St != null) {
                userId = G.Instance.User.St.Id;
            }
            // Opens the system browser with only user_id and none of the message's other args.
            URLOpener.OpenURL(Urls.APP_SERVER_BASE() + infoStructure.Url + "?user_id=" + userId);
        }

    }

    private void openInquiryMail(){
        var mailInfo = SystemInfoGenerator.GetSysInfo();

        string to = Constants.SupportEmailAddress;
        // The recipient switches to InquiryMailAddress when IsGameFinished returns true.
        if(Constants.IsGameFinished()){
            to = Constants.InquiryMailAddress;
        }
        string subject = "[お問い合わせ]" + Constants.APPLICATION_NAME;
        string body = string.Empty;
        body += string.Format("ID: {0}\n",G.Instance.User.St.Id);
        body += string.Format("ニックネーム: {0}\n",G.Instance.User.St.Nickname);
        body += string.Format("アプリバージョン : {0}\n",Constants.LATEST_VERSION);

        foreach(var key in mailInfo.Keys){
            body += string.Format("{0} : {1}\n",key,mailInfo[key]);
        }

        // EscapeDataString percent-encodes subject and body, so each newline becomes %0A and each
        // space %20.
        string myUri = "mailto:" + to
            + "?subject=" + Uri.EscapeDataString(subject)
            + "&body=" + Uri.EscapeDataString(body);

        URLOpener.OpenURL(myUri);
    }

    /// <summary>
    /// Lets the platform close the view itself; closeWebView runs first so handlers are removed and
    /// the game view is restored.
    /// </summary>
    public bool OnWebViewShouldClose(UniWebView webView) {
        // Close requests from any other UniWebView return false and leave that view open.
        if (webView == _webView) {
            closeWebView();
            return true;
        }
        return false;
    }
}
