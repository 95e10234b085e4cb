/*
 * Reveals one card from a stored gacha log with a timed animation, then leaves for the next card
 * or a follow-up scene. AfterInit picks the card at the log's viewIndex and starts asset-bundle
 * loads for its image and sprite animation. It then fills the status labels and starts
 * StartAnimation, which waits for both loads and switches effects on step by step. A click during
 * the reveal calls animationSkip to jump to the end state, and a click afterwards advances.
 * Advancing saves the log with viewIndex moved on before the scene changes, and the tweenFinish
 * flag is shared by all three paths.
 */
namespace C
{
    using C.Footer;
    using Models;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Utility;
    using Utility.Server;

    public class NewCommerController : GachaBase
    {
        public GameObject UIRoot;
        public GameObject go_CardImage;
        public GameObject go_DotImage;
        public GameObject go_Label_CardMessage;
        public GameObject go_Label_Rank;
        public GameObject go_Clickable;
        public GameObject go_CardStatusWindow;
        public GameObject go_Name;
        public GameObject go_Pow;
        public GameObject go_Def;
        public GameObject go_Hp;
        public GameObject go_Heal;
        public GameObject go_Cost;
        public GameObject go_SkillName;
        public GameObject go_Elements;
        public GameObject go_Status;
        public GameObject go_EffectGet;
        public GameObject go_EffectMagic;
        public GameObject go_EffectResult;
        public GameObject go_Newcomer;
        public GameObject go_CardObject;
        public GameObject go_Touch;
        public GameObject go_BG;
        public GameObject go_CardDot;
        public GameObject go_Screen;
        public GameObject go_Flash;
        public GameObject go_LoadImage;
        public GameObject go_Result;
        public Models.User User;
        /// <summary>
        /// Card chosen from the log by viewIndex. AfterInit leaves the scene when it is null, so
        /// the other members assume it is set.
        /// </summary>
        private CardStructure cardStructure;
        private GachaLogStructure gachaLogStructure;
        private UserCardStructure uCardStructure;
        private string voiceAudioName;
        /// <summary>
        /// Set when the reveal reaches its last step or is skipped. StartAnimation checks it after
        /// every wait and stops, and OnClicked uses it to tell a skip click from an advance click.
        /// </summary>
        public bool tweenFinish;
        /// <summary>
        /// Set as soon as showNewQuests starts, so the quest popup appears at most once even though
        /// both the animation's end and animationSkip try to start it.
        /// </summary>
        private bool cardLiberationPopFlg;
        /// <summary>
        /// Becomes true in the card image callback. It decides whether the loading image is shown
        /// when the card object appears.
        /// </summary>
        private bool CardLoadOK;
        /// <summary>
        /// True when the log has a user card key for the shown card. updateView then reads name,
        /// cost and rank from that user card instead of the master card.
        /// </summary>
        private bool isUseCard;
        private AssetBundleRequestManager<Material> dotAbRequest;
        private AssetBundleRequestManager<Texture2D> cardAbRequest;
        /// <summary>
        /// Set by the all-skip button. GetNextScene then stops returning "NewComer" even while
        /// cards remain.
        /// </summary>
        private bool allSkip;

        /// <summary>
        /// Puts every piece of the reveal straight into its final state. tweenFinish is set first
        /// so a running StartAnimation returns at its next check instead of toggling objects
        /// afterwards. For each tween, from and to are set to one end value before Reset and the
        /// tween is then disabled, so the tween can only hold that value. Unlike StartAnimation,
        /// this does not start the voice.
        /// </summary>
        public void animationSkip()
        {
            this.tweenFinish = true;
            this.go_CardStatusWindow.GetComponent<TweenPosition>().enabled = false;
            // Final spot of the status window once its position tween is switched off.
            this.go_CardStatusWindow.transform.localPosition = new Vector3(0f, -114f, -30f);
            this.go_BG.SetActive(true);
            TweenScale component = this.go_BG.transform.GetComponent<TweenScale>();
            component.enabled = true;
            component.from = new Vector3(1f, 1f, 1f);
            component.to = new Vector3(1f, 1f, 1f);
            component.Reset();
            component.enabled = false;
            this.go_Flash.SetActive(false);
            this.go_Screen.SetActive(true);
            TweenAlpha alpha = this.go_Screen.transform.GetComponent<TweenAlpha>();
            alpha.enabled = true;
            alpha.from = 0.8f;
            alpha.to = 0.8f;
            alpha.Reset();
            alpha.enabled = false;
            this.go_CardDot.SetActive(false);
            // The loading image stays visible only while the card texture has not arrived; the
            // texture callback hides it later.
            this.go_LoadImage.SetActive(!this.CardLoadOK);
            this.go_CardObject.SetActive(true);
            alpha = this.go_CardObject.transform.GetComponent<TweenAlpha>();
            alpha.enabled = true;
            alpha.from = 1f;
            alpha.to = 1f;
            alpha.Reset();
            alpha.enabled = false;
            component = this.go_CardObject.transform.GetComponent<TweenScale>();
            component.enabled = true;
            component.from = new Vector3(1f, 1f, 1f);
            component.to = new Vector3(1f, 1f, 1f);
            component.Reset();
            component.enabled = false;
            if (this.gachaLogStructure.IsNewUcard())
            {
                this.go_Newcomer.SetActive(true);
            }
            this.go_EffectMagic.SetActive(true);
            this.showCardRankView();
            this.go_EffectGet.SetActive(true);
            this.go_Touch.SetActive(true);
            if (!this.cardLiberationPopFlg)
            {
                G.Instance.StartCoroutine(this.showNewQuests());
            }
        }

