/*
 * Shows a facility detail popup that grows out of a source point, fills in facility and assigned
 * card details, and shrinks back when closed. Open stores the start point, display point and
 * duration, starts position and scale tweens, activates the object and calls UpdateView. Close
 * reuses those stored values in reverse and deactivates the object from the tween's finish
 * callback, so Close needs a prior Open. The building picture and the card's dot animation load
 * from asset bundles and are applied in callbacks, so they can appear after the text.
 */
using UnityEngine;

using Utility;
using Utility.Server;
using Models;

using UIScripts.CommonParts;

namespace C
{
    public class ExpandFacilityPopup : drataLorBehaviour
    {
        // Unity上で指定
        public GameObject buttonOk;
        public GameObject assignedDemonPicture;
        public GameObject assignedDemonText;
        public GameObject assignedDemonElement;
        public GameObject facilityPicture;
        public GameObject facilityText;
        public GameObject facilityEffect;
        public GameObject facilityLevel;
        public GameObject facilityGroup;
        public GameObject facilityName;
        public GameObject facilityEffectValule;



        // Modelから表示情報として取得したもの
        private Vector3 originatingPoint;
        private Vector3 displayPoint;
        private float openDuration;
        private UserFacilityStructure data;
        private Texture2D buildingTexture;
        private Material assignedDemonMaterial;
        private UserCardStructure assignedUserCard;


        private void OnEnable()
        {
            // Wired on every enable, since Open reactivates the popup each time it is shown.
            SetButtonEvent(this.buttonOk, "OnClick", this.gameObject, "Close", false );
        }


        private void UpdateView()
        {
            // The current construction supplies the picture key, description, max level and both
            // effect contribution factors used below.
            ConstructionStructure construction = this.data.GetCurrentConstruction();
            Models.AssetBundleInfoStructure ab_info = Models.AssetBundleInfoStructure.Get(construction.TopVisualAbInfoKey);
            RenderBuildingImage( this.facilityPicture, ab_info );

            UserCardStructure ucard = data.GetAssignedUserCard();
            CardTypeStructure cardType = null;
            int ucardLevel = 0;
            // With no assigned card the card widgets are hidden, cardType stays null and
            // ucardLevel stays 0, so the card part of the breakdown comes out as +0.000.
            if( ucard != null ) {
                assignedDemonPicture.SetActive( true );
                RenderDotImage( this.assignedDemonPicture, assignedUserCard );
                assignedDemonText.SetActive( true );
                UpdateText( assignedDemonText, "Lv:" + ucard.Level.ToString() );
                assignedDemonElement.SetActive( true );
                //属性アイコン
                cardType = ucard.Card.Type;
                assignedDemonElement.GetComponent<UISprite>().spriteName = cardType.IconSpriteName;
                ucardLevel = ucard.Level;
            } else {
                assignedDemonPicture.SetActive( false );
                assignedDemonText.SetActive( false );
                assignedDemonElement.SetActive( false );
            }

            UpdateText( this.facilityText, construction.Desc );

            // 施設の性能を取得して表示する
            UserConstructionStructure currentConstruction = data.GetCurrentUserConstruction();
            FacilityStructure f = data.GetFacility();
            // There are three cases: a facility with at least one construction effect shows its
            // first effect plus a numeric breakdown; one whose facility type name is "upwell"
            // shows only its effect description; any other hides both effect areas.
            if (data.ConstructionEffect.Count > 0) {
                facilityEffect.SetActive( true );
                facilityEffectValule.SetActive(true);
                Effective eff = data.ConstructionEffect[0];
                string density = eff.GetEffectDescription(cardType);
                UpdateText( this.facilityEffect, density );

                //効果値外部化
                double demonLevelContritution = construction.UcardLevelContributionToEffectFactor;
                double levelContritution = construction.ConstructionLevelContributionToEffectFactor;

                //Text取得
                Transform baseValue = facilityEffectValule.transform.FindChild("BaseValue");
                Transform demonValue = facilityEffectValule.transform.FindChild("DemonValue");
                Transform levelValue = facilityEffectValule.transform.FindChild("LevelValue");
                Transform totalValue = facilityEffectValule.transform.FindChild("TotalValue");

                //Effect値部分
                double baseFactor = eff.Factor;
                UpdateText(baseValue.gameObject, baseFactor.ToString("F3"));

                //デーモンレベル
                double demonPlus =demonLevelContritution * ucardLevel;
                UpdateText(demonValue.gameObject, ("+" + demonPlus.ToString("F3")));

                //施設レベル
                double levelPlus = levelContritution * currentConstruction.Level;
                UpdateText(levelValue.gameObject, ("+" + levelPlus.ToString("F3")));

                //最終補正値
                double finalFactor = baseFactor + demonPlus + levelPlus;
                UpdateText(totalValue.gameObject, ("=" + finalFactor.ToString("F3")));
            } else if( f.FacilityType.Name == "upwell" ) {
                //基幹施設
                facilityEffect.SetActive( true );
                facilityEffectValule.SetActive(false);
                string factor = this.data.GetEffectDescription();
                UpdateText( this.facilityEffect, factor );
            } else {
                //効果がない場合
                facilityEffect.SetActive( false );
                facilityEffectValule.SetActive( false );
            }

            // Shows the current construction level over MaxLevel, for example 3/10.
            UpdateText( this.facilityLevel, "施設Lv： " + currentConstruction.Level.ToString() + "/" + construction.MaxLevel.ToString());
            UpdateText( this.facilityGroup, "施設グループ： " + f.Name );
            UpdateText( this.facilityName, "施設名： " + construction.Name );
        }

