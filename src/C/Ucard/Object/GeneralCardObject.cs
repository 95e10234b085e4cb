/*
 * Wraps a CardRawObject found on CardRawParts in a card frame with overlays: a party badge, a
 * max-level badge, and the children of AddSpParts (count label, question mark, remaining count,
 * selection, sell gold and others). Init binds the raw card, disables its collider and points its
 * EXParts back here, so a finished image load re-shows AddParts. The properties and UpdateView,
 * UpdateImage and GetStructure forward to the raw card, so Init must run before them. Reset
 * removes runtime-added button and tween components and returns the raw card and overlays to a
 * blank loading state. The scene-specific helpers read the global user state and storage to choose
 * which overlays to show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Models;
using Utility.Server;
using Utility;
using C.Object;
using UIScripts;
using UIScripts.CommonParts;

namespace C.Ucard.Object
{
    public class GeneralCardObject : C.Object.ListObjectBase
    {
        // オブジェクト情報
        public GameObject CardRawParts;
        public GameObject AddBase_Party;
        public GameObject AddBase_LvMax;
        public GameObject AddSpParts;

        /// <summary>
        /// Null before Init and after Reset. UCardStructure, SortKey, GetStructure and UpdateImage
        /// dereference it without a check.
        /// </summary>
        private CardRawObject cardRaw;
        public CardRawObject CardRaw { get { return this.cardRaw; } }
        public AssetBundleRequestManager<Texture2D> abRequest { get; protected set; }
        
        public UserCardStructure UCardStructure
        {
            set { this.CardRaw.UCardStructure = value; }
            get { return this.CardRaw.UCardStructure; }
        }

        public string SortKey
        {
            set { this.CardRaw.SortKey = value; }
            get { return this.CardRaw.SortKey; }
        }

        public void Init(CardStructure st)
        {
            CardRawParts.GetComponent<BoxCollider>().enabled = false; 

            this.cardRaw = CardRawParts.GetComponent<CardRawObject>();
            this.CardRaw.Init(st);
            // Lets CardRawObject's texture callback call AddPartsViewOK on this frame.
            this.CardRaw.EXParts = this.gameObject;
        }

        public void Reset()
        {
            // Removes every component of these types from this object. Unity's Destroy completes
            // the removal at the end of the frame, not immediately.
            foreach (UIFlickMessage flick in this.gameObject.GetComponents<UIFlickMessage>())
            {
                Destroy(flick);
            }
            foreach (UIButtonInteraction interaction in this.gameObject.GetComponents<UIButtonInteraction>())
            {
                Destroy(interaction);
            }
            foreach (UIButtonMessage message in this.gameObject.GetComponents<UIButtonMessage>())
            {
                Destroy(message);
            }
            foreach (UIButtonScale buttonScale in this.gameObject.GetComponents<UIButtonScale>())
            {
                Destroy(buttonScale);
            }
            foreach (TweenScale tweenScale in this.gameObject.GetComponents<TweenScale>())
            {
                Destroy(tweenScale);
            }

            if (this.CardRaw != null)
            {
                // Cleared first, so a texture still loading for the previous card no longer calls
                // back into this frame.
                this.CardRaw.EXParts = null;
                this.CardRaw.Reset();
                this.CardRaw.gameObject.SetActive(true);
                this.CardRaw.ArousalHasBeen.SetActive(false);
                this.CardRaw.CardReality.SetActive(false);
                this.CardRaw.LockIcon.SetActive(false);
                // Leaves the raw card looking like it is loading: indicator on, caption empty but
                // active, image hidden.
                this.CardRaw.CardLoading.SetActive(true);
                this.UpdateText(this.CardRaw.CardLabel, string.Empty);
                this.CardRaw.CardLabel.SetActive(true);
                this.CardRaw.CardImage.SetActive(false);
                this.CardRaw.UCardStructure = null;
                // The reference is dropped, so Init must run again before any forwarding member is
                // used.
                cardRaw = null;
            }
            this.gameObject.transform.FindChild("AddParts").gameObject.SetActive(true);

            // Hides every AddSpParts child, including the count label, question mark and present
            // overlays.
            int scnt = this.AddSpParts.transform.childCount;
            for (int i = 0; i < scnt; i++)
            {
                this.AddSpParts.transform.GetChild(i).gameObject.SetActive(false);
            }

            this.AddBase_Party.SetActive(false);
            this.AddBase_LvMax.SetActive(false);

            this.gameObject.GetComponent<BoxCollider>().enabled = false;
        }

        public CardStructure GetStructure()
        {
            return this.CardRaw.GetStructure();
        }

        public void UpdateView()
        {
            this.CardRaw.UpdateView();

            // The badge shows when Level is at least MaxLevel (for example 60 of 60) and is hidden
            // when there is no user card.
            bool isMaxLevel = false;
            if( CardRaw.UCardStructure != null )
            {
                isMaxLevel = CardRaw.UCardStructure.Level >= CardRaw.UCardStructure.MaxLevel;
            }
            this.AddBase_LvMax.SetActive( isMaxLevel );
        }

        public void UpdateImage()
        {
            this.CardRaw.UpdateImage();
        }

        /// <summary>
        /// Returns true when the strings differ; callers use it to skip assigning an unchanged
        /// sprite name or text.
        /// </summary>
        private bool StringUpdate(string baseStr, string newStr)
        {
            if (baseStr != newStr)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides every raw-card part and AddParts, then yields once. AddPartsViewOK, ShowQuestion
        /// or Reset show AddParts again.
        /// </summary>
        public IEnumerator UpdateHide()
        {
            if (this.CardRaw != null)
            {
                this.CardRaw.CardReality.SetActive(false);
                this.CardRaw.CardLoading.SetActive(false);
                this.CardRaw.CardImage.SetActive(false);
                this.CardRaw.CardLabel.SetActive(false);
                this.CardRaw.ArousalHasBeen.SetActive(false);
                this.CardRaw.LockIcon.SetActive(false);
            }
            this.gameObject.transform.FindChild("AddParts").gameObject.SetActive(false);
            yield return null;
        }

        public void AddPartsViewOK()
        {
            this.gameObject.transform.FindChild("AddParts").gameObject.SetActive(true);
        }

        /// <summary>
        /// A value below 1 hides the label. Otherwise the background width follows the digit count:
        /// 1 digit uses S, 2 uses M and 3 or more use L, so 12 gives "BtnNumberM".
        /// </summary>
        public void UpdateCountLabel(int index)
        {
            GameObject countLabel = this.AddSpParts.transform.FindChild("CountLabel").gameObject;
            if (countLabel != null)
            {
                if (index < 1)
                {
                    countLabel.SetActive(false);
                }
                else
                {
                    string spriteName = "BtnNumberS";
                    // The digit count of the decimal text chooses the background size.
                    int length = index.ToString().Length;

                    if(length >= 3)
                    {
                        spriteName = "BtnNumberL";
                    }
                    else if(length >= 2)
                    {
                        spriteName = "BtnNumberM";
                    }
                    
                    setCountText(index.ToString());
                    if (StringUpdate(countLabel.transform.FindChild("Background").GetComponent<UISprite>().spriteName, spriteName) == true)
                    {
                        countLabel.transform.FindChild("Background").GetComponent<UISprite>().spriteName = spriteName;
                    }
                    countLabel.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Returns true only when the Count text actually changed.
        /// </summary>
        public bool setCountText(string index)
        {
            GameObject countLabel = this.AddSpParts.transform.FindChild("CountLabel").gameObject;
            if (countLabel != null)
            {
                if (StringUpdate(countLabel.transform.FindChild("Count").gameObject.GetComponent<UILabel>().text, index) == true)
                {
                    countLabel.transform.FindChild("Count").gameObject.GetComponent<UILabel>().text = index;
                    return true;
                }
            }
            return false;
        }

        public void HideCountLabel()
        {
            GameObject countLabel = this.AddSpParts.transform.FindChild("CountLabel").gameObject;
            countLabel.SetActive(false);
        }

        /// <summary>
        /// Chooses the raid deck when the "IsSceneOfRaid" storage flag is true, and the current
        /// deck otherwise. A red badge (return true) means the card is positioned in that deck. A
        /// purple badge means it is in some user deck and PTEdit is false. Otherwise the badge is
        /// hidden. Without a user card, the badge is left untouched and the result is false.
        /// </summary>
        public bool UpdatePartyImage(bool PTEdit)
        {
            bool isMaind = false;

            if (this.CardRaw.UCardStructure != null)
            {
                UserBattleDeckStructure deckData = null;

                //レイドシーンの時はレイド補正でデッキデータを取得する
                if (G.Instance.Storage.Get("IsSceneOfRaid") != null)
                {
                    if ((bool)G.Instance.Storage.Get("IsSceneOfRaid"))
                    {
                        deckData = G.Instance.User.St.GetCurrentRaidDeck();
                    }
                    else
                    {
                        deckData = G.Instance.User.St.GetCurrentDeck(false);
                    }
                }
                else
                {
                    deckData = G.Instance.User.St.GetCurrentDeck(false);
                }
                
                // True when the card is positioned in the chosen deck or when IsDeckUcard reports
                // it in any deck; the checks are then repeated to pick the badge.
                bool isDeckUcard = false;
                if(deckData.IsPositionedUcard(this.CardRaw.UCardStructure))
                {
                    isDeckUcard = true;
                }
                else if(G.Instance.User.St.IsDeckUcard(this.CardRaw.UCardStructure))
                {
                    isDeckUcard = true;
                }

                if (isDeckUcard == true)
                {
                    if (deckData.IsPositionedUcard( this.CardRaw.UCardStructure))
                    {
                        UpdateMainDeckParty();
                        isMaind = true;
                    }
                    else if (PTEdit == false && G.Instance.User.St.IsDeckUcard(this.CardRaw.UCardStructure))
                    {
                        UpdateDeckParty();
                    }
                    else
                    {
                        this.AddBase_Party.SetActive(false);
                    }
                }
                else
                {
                    this.AddBase_Party.SetActive(false);
                }
            }

            return isMaind;
        }

        public void UpdateMainDeckParty()
        {
            UpdateParty("UcardIconParty_Red");
        }

        public void UpdateDeckParty()
        {
            UpdateParty("UcardIconParty_Purple");
        }


        public void UpdateParty(string PartyType)
        {
            this.AddBase_Party.SetActive(true);
            UISprite partySprite = this.AddBase_Party.transform.FindChild("Image").gameObject.GetComponent<UISprite>();
            if (StringUpdate(partySprite.spriteName, PartyType) == true)
            {
                partySprite.spriteName = PartyType;
            }
        }

        /// <summary>
        /// True shows the question mark and hides the raw card. False does the reverse and reloads
        /// the image. AddParts is made visible either way.
        /// </summary>
        public void ShowQuestion(bool vis)
        {
            this.gameObject.transform.FindChild("AddParts").gameObject.SetActive(true);
            this.AddSpParts.transform.FindChild("Question").gameObject.SetActive(vis);
            this.CardRawParts.SetActive(!vis);

            if (!vis)
            {
                this.UpdateImage();
            }
        }

        public bool visQuestion()
        {
            return this.AddSpParts.transform.FindChild("Question").gameObject.activeSelf;
        }

		/// <summary>
		/// Counts the unlocked copies of this card that the user owns, shows the count, and shows
		/// either a remaining or a used label for num. For example, 3 unlocked copies with a
		/// matching baseId and num 3 gives haveNum 2, the label "残り1体", and a dimmed image. Dimming
		/// is not undone here.
		/// </summary>
		public void setEvoParam(bool haveUcard, int num, string baseId)
		{
            int haveNum = 0;
            
			if (haveUcard) {

                List<UserCardStructure> ucards = G.Instance.User.St.GetUcardsByCard(this.GetStructure());
                for (int i = 0; i < ucards.Count; i++)
                {
                    UserCardStructure ucard = ucards[i];
                    if (ucard.LockFlag == false)
                    {
                        haveNum++;
                    }
                }

                // Excludes the base card from the count, but only when more than one unlocked copy
                // exists.
                if (haveNum > 1 && baseId == GetStructure().Id){ haveNum--;}

                this.UpdateText(this.CardRaw.CardLabel, haveNum + "体所持");
			} else {
				this.UpdateText(this.CardRaw.CardLabel, "0体所持");
			}

			GameObject resetLabel = this.AddSpParts.transform.FindChild("RestNum").gameObject;
			// haveUcard is reused as the dimming flag: too few copies dims the card even when some
			// are owned.
			if (haveNum < num) {
				haveUcard = false;
				int rest = num-haveNum;
				resetLabel.SetActive(true);
				resetLabel.GetComponent<UILabel>().text = "残り"+rest+"体";
			} else {
                resetLabel.SetActive(true);
				resetLabel.GetComponent<UILabel>().text = string.Format("[ccccff]{0}体使用", num);
			}
			if (!haveUcard) {
				UITexture uiTex = this.CardRaw.CardImage.GetComponent<UITexture>();
				if(uiTex != null)
				{
					// The dimming applies only when CardImage has a UITexture, and it also darkens
					// the CardReality sprite.
					uiTex.color = new Color(0.3f, 0.3f, 0.3f, 1f);
					UISprite iconSprite = this.CardRaw.CardReality.GetComponent<UISprite>();
					this.CardRaw.CardReality.GetComponent<UISprite>().color = new Color(0.3f, 0.3f, 0.3f, 1f);
				}
			}
		}

        /// <summary>
        /// 売却と融合シーンのフォトフレームのノーマル表示
        /// </summary>
        public void UpdateSellParam(SellUcard currentSellUcard)
        {
            // The scene name chooses the branch. "UcardSell" shows the 1-based sell order.
            // "UcardUnion" marks the main card with Select and numbers material cards from 1.
            // Every scene then shows SellGold as, for example, "500G". UCardStructure must be set,
            // and union mode needs a DoUnion in storage.
            if (SceneChangeManager.Instance.GetCurrentSceneName().Equals("UcardSell"))
            {
                if (currentSellUcard.IsSellUcard(this.UCardStructure))
                {
                    this.UpdateCountLabel(currentSellUcard.GetSellUcardIndex(this.UCardStructure) + 1);
                }
                else
                {
                    this.HideCountLabel();
                }
            }
            else if (SceneChangeManager.Instance.GetCurrentSceneName().Equals("UcardUnion"))
            {
                bool isMain = false;
                // -1 means the card is not a material, so the count label is hidden.
                int materialNum = -1;

                //合成前データ取得
                DoUnion dou = G.Instance.Storage.Get("UcardDoUnion") as DoUnion;
                if (dou.GetMainUcard().Id == this.UCardStructure.Id)
                {
                    isMain = true;
                }
                else
                {
                    if (dou.IsMaterialUcard(this.UCardStructure))
                    {
                        materialNum = dou.GetMaterialUcardIndex(this.UCardStructure) + 1;
                    }
                }

                //ベースカードのフレームに選択中表示
                this.AddSpParts.transform.FindChild("Select").gameObject.SetActive(isMain);
                if (materialNum > -1)
                {
                    this.UpdateCountLabel(materialNum);
                }
                else
                {
                    this.HideCountLabel();
                }
            }
            this.UpdateText(this.AddSpParts.transform.FindChild("SellGold/Text").gameObject, string.Format("{0}G",this.UCardStructure.SellGold));
            this.AddSpParts.transform.FindChild("SellGold").gameObject.SetActive(true);
        }

        /// <summary>
        /// 選ばれているものがあるかの判定
        /// </summary>
        /// <returns>該当する時は選択順を、該当しないときは-1を返す</returns>
        public int getCountNumber()
        {
            // Returns -1 while the label is inactive. Otherwise it parses the Count text with
            // int.Parse, which throws unless the text is an integer such as UpdateCountLabel
            // writes.
            int number = -1;
            GameObject countLabelObj = this.AddSpParts.transform.FindChild("CountLabel").gameObject;
            if(countLabelObj != null && countLabelObj.activeSelf == true)
            {
                number = int.Parse(countLabelObj.transform.FindChild("Count").gameObject.GetComponent<UILabel>().text);
            }
            return number;
        }

        public void renderCostOverCard()
        {
            this.AddSpParts.transform.FindChild("CostOver").gameObject.SetActive(true);
        }

        public void hideCostOverCard()
        {
            this.AddSpParts.transform.FindChild("CostOver").gameObject.SetActive(false);
        }

        /// <summary>
        /// 選択されていない時の表示
        /// </summary>
        public void visNoSelectText(bool vis)
        {
            this.AddSpParts.transform.FindChild("noSelectText").gameObject.SetActive(vis);
        }

        /// <summary>
        /// スキルに追加された表示
        /// </summary>
        public void visAddSkillUnit(bool vis)
        {
            this.AddSpParts.transform.FindChild("addSkill").gameObject.SetActive(vis);
        }

        public void visBaseSelect(bool vis)
        {
            this.AddSpParts.transform.FindChild("Select").gameObject.SetActive(vis);
        }

        /// <summary>
        /// skillExpの表示
        /// </summary>
        public void visAddSelectExpUnit(bool vis)
        {
            // skillExp sits at y 1 when addSkill is visible and at y 10 otherwise, so
            // visAddSkillUnit should be called first.
            Vector3 skillPosition = new Vector3(33.25f, 10f, 0f);

            if (this.AddSpParts.transform.FindChild("addSkill").gameObject.activeSelf)
            {
                skillPosition.y = 1f;
            }
            this.AddSpParts.transform.FindChild("skillExp").localPosition = skillPosition;
            this.AddSpParts.transform.FindChild("skillExp").gameObject.SetActive(vis);
        }

        public void OnPresentView()
        {
            // Only Reset's sweep over AddSpParts children hides this overlay again.
            this.AddSpParts.transform.FindChild("Present").gameObject.SetActive(true);
        }

        public void SetActiveBlackScreen( bool isActive )
        {
            AddSpParts.transform.FindChild("BlackScreen").gameObject.SetActive( isActive );
        }
    }
}
