namespace C.Mypage.Object
{
    using UnityEngine;
    using Utility;
    using Utility.Server;
    using Models;

    /// <summary>
    /// One Mypage banner: its asset-bundle image, and a tap that opens its page in the web view or,
    /// with no page, changes to its scene after storing what its Prepare entry selects.
    /// </summary>
    public class MypageBanner : drataLorSceneBehaviour
    {
        protected MypageBannerStructure structure;

        public void Initialize(MypageBannerStructure banner)
        {
            this.structure = banner;
        }

        public void UpdateView()
        {
            AssetBundleInfoStructure imageAbInfo = this.structure.BannerAssetBundleInfo;
            if (imageAbInfo == null)
            {
                return;
            }
            var manager = new AssetBundleRequestManager<Texture2D>(imageAbInfo);
            manager.SetCallback(delegate (Texture2D texture) {
                if (texture != null)
                {
                    SetUITexture(this.gameObject.transform.FindChild("Image").gameObject, texture);
                }
            });
            G.Instance.StartCoroutine(manager.Load(null, false, true));
        }

        public void RedirectWebView()
        {
            Overlayer.Instance.ShowWebViewWithUrl(this.structure.Url);
        }

        /// <summary>
        /// "EventScene" selects an area and "GachaSelect" a gacha before the scene loads.
        /// </summary>
        public void Redirect()
        {
            var prepare = this.structure.Prepare;
            if (prepare != null && prepare.ContainsKey("func"))
            {
                string args = prepare.ContainsKey("args") ? prepare["args"] as string : string.Empty;
                string func = prepare["func"] as string;
                if (func == "EventScene" && AreaStructure.Get(args) != null)
                {
                    G.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get(args));
                }
                else if (func == "GachaSelect" && GachaStructure.Get(args) != null)
                {
                    G.Instance.Storage.Set("SelectedGachaKey", args);
                }
            }
            StartCoroutine(ChangeScene(this.structure.RedirectScene, "default"));
        }
    }
}
