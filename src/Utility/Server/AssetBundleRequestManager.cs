/*
 * Downloads one Android asset bundle for an id and turns its main asset into a texture, material
 * or audio clip depending on T. It stores the result in the matching cache on G and passes it to
 * every queued callback. Load is the entry point: it waits for a free slot under the global
 * request limit, lets only one request per id reach the network while the others wait on the
 * cache, and uses the version-tagged download cache. SetEndLoad closes every finished path: it
 * releases the id in G, hides the blocking overlay once no requests remain, and empties the
 * callback list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;

namespace Utility.Server
{
	public class AssetBundleRequestManager<T> : WWWBase where T : UnityEngine.Object
	{
		public enum BundleType
		{
			Texture	,
			Material,
			Audio
		}
		
		/// <summary>
		/// AB情報基本クラス
		/// </summary>
        public AssetBundleInfoStructure abInfo;
        /// <summary>
        /// The bundle id; it is also the cache key in G and the in-flight marker that HaveAbRequest
        /// checks.
        /// </summary>
        public string key;				// クラスインスタンスの1つを判別する文字列
        public string fileBase;         // AssetbundleInfoStructure の抜粋
        public int version;				// 同上
        public string assetBundleUrlBase;
        public string assetBundleFileName;
        public WWW www;                 // 各Request単位でWWWを管理する
        public bool EndLoading;
        /// <summary>
        /// Callbacks gathered before and during Load; all of them receive the same result, and
        /// SetEndLoad clears the list after each completed load.
        /// </summary>
        public List<Action<T>> callbackList;
		public object cachedData;		// 現在は未使用。
 
        public AssetBundleRequestManager(AssetBundleInfoStructure abInfo)
        {
            this.abInfo = abInfo;
            key = abInfo.Id;
            fileBase = abInfo.AssetBundleFileBase;
            version = abInfo.Version;
			
			// Only the Android bundle name is built: a file base of bg01 gives
			// bg01.Android.unity3d, which Load appends to the configured URL base.
			assetBundleFileName = string.Format("{0}.Android.unity3d", this.abInfo.AssetBundleFileBase);
            assetBundleUrlBase = ConstantsStructure.Get().ASSETBUNDLE_URL_BASE;
			
            callbackList = new List<Action<T>>();
            EndLoading = false;
        }
		
		/// <summary>
		/// AB の型を取得する。未定義は例外を返す。
		/// </summary>
		/// <returns>The type.</returns>
		public BundleType GetType()
		{
            // Maps T to a bundle kind; any other T, such as GameObject, throws here, so the
            // Is...Bundle properties and every cache lookup throw as well.
            if (typeof(T) == typeof(Texture2D))
			{
				return BundleType.Texture;
			}
            if (typeof(T) == typeof(Material))
			{
				return BundleType.Material;
			}
            if (typeof(T) == typeof(AudioClip))
			{
				return BundleType.Audio;
			}
			throw new InvalidOperationException("Unknwn type AssetBundle key is [" + key + "]");
		}
		
		/// <summary>
		/// テクスチャかどうか取得
		/// </summary>
		/// <value><c>true</c> if this instance is texture bundle; otherwise, <c>false</c>.</value>
		public bool IsTextureBundle
		{
			get { return GetType() == BundleType.Texture; }
		}

		/// <summary>
		/// マテリアルかどうか取得
		/// </summary>
		/// <value><c>true</c> if this instance is material bundle; otherwise, <c>false</c>.</value>
		public bool IsMaterialBundle
		{
			get { return GetType() == BundleType.Material; }
		}

		/// <summary>
		/// オーディオかどうか取得
		/// </summary>
		/// <value><c>true</c> if this instance is audio bundle; otherwise, <c>false</c>.</value>
		public bool IsAudioBundle
		{
			get { return GetType() == BundleType.Audio; }
		}
		
		/// <summary>
		/// コールバック情報をリストに保持
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void SetCallback(Action<T> callback)
		{
			callbackList.Add(callback);
		}
		
		/// <summary>
		/// キャッシュされた型のデータを Dictionary から取得する。
		/// </summary>
		/// <returns>The from cache.</returns>
		public T GetFromCache()
		{
			// Returns null when the id is not cached yet; the waiting path in Load passes that
			// null straight to its callbacks.
			if (IsTextureBundle)
			{
				if (G.Instance.BundledTextureCache.ContainsKey(key))
				{
					return G.Instance.BundledTextureCache[key] as T;
				}
			}
			else if (IsMaterialBundle)
			{
				if (G.Instance.BundledMaterialCache.ContainsKey(key))
				{
					return G.Instance.BundledMaterialCache[key] as T;
				}
			}
			else if (IsAudioBundle)
			{
				if (G.Instance.AudioClipCache.ContainsKey(key))
				{
					return G.Instance.AudioClipCache[key] as T;
				}
			}
			return null as T;
		}
		
		/// <summary>
		/// キャッシュされたデータが Dictionary に存在するかチェック
		/// </summary>
		/// <value><c>true</c> if this instance can load from cache; otherwise, <c>false</c>.</value>
		public bool CanLoadFromCache
		{
			get
			{
				if (IsTextureBundle)
				{
					if (G.Instance.BundledTextureCache.ContainsKey(key))
						return true;
				}
				else if (IsMaterialBundle)
				{
					if (G.Instance.BundledMaterialCache.ContainsKey(key))
						return true;
				}
				else if (IsAudioBundle)
				{
					if (G.Instance.AudioClipCache.ContainsKey(key))
						return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// キャッシュされたデータが Dictionary に存在するかチェックしたのち、
		/// 登録された callback を wait なしで実行する。
		/// </summary>
		/// <returns><c>true</c>, キャッシュされたデータから返却を実施した, <c>false</c> 取れなかった。</returns>
		public bool LoadFromCache()
		{
			// Runs the queued callbacks synchronously with the cached object; an empty list still
			// returns true, because the result only reports whether the cache held the id.
			if (IsTextureBundle)
			{
				if (G.Instance.BundledTextureCache.ContainsKey(key))
				{
					if (callbackList.Count > 0)
					{
						foreach (var callback in callbackList)
						{
							callback(G.Instance.BundledTextureCache[key] as T);
						}
					}
					return true;
				}
			}
			else if (IsMaterialBundle)
			{
				if (G.Instance.BundledMaterialCache.ContainsKey(key))
				{
					if (callbackList.Count > 0)
					{
						foreach (var callback in callbackList)
						{
							callback(G.Instance.BundledMaterialCache[key] as T);
						}
					}
					return true;
				}
			}
			else if (IsAudioBundle)
			{
				if (G.Instance.AudioClipCache.ContainsKey(key))
				{
					foreach (var callback in callbackList)
					{
						callback(G.Instance.AudioClipCache[key] as T);
					}
					return true;
				}
			}
			return false;
		}
		
		//**************************************************************
		//
		//	テクスチャやマテリアル、オーディオを取得した際のハンドリング処理。
		//	ここでデータを返し、キャッシュに保存する。
		//
		//************************************************************
		
        /// <summary>
        /// テクスチャを保存し、登録しておいた callback を実行する
        /// </summary>
		/// <param name="texture">Texture.</param>
		private void textureSaveAndRunCallBack(Texture2D texture)
        {
            if (texture == null)
            {
                Logger.Log("texture not found ab : " + key);
            }
			else
			{
				// Only non-null results are cached, but the callbacks run either way and receive
				// null when the bundle's main asset was not a Texture2D.
				G.Instance.BundledTextureCache[key] = texture;
			}
			foreach (var callback in callbackList)
			{
				callback(texture as T);
			}
        }
		
		/// <summary>
		/// マテリアルを保存し、登録しておいた callback を実行する
		/// <para> アルファも合成する </para>
		/// </summary>
		/// <param name="texture">Texture.</param>
		private void materialSaveAndRunCallBack(Texture2D texture)
        {
            Material mat = null;
            if (texture == null)
            {
                Logger.Log("material texture not found ab : " + key);
            }
            else
            {
				// *****************************
				//  Shader データの取得
				// *****************************
				G.Instance.BundledTextureCache[key] = texture;
				// The shader named in the bundle info is tried first, with a fixed transparent
				// shader as the fallback when Shader.Find returns null.
				var shader = Shader.Find(abInfo.ShaderName);
				if (shader == null)
				{
					shader = Shader.Find("Unlit/Transparent Colored");		// Default
				}
				mat = new Material(shader);
				mat.mainTexture = texture;
				
				// *****************************
				//  アルファテクスチャの取得
				// *****************************
				Texture2D alpha = null;
				// The mask comes from Resources when local bundles are in use and otherwise from
				// the same downloaded bundle, which is why this must run before Load unloads that
				// bundle.
				if (Constants.USE_LOCAL_AB)
				{
					if (!string.IsNullOrEmpty(abInfo.MaskResourceFileKey))
					{
						alpha = Resources.Load(abInfo.MaskResourceFileKey, typeof(Texture2D)) as Texture2D;
					}
				}
				else if(!String.IsNullOrEmpty(abInfo.MaskTextureName))
				{
					alpha = www.assetBundle.Load(abInfo.MaskTextureName) as Texture2D;
				}
				if (alpha != null)
				{
					// The mask is cached under the id plus _AlphaTex (id ui01 stores
					// ui01_AlphaTex) and bound to the material's _AlphaTex slot.
					G.Instance.BundledTextureCache[key + "_AlphaTex"] = alpha;
	            	mat.SetTexture("_AlphaTex", alpha);
				}
				G.Instance.BundledMaterialCache[key] = mat;
            }
			foreach (var callback in callbackList)
			{
				// When the texture is null, mat stays null, so the callbacks get null and nothing
				// enters the material cache.
				callback(mat as T);
			}
		}
		
		/// <summary>
		/// オーディオを保存し、登録しておいた callback を実行する
		/// </summary>
		/// <param name="audio">Audio.</param>
		private void audioSaveAndRunCallBack(AudioClip audio)
        {
            if (audio == null)
            {
                Logger.Log("audio not found ab : " + key);
            }
			else
			{
				G.Instance.AudioClipCache[key] = audio;
			}
			foreach (var callback in callbackList)
			{
				callback(audio as T);
			}
        }
		
		/// <summary>
		/// AB を呼び出す
		/// <para>すでに呼び出し済みで未完了であった場合は、キャッシュされた AB、テクスチャを返却する。</para>
		/// </summary>
		/// <returns>何にも依存しない IEnumerator</returns>
        public IEnumerator Load(Action<T> _callback = null, bool requireNullCallback = false, bool showErrorPop = true)
        {
			// The callback is registered first, so even the scene-change exit below leaves it
			// queued on this instance.
			if (_callback != null)
			{
				SetCallback(_callback);
			}
			
			// シーン遷移中は通信しない
			if(SceneChangeManager.Instance.OnSceneChange == true)
			{
				yield break;
			}

            string url = assetBundleUrlBase + assetBundleFileName;

			Logger.Log(url);
			
			// リクエスト量を一定量に保つ
            while(G.Instance.AbRequestCount >= G.Instance.MaxAbRequestCount)
            {
                Logger.Log("waiting for other request end");
                yield return null;
            }	

			// 同じ AB URL を要求したオブジェクトが複数になることを抑制する処理
			if (G.Instance.HaveAbRequest(key))
			{
				while (CanLoadFromCache == false && G.Instance.HaveAbRequest(key))
				{
					yield return null;
				}
				foreach (var callback in callbackList)
				{
					callback(GetFromCache());
				}
				SetEndLoad();
				yield break;
			}
			// Marking the id before the cache check sends later duplicates down the waiting path
			// above instead of into a second download.
			G.Instance.AddAbRequest(key);		// AB リクエスト実行中を示す
			Overlayer.Instance.ConnectingActive(true);					// 全画面の UI Block する
			// A cache hit still goes through SetEndLoad, which releases the id and the overlay.
			if (LoadFromCache())
			{
				SetEndLoad();
				yield break;
			}

			
			// キャッシュシステム準備処理
			while (Caching.ready == false)
			{
				yield return null;
			}
			
			www = null;
			// The version number selects the cached copy: a different version downloads again,
			// while the same version loads from disk.
			using (www = WWW.LoadFromCacheOrDownload(url, version))
			{
			    float requestTime = Time.time;
				errorStr = String.Empty;
				while (www != null && !www.isDone)
				{
				    float delTime = Time.time - requestTime;
				    // After Constants.TIME_OUT_COUNT seconds, www is set to null and errorStr to
				    // timeout; this ends the loop and sends control to the failure branch.
				    if (delTime < Constants.TIME_OUT_COUNT)
					{
						yield return null;
					}
					else
					{
						www = null;
						errorStr = "timeout";
					}
				}
				
				
				if ((www != null) && IsWWWSuccess(www))
				{
					var bundle = www.assetBundle;
					if (IsTextureBundle)
					{
						var texture = bundle.mainAsset as Texture2D;
						textureSaveAndRunCallBack(texture);
					}
					else if (IsMaterialBundle)
					{
						var texture = bundle.mainAsset as Texture2D;
						materialSaveAndRunCallBack(texture);
					}
					else if (IsAudioBundle)
					{
						var audio = bundle.mainAsset as AudioClip;
						audioSaveAndRunCallBack(audio);
					}
					
					// メモリ開放に重要
					if (bundle != null)
					{
						// Unload(false) frees the bundle itself but keeps the assets already taken
						// from it, so the cached textures, materials and clips stay usable.
						bundle.Unload(false);
					}
				}
				else
				{
					// 非同期リクエスト中に重複したオブジェクトのリクエストが完了した場合はこれを通る。
					if (LoadFromCache())
					{
						www = null;
						SetEndLoad();
						yield break;
					}
					else
					{
						if (www != null)
							Logger.Log(www.error);
						if (String.IsNullOrEmpty(errorStr) == false)
							Logger.Log(errorStr);
					}
					
					// Callbacks receive null on failure only when the caller asked for it;
					// otherwise SetEndLoad drops them without running them.
					if (requireNullCallback)
					{
						foreach (var callback in callbackList)
						{
							callback(null);
						}
					}
					
					//****************************************
					// 
					//			通信エラーポップアップ
					// 
					//****************************************
					if (showErrorPop)
					{
			            // The popup opens only if the popup area is not already active, so
			            // simultaneous failures show a single message.
			            if (!PopupArea.Instance.gameObject.activeSelf)
						{
							PopupArea.Instance.Show("リソースのダウンロードに失敗しました。通信環境を確認して下さい。");
						}
					}
				}
            }
			SetEndLoad();
            yield break;
        }
		
		/// <summary>
		/// AB 完読用のフラグを管理する
		/// </summary>
		public void SetEndLoad()
		{
			// Runs on every exit after the scene-change check. The overlay is hidden only when G
			// reports no requests left, so parallel loads keep the screen blocked until the last
			// one ends.
			EndLoading = true;
			G.Instance.RemoveAbRequest(key);		// AB リクエスト実行中の登録を解除する
			if (G.Instance.AbRequestCount <= 0)
			{
				Overlayer.Instance.ConnectingActive(false);
			}
			callbackList.Clear();
		}
		
		// キャッシュを使用済みとしてマークし、削除を遅延させる
		public void MarkAsUsed()
		{
	        // Builds the same URL and uses the same version as Load, so it marks the exact cached
	        // entry that Load uses.
	        string url = assetBundleUrlBase + assetBundleFileName;			
            Caching.MarkAsUsed(url, version);
		}
	}
}