        public void Close()
        {
            // 元の位置に戻しつつ小さくし、座標とサイズのアニメーション終了後に非表示にする
            TweenPosition t1 = TweenPosition.Begin(this.gameObject, openDuration, this.displayPoint);
            t1.from = this.displayPoint;
            t1.to = this.originatingPoint;
            t1.duration = openDuration;
            t1.method = UITweener.Method.EaseOut;
            t1.style = UITweener.Style.Once;

            TweenScale t2 = TweenScale.Begin(this.gameObject, this.openDuration, Vector3.one);
            t2.from = Vector3.one;
            t2.to = Vector3.zero;
            t2.duration = openDuration;
            t2.method = UITweener.Method.EaseOut;
            t2.style = UITweener.Style.Once;
            // This named method runs when the scale tween ends; both tweens share one duration, so
            // the object hides after both finish.
            t2.callWhenFinished = "Disable";
        }

        public void Disable()
        {
            this.gameObject.SetActive(false);
        }

        public void Open( UserFacilityStructure facility, Vector3 pos0, Vector3 pos1, float duration, UserCardStructure assignedUcard )
        {
            // 値のセット
            this.originatingPoint = pos0;
            this.displayPoint = pos1;
            this.openDuration = duration;
            this.data = facility;
            this.assignedUserCard = assignedUcard;

            //座標を元の位置から表示位置へ移動させつつ拡大し、終了後停止する
            TweenPosition t1 = TweenPosition.Begin(this.gameObject, openDuration, originatingPoint);
            t1.from = this.originatingPoint;
            t1.to = this.displayPoint;
            t1.duration = this.openDuration;
            t1.method = UITweener.Method.EaseOut;
            t1.style = UITweener.Style.Once;

            TweenScale t2 = TweenScale.Begin(this.gameObject, this.openDuration, Vector3.zero);
            t2.from = Vector3.zero;
            t2.to = Vector3.one;
            t2.duration = this.openDuration;
            t2.method = UITweener.Method.EaseOut;
            t2.style = UITweener.Style.Once;

            // ポップアップ表示開始
            this.gameObject.SetActive(true);
            this.UpdateView();
        }

        private void RenderBuildingImage(GameObject image, AssetBundleInfoStructure abInfo)
        {
            // Without bundle info the picture is left unchanged; otherwise the texture arrives
            // later through the callback.
            if (abInfo == null) {
                return;
            }
            var request = new AssetBundleRequestManager<Texture2D>(abInfo);
            request.SetCallback((Texture2D texture) => {
                _SetUITexture(image, texture);
            });

            // The load is started on the G singleton rather than on this popup, so it is not tied
            // to whether the popup is active.
            Singleton<G>.Instance.StartCoroutine(request.Load(null, true, true));
        }

        private void _SetUITexture(GameObject image, Texture2D texture, Shader shader = null)
        {
            // A missing texture leaves the previous image in place.
            if(texture == null) {
                return;
            }

            if (shader == null) {
                SetUITexture(image, texture);
            } else {
                SetUITexture(image, texture, shader);
            }
            // The widget is sized to half the texture's pixels: 256 by 128 gives a scale of 128 by
            // 64.
            image.transform.localScale = new Vector3(texture.width * 0.5f, texture.height * 0.5f, 1);
        }

        private void RenderDotImage( GameObject cardImage, UserCardStructure ucard )
        {
            // Either early return draws nothing and leaves the dot widget as it was.
            if( ucard == null ) {
                return;
            }
            var abInfo = ucard.Card.DotImagesAssetBundleInfo;
            if( abInfo == null) {
                return;
            }
            var request = new AssetBundleRequestManager<Material>(abInfo);
            request.SetCallback((Material material) => {
                _SetUISpriteAnimation(cardImage, material, ucard);
            });

            Singleton<G>.Instance.StartCoroutine(request.Load(null, false, true));
        }

        private void _SetUISpriteAnimation( GameObject cardImage, Material material, UserCardStructure ucard )
        {
            // This runs later, from the load callback, so the bundle info is checked again here.
            if(material == null) {
                return;
            }

            CardStructure card = ucard.Card;
            var abInfo = card.DotImagesAssetBundleInfo;
            if( abInfo == null ) {
                return;
            }

            SetUISpriteAnimation( cardImage, material, abInfo, card.MoveSetting.AttackWaitFrame, "wait" );
            // The parent of the dot image, not the image, is moved to the card's MoveSetting
            // center and scaled by its magnification; z is kept.
            Vector3 position = cardImage.transform.parent.localPosition;
            position.x = card.MoveSetting.CenterPositionX;
            position.y = card.MoveSetting.CenterPositionY;
            cardImage.transform.parent.localPosition = position;
            cardImage.transform.parent.localScale = new Vector3( card.MoveSetting.UnitMagnification, card.MoveSetting.UnitMagnification, 1 );
        }
    }
}
