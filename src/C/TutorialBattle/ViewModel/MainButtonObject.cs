/*
 * Drives one player unit's main battle button in the tutorial battle: it shows that unit's HP and
 * MP, its image, its two skills and its status icons, and turns taps and horizontal flicks into
 * calls to handlers that other code assigns. Init binds the button to a UnitStatus and subscribes
 * to its events, so toughness, MP and state changes redraw parts of the button as they happen. A
 * long tap opens a skill box whose pin swings toward the skill the finger is dragged to, and a
 * completed flick fires the matching handler if that skill can be used. On each OnUpdate call, a
 * timer cycles the status icon through the unit's visible states, unless a type-matchup marker
 * against the targeted enemy is being shown instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.TutorialBattle.Util;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class MainButtonObject : drataLorBehaviour
	{
		public GameObject go_BlankImage;
		public GameObject go_WindowSkill;

		/// <summary>
		/// Set only by Init; most methods read it without a null check, so Init must run before
		/// them, while OnUpdate and OnDestroy skip their work when it is null.
		/// </summary>
		public UnitStatus Structure;
		/// <summary>
		/// Right-flick skill, taken from the first entry of Structure.USkills; stays null when the
		/// unit has no skills.
		/// </summary>
		public UserCardSkillStructure uskill1;
		/// <summary>
		/// Left-flick skill, taken from the second entry of Structure.USkills; stays null when the
		/// unit has fewer than two.
		/// </summary>
		public UserCardSkillStructure uskill2;
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/// <summary>
		/// Used both as the length of the two flick check vectors and as the x distance the finger
		/// must move before OnUpdateSkill swings the pin to a side.
		/// </summary>
		float flickDistance = 0.18f;

		public ClickMainButtonHandler clickHandler;
		public FlickRightMainButtonHandler flickRightHandler;
		public FlickLeftMainButtonHandler  flickLeftHandler;
		
		/// <summary>
		/// Position in the list from GetViewableStates of the state icon now shown; -1 means none
		/// yet, so the next changeStatusIconView shows index 0.
		/// </summary>
		public int statusIconViewIndex = -1;
		public float statusIconViewUpdateInterval = 1.5f;
		/// <summary>
		/// False while a weak or strong type marker is shown; OnUpdate and the add/remove state
		/// handlers then leave the status icon alone.
		/// </summary>
		public bool IsShowState = true;
		
		/// <summary>
		/// Structure is assigned before SkillInit because SkillInit and ToggleUseSkillImages read
		/// the unit's skills and MP; each handler added here is removed again in OnDestroy.
		/// </summary>
		public void Init(UnitStatus unitStatus)
		{
			// 各マネージャー系のものを取得
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance ();
			
			// モデルからUnitの値を受け取る
			Structure = unitStatus;
			
			// UnityStatusの各イベントに反応するようハンドラを登録
			Structure.updateToughnessHandler += this.OnUpdateToughness;
			// Both HP and MP changes redraw the gauges, and an MP change also redims the skill
			// icons, since MP decides whether a skill can be used.
			Structure.updateMpHandler += this.OnUpdateMp;
			Structure.updateEndActionHandler += this.OnUpdateEndAction;
			Structure.addBattleStateHandler += this.OnAddBattleState;
			Structure.delBattleStateHandler += this.OnDelBattleState;
			Structure.regenerateHandler += Regeneration;
			
			// スキル類の初期化
			SkillInit ();
			
			//味方の場合の助っ人アピール表示初期化
			Transform helperMark = transform.FindChild("HelperMark");
			// The helper mark is shown only when the child exists and carries a UISprite; it
			// switches to the friend sprite only when the battle's helper is a friend.
			if (helperMark != null && helperMark.GetComponent<UISprite>() != null) {
				helperMark.gameObject.SetActive(true);

				// 助っ人フレンドだった場合はマークをフレンドマークに変更
				if (battle.helper != null && battle.helper.IsFriend) {
					helperMark.GetComponent<UISprite>().spriteName = "Friend";
				}
			}

		}
		
		/// <summary>
		/// Adds a new UICustomFlickMessage on each call; the rest of the class finds it again
		/// through GetComponent, and the flick, click and long-tap callbacks are named here as
		/// strings that match this class's methods.
		/// </summary>
		public void SkillInit()
		{
			// フリック登録
			UICustomFlickMessage flickMessage = this.gameObject.AddComponent<UICustomFlickMessage> ();
			flickMessage.target = this.gameObject;
			flickMessage.startFunctionName = "OnLongTapStart";
			flickMessage.cancelFunctionName = "OnLongTapEnd";
			flickMessage.clickFunctionName = "OnClicked";
			
			// フリック登録　右
			flickMessage.CheckVectors.Add(new Vector2(flickDistance, 0));
			// Each check vector and its function name are added at the same position in their
			// lists: (+0.18, 0) with OnFlickRight first, then (-0.18, 0) with OnFlickLeft.
			flickMessage.functionNames.Add ("OnFlickRight");
			
			// フリック登録　左
			flickMessage.CheckVectors.Add (new Vector2(-flickDistance, 0));
			flickMessage.functionNames.Add ("OnFlickLeft");
			
			
			// スキル個数が1個以上だったら
			if( Structure.USkills.Count >= 1)
			{
				// スキルオブジェクトのセット
				uskill1 = Structure.USkills [0];
			}
			
			// スキル個数が2個以上だったら
			if( Structure.USkills.Count >= 2)
			{
				// スキルオブジェクトのセット
				uskill2 = Structure.USkills [1];
			}
			
			// スキルの有無によって使用できるボタン項目を設定
			ToggleUseSkillImages();
		}
		
		/// <summary>
		/// Returns at once until Init has set Structure; after that, each call tracks the finger
		/// for the skill box and, while state icons are allowed, advances the icon timer.
		/// </summary>
		public override void OnUpdate()
		{
			if (Structure == null) {
				return;
			}

			OnUpdateSkill ();

			if (IsShowState)
			{
				OnUpdateState();
			}

		}
		
		/// <summary>
		/// Reads fixed child names (Name, IconElem and those used by the helpers it calls), so
		/// these children must exist in the prefab or FindChild returns null and the access throws.
		/// </summary>
		public void UpdateView()
		{
			// Nameの取得
			GameObject go_CharaName = transform.FindChild("Name").gameObject;
		
			// Nameの更新
			UpdateText(go_CharaName, Structure.ucard.Card.Name);
			
			// 画像の更新
			GameObject go_Elem= transform.FindChild("IconElem").gameObject;
			UISprite go_ElemSprite = go_Elem.GetComponent<UISprite>();
			go_ElemSprite.spriteName = Structure.ucard.Card.Type.IconSpriteName;
			
			// HP,MPの更新
			UpdateParamView();

			// キャラ画像の再描画
			UpdateCharaImage();
			
			// スキルアイコンの描画
			UpdateSkillIcon();

			// スキルの表示箇所の更新
			UpdateSkillBox();
		}

		public void UpdateParamView()
		{
			GameObject go_Num = transform.FindChild("GaugeHp/Num").gameObject;
			// The HP bar and the damage bar under it receive the same ratio here, e.g. Toughness
			// 120 of MaxToughness 200 gives 0.6 for both.
			UpdateText(go_Num, String.Format("{0}/{1}", Structure.Toughness, Structure.MaxToughness));

			GameObject go_Hp = transform.FindChild("GaugeHp").gameObject;
			GameObject go_Dmg = transform.FindChild("GaugeHp/DamageBar").gameObject;
			go_Hp.SendMessage ("SetValueF", (float)Structure.Toughness / Structure.MaxToughness);
			go_Dmg.SendMessage ("SetValueF", (float)Structure.Toughness / Structure.MaxToughness);
			
			float mp = (float)Structure.Mp / Structure.MaxMp;
			GameObject go_Mp = transform.FindChild("GaugeMp").gameObject;
			GameObject go_Full = transform.FindChild("GaugeMp/Full").gameObject;
			go_Mp.SendMessage ("SetValueF", mp);
			
			// Snaps the Full overlay down to the nearest quarter: MP 30 of 40 gives 0.75 and shows
			// 0.75, while 29 of 40 gives 0.725 and falls to 0.5; only a full gauge gives 1.0.
			if(mp == 1.0f)
			{
				go_Full.SendMessage ("SetValueF", 1.0f);
			}
			else if(mp >= 0.75f)
			{
				go_Full.SendMessage ("SetValueF", 0.75f);
			}
			else if(mp >= 0.5f)
			{
				go_Full.SendMessage ("SetValueF", 0.5f);
			}
			else if(mp >= 0.25f)
			{
				go_Full.SendMessage ("SetValueF", 0.25f);
			}
			else
			{
				go_Full.SendMessage ("SetValueF", 0.0f);
			}
		}

		/// <summary>
		/// The texture is replaced only when the card has image info, but the image is always
		/// re-parented under this button and given the same fixed scale and position.
		/// </summary>
		public void UpdateCharaImage()
		{
			AssetBundleInfoStructure charaImageStruct = Structure.ucard.Card.Image640x158AbInfo;
			
			GameObject go_CharaImage = transform.FindChild("CharaImage").gameObject;

			if (charaImageStruct != null) {
				this.SetUITexture (go_CharaImage, resourceManager.GetTexture (charaImageStruct.Id));
			}
			go_CharaImage.transform.parent = this.transform;
			go_CharaImage.transform.localScale = new Vector3 (150.0f, 37.0f, 1.0f);
			go_CharaImage.transform.localPosition = new Vector3 (0.0f, 2.0f, 1.0f);
		}
		
		/// <summary>
		/// A negative change plays the hit shake; then the down mark is shown for a dead or
		/// about-to-die unit, or hidden for a living one.
		/// </summary>
		public void OnUpdateToughness(UnitStatus unitStatus, int updated, int realUpdate, ActionLog actionLog)
		{
			UpdateParamView ();

			if (updated < 0) {
				StartCoroutine (AttackedAnimation ());
			}
			GameObject go_Down = transform.FindChild ("DownMark").gameObject;
			if(Structure.IsDead || Structure.IsWillDead)
			{
				// DeadAnimation turns the down mark on at once (at zero alpha), so a second update
				// during its 1.2 second wait returns here instead of starting the animation again.
				if (go_Down.activeSelf) {
					return;
				}
				StartCoroutine(DeadAnimation ());
			}
			else
			{
				go_Down.SetActive (false);
			}
		}
		
		public void OnUpdateMp(UnitStatus unitStatus, int updated, int realUpdate)
		{
			UpdateParamView ();
			ToggleUseSkillImages ();
		}
		
		public void OnUpdateEndAction(UnitStatus unitStatus, bool flg)
		{
		}
		
		/// <summary>
		/// Adding or removing a state restarts icon cycling from the first visible state, unless a
		/// type marker currently hides the state icons.
		/// </summary>
		public void OnAddBattleState(UnitStatus unitStatus, BattleStateBase battleState)
		{
			if (IsShowState) {
				UpdateStatusIconView ();
			}
		}
		
		public void OnDelBattleState(UnitStatus UnitStatus, BattleStateBase battleState)
		{
			if (IsShowState) {
				UpdateStatusIconView ();
			}
		}

		/// <summary>
		/// Acts only during the user attack scene state, where it has that state's action set the
		/// main button events again for the regenerated unit.
		/// </summary>
		public void Regeneration(UnitStatus unitStatus)
		{
			if (TutorialBattleController.Instance.currentState == SceneStateAction.QuestBattleSceneState.UserAttack)
			{
				SceneStateAction.UserAttackSceneStateAction act = (SceneStateAction.UserAttackSceneStateAction)TutorialBattleController.Instance.sceneStateAction;
				act.SetMainButtonEvents(unitStatus);
			}
		}

		/// <summary>
		/// A null enemy or a false flag clears the matchup marker; otherwise the marker is worked
		/// out for that enemy.
		/// </summary>
		public void OnChangeTargetEnemy(UnitStatus unitStatus, bool showTargetUser)
		{
			if (unitStatus == null || showTargetUser == false)
			{
				clearShowTargetSpeciality();
			}
			else
			{
				showTargetSpeciality(unitStatus);
			}
		}

		/// <summary>
		/// IsWeakType(enemy type, this unit's type) shows StatusUp and IsStrongType shows
		/// StatusDown; either way the state icon is hidden and IsShowState is set false so cycling
		/// does not bring it back. With neither result the display falls back to normal state
		/// icons.
		/// </summary>
		public void showTargetSpeciality(UnitStatus unitStatus)
		{
			GameObject gameObject = base.gameObject.transform.FindChild("StatusIcon").gameObject;
			
			if(battle.battleCond.IsWeakType(unitStatus.ucard.Card.Type, Structure.ucard.Card.Type))
			{
				gameObject.transform.FindChild("StatusDown").gameObject.SetActive(false);
				gameObject.transform.FindChild("StatusUp").gameObject.SetActive(true);
				IsShowState = false;
				HideStateIcon ();
			}
			else if(battle.battleCond.IsStrongType(unitStatus.ucard.Card.Type, Structure.ucard.Card.Type))
			{
				gameObject.transform.FindChild("StatusDown").gameObject.SetActive(true);
				gameObject.transform.FindChild("StatusUp").gameObject.SetActive(false);
				IsShowState = false;
				HideStateIcon ();
			}
			else
			{
				clearShowTargetSpeciality();
			}
		}

		/// <summary>
		/// IsShowState is set true before UpdateStatusIconView, because that call only brings back
		/// state icons; both matchup markers are then hidden.
		/// </summary>
		public void clearShowTargetSpeciality()
		{
			IsShowState = true;
			UpdateStatusIconView();
			
			GameObject gameObject = base.gameObject.transform.FindChild("StatusIcon").gameObject;
			gameObject.transform.FindChild("StatusDown").gameObject.SetActive(false);
			gameObject.transform.FindChild("StatusUp").gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Starts a 0.2 second local shake of this button through iTween and ends after one frame,
		/// without waiting for the shake.
		/// </summary>
		public IEnumerator AttackedAnimation()
		{
			iTween.PunchPosition (
				this.gameObject, 
				iTween.Hash(
					"islocal", true, 
					"amount", new Vector3(0.05f, 0.05f, 0.0f), 
					"time", 0.2f
				)
			);
			yield return null;
		}
		
		/// <summary>
		/// The button is disabled first so a defeated unit can no longer be tapped; the mark then
		/// stays invisible for 1.2 seconds before appearing at double size and shrinking to normal
		/// in 0.1 seconds.
		/// </summary>
		public IEnumerator DeadAnimation()
		{
			DisableButton ();
			GameObject go_down= transform.FindChild ("DownMark").gameObject;
			
			UIPanel down =  go_down.GetComponent <UIPanel>();
			down.alpha = 0.0f;
			go_down.SetActive (true);
			
			yield return new WaitForSeconds(1.2f);
			
			down.alpha = 1.0f;
			go_down.transform.localScale = new Vector3 (2.0f, 2.0f, 1.0f);
			iTween.ScaleTo(
				go_down, 
				iTween.Hash(
					"x", 1, 
					"y", 1, 
					"islocal", true, 
					"time", 0.1f,
					"easetype", iTween.EaseType.easeInQuad
				)
			);
			yield return null;
		}
		
		/// <summary>
		/// Only darkens the overlay to 0.8 alpha; unlike DisableButton it leaves the collider on.
		/// </summary>
		public void Hide()
		{
			SetOverlayAlpha(0.8f);
		}
		
		/// <summary>
		/// Keeps the overlay material's RGB and replaces only the alpha.
		/// </summary>
		public void SetOverlayAlpha(float alpha)
		{
			GameObject go_OverLay = transform.FindChild ("OverLay").gameObject;
			Color color = go_OverLay.renderer.material.color;
			go_OverLay.renderer.material.color = new Color (color.r, color.g, color.b, alpha);
		}
		
		/// <summary>
		/// Does nothing when no click handler is assigned; the sound is skipped during the enemy
		/// attack state, and the leader skill button is handled before the handler runs.
		/// </summary>
		public void OnClicked(GameObject go)
		{
			if (clickHandler != null) {
				if (TutorialBattleController.Instance.currentState != SceneStateAction.QuestBattleSceneState.EnemyAttack)
				{
					SoundManager.Instance.PlaySE("SE010");
				}
				DisableBtnFirstClick();
				clickHandler(this.Structure);
			}
		}
		
		/// <summary>
		/// Turning off the BoxCollider stops touch input to the button; the 0.4 alpha overlay shows
		/// it as disabled, and EnableButton undoes both.
		/// </summary>
		public void DisableButton()
		{
			GameObject go_BlockOverlay = transform.gameObject.transform.FindChild ("BlockOverlay").gameObject;
			if(go_BlockOverlay.activeSelf)
			{
				go_BlockOverlay.SetActive(false);
			}
			this.gameObject.GetComponent<BoxCollider>().enabled = false;
			SetOverlayAlpha(0.4f);
		}
		
		public void EnableButton()
		{
			this.gameObject.GetComponent<BoxCollider>().enabled = true;
			SetOverlayAlpha(0.0f);
		}
		
		/// <summary>
		/// Clears the click callback name so taps no longer reach OnClicked, while flicks still
		/// work; EnableClickButton puts the name back.
		/// </summary>
		public void DisableClickButton()
		{
			UICustomFlickMessage flickMessage = this.gameObject.GetComponent<UICustomFlickMessage>();
			flickMessage.clickFunctionName = string.Empty;
		}
		
		public void EnableClickButton()
		{
			UICustomFlickMessage flickMessage = this.gameObject.GetComponent<UICustomFlickMessage>();
			flickMessage.clickFunctionName = "OnClicked";
		}
		
		/// <summary>
		/// The MP-full effect appears only when at least one skill can be used and the back effect
		/// option is on; the right icon and arrow follow uskill1 and the left ones follow uskill2,
		/// white and pale yellow when usable, grey when not.
		/// </summary>
		public void ToggleUseSkillImages()
		{
			if(Structure.CanUseSkill(uskill1) || Structure.CanUseSkill(uskill2))
			{
				GameObject effect = transform.gameObject.transform.FindChild("MpFullEffect").gameObject;
				if( EnviromentOption.GetInstance().BackEffectActive){
					effect.SetActive(true);
				}else{
					effect.SetActive(false);
				}
			}
			else
			{
				GameObject effect = transform.gameObject.transform.FindChild("MpFullEffect").gameObject;
				effect.SetActive(false);
			}
			
			if(uskill1 != null)
			{
				UISprite box = transform.FindChild ("SkillIcons/IconRight/Image").GetComponent <UISprite>();
				UILabel label = transform.FindChild ("SkillIcons/ArrowRight").GetComponent <UILabel>();
			
				if(Structure.CanUseSkill(uskill1))
				{
					box.color = new Color(1.0f, 1.0f, 1.0f);
					label.color = new Color(1.0f, 1.0f, 0.6f);
				}
				else
				{
					box.color = new Color(0.5f, 0.5f, 0.5f);
					label.color = new Color(0.5f, 0.5f, 0.5f);
				}
			}
			
			if(uskill2 != null)
			{
				UISprite box = transform.FindChild ("SkillIcons/IconLeft/Image").GetComponent <UISprite>();
				UILabel label = transform.FindChild ("SkillIcons/ArrowLeft").GetComponent <UILabel>();
				
				if(Structure.CanUseSkill(uskill2))
				{
					box.color = new Color(1.0f, 1.0f, 1.0f);
					label.color = new Color(1.0f, 1.0f, 0.6f);
				}
				else
				{
					box.color = new Color(0.5f, 0.5f, 0.5f);
					label.color = new Color(0.5f, 0.5f, 0.5f);
				}
			}
		}
		
		/// <summary>
		/// Copies each skill's sprite name to both its small icon on the button and its icon in the
		/// skill box; a side with no skill or no icon name keeps its current sprite.
		/// </summary>
		public void UpdateSkillIcon()
		{
			if(uskill1 != null)
			{
				GameObject skillicon_right = transform.FindChild ("SkillIcons/IconRight/Image").gameObject;
				GameObject skillbox_right_icon = transform.FindChild ("SkillBox/SkillIcons/IconRight/Image").gameObject;
				
				CardSkillStructure skill = uskill1.Skill;
				if(skill.SkillIcon != null)
				{
					string iconName = skill.SkillIcon;
					skillicon_right.GetComponent <UISprite>().spriteName = iconName;
					skillbox_right_icon.GetComponent <UISprite>().spriteName = iconName;
				}
			}
			
			if(uskill2 != null)
			{
				GameObject skillicon_left = transform.FindChild ("SkillIcons/IconLeft/Image").gameObject;
				GameObject skillbox_left_icon = transform.FindChild ("SkillBox/SkillIcons/IconLeft/Image").gameObject;
				
				CardSkillStructure skill = uskill2.Skill;
				if (skill.SkillIcon != null)
				{
					string iconName = skill.SkillIcon;
					skillicon_left.GetComponent <UISprite>().spriteName = iconName;
					skillbox_left_icon.GetComponent <UISprite>().spriteName = iconName;
				}
			}
		}

		/// <summary>
		/// Restores the skill box to its closed-pin state each time it opens: any running pin tween
		/// is destroyed so it cannot keep rotating the pin after the reset to zero, the skill
		/// details are hidden and the default hint label is shown.
		/// </summary>
		public void UpdateSkillBox() 
		{
			GameObject go_skillbox = transform.FindChild ("SkillBox").gameObject;
			GameObject go_arrows = go_skillbox.transform.FindChild ("Arrows").gameObject;
			GameObject go_skillIcons = go_skillbox.transform.FindChild ("SkillIcons").gameObject;

			// クロックハンド系の回転の初期化
			GameObject go_pin = transform.FindChild ("SkillBox/ClockHands/Pin").gameObject;

			// スキルの効果説明欄を初期化
			GameObject go_nonSkillData = go_WindowSkill.transform.FindChild ("DefaultLabel").gameObject;
			GameObject go_skillData = go_WindowSkill.transform.FindChild ("SkillData").gameObject;

			// ピンに付いたTweenが存在していたら削除
			iTween pin_iTween = go_pin.GetComponent <iTween>();
			if(pin_iTween != null)
			{
				Destroy(pin_iTween);
			}
			go_pin.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
			go_skillData.SetActive (false);

			// スキル非所持
			if(Structure.HaveSkill == false)
			{
				// The hint text depends on HaveSkill: one message when the unit has no skill, a
				// flick hint when it has one.
				UpdateText(go_nonSkillData, "[ff2424]スキルを所持していません");
			}
			else
			{
				UpdateText(go_nonSkillData, "[ffff99]左右フリックでスキル発動!!");
			}
			go_nonSkillData.SetActive(true);
			
			// スキル情報の初期化
			UpdateSkillRight(go_arrows, go_skillIcons);
			UpdateSkillLeft(go_arrows, go_skillIcons);
		}
		
		/// <summary>
		/// Destroys leftover tweens before resetting, so a scale-up from an earlier long tap cannot
		/// continue over the reset; 45 is the same size PinRotateDefault shrinks back to and
		/// PinRotateRight enlarges from.
		/// </summary>
		public void UpdateSkillRight(GameObject go_Arrows, GameObject go_skillIcons)
		{
			GameObject go_icon = go_skillIcons.transform.FindChild ("IconRight").gameObject;
			GameObject go_iconImage = go_skillIcons.transform.FindChild ("IconRight/Image").gameObject;
			GameObject go_arrowsRight = go_Arrows.transform.FindChild ("ArrowRight").gameObject;
			
			// 各アイコンに付いたTweenが存在していたら削除
			iTween icon = go_icon.GetComponent <iTween>();
			iTween iconImage = go_iconImage.GetComponent <iTween>();
			if(icon != null)
			{
				Destroy(icon);
			}
			if(iconImage != null)
			{
				Destroy (iconImage);
			}

			// それぞれのスキルアイコンの初期化
			// 初期化であるので、localPosition等の指定はすべてハードで埋め込んだ
			go_icon.transform.localPosition = new Vector3(56, 55, 0);
			go_iconImage.transform.localScale = new Vector3(45, 45, 1);
			go_skillIcons.transform.FindChild ("IconRight/QuestSkillIconEffect").gameObject.SetActive(false);
			
			if(uskill1 != null)
			{
				GameObject go_Mask = go_icon.transform.FindChild ("Image").gameObject;
				
				// The arrow's TweenPosition is reset and its position set back to 24 before it is
				// shown again; the icon mask is grey when uskill1 cannot be used.
				TweenPosition tween = go_arrowsRight.GetComponent <TweenPosition>();
				tween.Reset();
				go_arrowsRight.transform.localPosition = new Vector3(24, 0, 0);
				// スキルが使えなかったらMaskを暗くする
				if(Structure.CanUseSkill(uskill1) == false)
				{
					go_Mask.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
				}
				else
				{
					go_Mask.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				}
				go_icon.SetActive(true);
				go_arrowsRight.SetActive(true);
			}
			else
			{
				go_icon.SetActive(false);
				go_arrowsRight.SetActive(false);
			}
		}
		
		/// <summary>
		/// Mirrors UpdateSkillRight for uskill2, with the icon at x = -56 and the arrow at x = -24.
		/// </summary>
		public void UpdateSkillLeft(GameObject go_Arrows, GameObject go_skillIcons)
		{
			GameObject go_icon = go_skillIcons.transform.FindChild ("IconLeft").gameObject;
			GameObject go_iconImage = go_skillIcons.transform.FindChild ("IconLeft/Image").gameObject;
			GameObject go_arrowsLeft = go_Arrows.transform.FindChild ("ArrowLeft").gameObject;
			
			// 各アイコンに付いたTweenが存在していたら削除
			iTween icon = go_icon.GetComponent <iTween>();
			iTween iconImage = go_iconImage.GetComponent <iTween>();
			if(icon != null)
			{
				Destroy(icon);
			}
			if(iconImage != null)
			{
				Destroy (iconImage);
			}

			// 初期化であるので、localPosition等の指定はすべてハードで埋め込んだ
			go_icon.transform.localPosition = new Vector3(-56, 55, 0);
			go_iconImage.transform.localScale = new Vector3(45, 45, 1);
			go_skillIcons.transform.FindChild ("IconLeft/QuestSkillIconEffect").gameObject.SetActive(false);
			
			if(uskill2 != null)
			{
				GameObject go_Mask = go_icon.transform.FindChild ("Image").gameObject;
				
				TweenPosition tween = go_arrowsLeft.GetComponent <TweenPosition>();
				tween.Reset();
				go_arrowsLeft.transform.localPosition = new Vector3(-24, 0, 0);
				// スキルが使えなかったらMaskを暗くする
				if(Structure.CanUseSkill(uskill2) == false)
				{
					go_Mask.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
				}
				else
				{
					go_Mask.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				}
				go_icon.SetActive(true);
				go_arrowsLeft.SetActive(true);
			}
			else
			{
				go_icon.SetActive(false);
				go_arrowsLeft.SetActive(false);
			}
		}
		
		/// <summary>
		/// Fetched on each access rather than cached; it can be null before SkillInit has run,
		/// which FlickDisable, FlickEnable and OnUpdateSkill check for.
		/// </summary>
		public UICustomFlickMessage GetFlickMessage
		{
			get
			{
				return this.gameObject.GetComponent<UICustomFlickMessage>();
			}
		}
		public void FlickDisable()
		{
			UICustomFlickMessage flickMessage = GetFlickMessage;
			if (flickMessage == null) {
				return ;
			}
			flickMessage.enable = false;
		}
		
		public void FlickEnable()
		{
			UICustomFlickMessage flickMessage = GetFlickMessage;
			if (flickMessage == null) {
				return;
			}
			flickMessage.enable = true;
		}
		
		/// <summary>
		/// While a flick is in progress, compares the finger's current world x with the x stored by
		/// OnLongTapStart; e.g. start 0.0 and now 0.25 gives test = -0.25, which passes -0.18 and
		/// swings the pin right to uskill1.
		/// </summary>
		public void OnUpdateSkill()
		{
			if (GetFlickMessage == null) {
				return;
			}
			if(GetFlickMessage.IsFlick)
			{
				Vector3 now = Input.mousePosition; // タッチ座標
				Vector3 touchpos = Camera.main.ScreenToWorldPoint(now); // スクリーン座標をワールド座標に変換

				GameObject go_Pin = transform.FindChild ("SkillBox/ClockHands/Pin").gameObject;
				GameObject go_skillIcons = transform.FindChild ("SkillBox/SkillIcons").gameObject;

				GameObject go_DataNone = go_WindowSkill.transform.FindChild ("DefaultLabel").gameObject;
				GameObject go_skillData = go_WindowSkill.transform.FindChild ("SkillData").gameObject;
				
				// スキル所持テスト
				float test = touchPosition.x  - touchpos.x ;
				// A side is chosen only if that side has a skill, so dragging toward an empty side
				// falls through to the reset branch.
				if(test < -flickDistance && uskill1 != null) // 右
				{
					StartCoroutine(PinRotateRight(go_Pin, go_skillIcons));
					SetSkillData(go_skillData, this.uskill1);
					
					go_DataNone.SetActive(false);
					go_skillData.SetActive(true);
				}
				else if(test > flickDistance && uskill2 != null) // 左
				{
					StartCoroutine(PinRotateLeft (go_Pin, go_skillIcons));
					SetSkillData(go_skillData, this.uskill2);
					
					go_DataNone.SetActive(false);
					go_skillData.SetActive(true);
				}
				else if(go_Pin.transform.localRotation.z != 0f) // ピンの回転角を初期化
				{
					StartCoroutine(PinRotateDefault (go_Pin, go_skillIcons));
					
					go_skillData.SetActive(false);
					go_DataNone.SetActive(true);
				}
			}
		}
		
		/// <summary>
		/// Turns the pin to -90 degrees over 0.7 seconds; the icon grows from 45 to 60 and the glow
		/// appears only when uskill1 can be used, and the glow also needs the back effect option.
		/// </summary>
		public IEnumerator PinRotateRight(GameObject go_pin, GameObject go_skillIcons)
		{
			iTween.RotateTo(
				go_pin, 
				iTween.Hash(
					"z", -90, 
					"time", 0.7f,
					"easetype", iTween.EaseType.easeOutBack
				)
			);
			
			// アイコン拡大エフェクト
			// スキルを利用できなかったら拡大しない
			GameObject go_iconImage = go_skillIcons.transform.FindChild ("IconRight/Image").gameObject;
			if(Structure.CanUseSkill(uskill1))
			{
				iTween.ScaleTo(
					go_iconImage, 
					iTween.Hash(
						"x", 60, 
						"y", 60, 
						"time", 0.4f
					)
				);
				// エフェクトトグル
				if( Models.EnviromentOption.GetInstance().BackEffectActive)
				{
					go_skillIcons.transform.FindChild ("IconRight/QuestSkillIconEffect").gameObject.SetActive(true);
				}
			}
			
			yield return null;
		}
		
		/// <summary>
		/// Same as PinRotateRight for uskill2, with the pin turned to +90 degrees.
		/// </summary>
		public IEnumerator PinRotateLeft(GameObject go_pin, GameObject go_skillIcons)
		{
			iTween.RotateTo(
				go_pin, 
				iTween.Hash(
					"z", 90, 
					"time", 0.7f,
					"easetype", iTween.EaseType.easeOutBack
				)
			);
			
			// アイコン拡大エフェクト
			// スキルを利用できなかったら拡大しない
			GameObject go_iconImage = go_skillIcons.transform.FindChild ("IconLeft/Image").gameObject;
			if(Structure.CanUseSkill(uskill2))
			{
				iTween.ScaleTo(
					go_iconImage, 
					iTween.Hash(
						"x", 60, 
						"y", 60, 
						"time", 0.4f
					)
				);
				// エフェクトトグル
				if( Models.EnviromentOption.GetInstance().BackEffectActive)
				{
					go_skillIcons.transform.FindChild ("IconLeft/QuestSkillIconEffect").gameObject.SetActive(true);
				}
			}
			yield return null;
		}

		/// <summary>
		/// Turns the pin back to zero, hides both glows and shrinks both icons to 45, whichever
		/// side was chosen.
		/// </summary>
		public IEnumerator PinRotateDefault(GameObject go_pin, GameObject go_skillIcons)
		{
			iTween.RotateTo(
				go_pin, 
				iTween.Hash(
					"z", 0, 
					"time", 0.7f,
					"easetype", iTween.EaseType.easeOutBack
				)
			);
			
			// スキルEffectの無効化
			go_skillIcons.transform.FindChild ("IconRight/QuestSkillIconEffect").gameObject.SetActive(false);
			go_skillIcons.transform.FindChild ("IconLeft/QuestSkillIconEffect").gameObject.SetActive(false);
			
			
			// アイコン縮小
			GameObject go_iconRightImage = go_skillIcons.transform.FindChild ("IconRight/Image").gameObject;
			GameObject go_iconLeftImage = go_skillIcons.transform.FindChild ("IconLeft/Image").gameObject;
			
			iTween.ScaleTo(
				go_iconRightImage, 
				iTween.Hash(
					"x", 45, 
					"y", 45, 
					"time", 0.4f
				)
			);
			iTween.ScaleTo(
				go_iconLeftImage, 
				iTween.Hash(
					"x", 45, 
					"y", 45, 
					"time", 0.4f
				)
			);
			yield return null;
		}
		
		/// <summary>
		/// A usable skill shows current MP and MP after the cost, e.g. UseSkillCurrentMp 50 with
		/// UseMp 20 gives MP50→30; otherwise the cost and a shortage note are shown.
		/// </summary>
		public void SetSkillData(GameObject go_skillData, UserCardSkillStructure uSkill)
		{
			GameObject go_skillName = go_skillData.transform.FindChild ("SkillName").gameObject;
			GameObject go_skillInfo = go_skillData.transform.FindChild ("SkillInfo").gameObject;
			
			CardSkillStructure skill = uSkill.Skill;

			if(Structure.CanUseSkill(uSkill) == true)
			{
				UpdateText(go_skillName, String.Format("{0} Lv{1} [33ccff]MP{2}→[ff2424]{3}", skill.Name, uSkill.Level, Structure.UseSkillCurrentMp, Structure.UseSkillCurrentMp - skill.UseMp));
			}
			else
			{
				UpdateText(go_skillName, String.Format("{0} Lv{1} [33ccff]消費MP{2} [ff2424]MP不足", skill.Name, uSkill.Level, skill.UseMp));
			}
			UpdateText(go_skillInfo, uSkill.Desc);
		}

		/// <summary>
		/// Stores the start point used by OnUpdateSkill, then waits 0.3 seconds; after that the
		/// press no longer counts as a click, the skill box opens only if a flick is still going,
		/// and IsLongTapOnEnd lets OnLongTapEnd finish.
		/// </summary>
		public IEnumerator OnLongTapStart(GameObject go)
		{
			UICustomFlickMessage flickMessage = GetFlickMessage;
			touchPosition = flickMessage.touchPosition;

			yield return new WaitForSeconds(0.3f);
			flickMessage.IsClick = false;
			if(flickMessage.IsFlick)
			{
				ToggleSkillBox(true);
			}

			IsLongTapOnEnd = true;
			Logger.Log("OnLongTapStart");
			yield return null;
		}

		public bool IsLongTapOnEnd = false;
		private Vector3 touchPosition;
		/// <summary>
		/// Waits for two conditions: OnLongTapStart has passed its 0.3 second wait and no flick is
		/// going; so a touch that ends sooner still closes the box, but only once the wait is over.
		/// </summary>
		public IEnumerator OnLongTapEnd(GameObject go)
		{
			UICustomFlickMessage flickMessage = GetFlickMessage;
			while(!IsLongTapOnEnd || flickMessage.IsFlick)
			{
				yield return null;
			}
			ToggleSkillBox (false);
			IsLongTapOnEnd = false;
			Logger.Log("OnLongTapEnd");
			yield return null;
		}

		/// <summary>
		/// Contents are reset before the box is shown, so each opening starts with the pin centred;
		/// closing only hides the box and the skill window.
		/// </summary>
		public void ToggleSkillBox(bool flg)
		{
			GameObject go_skillbox = transform.FindChild ("SkillBox").gameObject;
			
			if(flg) // flg 表示(true)
			{
				UpdateSkillBox ();
			}
			
			go_skillbox.SetActive(flg);
			go_WindowSkill.SetActive(flg);
		}

		/// <summary>
		/// Both flick properties depend only on CanUseSkill for their skill; they do not check the
		/// flick handlers.
		/// </summary>
		public bool IsFlickRightActive
		{
			get
			{
				if (Structure.CanUseSkill (uskill1)) {
					return true;
				}
				return false;
			}
		}

		public bool IsFlickLeftActive
		{
			get
			{
				if (Structure.CanUseSkill (uskill2)) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The box is closed first so it shuts even when the flick is refused; the handler runs
		/// only if uskill1 can be used and a handler is assigned.
		/// </summary>
		public void OnFlickRight(GameObject go)
		{
			StartCoroutine(OnLongTapEnd(this.gameObject));
			if (! IsFlickRightActive) {
				return;
			}

			Logger.Log("flick right");
			if (flickRightHandler != null) {
				DisableBtnFirstClick ();
				flickRightHandler(this.Structure);
			}
		}
		
		/// <summary>
		/// Mirror of OnFlickRight for the left flick and uskill2.
		/// </summary>
		public void OnFlickLeft(GameObject go)
		{
			StartCoroutine(OnLongTapEnd(this.gameObject));
			if (! IsFlickLeftActive) {
				return;
			}

			Logger.Log("flick left");
			if (flickLeftHandler != null) {
				DisableBtnFirstClick ();
				flickLeftHandler(this.Structure);
			}
		}

		/// <summary>
		/// Shows the block animation child for 0.6 seconds while a separate moving effect is
		/// started.
		/// </summary>
		public IEnumerator ShowBlockingAnimation()
		{
			GameObject blockAnimation = transform.gameObject.transform.FindChild ("QuestBattle_Block_SS_ssa").gameObject;
			blockAnimation.SetActive(true);
			
			StartCoroutine(CreateBlockingMoveEffect ());
			yield return new WaitForSeconds(0.6f);
			
			blockAnimation.SetActive(false);
			yield return null;
		}
		
		/// <summary>
		/// The effect is created as a sibling of this button at its position, moves linearly to
		/// local (136, 23) in 0.4 seconds, and is destroyed 3 seconds after creation.
		/// </summary>
		public IEnumerator CreateBlockingMoveEffect()
		{
			GameObject go = Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Object/BlockingMoveEffect")) as GameObject;
			go.transform.parent = this.gameObject.transform.parent;
			go.transform.position = this.gameObject.transform.position;
			go.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
			iTween.MoveTo(
				go, 
				iTween.Hash(
					"x", 136, 
					"y", 23, 
					"islocal", true,
					"time", 0.4f,
					"easetype", iTween.EaseType.linear
				)
			);
			
			yield return new WaitForSeconds(3.0f);
			Destroy(go);
		}

		/// <summary>
		/// Removes the same six subscriptions Init added, so a destroyed button is not called by
		/// events on a UnitStatus that outlives it; the null check covers buttons that never got
		/// Init.
		/// </summary>
		public void OnDestroy()
		{
			if (Structure != null) {
				Structure.updateToughnessHandler -= this.OnUpdateToughness;
				Structure.updateMpHandler -= this.OnUpdateMp;
				Structure.updateEndActionHandler -= this.OnUpdateEndAction;
				Structure.addBattleStateHandler -= this.OnAddBattleState;
				Structure.delBattleStateHandler -= this.OnDelBattleState;
				Structure.regenerateHandler -= Regeneration;
			}
		}
		
		/// <summary>
		/// When the leader skill gauge is full and the leader skill can be used, starts the
		/// MagiaBreakGauge button's disable coroutine before a unit action proceeds.
		/// </summary>
		public void DisableBtnFirstClick()
		{
			if (battle.leaderSkillGauge >= battle.maxLeaderSkillGauge && battle.CanUseLeaderSkill){
				GameObject go_magiaButton = TutorialBattleController.Instance.go_ButtonArea.transform.FindChild("MagiaBreakGauge").gameObject;
				MagiaBreakGauge magiaControlScript = go_magiaButton.GetComponent("MagiaBreakGauge") as MagiaBreakGauge;
				
				StartCoroutine(magiaControlScript.disableButton());
			}
		}
		
		/// <summary>
		/// Resets the index to -1 and the timer to zero so the next view starts with the first
		/// visible state; a unit that is not alive has its icon hidden instead.
		/// </summary>
		public void UpdateStatusIconView()
		{
			statusIconViewIndex = -1;
			statusIconViewUpdateDelta = 0;
			if (Structure.IsAlive) {
				StartCoroutine(changeStatusIconView());
			}
			else {
				HideStateIcon();
			}
		}

		/// <summary>
		/// Keeps only states that have an icon sprite name and have showEffect set, in the order
		/// GetAllState returns them.
		/// </summary>
		public List<BattleStateBase> GetViewableStates()
		{
			List<BattleStateBase> states = Structure.GetAllState ();
			List<BattleStateBase> result = new List<BattleStateBase>();
			if (states.Count == 0) {
				return result;
			}

			for(int i = 0; i < states.Count; i++) {
				if (string.IsNullOrEmpty(states[i].iconSpriteName))
				{
					continue;
				}
				
				if (!states[i].showEffect)
				{
					continue;
				}
				
				result.Add(states[i]);
			}

			return result;
		}


		public float statusIconViewUpdateDelta;
		public bool startChangeIconView;


		/// <summary>
		/// The startChangeIconView flag stops re-entry: on an empty list, clearShowTargetSpeciality
		/// calls UpdateStatusIconView, which starts this coroutine again, and that nested run exits
		/// at once.
		/// </summary>
		public IEnumerator changeStatusIconView()
		{
			if (startChangeIconView) {
				yield break;
			}
			startChangeIconView = true;

			List<BattleStateBase> stateList = GetViewableStates();
			GameObject statusParent = transform.FindChild("StatusIcon/Status").gameObject;
			UISprite sprite = statusParent.transform.FindChild("Image").gameObject.GetComponent<UISprite>();

			// With no visible state, the status icon is hidden and the matchup marker is shown
			// against the battle's target enemy when its target icon is enabled.
			if (stateList.Count <= 0) {
				bool showTargetEnemyIcon = battle.showTargetEnemyIcon;
				UnitStatus targetEnemy = battle.GetTargetEnemy();
				statusParent.SetActive (false);
				if (targetEnemy == null || showTargetEnemyIcon == false)
				{
					clearShowTargetSpeciality();
				}
				else
				{
					showTargetSpeciality(targetEnemy);
				}
				startChangeIconView = false;
				yield break;
			}
			
			// 最初の表示
			if (statusIconViewIndex + 1 >= stateList.Count) {
				statusIconViewIndex = 0;
			}
			else {
				statusIconViewIndex ++;
			}
			
			sprite.spriteName = stateList[statusIconViewIndex].iconSpriteName;
			statusParent.SetActive (true);
			startChangeIconView = false;
			yield return null;
		}

		public void HideStateIcon()
		{
			GameObject statusParent = transform.FindChild("StatusIcon/Status").gameObject;
			statusParent.SetActive(false);
		}

		/// <summary>
		/// Adds Time.deltaTime to the timer on each call and shows the next icon once more than the
		/// 1.5 second interval has built up, then starts counting again from zero.
		/// </summary>
		public void OnUpdateState()
		{
			if (statusIconViewUpdateDelta > statusIconViewUpdateInterval) {
				statusIconViewUpdateDelta = 0;
				StartCoroutine(changeStatusIconView());
			}
			else {
				statusIconViewUpdateDelta += Time.deltaTime;
			}
		}
	}
}
