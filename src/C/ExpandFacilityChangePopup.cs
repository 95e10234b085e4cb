/*
 * Shows a popup that compares the construction a user has now with another construction of the
 * same facility and, on Yes, asks the server to switch to it. Init stores both sides and fills in
 * their names, levels and shortened descriptions. Open then enables the Yes button, shows the
 * popup and loads both pictures. Yes sends an ExpandChangeFacility request and shows the result;
 * Close hides the popup and, after a successful change, moves to ExpandIndex.
 */
using System.Collections;

using Models;
using UnityEngine;
using Utility;
using Utility.Server;

namespace C
{
    public class ExpandFacilityChangePopup : drataLorBehaviour
    {

        public GameObject buttonYes;
        public GameObject buttonNo;

        //工事前
        public GameObject beforePicture;
        public GameObject beforeEffect;
        public GameObject beforeLevel;
        public GameObject beforeName;

        //工事後
        public GameObject afterPicture;
        public GameObject afterEffect;
        public GameObject afterLevel;
        public GameObject afterName;

        /// <summary>
        /// Set by Init and read by Open and ExpandChangeFacility, so Init must be called first.
        /// </summary>
        private UserConstructionStructure BeforeUConstruction;
        private ConstructionStructure BeforeConstruction;
        private int AfterLevel;
        private ConstructionStructure AfterConstruction;

        // 色
        private static Color defaultSprite = new Color(1f, 1f, 1f, 1f);
        private static Color graySprite = new Color(0.5f, 0.5f, 0.5f, 1f);
        private static Color defaultTextYellow = new Color(1f, 1f, 0.5f, 1f);
        private static Color grayishTextYellow = new Color(0.5f, 0.5f, 0.25f, 1f);

        public void Awake()
        {
            SetButtonEvent(buttonYes, "OnClick", gameObject, "OnClickChangeFacility");
            SetButtonEvent(buttonNo, "OnClick", gameObject, "OnClickCancel");
        }

        public void Init(UserConstructionStructure uconstruction,  ConstructionStructure after_construction, int afterLv)
        {
            // すでに動いている最中なら処理しない
            if (gameObject.activeSelf)
            {
                return;
            }

            // Only the before side reads user data; the after side uses the passed construction
            // and level as given.
            BeforeUConstruction = uconstruction;
            BeforeConstruction = ConstructionStructure.Get(uconstruction.ConstructionId);
            AfterConstruction = after_construction;
            setFacilityStatus(this.beforeName, this.beforeLevel, this.beforeEffect, BeforeConstruction, BeforeUConstruction.Level, false);
            setFacilityStatus(this.afterName, this.afterLevel, this.afterEffect, AfterConstruction, afterLv,true);
        }

        public void OnClickChangeFacility(GameObject source)
        {
            Singleton<G>.Instance.StartCoroutine(ExpandChangeFacility());
        }

        public IEnumerator ExpandChangeFacility()
        {
            ExpandChangeFacility changeFacility = new ExpandChangeFacility();

            // The facility id is taken from the current construction, not from the new one.
            var facilityId = this.BeforeConstruction.GetFacility().Id;

            changeFacility.St.FacilityId = facilityId;
            changeFacility.St.ChangeConstructionKey = this.AfterConstruction.Id;

            // Runs on the shared G instance. Dismissing the result popup calls Close with the
            // result, so only a successful change leads to ExpandIndex.
            yield return Singleton<G>.Instance.StartCoroutine(changeFacility.Process(
                   delegate(bool result)
                   {
                       string message;
                       if (result)
                       {
                           message = string.Format(FormatText.EXPAND_CHANGE_FACILITY_RESULT, AfterConstruction.Name);
                       }
                       else
                       {
                           message = "通信に失敗しました。";
                       }
                       PopupArea.Instance.Show(message, delegate
                       {
                           Close(result);

                       });
                   }));

        }

