/*
 * Declares global delegate types for plain and JSON callbacks, for coroutine steps that resend a
 * request or start a turn, and for asset bundle download and load notices. It also declares an
 * interface for objects that receive parsed JsonData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.SceneManagement;
using Utility;
using C;
using Models;

public delegate void CallBackVoidHandler();
public delegate void CallBackJsonHandler(JsonData Json);

public delegate IEnumerator NetworkErrorReSendHandler();
public delegate IEnumerator DoStartTurnManager();

public delegate void DownloadAssetBundleHandler(AssetBundle bundle);
public delegate void EndAllLoadAssetBundleHandler();
public delegate void LoadAssetBundleHandler(AssetBundle bundle);


public interface ICallBackJson
{
    void CallBackJsonFunc(JsonData json);
}
