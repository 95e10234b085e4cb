/*
 * Declares coroutine interfaces for firing a delegate, downloading asset bundles by version to
 * cache or save, fetching JSON or raw data with any number of callbacks, and sending JSON as
 * either a string or a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utility
{
    public interface IFireDelegate
    {
        IEnumerator Do();
    }

    public interface IGetAssetBundle
    {
        /// <summary>
        /// When a caller omits version, it defaults to 1.
        /// </summary>
        IEnumerator DownloadAndCache(DownloadAssetBundleHandler callback, int version = 1);
    }

    public interface IGetFromServer
    {
        IEnumerator GetJson(params Action<string>[] callbackList);
        IEnumerator GetData(params Action[] callbackList);
    }

    public interface ISaveAssetBundle
    {
        IEnumerator DownloadAndSave(int version);
    }

    public interface ISendToServer
    {
        IEnumerator PutJson(Action<string> callback, string json);
        IEnumerator PutJson(Action<string> callback, Dictionary<string, object> dict);
    }
}