        public void OnClickCancel(GameObject source)
        {
            Close(false);
        }

        public void Close(bool backIndex)
        {
            // The Yes collider stays off until UpdateButtonState turns it back on in the next
            // Open, so a hidden popup cannot send another request.
            buttonYes.GetComponent<BoxCollider>().enabled = false;
            gameObject.SetActive(false);
            if (backIndex)
            {
                Singleton<G>.Instance.StartCoroutine(ChangeScene("ExpandIndex"));
            }
        }

        public void Open()
        {
            // すでに動いている最中なら処理しない
            if (gameObject.activeSelf)
            {
                return;
            }

            // Restores the Yes collider and its normal colours, since Close turned the collider
            // off.
            UpdateButtonState();

            gameObject.SetActive(true);

            // The pictures load after SetActive(true) because they start their coroutines on this
            // component, which Unity only allows on active objects.
            this.UpdateFacilityImage(this.beforePicture, this.BeforeConstruction.Imege140x140AbInfoKey);    //変更前の施設の画像
            this.UpdateFacilityImage(this.afterPicture, this.AfterConstruction.Imege140x140AbInfoKey);   //変更後の施設の画像
        }

        private void UpdateButtonState()
        {
            buttonYes.GetComponent<BoxCollider>().enabled = true;
            UISprite colorSprite = buttonYes.transform.FindChild("Image").GetComponent<UISprite>();
            if (colorSprite != null)
            {
                colorSprite.color = defaultSprite;
            }
            UILabel text = buttonYes.transform.FindChild("Label").GetComponent<UILabel>();
            if (text != null)
            {
                text.color = defaultTextYellow;
            }
        }


        /// <summary>
        /// 施設概要を指定文字数以内の最後の句点で切り詰めた文字列を返す。
        /// 句点が見つからない場合は指定文字数で切る
        /// </summary>
        private static string AdjustFacilityDescription(string desc, int limit)
        {
            // Walks the full stops that lie before limit and keeps the position just after the
            // last one. Example: "ab。cd。ef" with limit 5: the stop at 2 sets next_seek to 3, and
            // the next stop at 5 is not below 5, so "ab。" is returned. With no stop before limit,
            // the text is cut at limit, or kept whole if it is shorter.
            int pos = 0;
            int last = 0;
            int next_seek = limit;
            while(true)
            {
                pos = desc.IndexOf("。", last);
                if(pos < 0 || pos >= limit)
                {
                    break;
                }
                last = pos + 1;
                next_seek = last;
            }

            return desc.Substring(0, System.Math.Min(next_seek, desc.Length));
        }

        private void setFacilityStatus(GameObject Name, GameObject Level, GameObject Effect, ConstructionStructure co, int level ,bool newFacility)
        {
            // The NGUI colour tag prefixes the name, level and description only for the new
            // construction.
            var highlightText = newFacility ? "[ffff80]" : "";

            UpdateText(Name, highlightText+co.Name);//施設名
            var levelText = string.Format("施設Lv：{0}/{1}", level, co.MaxLevel);//施設レベル
            UpdateText(Level, highlightText+levelText);

            // Descriptions are cut to at most 51 characters, ending at the last full stop within
            // that range when there is one.
            UpdateText(Effect, highlightText+AdjustFacilityDescription(co.Desc,51));
        }

        private void UpdateFacilityImage(GameObject Picture,string key)
        {
            var abInfo = AssetBundleInfoStructure.Get(key);
            if (abInfo == null)
            {
                return;
            }

            var requestManager = new AssetBundleRequestManager<Texture2D>(abInfo);
            requestManager.SetCallback(
                (Texture2D texture) =>
                {
                    // A missing texture leaves the picture as it was.
                    if (texture == null)
                    {
                        return;
                    }
                    SetUITexture(Picture, texture);
                });
            StartCoroutine(requestManager.Load(null, false));
        }
    }


}
