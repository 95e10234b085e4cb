/*
 * In-memory texture store keyed by asset bundle id, filled by downloading bundles one after
 * another through AssetBundleRequestManager on the shared G coroutine host. LoadTexture2D runs its
 * requests in list order and calls the callback only after all of them end; from then on,
 * GetTexture can return the loaded textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Utility
{
    public class ResourceManager
    {
        public Dictionary<string, Texture2D> textures { get; set; }

        public ResourceManager()
        {
            if (textures == null) textures = new Dictionary<string, Texture2D>();
        }

        /// <summary>
        /// テクスチャのセット
        /// </summary>
        /// <param name="key"></param>
        /// <param name="texture"></param>
        public void SetTexture(string key, Texture2D texture)
        {
            // Uses indexer assignment, so a repeated key replaces the earlier texture instead of
            // throwing.
            textures[key] = texture;
        }

        /// <summary>
        /// テクスチャの取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Texture2D GetTexture(string key)
        {
            if (textures.ContainsKey(key))
            {
                return textures[key];
            }
            return null;
        }

        /// <summary>
        /// Texture2Dロード
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public IEnumerator LoadTexture2D(List<AssetBundleInfoStructure> abRequests, Action callback)
        {
            foreach (var abInfo in abRequests)
            {
                var request = new AssetBundleRequestManager<Texture2D>(abInfo);
                // Yielding on the nested coroutine makes each bundle finish before the next
                // request starts, so downloads in this loop never overlap.
                yield return G.Instance.StartCoroutine(request.Load(texture =>
                                                {
                                                    // A null texture is logged and not stored, so that
                                                    // id stays absent from the map and GetTexture
                                                    // returns null for it.
                                                    if (texture == null)
                                                    {
                                                        Logger.Log("LoadTexture2D obj null");
                                                        return;
                                                    }
                                                    Logger.Log("LoadTexture2D abInfo.Id : " + abInfo.Id);
                                                    SetTexture(abInfo.Id, texture);
                                                }));
            }
            callback();
        }
    }
}