        /// <summary>
        /// Loads the 480x480 card texture. When it arrives, it is set on the card image at full
        /// opacity, the loading image is hidden and CardLoadOK is set. With no bundle info nothing
        /// loads and cardAbRequest stays null, which StartAnimation treats as nothing to wait for.
        /// </summary>
        private void appearCardImage()
        {
            AssetBundleInfoStructure info = this.cardStructure.Image480x480AbInfo;
            if (info != null)
            {
                this.cardAbRequest = new AssetBundleRequestManager<Texture2D>(info);
                this.cardAbRequest.SetCallback(delegate (Texture2D texture) {
                    if (texture != null)
                    {
                        base.SetUITexture(this.go_CardImage, texture);
                        this.go_CardImage.SetActive(true);
                        UITexture component = this.go_CardImage.GetComponent<UITexture>();
                        component.color = new Vector4(1f, 1f, 1f, 1f);
                        this.go_LoadImage.SetActive(false);
                        this.CardLoadOK = true;
                    }
                });
                base.StartCoroutine(this.cardAbRequest.Load(null, false, true));
            }
        }

        /// <summary>
        /// Loads the material for the card's sprite animation. Once it loads, the dot image's
        /// parent is placed at the card's MoveSetting centre and scaled uniformly before the "wait"
        /// animation starts; for example, UnitMagnification 2 gives scale (2, 2, 1). A null
        /// material leaves the dot image untouched.
        /// </summary>
        private void appearDotImage()
        {
            AssetBundleInfoStructure abInfo = this.cardStructure.DotImagesAssetBundleInfo;
            if (abInfo != null)
            {
                this.dotAbRequest = new AssetBundleRequestManager<Material>(abInfo);
                this.dotAbRequest.SetCallback(delegate (Material material) {
                    if (material != null)
                    {
                        this.go_DotImage.transform.parent.localPosition = new Vector3((float) this.cardStructure.MoveSetting.CenterPositionX, (float) this.cardStructure.MoveSetting.CenterPositionY, 1f);
                        this.go_DotImage.transform.parent.localScale = new Vector3((float) this.cardStructure.MoveSetting.UnitMagnification, (float) this.cardStructure.MoveSetting.UnitMagnification, 1f);
                        base.SetUISpriteAnimation(this.go_DotImage, material, abInfo, 5, "wait");
                    }
                });
                G.Instance.StartCoroutine(this.dotAbRequest.Load(null, false, true));
            }
        }

        /// <summary>
        /// Picks the scene to go to. With no stored "NewCommerNextSceneName" the result is
        /// "GachaIndex". Otherwise it returns "NewComer" while the log has another card and
        /// all-skip was not pressed, and the stored name once the cards are done. Only on that last
        /// path is the footer's friend gacha point count redrawn. Callers evaluate this before
        /// changeSceneCoroutine moves viewIndex, so HaveNext still refers to the shown card.
        /// </summary>
        public string GetNextScene()
        {
            object nextSceneName = G.Instance.Storage.Get("NewCommerNextSceneName");
            if (nextSceneName == null)
            {
                return "GachaIndex";
            }
            if (((this.gachaLogStructure != null) && this.gachaLogStructure.HaveNext()) && !this.allSkip)
            {
                return "NewComer";
            }
            GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").gameObject.GetComponent<FooterController>().drawFriendGachaPtCount();
            return (string) nextSceneName;
        }

