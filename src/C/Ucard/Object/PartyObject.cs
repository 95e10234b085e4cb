/*
 * Renders a battle deck as unit slots, one GameObject in Units for each card the deck's Ucards
 * yields. Each slot gets cost, attack, defence, level, experience bar, type icon and leader mark.
 * UpdateView starts a coroutine that fills one slot per frame, pairing the nth card with Units[n],
 * so Units needs at least as many entries as the deck yields. A null card hides the slot's stats.
 * Each dot image loads through an asset bundle request, and loadingCount counts requests whose
 * callback has not yet run, which IsLoading reports.
 */
using System;
using C.Object;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility.Server;
using System.Collections;

namespace C.Ucard.Object
{
	public class PartyObject : ListObjectBase
	{
		public List<GameObject> Units;
        public UserBattleDeckStructure Structure;
        /// <summary>
        /// Incremented when a dot-image load starts and decremented in its callback, whether or not
        /// a material came back.
        /// </summary>
        private int loadingCount = 0;

        public bool IsLoading()
        {
            return loadingCount > 0;
        }

        public void Init(UserBattleDeckStructure st)
        {
            Structure = st;
        }

        public UserBattleDeckStructure GetStructure()
        {
            return Structure;
        }

        public void UpdateView()
        {
            StartCoroutine(this.UpdateViewParam());
        }

        /// <summary>
        /// Yields after each slot, so a large deck is spread over several frames. index follows the
        /// enumeration order of Ucards.
        /// </summary>
        public IEnumerator UpdateViewParam()
        {
            int index = 0;

			foreach(UserCardStructure ucard in this.Structure.Ucards())
			{
                UpdateUnitView(this.Units[index], ucard);
				index++;
				yield return null;
			}
			yield return null;
		}

		public GameObject GetUnitByIndex(int index)
		{
			return this.Units[index];
		}

        public void UpdateUnitView(GameObject unit, UserCardStructure ucard)
        {
            unit.SetActive(true);
            GameObject elementalType = unit.transform.FindChild("TypeLine").gameObject;
            GameObject cost = unit.transform.FindChild("Cost").gameObject;
            GameObject attackLabel = unit.transform.FindChild("Atk").gameObject;
            GameObject defenceLabel = unit.transform.FindChild("Def").gameObject;
            GameObject cardImage = unit.transform.FindChild("Unit/dot/Sprite").gameObject;
            GameObject status = unit.transform.FindChild("Status").gameObject;
            GameObject levelLabel = unit.transform.FindChild("LevLabel").gameObject;
            GameObject expbar = unit.transform.FindChild("ExpBar/Front").gameObject;


            // The dot sprite's parent is collapsed to zero scale first. The previous unit's image
            // stays hidden until the new material's callback sets a real scale, and stays hidden
            // if no load is issued.
            cardImage.transform.parent.localScale = Vector3.zero;

            if (ucard != null)
            {
                elementalType.SetActive(true);
                cost.SetActive(true);
                attackLabel.SetActive(true);
                defenceLabel.SetActive(true);
                cardImage.SetActive(true);
                status.SetActive(true);
                levelLabel.SetActive(true);
                expbar.transform.parent.gameObject.SetActive (true);

                cost.GetComponent<UILabel>().text = string.Format("{0}", ucard.BattlePt);
                attackLabel.GetComponent<UILabel>().text = string.Format("{0}", ucard.Power);
                defenceLabel.GetComponent<UILabel>().text = string.Format("{0}", ucard.Defence);
                levelLabel.GetComponent<UILabel>().text = string.Format("{0}","LV  " + ucard.Level);

                // The bar width is 31 times the progress fraction: CurrentKeiken 10 of NextKeiken
                // 40 gives 7.75. Zero experience, or experience above NextKeiken, leaves it at 0.
                // The range check also means a NextKeiken of 0 is never used as a divisor.
                Vector3 expv = expbar.transform.localScale;
                expv.x = 0f;
                if (ucard.CurrentKeiken > 0 && ucard.CurrentKeiken <= ucard.NextKeiken)
                {
                    expv.x = 31f * ((float)ucard.CurrentKeiken / (float)ucard.NextKeiken);

                }


                expbar.transform.localScale = expv;

                string elementalTypeSpriteName = ucard.Card.Type.IconSpriteName;
                elementalType.GetComponent<UISprite>().spriteName = elementalTypeSpriteName;

                // ユニットのリーダーマーク
                GameObject level = unit.transform.FindChild("LeaderMark").gameObject;
                // When the deck has no leader, the mark keeps whatever state this slot had before.
                UserCardStructure leaderUCard = Structure.LeaderUcard;
                if(leaderUCard != null) {
                    if(leaderUCard.Id == ucard.Id) {
                        level.SetActive(true);
                    } else {
                        level.SetActive(false);
                    }
                }

                StartCoroutine(this.renderDotImage(cardImage, ucard));
            }
            else
            {
                elementalType.SetActive(false);
                cardImage.SetActive(false);
                cost.SetActive(false);
                attackLabel.SetActive(false);
                defenceLabel.SetActive(false);
                levelLabel.SetActive(false);
                expbar.transform.parent.gameObject.SetActive (false);
            }
        }



