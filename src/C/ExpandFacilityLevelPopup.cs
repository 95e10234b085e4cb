/*
 * Shows a popup for raising a user's construction by one level. Init gathers the construction, its
 * level-up requirements and the material records. Open checks the user's items and gold, enables
 * or greys out the Yes button, draws the cost and the before/after details, and scales the popup
 * up from zero. Yes sends an ExpandLevelUp request; on success the optional callback runs, the
 * popup closes, and a jingle and a level-up effect play. Every close shrinks the popup over 0.2
 * seconds, after which CloseComplete destroys the material icons and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;

namespace C
{
    public class ExpandFacilityLevelPopup : drataLorBehaviour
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

        //コスト
        public GameObject materialObjects;
        public GameObject materialPrefab;
        public GameObject moneyLabel;

        //演出
        public GameObject levelUpEffectPrefab;

        /// <summary>
        /// Filled by Init and read by Open, UpdateView, HaveEnoughMaterial and ExpandLevelUp, so
        /// Init must come first.
        /// </summary>
        private UserConstructionStructure userConstruction;
        private ConstructionStructure construction;
        private ConstructionLevelTableStructure levelTable;

        /// <summary>
        /// One entry per material id of the level table, in table order.
        /// </summary>
        private List<ConstructionMaterialTableStructure> materialDatas;

        private bool doneLevelUp; //レベルアップを行ったかどうか。コールバックの通知に使用
        private User user;
        /// <summary>
        /// Cleared by every Init call, so a callback must be set again each time the popup is
        /// prepared, through SetCallback or the two-argument Init.
        /// </summary>
        private System.Action levelupCallback;  //レベルアップ終了通知

        // 色
        private static Color defaultSprite = new Color(1f, 1f, 1f, 1f);
        private static Color graySprite = new Color(0.5f, 0.5f, 0.5f, 1f);
        private static Color defaultTextYellow = new Color(1f, 1f, 0.5f, 1f);
        private static Color grayishTextYellow = new Color(0.5f, 0.5f, 0.25f, 1f);

        public void SetCallback(System.Action callback)
        {
            this.levelupCallback = callback;
        }

        private void UpdateContents()
        {
            // The before side shows the current level and the after side shows one more, both over
            // the same maximum, through FormatText.EXPAND_LVUP_POPUP_LEVEL_LABEL.
            var maxLevel = construction.MaxLevel;
            var beforeLevel = userConstruction.Level;
            string levelText = string.Format(FormatText.EXPAND_LVUP_POPUP_LEVEL_LABEL, beforeLevel, maxLevel);
            UpdateText(this.beforeLevel, levelText);//施設レベル
            string afterLevelText = string.Format(FormatText.EXPAND_LVUP_POPUP_LEVEL_LABEL, (beforeLevel+1), maxLevel);
            UpdateText(this.afterLevel, afterLevelText);//施設レベル

            //施設名
            UpdateText(this.beforeName, construction.Name);//施設名
            UpdateText(this.afterName, construction.Name);//施設名

            //施設効果
            var facility = construction.GetFacility();
            var userFacility = this.user.St.Expand.GetUfacilityById(facility.Id);
            // The same effect text goes on both sides; a null description becomes an empty string.
            string tmp_effect_old = userFacility.GetEffectDescription();//施設の効果を計算
            if (tmp_effect_old == null)
            {
                tmp_effect_old = string.Empty;
            }
            UpdateText(this.beforeEffect, tmp_effect_old);
            UpdateText(this.afterEffect, tmp_effect_old);

            //施設アイコン
            RenderConstructionIcon(this.afterPicture, construction.Imege140x140AbInfoKey);
            RenderConstructionIcon(this.beforePicture, construction.Imege140x140AbInfoKey);
        }


        public void Awake()
        {
            SetButtonEvent(buttonYes, "OnClick", gameObject, "OnClickDoLevelUp");
            SetButtonEvent(buttonNo, "OnClick", gameObject, "OnClickCancelLevelUp");
            // The user is read once here and used by UpdateContents, while HaveEnoughMaterial
            // reads it afresh from G.
            this.user = Singleton<G>.Instance.User;
            this.levelupCallback = null;
        }

        public void Init(UserConstructionStructure uconstruction)
        {
            // すでに動いている最中なら処理しない
            if (gameObject.activeSelf)
            {
                return;
            }

            // Reached only while the popup is hidden; a call during display is ignored, so the
            // open session keeps its callback and flag.
            this.levelupCallback = null; //コールバック初期化
            this.doneLevelUp = false; //フラグ初期化

            userConstruction = uconstruction;
            construction = ConstructionStructure.Get(uconstruction.ConstructionId);
            levelTable = uconstruction.GetRequisitesForLevelUp();

            materialDatas = new List<ConstructionMaterialTableStructure>();
            foreach (string id in levelTable.ConstructionMaterialIds)
            {
                ConstructionMaterialTableStructure mData = ConstructionMaterialTableStructure.Get(id);
                materialDatas.Add(mData);
            }
        }

        public void Init(UserConstructionStructure uconstruction, System.Action callback)
        {
            // Init clears the callback, so SetCallback must follow it rather than precede it.
            Init(uconstruction);
            SetCallback(callback);
        }

        public void OnClickDoLevelUp(GameObject source)
        {
            Singleton<G>.Instance.StartCoroutine(ExpandLevelUp());
        }

        public IEnumerator ExpandLevelUp()
        {
            ExpandLevelUp expandLevelUp = new ExpandLevelUp();

            var facilityId = this.construction.GetFacility().Id;     //施設Id

            // The facility id found through the construction is sent as UfacilityKey, with the
            // construction id as the level-up key.
            expandLevelUp.St.UfacilityKey = facilityId;         //施設Id
            expandLevelUp.St.LevelupConstructionKey = this.construction.Id;   //施設の建築物Key
            
            // On success the callback runs, then doneLevelUp is set before Close, so Close sees
            // the flag and plays the jingle and effect. On failure nothing happens: no message is
            // shown and the popup stays open.
            yield return Singleton<G>.Instance.StartCoroutine(expandLevelUp.Process(
                   delegate(bool result)
                   {
                       if (result)
                       {
                           if (this.levelupCallback != null)
                           {
                               this.levelupCallback.Invoke();
                           }

                           this.doneLevelUp = true;
                           Close();
                       }
                   }));


        }

        public void OnClickCancelLevelUp(GameObject source)
        {
            Close();
        }



        private bool HaveEnoughMaterial()
        {
            // Any missing user data, missing item, short item count or lack of gold returns false.
            // Example: a material that needs 5 of an item the user holds 3 of fails, and gold must
            // be at least GetLevelUpGold for the current level.
            UserStructure user = Singleton<G>.Instance.User.St;

            if (user == null)
            {
                return false;
            }

            foreach (ConstructionMaterialTableStructure material in this.materialDatas)
            {
                var item = user.GetUitem(material.ItemId);
                if (item == null)
                {
                    return false;
                }

                if (item.Num < material.Num)
                {
                    return false;
                }
            }

            if (user.Gold <  construction.GetLevelUpGold(userConstruction.Level) )
            {
                return false;
            }

            return true;
        }

        public void Close()
        {
            // Turning off the Yes collider first prevents a second request during the 0.2-second
            // shrink.
            buttonYes.GetComponent<BoxCollider>().enabled = false;
            TweenScale tween = TweenScale.Begin(this.gameObject, 0.2f, Vector3.zero);
            // CloseComplete is called by name on this object when the shrink ends, which is how
            // the private method is reached.
            tween.callWhenFinished = "CloseComplete";
            tween.eventReceiver = this.gameObject;

            if (doneLevelUp)
            {
                SoundManager.Instance.PlaySE("Jingle012");
                // The effect is parented to the popup's parent rather than the popup, so it stays
                // visible when CloseComplete deactivates the popup.
                GameObject effectObject = GetInstantiate(levelUpEffectPrefab);
                effectObject.transform.parent = this.transform.parent;
                effectObject.transform.localScale = Vector3.one;
                effectObject.transform.localPosition = new Vector3(0, 0, -300);
            }
        }

        private void CloseComplete()
        {
            Transform parent = materialObjects.transform;
            // Destroy takes effect at the end of the frame, so the index loop sees every child;
            // the next Open draws a fresh set.
            for (int i = 0; i < parent.childCount; ++i)
            {
                Destroy(parent.GetChild(i).gameObject);
            }

            gameObject.SetActive(false);
        }

        public void Open()
        {
            // すでに動いている最中なら処理しない
            if (gameObject.activeSelf)
            {
                return;
            }

            // The button state is decided before the popup appears, from the user's current items
            // and gold.
            UpdateButtonState();

            gameObject.SetActive(true);
            UpdateView();
            // Scales from zero to full size over 0.2 seconds, the reverse of Close.
            TweenScale tween = TweenScale.Begin(this.gameObject, 0.2f, Vector3.one);
            tween.from = Vector3.zero;
        }

        private void UpdateButtonState()
        {
            // With enough materials the collider is on and the button has its normal colours;
            // otherwise the collider is off and the sprite and label are greyed out.
            if (HaveEnoughMaterial())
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
            else
            {
                buttonYes.GetComponent<BoxCollider>().enabled = false;
                UISprite colorSprite = buttonYes.transform.FindChild("Image").GetComponent<UISprite>();
                if (colorSprite != null)
                {
                    colorSprite.color = graySprite;
                }
                UILabel text = buttonYes.transform.FindChild("Label").GetComponent<UILabel>();
                if (text != null)
                {
                    text.color = grayishTextYellow;
                }
            }
        }

        public void UpdateView()
        {
            // Materials are drawn before the texts and pictures; both steps read the data Init
            // stored.
            DrawMaterials();
            UpdateContents();
        }

        
        private void RenderConstructionIcon(GameObject image, string abKey)
        {
            AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get(abKey);
            if (abInfo == null)
            {
                return;
            }

            AssetBundleRequestManager<Texture2D> _requestManager = new AssetBundleRequestManager<Texture2D>(abInfo);
            _requestManager.SetCallback(
                (Texture2D texture) =>
                {
                    _SetUITexture(image, texture);
                });

            Singleton<G>.Instance.StartCoroutine(_requestManager.Load());
        }
        private void _SetUITexture(GameObject image, Texture2D texture,Shader shader = null)
        {
            if (texture == null)
            {
                return;
            }

            if (shader == null)
            {
                SetUITexture(image, texture);
            }
            else
            {
                SetUITexture(image, texture,shader);
            }
            // The displayed size is 0.3 of the texture size, so a 200x100 texture becomes 60x30.
            image.transform.localScale = new Vector3(texture.width * 0.3f, texture.height * 0.3f, 1);
        }

        private void DrawMaterials()
        {
            Transform _materialObjects = materialObjects.transform;
            if (_materialObjects == null)
                return;
            if (this.materialDatas == null)
                return;


            int id = materialDatas.Count;
            // Icons sit 75 units apart, centred on the parent: 2 items give an offsetX of -37.5
            // and x = -37.5, 37.5.
            float offsetX = -75f * (id - 1) / 2;

            int counter = 0;
            foreach(ConstructionMaterialTableStructure mData in this.materialDatas)
            {
                if (mData == null)
                    continue;

                GameObject obj = GetInstantiate(materialPrefab);
                obj.transform.parent = _materialObjects;
                obj.transform.localPosition = new Vector3(offsetX + 75 * counter, 0, 0);
                obj.transform.localScale = Vector3.one;
                C.Expand.Object.ExpandMaterialObject script = obj.GetComponent<C.Expand.Object.ExpandMaterialObject>();
                script.Init(mData);
                obj.SetActive(true);
                script.UpdateImage();
                ++counter;
            }

            // The same gold cost that HaveEnoughMaterial checks; zero or less hides the label.
            int gold = construction.GetLevelUpGold(userConstruction.Level);
            if (gold > 0)
            {
                //金額がある
                moneyLabel.SetActive(true);
                string itemNumber = string.Format("必要資金： {0}ゴールド", gold);
                UpdateText(moneyLabel, itemNumber);
            }
            else
            {
                moneyLabel.SetActive(false);
            }
        }




    }
}
