/*
 * Represents a banner. Initialize stores its BannerStructure, UpdateView loads the banner image
 * into the child named "Image", and Redirect runs an optional prepare action before changing
 * scene. The prepare actions put a selected area or gacha key into shared storage for the next
 * scene to read. OpenUrl opens an address built on the server base.
 */
namespace C.Root.Object
{
    using Models;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Utility;
    using Utility.Server;

    public class BannerObject : drataLorSceneBehaviour
    {
        protected BannerStructure structure;

        /// <summary>
        /// Stores the AreaStructure, not the key, under "QuestSelectedArea". An unknown key leaves
        /// any earlier value in storage.
        /// </summary>
        public void EventScene(string key)
        {
            AreaStructure structure = AreaStructure.Get(key);
            if (structure != null)
            {
                G.Instance.Storage.Set("QuestSelectedArea", structure);
            }
        }

        /// <summary>
        /// Does nothing without a "func" entry. "args" is empty when absent and null when it is not
        /// a string. Only "EventScene" and "GachaSelect" are acted on; other names are ignored.
        /// </summary>
        private void detectPrepareFunc(Dictionary<string, object> prepare)
        {
            if (prepare.ContainsKey("func"))
            {
                string args = string.Empty;
                if (prepare.ContainsKey("args"))
                {
                    args = prepare["args"] as string;
                }
                string key = (string) prepare["func"];
                if (key != null)
                {
                    if (!(key == "EventScene"))
                    {
                        if (key == "GachaSelect")
                        {
                            this.GachaSelect(args);
                        }
                        return;
                    }
                    this.EventScene(args);
                }
            }
        }

        /// <summary>
        /// The key string is stored only if a gacha with that key exists.
        /// </summary>
        public void GachaSelect(string key)
        {
            GachaStructure structure = GachaStructure.Get(key);
            if (structure != null)
            {
                G.Instance.Storage.Set("SelectedGachaKey", key);
            }
        }

        public void Initialize(BannerStructure banner)
        {
            this.structure = banner;
        }

        /// <summary>
        /// URL_BASE is used unless it is empty, in which case APP_SERVER_BASE() is used. With
        /// OpenType "user_id", the base plus OpenUrl acts as a format string whose {0} receives the
        /// user id. With no OpenUrl, the base address itself is opened.
        /// </summary>
        public void OpenUrl()
        {
            string url = string.Empty;
            string baseUrl = Urls.URL_BASE;
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = Urls.APP_SERVER_BASE();
            }
            if (!string.IsNullOrEmpty(this.structure.OpenUrl))
            {
                if (!string.IsNullOrEmpty(this.structure.OpenType) && (this.structure.OpenType == "user_id"))
                {
                    url = string.Format(baseUrl + this.structure.OpenUrl, G.Instance.User.St.Id);
                }
            }
            else
            {
                url = baseUrl;
            }
            URLOpener.OpenURL(url);
        }

        public void Redirect()
        {
            // The prepare action runs first so its storage writes exist before the scene change
            // starts.
            if ((this.structure != null) && (this.structure.Prepare != null))
            {
                this.detectPrepareFunc(this.structure.Prepare);
            }
            base.StartCoroutine(base.ChangeScene(this.redirectSceneName, "default"));
        }

        public void RenderImage()
        {
            AssetBundleInfoStructure imageAbInfo = this.structure.BannerAssetBundleInfo;
            if (imageAbInfo != null)
            {
                AssetBundleRequestManager<Texture2D> manager = new AssetBundleRequestManager<Texture2D>(imageAbInfo);
                manager.SetCallback(delegate (Texture2D texture) {
                    if (texture != null)
                    {
                        GameObject go = this.gameObject.transform.FindChild("Image").gameObject;
                        base.SetUITexture(go, texture);
                    }
                });
                G.Instance.StartCoroutine(manager.Load(null, false, true));
            }
        }

        public void UpdateView()
        {
            this.RenderImage();
        }

        /// <summary>
        /// Falls back to "Mypage" when Initialize has not supplied a banner.
        /// </summary>
        protected string redirectSceneName
        {
            get
            {
                if (this.structure == null)
                {
                    return "Mypage";
                }
                return this.structure.RedirectScene;
            }
        }
    }
}