        /// <summary>
        /// Unity runs a coroutine up to its first yield at once, so DotImage issues its request
        /// before StartCoroutine returns.
        /// </summary>
        private IEnumerator renderDotImage(GameObject cardImage, UserCardStructure ucard)
        {
            this.DotImage(cardImage, ucard);
            yield return null;
           
        }

        private void DotImage(GameObject cardImage, UserCardStructure ucard) {
            
            CardStructure ucardCard = ucard.Card;
            AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;
            
            // No bundle info means no request and no change to loadingCount, and the sprite's
            // parent stays at zero scale.
            if (abInfo == null) {
                return;     
            }
            
            AssetBundleRequestManager<Material> ss = new AssetBundleRequestManager<Material>(abInfo);
            
            ss.SetCallback(delegate(Material material) {
                // Decremented before the null check, so a failed load still lets IsLoading fall
                // back to false.
                this.loadingCount--;
                if (material == null) {
                    return; 
                }

                // Passes a fixed 5 here, where DeckUcard passes the card's AttackMoveFrame.
                this.SetUISpriteAnimation(cardImage, material, abInfo, 5);

                // Moves and scales the sprite's parent from the card's MoveSetting. This scale
                // replaces the zero set in UpdateUnitView and makes the unit visible. Z scale
                // stays at 1.
                Vector3 p = cardImage.transform.parent.localPosition;
                p.x = ucardCard.MoveSetting.CenterPositionX;
                p.y = ucardCard.MoveSetting.CenterPositionY;
                cardImage.transform.parent.localPosition = p;

                cardImage.transform.parent.localScale = new Vector3(ucardCard.MoveSetting.UnitMagnification, ucardCard.MoveSetting.UnitMagnification, 1);
            });

            // Counted before StartCoroutine runs the load's first step, so the count is already
            // raised if the callback fires within that step.
            this.loadingCount++;
            StartCoroutine(ss.Load());

        }

        /// <summary>
        /// Redraws a single slot, for example after its card changes. A null card hides the stats
        /// as in UpdateUnitView.
        /// </summary>
        public void switchUnit(int index, UserCardStructure ucard)
        {
            GameObject unit = this.Units[index];
            UpdateUnitView (unit, ucard);
        }

        /// <summary>
        /// Hides the slot's stats and image while keeping the slot itself active. Unlike
        /// UpdateUnitView, it changes neither the dot parent's scale nor the leader mark.
        /// </summary>
        public void switchUnit(int index)
        {
            GameObject unit = this.Units[index];
            unit.SetActive(true);
            GameObject elementalType = unit.transform.FindChild("TypeLine").gameObject;
            GameObject cost = unit.transform.FindChild("Cost").gameObject;
            GameObject attackLabel = unit.transform.FindChild("Atk").gameObject;
            GameObject defenceLabel = unit.transform.FindChild("Def").gameObject;
            GameObject cardImage = unit.transform.FindChild("Unit/dot/Sprite").gameObject;
            GameObject levelLabel = unit.transform.FindChild("LevLabel").gameObject;
            GameObject expbar = unit.transform.FindChild("ExpBar/Front").gameObject;




            elementalType.SetActive(false);
            cardImage.SetActive(false);
            cost.SetActive(false);
            attackLabel.SetActive(false);
            defenceLabel.SetActive(false);
            levelLabel.SetActive (false);
            expbar.transform.parent.gameObject.SetActive (false);
            
            
        }	
	}
}
