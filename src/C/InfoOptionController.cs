/*
 * Runs the options screen: BGM, SE and voice volume sliders, paired ON/OFF checkboxes for
 * background and battle effects, a help button, and a radio list for choosing the my-page guide
 * character. Awake binds the click and press handlers. AfterInit slides the panels in, builds the
 * character radio buttons, and copies EnviromentOption's stored values into the checkboxes and
 * sliders. Each change is written straight back to the EnviromentOption singleton, and volume
 * changes also go to SoundManager. Guide character choices are written to PlayerPrefs by
 * InfoOptionRadioButtonController under the "GuideChara" key.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;
using Utility;

namespace C
{
    public class InfoOptionController : drataLorBehaviour
    {

        /// <summary>
        /// ヘッドラインパーツオブジェクト
        /// </summary>
        public GameObject HeadlineBack;

        /// <summary>
        /// コンテンツパーツオブジェクト
        /// </summary>
        public GameObject Contents;

        /// <summary>
        /// 戻るボタンオブジェクト
        /// </summary>
        public GameObject BtnBack;

        /// <summary>
        /// ヘルプボタンオブジェクト
        /// </summary>
        public GameObject HelpButton;

        /// <summary>
        /// BGMスライダーオブジェクト
        /// </summary>
        public GameObject go_Slider_BGM;

        /// <summary>
        /// SEスライダーオブジェクト
        /// </summary>
        public GameObject go_Slider_SE;

        /// <summary>
        /// Voiceスライダーオブジェクト
        /// </summary>
        public GameObject go_Slider_Voice;

        /// <summary>
        /// 背景演出チェックボックス（ON）
        /// </summary>
        public GameObject go_CheckBox_BGEffectON;

        /// <summary>
        /// 背景演出チェックボックス（OFF）
        /// </summary>
        public GameObject go_CheckBox_BGEffectOFF;

        /// <summary>
        /// バトル演出チェックボックス（ON）
        /// </summary>
        public GameObject go_CheckBox_BattleEffectON;

        /// <summary>
        /// バトル演出チェックボックス（OFF）
        /// </summary>
        public GameObject go_CheckBox_BattleEffectOFF;

        /// <summary>
        /// マイページキャラチェックボックス
        /// </summary>
        public GameObject go_GuideCharaRadioButton;

        /// <summary>
        /// マイページキャラ選択ボタン表示エリアオブジェクト
        /// </summary>
        public GameObject go_GuideCharaButtonArea;

        /// <summary>
        /// マイページキャラ関連の初期化
        /// </summary>
        private void PrepareMypageCharacterConfig()
        {
            EnviromentOption enviromentOption = EnviromentOption.GetInstance();
            // The stored guide id decides which radio button starts checked; if no shown entry has
            // that id, none is checked.
            string enableGuideCharacterId = enviromentOption.GuideCharacterId;
            List<MypageCharacterStructure> structureList = MypageCharacterStructure.All();
            // 制限を満たさない物を除外する
            {
                // entryIndex counts only entries actually shown, so skipped characters leave no
                // gap in the grid.
                int entryIndex = 0;
                foreach (MypageCharacterStructure structure in structureList)
                {
                    // A null or empty Restriction list means the character is always listed.
                    if (structure.Restriction != null && structure.Restriction.Count > 0)
                    {
                        RestrictionHandler2 restrictionHandler = new RestrictionHandler2(structure.Restriction);
                        // 全ての制限を満たさないの場合は非表示
                        if (!restrictionHandler.AllRestrictionIsCleared(Singleton<G>.Instance.User.St))
                        {
                            continue;
                        }
                    }
                    // チェックボタンの初期化
                    GameObject element = GetInstantiate(this.go_GuideCharaRadioButton);
                    element.SetActive(true);
                    element.transform.parent = this.go_GuideCharaButtonArea.transform;
                    element.transform.localScale = Vector3.one;
                    // 2列で配置
                    element.transform.localPosition = new Vector3(
                        -50f + 100f * (entryIndex & 1),
                        -40f * (entryIndex >> 1), 0f);
                    UICheckbox checkbox = element.GetComponent<UICheckbox>();
                    if (checkbox != null)
                    {
                        // Every clone shares the button area as its radio root, so the buttons act
                        // as one group and checking one unchecks the others.
                        checkbox.radioButtonRoot = element.transform.parent;
                        InfoOptionRadioButtonController radioButtonCtrl = element.GetComponent<InfoOptionRadioButtonController>();
                        if (radioButtonCtrl != null)
                        {
                            // The option is stored under the "GuideChara" key with the character
                            // id as a string value, and the character name as its label.
                            radioButtonCtrl.Init("GuideChara", structure.Id, structure.Name);
                            checkbox.onStateChange = radioButtonCtrl.OnStateChange;
                        }
                        if (structure.Id == enableGuideCharacterId)
                        {
                            checkbox.isChecked = true;
                        }
                        else
                        {
                            checkbox.isChecked = false;
                        }
                    }
                    entryIndex++;
                }
            }
        }

        /// <summary>
        /// ボタンイベント初期化
        /// </summary>
        private void initUpdateTargetRef()
        {
            //戻るボタン
            SetButtonEvent(this.BtnBack, "OnClick", this.gameObject, "onClickBtnBack", true);
            //背景演出：ON
            SetButtonEvent(this.go_CheckBox_BGEffectON, "OnClick", this.gameObject, "BgEffectOn", true);
            //背景演出：OFF
            SetButtonEvent(this.go_CheckBox_BGEffectOFF, "OnClick", this.gameObject, "BgEffectOff", true);
            //バトル演出：ON
            SetButtonEvent(this.go_CheckBox_BattleEffectON, "OnClick", this.gameObject, "EffectOn", true);
            //バトル演出：OFF
            SetButtonEvent(this.go_CheckBox_BattleEffectOFF, "OnClick", this.gameObject, "EffectOff", true);
            //ヘルプボタン
            SetButtonEvent(this.HelpButton, "OnClick", this.gameObject, "showHelpWebView", true);
            //音量スライダー
            SetButtonEvent(this.go_Slider_BGM, "OnPress", this.gameObject, "AreaSpread", false);
            // Pressing a slider enlarges its collider and enables it; releasing shrinks the
            // collider and disables it, so the slider responds only while pressed.
            SetButtonEvent(this.go_Slider_SE, "OnPress", this.gameObject, "AreaSpread", false);
            SetButtonEvent(this.go_Slider_Voice, "OnPress", this.gameObject, "AreaSpread", false);
            SetButtonEvent(this.go_Slider_BGM, "OnRelease", this.gameObject, "AreaOriginal", false);
            SetButtonEvent(this.go_Slider_SE, "OnRelease", this.gameObject, "AreaOriginal", false);
            SetButtonEvent(this.go_Slider_Voice, "OnRelease", this.gameObject, "AreaOriginal", false);
        }

        public void Awake()
        {
            // Binds the button and slider handlers here, separately from AfterInit, which loads
            // the stored values.
            initUpdateTargetRef();
        }

        //初期化
        public override void AfterInit()
        {
            string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // The slide-in is skipped when returning from InfoOption itself or from BaseScene.
            if (beforeSceneName != @"InfoOption" && beforeSceneName != @"BaseScene")
            {
                this.MoveFromLeft(this.HeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                this.MoveFromRight(this.Contents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            }

            PrepareMypageCharacterConfig();
            // ボタンイベントの情報取得
            setButtonEvents();
        }

        /// <summary>
        /// ボタンイベントのセット処理
        /// </summary>
        public void setButtonEvents()
        {
            EnviromentOption enviromentOption = EnviromentOption.GetInstance();
            if (enviromentOption.BackEffectActive)
            {
                // Only the checkbox for the stored state is set to checked; its partner is not
                // changed here.
                UICheckbox scriptTemp = this.go_CheckBox_BGEffectON.GetComponent<UICheckbox>();
                scriptTemp.isChecked = true;
            }
            else
            {
                UICheckbox scriptTemp = this.go_CheckBox_BGEffectOFF.GetComponent<UICheckbox>();
                scriptTemp.isChecked = true;
            }
            if (enviromentOption.BattleEffectActive)
            {
                UICheckbox scriptTemp = this.go_CheckBox_BattleEffectON.GetComponent<UICheckbox>();
                scriptTemp.isChecked = true;
            }
            else
            {
                UICheckbox scriptTemp = this.go_CheckBox_BattleEffectOFF.GetComponent<UICheckbox>();
                scriptTemp.isChecked = true;
            }
            // Sliders take the stored volumes before their ChangeVolume receiver is set below.
            this.go_Slider_BGM.GetComponent<UISlider>().sliderValue = enviromentOption.BGMVolume;
            this.go_Slider_SE.GetComponent<UISlider>().sliderValue = enviromentOption.SEVolume;
            this.go_Slider_Voice.GetComponent<UISlider>().sliderValue = enviromentOption.VoiceVolume;

            UISlider script = this.go_Slider_BGM.GetComponent<UISlider>();
            script.eventReceiver = this.gameObject;
            script.functionName = "ChangeVolume";
            // numberOfSteps of 100 snaps each slider to 100 discrete positions between 0 and 1.
            script.numberOfSteps = 100;

            // All three sliders send ChangeVolume to this object, and that one handler reads every
            // slider, so none needs its own method.
            UISlider script2 = this.go_Slider_SE.GetComponent<UISlider>();
            script2.eventReceiver = this.gameObject;
            script2.functionName = "ChangeVolume";
            script2.numberOfSteps = 100;

            UISlider script3 = this.go_Slider_Voice.GetComponent<UISlider>();
            script3.eventReceiver = this.gameObject;
            script3.functionName = "ChangeVolume";
            script3.numberOfSteps = 100;
        }

        private void AreaSpread(GameObject go)
        {
            BoxCollider col = go.GetComponent<BoxCollider>();
            // While pressed, the collider grows from 320×36 to 320×600 around a shifted centre, so
            // a drag that leaves the thin bar still reaches the slider; AreaOriginal restores the
            // original shape.
            col.center = new Vector3(80f, -84f, -300f);
            col.size = new Vector3(320f, 600f, 5f);

            go.GetComponent<UISlider>().enabled = true;
        }

        private void AreaOriginal(GameObject go)
        {
            BoxCollider col = go.GetComponent<BoxCollider>();
            col.center = new Vector3(80f, 0f, 0f);
            col.size = new Vector3(320f, 36f, 0f);

            go.GetComponent<UISlider>().enabled = false;
        }

        /// <summary>
        /// 背景演出切り替え
        /// </summary>
        public void SwitchBgEffect()
        {
            UICheckbox scriptOn = this.go_CheckBox_BGEffectON.GetComponent<UICheckbox>();
            UICheckbox scriptOff = this.go_CheckBox_BGEffectOFF.GetComponent<UICheckbox>();
            // Flips BackEffectActive and keeps the ON and OFF checkboxes opposite each other, so
            // exactly one of the pair is checked.
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                scriptOn.isChecked = false;
                scriptOff.isChecked = true;
                EnviromentOption.GetInstance().BackEffectActive = false;
            }
            else
            {
                scriptOn.isChecked = true;
                scriptOff.isChecked = false;
                EnviromentOption.GetInstance().BackEffectActive = true;
            }
        }

        private void BgEffectOn()
        {
            // The flag is forced to false before toggling, so clicking ON always ends with the
            // effect on and ON checked, even if it was already on.
            EnviromentOption.GetInstance().BackEffectActive = false;
            SwitchBgEffect();
        }

        private void BgEffectOff()
        {
            // The flag is forced to true before toggling, so clicking OFF always ends with the
            // effect off and OFF checked.
            EnviromentOption.GetInstance().BackEffectActive = true;
            SwitchBgEffect();
        }

        /// <summary>
        /// バトル演出切り替え
        /// </summary>
        public void SwitchEffect()
        {
            UICheckbox scriptOn = this.go_CheckBox_BattleEffectON.GetComponent<UICheckbox>();
            UICheckbox scriptOff = this.go_CheckBox_BattleEffectOFF.GetComponent<UICheckbox>();
            // Flips BattleEffectActive and keeps its ON and OFF checkboxes opposite each other.
            if (EnviromentOption.GetInstance().BattleEffectActive)
            {
                scriptOn.isChecked = false;
                scriptOff.isChecked = true;
                EnviromentOption.GetInstance().BattleEffectActive = false;
            }
            else
            {
                scriptOn.isChecked = true;
                scriptOff.isChecked = false;
                EnviromentOption.GetInstance().BattleEffectActive = true;
            }
        }

        private void EffectOn()
        {
            // Forcing false first makes the toggle land on true, so clicking ON always leaves
            // battle effects on.
            EnviromentOption.GetInstance().BattleEffectActive = false;
            SwitchEffect();
        }

        private void EffectOff()
        {
            // Forcing true first makes the toggle land on false, so clicking OFF always leaves
            // battle effects off.
            EnviromentOption.GetInstance().BattleEffectActive = true;
            SwitchEffect();
        }

        /// <summary>
        /// 戻るボタンが押されたときの処理
        /// </summary>
        private void onClickBtnBack()
        {
            base.MoveToLeft(this.HeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
            // changeSceneCall receives "InfoIndex" by name, alongside the contents sliding right.
            base.MoveToRight(this.Contents, "changeSceneCall", "InfoIndex", 330, 0, 0f, 0.4f);
        }

        private void changeSceneCall(string sceneName)
        {
            base.StartCoroutine(base.ChangeScene(sceneName, string.Empty));
        }


        /// <summary>
        /// サウンドボリューム変更
        /// </summary>
        public void ChangeVolume()
        {
            // All three volumes are read and stored on every call, whichever slider moved, and
            // then applied together through SoundManager.
            UISlider scriptBGMVol = this.go_Slider_BGM.GetComponent<UISlider>();
            float volBGM = scriptBGMVol.sliderValue;
            UISlider scriptSEVol = this.go_Slider_SE.GetComponent<UISlider>();
            float volSE = scriptSEVol.sliderValue;
            UISlider scriptVoiceVol = this.go_Slider_Voice.GetComponent<UISlider>();
            float volVoice = scriptVoiceVol.sliderValue;

            EnviromentOption.GetInstance().BGMVolume = volBGM;
            EnviromentOption.GetInstance().SEVolume = volSE;
            EnviromentOption.GetInstance().VoiceVolume = volVoice;
            SoundManager.Instance.ChangeSoundVolume(volBGM, volSE, volVoice);
        }

        /// <summary>
        /// HelpWebView表示
        /// </summary>
        private void showHelpWebView()
        {
            // Opens the HelpDetail web view with a single "key" parameter.
            Dictionary<string, string> param = new Dictionary<string, string>() { { "key", "64" } };
            Overlayer.Instance.ShowWebView("HelpDetail", param);
        }
    }
}
