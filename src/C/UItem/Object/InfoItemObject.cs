/*
 * Shows one entry of an item collection list. An entry is either completed, with the item's name
 * and thumbnail, or still unknown, with a question mark and an empty name. SetAsCompleted and
 * SetAsQuestion only change the flag, and UpdateView and UpdateImage read it. UpdateImage is the
 * call that loads the thumbnail for completed entries. The loading indicators stay visible until
 * the image callback receives a texture.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using System.Collections;


namespace C.UItem.Object
{
	public class InfoItemObject : C.Object.ListObjectBase
	{
		public GameObject ItemName;
		public GameObject ItemImage;
		public GameObject ItemNum;
		public GameObject Question;
		protected ItemStructure Structure;
        protected bool IsCompleted = false;
		public AssetBundleRequestManager<Texture2D> abRequest { get; protected set; }

		public ItemStructure GetStructure()
		{
			return Structure;
		}

        public void SetAsCompleted()
        {
            IsCompleted = true;
        }

        public void SetAsQuestion()
        {
            IsCompleted = false;
        }

        public bool GetIsCompleted
        {
            get { return IsCompleted; }
        }

		public void Init(ItemStructure st)
		{
			Structure = st;
			// The question mark stays hidden until UpdateView runs for an entry that is not
			// completed.
			Question.SetActive(false);
		}

		public void UpdateView()
		{
            if(IsCompleted)
            {
                transform.FindChild("Thumb").gameObject.SetActive(true);
                Question.SetActive(false);
                ItemName.GetComponent<UILabel>().text = Structure.Name;
            }
            else
            {
                Question.SetActive(true);
                transform.FindChild("Thumb").gameObject.SetActive(false);
                ItemName.GetComponent<UILabel>().text = string.Empty;
            }
		}

        public void UpdateImage()
        {
            if(IsCompleted)
            {
                StartCoroutine(requestAssetBundle());
            }
            else
            {
                // Unknown entries skip the image request, clear any loading indicators and redraw
                // straight away.
                StartCoroutine(visNowLoading(false));
                UpdateView();
            }
        }

        /// <summary>
        /// The loading indicators are shown first. With no image info the coroutine stops there and
        /// leaves them visible.
        /// </summary>
        IEnumerator requestAssetBundle(){
            StartCoroutine(visNowLoading(true));
            AssetBundleInfoStructure abInfo = Structure.ImageAssetBundleInfo;
            if(abInfo == null){
                yield break;
            }
            this.abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
            this.abRequest.SetCallback((Texture2D texture) =>
            {
                if( texture == null ){
                    return;
                }
                GameObject thumb = transform.FindChild("Thumb").gameObject;
                SetUITexture(thumb, texture);
                StartCoroutine(visNowLoading(false));
                UpdateView();
            });
            // The load runs on the shared G instance rather than on this component.
            Utility.G.Instance.StartCoroutine(this.abRequest.Load(null, false, true));
            yield return null;
        }

        /// <summary>
        /// Missing Loading or LoadBG children are skipped. All the work happens before the first
        /// yield, so the coroutine takes effect as soon as it starts.
        /// </summary>
        private IEnumerator visNowLoading(bool visFlag) {
            Transform loadingTrans = transform.FindChild("Loading");
            Transform loadingBgTrans = transform.FindChild("LoadBG");
            if (loadingTrans) {
                loadingTrans.gameObject.SetActive(visFlag);
            }
            if (loadingBgTrans) {
                loadingBgTrans.gameObject.SetActive(visFlag);
            }
            yield return null;
        }

	}
}