        /// <summary>
        /// A missing log or card means there is nothing to show, so the scene is left at once. The
        /// user card lookup sets isUseCard before updateView reads it. Both loads are started
        /// before StartAnimation so that its wait loop, which runs up to its first yield
        /// immediately, already sees the requests.
        /// </summary>
        public override void AfterInit()
        {
            this.User = G.Instance.User;
            this.gachaLogStructure = base.GetGachaLog();
            if (this.gachaLogStructure == null)
            {
                this.changeSceneCoroutine(this.GetNextScene(), "default");
            }
            else
            {
                this.cardStructure = this.gachaLogStructure.GetViewCard();
                if (this.cardStructure == null)
                {
                    this.changeSceneCoroutine(this.GetNextScene(), "default");
                }
                else
                {
                    string ucardKey = this.gachaLogStructure.GetUcardKeyByIndex(this.gachaLogStructure.viewIndex);
                    if (ucardKey != null)
                    {
                        UserCardStructure ucard = this.User.St.GetUcard(ucardKey);
                        this.uCardStructure = ucard;
                        this.isUseCard = true;
                    }
                    this.appearCardImage();
                    this.appearDotImage();
                    this.updateView();
                    base.StartCoroutine(this.StartAnimation());
                    this.setButtonEvent();
                    this.setupAllSkipButton();
                }
            }
        }

        public void Awake()
        {
        }

        /// <summary>
        /// Moves viewIndex on and saves the log only while another card remains, so the last card's
        /// index stays put. The scene change itself runs as a coroutine on G.Instance.
        /// </summary>
        public void changeSceneCoroutine(string SceneName, string loadingType)
        {
            if ((this.gachaLogStructure != null) && this.gachaLogStructure.HaveNext())
            {
                this.gachaLogStructure.viewIndex++;
                this.SaveGachaLog(this.gachaLogStructure);
            }
            G.Instance.StartCoroutine(this.ChangeScene(SceneName, loadingType));
        }

        /// <summary>
        /// The flag is set before OnClicked so that GetNextScene, when reached, skips the remaining
        /// cards. If the reveal is still running, this press only skips it and the next click
        /// leaves.
        /// </summary>
        public void OnClickAllSkip()
        {
            this.allSkip = true;
            this.OnClicked();
        }

        /// <summary>
        /// Before tweenFinish, a click skips the reveal and silences voice and sound effects; after
        /// it, a click advances. On the last card with PresentNum above zero, a popup shows that
        /// count and the scene change waits for the popup's callback.
        /// </summary>
        public void OnClicked()
        {
            if (!this.tweenFinish)
            {
                this.animationSkip();
                this.stopVoice();
                SoundManager.Instance.StopSE();
            }
            else
            {
                SoundManager.Instance.PlaySE("SE010");
                this.stopVoice();
                SoundManager.Instance.StopSE();
                if (this.gachaLogStructure.HaveNext())
                {
                    this.changeSceneCoroutine(this.GetNextScene(), "default");
                }
                else if (this.gachaLogStructure.PresentNum > 0)
                {
                    string message = string.Format(FormatText.LIMIT_CARD_NUM_SEND_PRESENT, this.gachaLogStructure.PresentNum);
                    PopupArea.Instance.Show(message, delegate {
                        this.changeSceneCoroutine(this.GetNextScene(), "default");
                    });
                }
                else
                {
                    this.changeSceneCoroutine(this.GetNextScene(), "default");
                }
            }
        }

