/*
 * The battle pause menu: a default popup with four sub-popups (get item, give up, help, option)
 * that slide in and out, plus sound and effect settings stored in the EnviromentOption singleton.
 * Init must run first: it caches the battle and resource singletons, binds button events by method
 * name and records where the default popup's children sit. Appear then shows the default popup and
 * fades the menu in, and ChangeScene swaps popups through switchPopup. Closing fades out through
 * showTween(false), whose background tween calls hidePopup at its end to deactivate the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel {
	public class GlobalMenu : drataLorBehaviour {

		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		public GameObject go_PopupDefault;
		public GameObject go_PopupGetItem;
		public GameObject go_PopupGiveUp;
		public GameObject go_PopupHelp;
		public GameObject go_PopupOption;


		/// <summary>
		/// The popup sliding out during a swap; hideSelected deactivates it once its tween ends.
		/// </summary>
		private GameObject go_HideObject;
		/// <summary>
		/// The popup on screen now. Appear clears it, so the first ChangeScene finds no previous
		/// popup and skips the slide.
		/// </summary>
		private GameObject go_Selected;


		public List<GameObject>	go_BackBtns;

		public GameObject go_BtnGoGetItem;
		public GameObject go_BtnGoGiveup;
		public GameObject go_BtnGoHelp;
		public GameObject go_BtnGoOption;

		public GameObject go_Label_MaxEnemyCount;
		public GameObject go_Label_CurrentEnemyCount;

		public GameObject go_Label_AreaTitle;
		public GameObject go_Label_QuestTitle;
		public GameObject go_Label_GetGold;
		public GameObject go_Label_GetItem;
		public GameObject go_Label_GetUnit;

		public GameObject go_Btn_GiveupOk;
		public GameObject go_Btn_GiveupNo;


		public GameObject go_Slider_BGM;
		public GameObject go_Slider_SE;
		public GameObject go_Slider_Voice;

		public GameObject go_CheckBox_BGEffectON;
		public GameObject go_CheckBox_BGEffectOFF;
		public GameObject go_CheckBox_BattleEffectON;
		public GameObject go_CheckBox_BattleEffectOFF;

		public GameObject go_RaidTurnLimit;

		/// <summary>
		/// Filled once in Init; disableColliderButtons switches the BoxCollider on each entry off
		/// and back on.
		/// </summary>
		private List<GameObject> menuButtons = new List<GameObject>();
		/// <summary>
		/// Indexed by child index of go_PopupDefault, the same index showTween uses, so those
		/// children must keep their order after Init.
		/// </summary>
		private List<Vector3> PopDefPosList = new List<Vector3>();

		private GameObject NBBStageImageArea;
		/// <summary>
		/// Local positions of each StageImageArea child, taken in Init from any default-popup child
		/// whose name contains "NextBattleBox".
		/// </summary>
		private List<Vector3> NBBStageImageAreaPosList = new List<Vector3>();
		private NextBattleBox BattleSpace;

		/// <summary>
		/// ChangeScene runs with go_Selected and go_HideObject cleared, so the default popup is
		/// only activated, not slid. The labels are refreshed before the fade-in starts.
		/// BattleSpace is set in Init, so before Init this block is skipped.
		/// </summary>
		public IEnumerator Appear()
		{
			gameObject.SetActive(true);
			this.go_Selected = null;
			this.go_HideObject = null;

			this.ChangeScene("default");
			this.UpdateView();
			this.showTween(true);

			if (this.BattleSpace != null)
			{
				BattleSpace.init(this.battle, true);
				BattleSpace.viewUpdate();
			}

			yield return null;
		}

		/// <summary>
		/// Needs go_PopupDefault to have a direct child named exactly "NextBattleBox" with a
		/// NextBattleBox component. Otherwise FindChild returns null and the GetComponent call
		/// throws. The lists here are only appended to, so every call adds a new set of entries.
		/// </summary>
		public void Init()
		{
			this.battle = QuestBattle.GetInstance();
			this.resourceManager = QuestBattleResourceManager.GetInstance();
			this.setButtonEvents();

			Transform tDefault = this.go_PopupDefault.transform;
			for (int i = 0; i < tDefault.childCount; i++)
			{
				PopDefPosList.Add(tDefault.GetChild(i).localPosition);

				// IndexOf matches any name containing the text, so every matching child adds its
				// stage-image positions to the same list.
				if (tDefault.GetChild(i).name.IndexOf("NextBattleBox") != -1)
				{
					NBBStageImageArea = tDefault.GetChild(i).FindChild("StageImageArea").gameObject;
					for (int j = 0, num = NBBStageImageArea.transform.childCount; j < num; ++j)
					{
						NBBStageImageAreaPosList.Add(NBBStageImageArea.transform.GetChild(j).localPosition);
					}
				}
			}

			menuButtons.Add(this.go_BtnGoGetItem);
			menuButtons.Add(this.go_BtnGoGiveup);
			menuButtons.Add(this.go_BtnGoHelp);
			menuButtons.Add(this.go_BtnGoOption);
			menuButtons.Add(this.go_Btn_GiveupOk);
			menuButtons.Add(this.go_Btn_GiveupNo);

			BattleSpace = go_PopupDefault.transform.FindChild("NextBattleBox").GetComponent<NextBattleBox>();

			// The turn-limit label is only switched on here and is never hidden in this class.
			if (battle.IsRaidBb) {
				this.go_RaidTurnLimit.SetActive(true);
			}
		}

		/// <summary>
		/// Keys are compared exactly; an unknown key leaves go_Selected unchanged, so the popup
		/// that was showing counts as both outgoing and incoming.
		/// </summary>
		public void ChangeScene(string key)
		{
			this.go_HideObject = this.go_Selected;

			// Only a return to the default popup reverses the slide direction in switchPopup.
			bool backDef = false;
			if (key == "default")
			{
				this.go_Selected = this.go_PopupDefault;
				backDef = true;
			}
			else if (key == "getitem")
			{
				this.go_Selected = this.go_PopupGetItem;
			}
			else if (key == "giveup")
			{
				this.go_Selected = this.go_PopupGiveUp;
			}
			else if (key == "help")
			{
				this.go_Selected = this.go_PopupHelp;
			}
			else if (key == "option")
			{
				this.go_Selected = this.go_PopupOption;
			}


			this.go_Selected.SetActive(true);

			// There is nothing to slide out on the first call after Appear.
			if (this.go_HideObject != null)
			{
				this.switchPopup(backDef);
			}
		}
		/// <summary>
		/// Runs when the outgoing popup's position tween set up in switchPopup finishes.
		/// </summary>
		public void hideSelected()
		{
			if (this.go_HideObject == null)
			{
				return;
			}

			this.go_HideObject.SetActive(false);
		}

		/// <summary>
		/// From the default popup a back press closes the whole menu; from any sub-popup it returns
		/// to the default popup.
		/// </summary>
		public void goBack(GameObject go)
		{
			if (go_Selected == go_PopupDefault) {
				this.showTween(false);
			} else {
				this.StartCoroutine(this.backToDefaultAnimation());
			}
		}

		/// <summary>
		/// Runs when the background fade-out from showTween(false) finishes. It reapplies the
		/// stored background-effect flag, which the option popup may have changed, before the menu
		/// is deactivated.
		/// </summary>
		public void hidePopup()
		{
			// You need to call Effect state back
			NewQuestBattleMain.Instance.BackGroundEffetcView(
				Models.EnviromentOption.GetInstance().BackEffectActive);

			this.gameObject.SetActive(false);
		}

		public IEnumerator backToDefaultAnimation()
		{
			this.ChangeScene("default");
			yield return null;
		}
		/// <summary>
		/// Each go* coroutine is started by name from its button event. It slides the popup in and
		/// locks the menu buttons for 0.3 seconds, longer than the 0.15-second slide.
		/// </summary>
		public IEnumerator goGetitem()
		{
			this.ChangeScene("getitem");
			this.StartCoroutine(disableColliderButtons());
			yield return null;
		}
		public IEnumerator goGiveup()
		{
			this.ChangeScene("giveup");
			this.StartCoroutine(disableColliderButtons());
			yield return null;
		}
		public IEnumerator goHelp()
		{
			this.ChangeScene("help");
			this.StartCoroutine(disableColliderButtons());
			yield return null;
		}
		public IEnumerator goOption()
		{
			this.ChangeScene("option");
			this.StartCoroutine(disableColliderButtons());
			yield return null;
		}
		/// <summary>
		/// Every entry in menuButtons needs a BoxCollider. When two runs overlap, each one turns
		/// the colliders back on 0.3 seconds after it started.
		/// </summary>
		public IEnumerator disableColliderButtons()
		{
			for (int i = 0; i < menuButtons.Count; i++)
			{
				menuButtons[i].GetComponent<BoxCollider>().enabled = false;
			}
			yield return new WaitForSeconds(0.3f);
			for (int i = 0; i < menuButtons.Count; i++)
			{
				menuButtons[i].GetComponent<BoxCollider>().enabled = true;
			}
		}

		public IEnumerator giveupOk()
		{
			// The coroutine ends here, doing nothing, until the user has finished the tutorial.
			if (!battle.user.EndTutorial) yield break;

			this.StartCoroutine(disableColliderButtons());
			NewQuestBattleMain.Instance.processGiveup();
			yield return null;
		}
		public IEnumerator giveupNo()
		{
			this.StartCoroutine(this.backToDefaultAnimation());
			this.StartCoroutine(disableColliderButtons());
			yield return null;
		}

		/// <summary>
		/// Shows the gold total and the number of gathered item ids and card ids.
		/// </summary>
		public void UpdateView()
		{
			UpdateText(this.go_Label_GetGold, this.battle.gatheredGold.ToString());
			UpdateText(this.go_Label_GetItem, this.battle.gatheredItemIds.Count.ToString());
			UpdateText(this.go_Label_GetUnit, this.battle.gatheredCardIds.Count.ToString());

			if (battle.IsRaidBb) {
				// The "d2" format pads to two digits, so a limit of 5 shows as "05". The label
				// text puts this number in a highlight color tag.
				var turn = battle.GetRaidTurnLimit().ToString("d2");
				UpdateText(this.go_RaidTurnLimit, string.Format ("残り[ffff99] {0} [ffffff]ターン", turn));
			}
		}

		/// <summary>
		/// The stored options are copied into the controls first, then events are bound. In each
		/// checkbox pair only the matching box is set checked; the other keeps whatever state it
		/// had.
		/// </summary>
		public void setButtonEvents()
		{
			if (Models.EnviromentOption.GetInstance().BackEffectActive)
			{
				go_CheckBox_BGEffectON.GetComponent<UICheckbox>().isChecked = true;
			} else
			{
				go_CheckBox_BGEffectOFF.GetComponent<UICheckbox>().isChecked = true;
			}

			if (Models.EnviromentOption.GetInstance().BattleEffectActive)
			{
				go_CheckBox_BattleEffectON.GetComponent<UICheckbox>().isChecked = true;
			}
			else
			{
				go_CheckBox_BattleEffectOFF.GetComponent<UICheckbox>().isChecked = true;
			}

			go_Slider_BGM.GetComponent<UISlider>().sliderValue = Models.EnviromentOption.GetInstance().BGMVolume;
			go_Slider_SE.GetComponent<UISlider>().sliderValue = Models.EnviromentOption.GetInstance().SEVolume;
			go_Slider_Voice.GetComponent<UISlider>().sliderValue = Models.EnviromentOption.GetInstance().VoiceVolume;

			for (int i = 0; i < this.go_BackBtns.Count; i++)
			{
				this.SetButtonEvent(this.go_BackBtns[i], "OnClick", this.gameObject, "goBack");
			}

			this.SetButtonEvent(this.go_BtnGoGetItem, "OnClick", this.gameObject, "goGetitem");
			this.SetButtonEvent(this.go_BtnGoGiveup, "OnClick", this.gameObject, "goGiveup");
			this.SetButtonEvent(this.go_BtnGoHelp, "OnClick", this.gameObject, "goHelp");
			this.SetButtonEvent(this.go_BtnGoOption, "OnClick", this.gameObject, "goOption");

			this.SetButtonEvent(this.go_Btn_GiveupOk, "OnClick", this.gameObject, "giveupOk");
			this.SetButtonEvent(this.go_Btn_GiveupNo, "OnClick", this.gameObject, "giveupNo");

			this.SetButtonEvent(this.go_CheckBox_BGEffectON, "OnClick", this.gameObject, "BgEffectOn");
			this.SetButtonEvent(this.go_CheckBox_BGEffectOFF, "OnClick", this.gameObject, "BgEffectOff");
			this.SetButtonEvent(this.go_CheckBox_BattleEffectON, "OnClick", this.gameObject, "EffectOn");
			this.SetButtonEvent(this.go_CheckBox_BattleEffectOFF, "OnClick", this.gameObject, "EffectOff");

			// A slider press and release resize its hit area and turn the slider on and off, so
			// its value only changes while it is held.
			this.SetButtonEvent(this.go_Slider_BGM, "OnPress", this.gameObject, "AreaSpread", false);
			this.SetButtonEvent(this.go_Slider_SE, "OnPress", this.gameObject, "AreaSpread", false);
			this.SetButtonEvent(this.go_Slider_Voice, "OnPress", this.gameObject, "AreaSpread", false);
			this.SetButtonEvent(this.go_Slider_BGM, "OnRelease", this.gameObject, "AreaOriginal", false);
			this.SetButtonEvent(this.go_Slider_SE, "OnRelease", this.gameObject, "AreaOriginal", false);
			this.SetButtonEvent(this.go_Slider_Voice, "OnRelease", this.gameObject, "AreaOriginal", false);

			UISlider uis_BGM = this.go_Slider_BGM.GetComponent<UISlider>();
			uis_BGM.eventReceiver = this.gameObject;
			uis_BGM.functionName = "changeVolume";
			// 100 steps make the slider values move in steps of about 0.01 across the 0 to 1
			// range.
			uis_BGM.numberOfSteps = 100;
			// Turned off until AreaSpread turns it on when the slider is pressed.
			uis_BGM.enabled = false;

			UISlider uis_SE = this.go_Slider_SE.GetComponent<UISlider>();
			uis_SE.eventReceiver = this.gameObject;
			uis_SE.functionName = "changeVolume";
			uis_SE.numberOfSteps = 100;
			uis_SE.enabled = false;

			UISlider uis_Voice = this.go_Slider_Voice.GetComponent<UISlider>();
			uis_Voice.eventReceiver = this.gameObject;
			uis_Voice.functionName = "changeVolume";
			uis_Voice.numberOfSteps = 100;
			uis_Voice.enabled = false;
		}

		/// <summary>
		/// While pressed, the hit box grows to 320x600 centered at (86,-40,-300), so a drag that
		/// leaves the thin bar still reaches the slider.
		/// </summary>
		private void AreaSpread(GameObject go)
		{
			BoxCollider tBC = go.GetComponent<BoxCollider>();
			tBC.center = new Vector3(86,-40,-300);
			tBC.size = new Vector3(320, 600, 5);
			go.GetComponent<UISlider>().enabled = true;
		}
		/// <summary>
		/// Puts back the 200x20 hit box centered at (100,0,0) and turns the slider off again.
		/// </summary>
		private void AreaOriginal(GameObject go)
		{
			BoxCollider tBC = go.GetComponent<BoxCollider>();
			tBC.center = new Vector3(100,0,0);
			tBC.size = new Vector3(200, 20, 0);
			go.GetComponent<UISlider>().enabled = false;
		}

		/// <summary>
		/// Flips the stored flag and checks whichever checkbox matches the new value.
		/// </summary>
		public void SwitchBgEffect()
		{
			UICheckbox uic_BGEffectON = go_CheckBox_BGEffectON.GetComponent<UICheckbox>();
			UICheckbox uic_BGEffectOFF = go_CheckBox_BGEffectOFF.GetComponent<UICheckbox>();

			if (Models.EnviromentOption.GetInstance().BackEffectActive)
			{
				uic_BGEffectON.isChecked = false;
				uic_BGEffectOFF.isChecked = true;
				Models.EnviromentOption.GetInstance().BackEffectActive = false;
			}
			else
			{
				uic_BGEffectON.isChecked = true;
				uic_BGEffectOFF.isChecked = false;
				Models.EnviromentOption.GetInstance().BackEffectActive = true;
			}
		}

		public void SwitchEffect()
		{
			UICheckbox uic_BattleEffectON = go_CheckBox_BattleEffectON.GetComponent<UICheckbox>();
			UICheckbox uic_BattleEffectOFF = go_CheckBox_BattleEffectOFF.GetComponent<UICheckbox>();

			if (Models.EnviromentOption.GetInstance().BattleEffectActive)
			{
				uic_BattleEffectON.isChecked = false;
				uic_BattleEffectOFF.isChecked = true;
				Models.EnviromentOption.GetInstance().BattleEffectActive = false;
			}
			else
			{
				uic_BattleEffectON.isChecked = true;
				uic_BattleEffectOFF.isChecked = false;
				Models.EnviromentOption.GetInstance().BattleEffectActive = true;
			}
		}

		/// <summary>
		/// The flag is set to false and SwitchBgEffect then flips it, so this ends with the flag
		/// true and the ON box checked, whatever it was before. BgEffectOff ends with false the
		/// same way.
		/// </summary>
		private void BgEffectOn()
		{
			Models.EnviromentOption.GetInstance().BackEffectActive = false;
			SwitchBgEffect();
		}

		private void BgEffectOff()
		{
			Models.EnviromentOption.GetInstance().BackEffectActive = true;
			SwitchBgEffect();
		}

		/// <summary>
		/// Same pattern as BgEffectOn: the flag ends true and the ON box is checked. EffectOff ends
		/// with it false.
		/// </summary>
		private void EffectOn()
		{
			Models.EnviromentOption.GetInstance().BattleEffectActive = false;
			SwitchEffect();
		}

		private void EffectOff()
		{
			Models.EnviromentOption.GetInstance().BattleEffectActive = true;
			SwitchEffect();
		}

		//音量調節時に呼ばれる
		public void changeVolume()
		{
			UISlider uic_BGM = go_Slider_BGM.GetComponent<UISlider>();
			float fBGM = uic_BGM.sliderValue;
			UISlider uic_SE = go_Slider_SE.GetComponent<UISlider>();
			float fSE = uic_SE.sliderValue;
			UISlider uic_Voice = go_Slider_Voice.GetComponent<UISlider>();
			float fVoice = uic_Voice.sliderValue;

			Models.EnviromentOption.GetInstance().BGMVolume = fBGM;
			Models.EnviromentOption.GetInstance().SEVolume = fSE;
			Models.EnviromentOption.GetInstance().VoiceVolume = fVoice;

			SoundManager.Instance.ChangeSoundVolume(fBGM, fSE, fVoice);
		}

		/// <summary>
		/// With InOut true the target moves from Add to defPos, otherwise from defPos to Add. An
		/// existing tween is turned off, given new ends, Reset and turned on again so it restarts.
		/// actTime only applies when Begin creates the tween; a reused tween keeps its own
		/// duration.
		/// </summary>
		private void setTweenPos(GameObject tgt, Vector3 defPos, Vector3 Add, float actTime, bool InOut)
		{
			TweenPosition tween01 = tgt.GetComponent<TweenPosition>();
			if (tween01 != null)
			{
				tween01.enabled = false;
				tween01.from = InOut ? Add : defPos;
				tween01.to = InOut ? defPos : Add;
				tween01.Reset();
				tween01.enabled = true;
			}
			else
			{
				tween01 = TweenPosition.Begin(tgt, actTime, InOut ? defPos : Add);
				tween01.from = InOut ? Add : defPos;
			}
		}

		/// <summary>
		/// When shown, each default-popup child rises 14 units into its recorded place; when hidden
		/// it drops 14 below it. Children whose names contain NextBattleBox or ButtonBack stay
		/// still.
		/// </summary>
		private void showTween(bool vis)
		{
			TweenAlpha theBaseTwAl;
			float actTime = 0.1f;//動作時間
			float subTime = actTime * 0.35f;//誤差時間
			float ifY = 14f; //ずらすY値

			GameObject goBackGround = this.gameObject.transform.FindChild("Background").gameObject;
			Transform tDefault = this.go_PopupDefault.transform;
			//表示
			if (vis)
			{
				for (int i = 0; i < tDefault.childCount; i++)
				{
					GameObject goTemp = tDefault.GetChild(i).gameObject;
					if (goTemp.name.IndexOf("NextBattleBox") != -1)
					{
						continue;
					}

					if (goTemp.name.IndexOf("ButtonBack") == -1)
					{
						setTweenPos(
							goTemp, 
							this.PopDefPosList[i],
							this.PopDefPosList[i] - new Vector3(0f, ifY, 0f),
							actTime, vis);
					}
				}

				//this
				theBaseTwAl = this.gameObject.GetComponent<TweenAlpha>();
				if (theBaseTwAl != null)
				{
					theBaseTwAl.enabled = false;
					theBaseTwAl.from = 0f;
					theBaseTwAl.to = 1f;
					theBaseTwAl.Reset();
					theBaseTwAl.enabled = true;
				}
				else
				{
					// A newly made fade-in lasts 0.1 + 0.035 = 0.135 s, and the background fades
					// to 0.8 in 0.1 s. When hiding, the menu fades in 0.1 - 0.035 = 0.065 s.
					theBaseTwAl = TweenAlpha.Begin(this.gameObject, actTime + subTime, 1f);
					theBaseTwAl.from = 0f;
				}

				//BackGround
				theBaseTwAl = goBackGround.GetComponent<TweenAlpha>();
				if (theBaseTwAl != null)
				{
					theBaseTwAl.enabled = false;
					theBaseTwAl.from = 0f;
					theBaseTwAl.to = 0.8f;
					// A reused background tween may still carry the hidePopup callback from an
					// earlier close; clearing it stops the menu from deactivating right after it
					// appears.
					theBaseTwAl.callWhenFinished = "";
					theBaseTwAl.Reset();
					theBaseTwAl.enabled = true;
				}
				else
				{
					theBaseTwAl = TweenAlpha.Begin(goBackGround, actTime, 0.8f);
					theBaseTwAl.from = 0f;
				}

			}
			else
			{
				for (int i = 0; i < tDefault.childCount; i++)
				{
					GameObject goTemp = tDefault.GetChild(i).gameObject;
					if (goTemp.name.IndexOf("NextBattleBox") != -1)
					{
						continue;
					}

					if (goTemp.name.IndexOf("ButtonBack") == -1)
					{
						setTweenPos(
							goTemp,
							this.PopDefPosList[i],
							this.PopDefPosList[i] - new Vector3(0f, ifY, 0f),
							actTime, vis);
					}
				}

				//this
				theBaseTwAl = this.gameObject.GetComponent<TweenAlpha>();
				if (theBaseTwAl != null)
				{
					theBaseTwAl.enabled = false;
					theBaseTwAl.from = 1f;
					theBaseTwAl.to = 0f;
					theBaseTwAl.Reset();
					theBaseTwAl.enabled = true;
				}
				else
				{
					theBaseTwAl = TweenAlpha.Begin(this.gameObject, actTime - subTime, 0f);
					theBaseTwAl.from = 1f;
				}

				//BackGround
				theBaseTwAl = goBackGround.GetComponent<TweenAlpha>();
				if (theBaseTwAl != null)
				{
					theBaseTwAl.enabled = false;
					theBaseTwAl.from = 0.8f;
					theBaseTwAl.to = 0f;
					// The background fade is the step that ends the close, because its finish
					// calls hidePopup.
					theBaseTwAl.callWhenFinished = "hidePopup";
					theBaseTwAl.eventReceiver = this.gameObject;
					theBaseTwAl.Reset();
					theBaseTwAl.enabled = true;
				}
				else
				{
					theBaseTwAl = TweenAlpha.Begin(goBackGround, actTime, 0f);
					theBaseTwAl.from = 0.8f;
					theBaseTwAl.callWhenFinished = "hidePopup";
					theBaseTwAl.eventReceiver = this.gameObject;
				}
			}
		}

		/// <summary>
		/// Going to a sub-popup, the old popup moves from 0 to x=-320 and the new one comes in from
		/// x=+320. When backDef is true both signs flip. Both tweens end at local x=0 for the
		/// incoming popup.
		/// </summary>
		private void switchPopup(bool backDef)
		{
			float actTime = 0.15f;//動作時間
			float ifM = 320f;
			float ifP = -320f;
			if (backDef)
			{
				ifM = -320f;
				ifP = 320f;
			}

			TweenPosition theBaseTwPs = go_HideObject.GetComponent<TweenPosition>();
			if (theBaseTwPs != null)
			{
				theBaseTwPs.enabled = false;
				theBaseTwPs.from = new Vector3(0f, 0f, 0f);
				theBaseTwPs.to = new Vector3(ifP, 0f, 0f);
				// The outgoing popup is deactivated through hideSelected only after its slide
				// ends.
				theBaseTwPs.callWhenFinished = "hideSelected";
				theBaseTwPs.eventReceiver = this.gameObject;
				theBaseTwPs.Reset();
				theBaseTwPs.enabled = true;
			}
			else
			{
				theBaseTwPs = TweenPosition.Begin(go_HideObject, actTime, new Vector3(ifP, 0f, 0f));
				theBaseTwPs.from = new Vector3(0f, 0f, 0f);
				theBaseTwPs.callWhenFinished = "hideSelected";
				theBaseTwPs.eventReceiver = this.gameObject;
			}

			theBaseTwPs = go_Selected.GetComponent<TweenPosition>();
			if (theBaseTwPs != null)
			{
				theBaseTwPs.enabled = false;
				theBaseTwPs.from = new Vector3(ifM, 0f, 0f);
				theBaseTwPs.to = new Vector3(0f, 0f, 0f);
				// Clears the hideSelected callback this tween may have from a time it slid this
				// popup out.
				theBaseTwPs.callWhenFinished = "";
				theBaseTwPs.Reset();
				theBaseTwPs.enabled = true;
			}
			else
			{
				theBaseTwPs = TweenPosition.Begin(go_Selected, actTime, new Vector3(0, 0, 0));
				theBaseTwPs.from = new Vector3(ifM, 0, 0);
			}
		}





	}
}
