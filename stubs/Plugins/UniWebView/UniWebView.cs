// Stand-in for the UniWebView plugin (a native web view over the game). No page is drawn here: a
// load begins and completes with success on the next frame, and loading a "uniwebview://" address
// delivers it to the game as a message, the way a page's link does on a device.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	public event LoadBeginDelegate OnLoadBegin;
	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public bool backButtonEnable = true;

	string url;
	readonly Queue<Action> pending = new Queue<Action>();

	public void Load(string url)
	{
		this.url = url;
		Debug.Log("UniWebView: load " + url);
		if (url.StartsWith(UniWebViewMessage.Scheme + "://", StringComparison.OrdinalIgnoreCase))
		{
			UniWebViewMessage message = new UniWebViewMessage(url);
			pending.Enqueue(() => { if (OnReceivedMessage != null) OnReceivedMessage(this, message); });
			return;
		}
		pending.Enqueue(() =>
		{
			if (OnLoadBegin != null) OnLoadBegin(this, url);
			if (OnLoadComplete != null) OnLoadComplete(this, true, null);
		});
	}

	/// <summary>Drops a load that has not completed yet.</summary>
	public void Stop()
	{
		pending.Clear();
		Debug.Log("UniWebView: stop " + url);
	}

	public void Show()
	{
		Debug.Log("UniWebView: show " + url);
	}

	public void Hide()
	{
		Debug.Log("UniWebView: hide " + url);
	}

	/// <summary>Only how a drawn page would look; nothing is drawn here.</summary>
	public void SetTransparentBackground(bool transparent)
	{
	}

	/// <summary>There is no page to run the script in; it is logged.</summary>
	public void EvaluatingJavaScript(string javaScript)
	{
		Debug.Log("UniWebView: script " + javaScript);
	}

	void Update()
	{
		for (int n = pending.Count; n > 0 && pending.Count > 0; n--) pending.Dequeue()();
	}
}

/// <summary>A message sent by the page: "uniwebview://path?key=value&amp;key2=value2".</summary>
public struct UniWebViewMessage
{
	internal const string Scheme = "uniwebview";

	public string rawMessage;
	public string scheme;
	public string path;
	public Dictionary<string, string> args;

	public UniWebViewMessage(string rawMessage)
	{
		this.rawMessage = rawMessage;
		args = new Dictionary<string, string>();
		string rest = rawMessage;
		int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
		scheme = schemeEnd < 0 ? string.Empty : rest.Substring(0, schemeEnd);
		if (schemeEnd >= 0) rest = rest.Substring(schemeEnd + 3);
		int queryStart = rest.IndexOf('?');
		path = Uri.UnescapeDataString(queryStart < 0 ? rest : rest.Substring(0, queryStart));
		if (queryStart < 0) return;
		foreach (string pair in rest.Substring(queryStart + 1).Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
			args[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
		}
	}
}