        /// <summary>
        /// Shows at most one popup about a quest tied to a newly obtained card. It takes the card's
        /// first quest and goes on only when the user has a user quest for it. If the quest's world
        /// is not among the available worlds, or its world status says the area is not opened, the
        /// popup says the quest was added and asks the player to play the main quest. Otherwise
        /// ShowG announces the quest as open. A missing world status counts as opened.
        /// </summary>
        private IEnumerator showNewQuests()
        {
            QuestStructure structure;
            WorldStatusStructure worldStatus;
            this.cardLiberationPopFlg = true;
            if (this.gachaLogStructure.IsNewUcard())
            {
                UserCardStructure ucard = this.User.St.GetUcard(this.gachaLogStructure.GetViewUcardKey());
                List<QuestStructure> cardQuests = ucard.Card.GetCardQuests();
                List<WorldStructure> worlds = this.User.St.GetAvailWorlds();
                if ((cardQuests.Count > 0) && (ucard != null))
                {
                    string areaName = cardQuests[0].Area.Name;
                    string questName = cardQuests[0].Name;
                    UserQuestStructure uquest = this.User.St.GetUQuest(cardQuests[0].Id);
                    if (uquest != null)
                    {
                        structure = uquest.Quest;
                        if ((uquest == null) || (structure == null))
                        {
                            // Reached when the user quest has no Quest; restriction summary lines
                            // are appended under the added-quest message.
                            string msg = cardQuests[0].GetRestrictionSummaryText("\n");
                            PopupArea.Instance.Show(string.Format(FormatText.ADD_CARD_QUEST, questName, areaName) + "\n" + msg, null);
                        }
                        else
                        {
                            bool flag = true;
                            AreaStructure area = structure.Area;
                            WorldStructure world = area.World;
                            if (worlds.IndexOf(world) < 0)
                            {
                                flag = false;
                            }
                            worldStatus = this.User.St.GetWorldStatus(world.Id);
                            if (!flag || ((worldStatus != null) && !worldStatus.IsOpenedArea(area)))
                            {
                                string notice = FormatText.NEW_CARD_QUEST + "\n" + string.Format(FormatText.ADD_CARD_QUEST, questName, areaName) + "\n" + FormatText.LET_PLAY_MAIN_QUEST;
                                PopupArea.Instance.Show(notice, null);
                            }
                            else
                            {
                                PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_CARD_QUEST, questName, areaName), null);
                            }
                        }
                    }
                }
            }
            yield return null;
        }

        /// <summary>
        /// Turns on the effect children that match the card's rank id. "1" and "2" share one magic
        /// effect, "4" and "5" share one set, and "6" differs from them only in the get effect. Any
        /// other id turns nothing on, and go_EffectResult is switched on only for "3" to "6".
        /// </summary>
        public void showCardRankView()
        {
            switch (this.cardStructure.Rank.Id)
            {
                case "1":
                    this.go_EffectMagic.transform.FindChild("GachaEffect_MagicN").gameObject.SetActive(true);
                    break;

                case "2":
                    this.go_EffectMagic.transform.FindChild("GachaEffect_MagicN").gameObject.SetActive(true);
                    break;

                case "3":
                    this.go_EffectMagic.transform.FindChild("GachaEffect_MagicR").gameObject.SetActive(true);
                    this.go_EffectResult.SetActive(true);
                    this.go_EffectResult.transform.FindChild("GachaEffect_ParticleR").gameObject.SetActive(true);
                    this.go_EffectGet.transform.FindChild("Gacha_GetR_SS_ssa").gameObject.SetActive(true);
                    break;

                case "4":
                case "5":
                    this.go_EffectResult.SetActive(true);
                    this.go_EffectResult.transform.FindChild("GachaEffect_ParticleSR").gameObject.SetActive(true);
                    this.go_EffectMagic.transform.FindChild("GachaEffect_MagicSR").gameObject.SetActive(true);
                    this.go_EffectGet.transform.FindChild("Gacha_GetSR_SS_ssa").gameObject.SetActive(true);
                    break;

                case "6":
                    this.go_EffectResult.SetActive(true);
                    this.go_EffectResult.transform.FindChild("GachaEffect_ParticleSR").gameObject.SetActive(true);
                    this.go_EffectMagic.transform.FindChild("GachaEffect_MagicSR").gameObject.SetActive(true);
                    this.go_EffectGet.transform.FindChild("Gacha_GetLGR_SS_ssa").gameObject.SetActive(true);
                    break;
            }
        }

        private void setButtonEvent()
        {
            // A click anywhere on this object is routed to OnClicked.
            this.SetButtonEvent(base.gameObject, "OnClick", base.gameObject, "OnClicked", false);
        }

        /// <summary>
        /// The all-skip button appears only when the stored next scene is "GachaResult".
        /// </summary>
        private void setupAllSkipButton()
        {
            string str = G.Instance.Storage.Get("NewCommerNextSceneName") as string;
            if ((str != null) && str.Equals("GachaResult"))
            {
                this.go_Result.SetActive(true);
                this.SetButtonEvent(this.go_Result, "OnClick", base.gameObject, "OnClickAllSkip", false);
            }
        }

        /// <summary>
        /// Loads the card's first voice clip and plays it. The clip's name is kept so stopVoice can
        /// stop that clip.
        /// </summary>
        private void startVoice()
        {
            AssetBundleInfoStructure info = this.cardStructure.Voice1AbInfo;
            if (info != null)
            {
                AssetBundleRequestManager<AudioClip> manager = new AssetBundleRequestManager<AudioClip>(info);
                manager.SetCallback(delegate (AudioClip audio) {
                    if (audio != null)
                    {
                        SoundManager.Instance.PlayVoice(audio);
                        this.voiceAudioName = audio.name;
                    }
                });
                G.Instance.StartCoroutine(manager.Load(null, false, true));
            }
        }

        /// <summary>
        /// Waits until every started asset request reports EndLoading, then runs the reveal in
        /// timed steps. The order is: flash, 0.3 s, screen, background, dot and card, 0.3 s,
        /// jingle, 1.5 s, newcomer mark for a new user card, 0.5 s, magic effect with voice and
        /// rank effects, 0.3 s, get effect, 1.8 s, touch prompt. That is 4.7 s after loading. A
        /// tweenFinish check follows each wait so a skip ends the sequence.
        /// </summary>
        public IEnumerator StartAnimation()
        {
            while (((this.dotAbRequest != null) && !this.dotAbRequest.EndLoading) || ((this.cardAbRequest != null) && !this.cardAbRequest.EndLoading))
            {
                yield return null;
            }
            if (this.tweenFinish)
            {
                yield break;
            }
            this.go_Flash.SetActive(true);
            yield return new WaitForSeconds(0.3f);
            if (this.tweenFinish)
            {
                yield break;
            }
            this.go_Screen.SetActive(true);
            this.go_BG.SetActive(true);
            this.go_CardDot.SetActive(true);
            this.go_LoadImage.SetActive(!this.CardLoadOK);
            this.go_CardObject.SetActive(true);
            yield return new WaitForSeconds(0.3f);
            if (this.tweenFinish)
            {
                yield break;
            }
            SoundManager.Instance.PlaySE("Jingle007");
            yield return new WaitForSeconds(1.5f);
            if (this.tweenFinish)
            {
                yield break;
            }
            if (this.gachaLogStructure.IsNewUcard())
            {
                this.go_Newcomer.SetActive(true);
            }
            yield return new WaitForSeconds(0.5f);
            if (this.tweenFinish)
            {
                yield break;
            }
            this.go_EffectMagic.SetActive(true);
            this.startVoice();
            this.showCardRankView();
            yield return new WaitForSeconds(0.3f);
            if (this.tweenFinish)
            {
                yield break;
            }
            this.go_EffectGet.SetActive(true);
            yield return new WaitForSeconds(1.8f);
            if (this.tweenFinish)
            {
                yield break;
            }
            this.go_Touch.SetActive(true);
            // Reaching the end here marks the reveal finished, so the next click advances instead
            // of skipping.
            this.tweenFinish = true;
            if (!this.cardLiberationPopFlg)
            {
                G.Instance.StartCoroutine(this.showNewQuests());
            }
        }

        /// <summary>
        /// Does nothing until a voice clip has actually been loaded and played.
        /// </summary>
        private void stopVoice()
        {
            if (!string.IsNullOrEmpty(this.voiceAudioName))
            {
                SoundManager.Instance.StopVoice(this.voiceAudioName);
            }
        }

        /// <summary>
        /// Stats always come from the master card's minimum values, such as PowerMin. For a user
        /// card, only the name, cost and rank icon come from the user card.
        /// </summary>
        private void updateView()
        {
            if (!this.isUseCard)
            {
                this.go_Name.GetComponent<UILabel>().text = this.cardStructure.Name;
                this.go_Pow.GetComponent<UILabel>().text = this.cardStructure.PowerMin.ToString();
                this.go_Def.GetComponent<UILabel>().text = this.cardStructure.DefenceMin.ToString();
                this.go_Hp.GetComponent<UILabel>().text = this.cardStructure.HpMin.ToString();
                this.go_Heal.GetComponent<UILabel>().text = this.cardStructure.HealMin.ToString();
                this.go_Cost.GetComponent<UILabel>().text = this.cardStructure.BattlePt.ToString();
                this.go_Elements.GetComponent<UISprite>().spriteName = this.cardStructure.Type.IconSpriteName;
                this.go_Label_Rank.GetComponent<UISprite>().spriteName = this.cardStructure.Rank.RateIconSpriteName;
            }
            else
            {
                this.go_Name.GetComponent<UILabel>().text = this.uCardStructure.Name;
                CardStructure card = this.uCardStructure.Card;
                this.go_Pow.GetComponent<UILabel>().text = card.PowerMin.ToString();
                this.go_Def.GetComponent<UILabel>().text = card.DefenceMin.ToString();
                this.go_Hp.GetComponent<UILabel>().text = card.HpMin.ToString();
                this.go_Heal.GetComponent<UILabel>().text = card.HealMin.ToString();
                this.go_Cost.GetComponent<UILabel>().text = this.uCardStructure.BattlePt.ToString();
                this.go_Elements.GetComponent<UISprite>().spriteName = card.Type.IconSpriteName;
                this.go_Label_Rank.GetComponent<UISprite>().spriteName = this.uCardStructure.Rank.RateIconSpriteName;
            }
        }
    }
}
