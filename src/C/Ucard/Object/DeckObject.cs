/*
 * Shows a battle deck: a cost label reading total battle points over the user's DeckPt (for
 * example 45 and 60 give "45/60") and one unit slot per card. UpdateView walks Structure.Ucards()
 * in order, pairing the i-th card with Units[i]. UpdateUnitView either fills the slot's child
 * labels, type sprite, leader mark and animated dot sprite, or hides them for a null card. Dot
 * sprites load asynchronously through an asset bundle request started on this component.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Models;
using Utility.Server;
using Utility;

namespace C.Ucard.Object
{
    public class DeckObject : C.Object.ListObjectBase
	{
        // オブジェクト情報
        public GameObject Cost;
        public GameObject MagiaBreak;
        public List<GameObject> Units;

        // モデル管理
        public UserBattleDeckStructure Structure;

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(UserBattleDeckStructure st)
		{
			// UpdateView and UpdateUnitView dereference Structure, so Init must come first.
			Structure = st;
		}
        
        /// <summary>
        /// モデルの参照を返す
        /// </summary>
        public UserBattleDeckStructure GetStructure()
        {
            return Structure;
        }
        
        /// <summary>
        /// 表示部分の更新
        /// </summary>
        public void UpdateView()
        {
            // コスト更新
            Cost.GetComponent<UILabel>().text = Structure.TotalBattlePt().ToString() + "/" + G.Instance.User.St.DeckPt.ToString();
            // i advances once per enumerated card, so Units needs at least as many entries as
            // Ucards() yields. A null card is passed on and shown as an empty slot.
            int i = 0;
            foreach(UserCardStructure ucst in Structure.Ucards())
            {
                UpdateUnitView( Units[i], ucst );
                i++;
            }
        }

        /// <summary>
        /// UnitObjectを返す
        /// </summary>
        public GameObject GetUnitByIndex( int index )
        {
            // The index must lie within Units.
            return Units[index];
        }

        /// <summary>
        /// ユニットの表示更新
        /// </summary>
        public void UpdateUnitView(GameObject unit, UserCardStructure ucard)
        {
            unit.SetActive(true);
            // Each slot object must contain every one of these named children; they are read
            // through .gameObject without a null check.
            GameObject uTypeLine = unit.transform.FindChild("TypeLine").gameObject;
            GameObject uLevel = unit.transform.FindChild("Num").gameObject;
            GameObject uCost = unit.transform.FindChild("Cost").gameObject;
            GameObject uHp = unit.transform.FindChild("Hp").gameObject;
            GameObject uAtk = unit.transform.FindChild("Atk").gameObject;
            GameObject uDef = unit.transform.FindChild("Def").gameObject;
            GameObject uHeal = unit.transform.FindChild("Heal").gameObject;
            GameObject uSprite = unit.transform.FindChild("Unit/Sprite").gameObject;
            GameObject uStatus = unit.transform.FindChild("Status").gameObject;
            // Circle stays active in both branches; only its depth is changed, and only for an
            // empty slot.
            GameObject uCircle = unit.transform.FindChild("Circle").gameObject;

            if (ucard != null)
            {
                uTypeLine.SetActive(true);
                uLevel.SetActive(true);
                uCost.SetActive(true);
                uHp.SetActive(true);
                uAtk.SetActive(true);
                uDef.SetActive(true);
                uHeal.SetActive(true);
                uSprite.SetActive(true);
                uStatus.SetActive(true);

                uLevel.GetComponent<UILabel>().text = string.Format( "{0}", ucard.Level );
                uCost.GetComponent<UILabel>().text = string.Format( "{0}", ucard.BattlePt );
                uHp.GetComponent<UILabel>().text = string.Format( "{0}", ucard.Hp );
                uAtk.GetComponent<UILabel>().text = string.Format( "{0}", ucard.Power );
                uDef.GetComponent<UILabel>().text = string.Format( "{0}", ucard.Defence );
                uHeal.GetComponent<UILabel>().text = string.Format( "{0}", ucard.Heal );

                string spriteName = ucard.Card.Type.IconSpriteName;
                uTypeLine.GetComponent<UISprite>().spriteName = spriteName;

                // The leader is matched by Id, so Structure.LeaderUcard must be non-null for every
                // filled slot.
                GameObject leaderMark = unit.transform.FindChild("LeaderMark").gameObject;
                if (this.Structure.LeaderUcard.Id == ucard.Id)
                {
                    leaderMark.SetActive(true);
                }
                else
                {
                    leaderMark.SetActive(false);
                }

                renderDotImage( uSprite, ucard );
            }
            else
            {
				uTypeLine.SetActive(false);
				uLevel.SetActive(false);
                uSprite.SetActive(false);
				uCost.SetActive(false);
				uHp.SetActive(false);
				uAtk.SetActive(false);
				uDef.SetActive(false);
				uHeal.SetActive(false);
				uStatus.SetActive(false);

				// Only the level text is cleared; the other labels keep their old text while
				// hidden.
				uLevel.GetComponent<UILabel>().text = string.Empty;

                Vector3 circlePosition = uCircle.transform.localPosition;
                // Only the empty branch writes z = 6; a filled slot keeps whatever z the circle
                // already had.
                circlePosition.z = 6;
                uCircle.transform.localPosition = circlePosition;
            }
        }
        
        /// <summary>
        /// ドットキャラをレンダリング
        /// </summary>
        private void renderDotImage(GameObject cardImage, UserCardStructure ucard)
        {
            // Without bundle info the sprite keeps whatever it showed before.
            AssetBundleInfoStructure abInfo = ucard.Card.DotImagesAssetBundleInfo;
            if (abInfo == null) { return; }

            AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abInfo);
            abRequest.SetCallback( (Material material)=>
            {
                if (material == null) { return; }
                // Plays the "wait" animation with a fixed 5, where DotCharacterImageObject passes
                // the card's AttackWaitFrame instead.
                SetUISpriteAnimation(cardImage, material, abInfo, 5, "wait");
            });
            // The request is not kept, so overlapping calls for the same slot are not cancelled
            // and each callback applies when its material arrives.
            StartCoroutine(abRequest.Load(null, false, true));
        }
    }	
}
