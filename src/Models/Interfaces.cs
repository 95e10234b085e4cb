/*
 * Declares interfaces for models that attach asset bundles, fill themselves from JSON strings or
 * update from dictionaries. It also declares one for deferred server calls, which report an error
 * and a user and run as a coroutine with an optional bool callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Models
{
    public interface IAssetModels
    {
        void AttachAssetBundle(AssetBundle bundle);
    }

    internal interface IDeferredServerApi
    {
        bool ShouldProcess();
        ErrorLogStructure GetServerError();
        UserStructure GetUser();
        bool ShouldUpdateMelleTorata();
        IEnumerator Process(Action<bool> callback = null);
    }

    public interface IGetJsonStructure
    {
        void SetStructure(string json);
    }

    public interface ISetModelsValue
    {
        bool AssignJson(string json);
    }

    internal interface IUpdate
    {
        void Update(Dictionary<string, object> dict);
    }
}
