/*
 * Shows one card's dot-character animation. Init loads the material from the card's dot image
 * bundle; when it arrives, it starts the "wait" animation and moves and scales the Sprite's parent
 * using values from the card's MoveSetting.
 */
using System;
using UnityEngine;
using Models;
using Utility.Server;

namespace C.Ucard.Object
{
    class DotCharacterImageObject : drataLorBehaviour
    {
        public GameObject Sprite;

        public void Init(CardStructure card)
        {
            RenderDotImage(card);
        }
        
        /// <summary>
        /// ドットキャラクタをレンダリング
        /// </summary>
        private void RenderDotImage(CardStructure card)
        {
            // A null card or missing bundle info leaves the sprite untouched.
            if (card == null)
            {
                return;
            }

            AssetBundleInfoStructure abInfo = card.DotImagesAssetBundleInfo;
            if (abInfo == null)
            {
                return;
            }

            AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abInfo);
            abRequest.SetCallback( (Material material)=>
            {
                if (material == null) { return; }
                int waitFrame = card.MoveSetting.AttackWaitFrame;
                SetUISpriteAnimation(Sprite, material, abInfo, waitFrame, "wait");
                // The parent is positioned, not the sprite itself, and its z is preserved. For
                // example, UnitMagnification 1.5 gives a parent scale of (1.5, 1.5, 1).
                Vector3 pos = Sprite.transform.parent.localPosition;
                pos.x = card.MoveSetting.CenterPositionX;
                pos.y = card.MoveSetting.CenterPositionY;
                Sprite.transform.parent.localPosition = pos;
                Sprite.transform.parent.localScale = new Vector3(card.MoveSetting.UnitMagnification, card.MoveSetting.UnitMagnification, 1);
            });
            StartCoroutine(abRequest.Load(null, false, true));
        }
    }
}
