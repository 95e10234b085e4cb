/*
 * Runs a scripted tutorial battle as one coroutine, alternating voiced dialogue with three rounds
 * of a player attack followed by two enemy attacks. In each enemy attack the enemy pauses before
 * hitting, and the player is prompted to tap the targeted ally to block.
 * DefaultSceneStateAction.ForceStopChangeState is set true early and kept true for the script.
 * UserAttack lowers it only around the drop-item state change, and the final step releases it, so
 * the battle flow advances only when the script allows. After the third round the script enables
 * the gauge button, points an arrow at it and waits until the first actable enemy dies. The arrow
 * callbacks clickArrow and tapMagiabreak are named by string in the ShowArrow calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
	/// <summary>
	/// チュートリアル画面（ストーリー）
	/// </summary>
	public class QuestBattle05 : TutorialV2StoryBase
	{
		/// <summary>
		/// Looked up by card id in StartAnimation. It is the first blocking target in EnemyAttack
		/// and the source of rineButton.
		/// </summary>
		private NewQuestBattle.Model.UnitStatus rineUnitStatus;

		/// <summary>
		/// Looked up by card id in StartAnimation. It is the second blocking target in EnemyAttack
		/// and the source of asmoButton.
		/// </summary>
		private NewQuestBattle.Model.UnitStatus asmoUnitStatus;

		private NewQuestBattle.Model.UnitStatus magiUnitStatus;

		/// <summary>
		/// Main button for rineUnitStatus. EnemyAttack swaps its OverLay child for BlockOverlay to
		/// prompt a block, and clickArrow swaps them back.
		/// </summary>
		private TutorialBattle.ViewModel.MainButtonObject rineButton;

		/// <summary>
		/// Main button for asmoUnitStatus, handled the same way as rineButton for the second hit.
		/// </summary>
		private TutorialBattle.ViewModel.MainButtonObject asmoButton;

		/// <summary>
		/// Backing cache for enemy_a. It stays null until the getter finds a non-null actable unit.
		/// </summary>
		private NewQuestBattle.Model.UnitStatus _enemy_a;

		/// <summary>
		/// Lazily picks the first non-null entry from GetActableUnits(false) and caches it for all
		/// later reads. For example, [null, X, Y] yields X. If no entry is non-null, it returns
		/// null and searches again on the next access.
		/// </summary>
		private NewQuestBattle.Model.UnitStatus enemy_a
		{
			get
			{
				if (_enemy_a != null)
				{
					return _enemy_a;
				}
				List<NewQuestBattle.Model.UnitStatus> actableUnits = QuestBattleMain.battle.GetActableUnits(false);
				for (int i = 0; i < actableUnits.Count; i++)
				{
					if (actableUnits[i] != null)
					{
						_enemy_a = actableUnits[i];
						break;
					}
				}
				return _enemy_a;
			}
		}

		/// <summary>
		/// Keeps the tap shield and message window active and hides the skip button for this story.
		/// </summary>
		public override void StoryInit()
		{
			base.NoNoTapShield = false;
			base.NoMessageWin = false;
			base.NoSkipBtn = true;
		}

		public override IEnumerator StartAnimation()
		{
			// Every id passed to PlayStoryVoice below appears in this list.
			base.VoiceIds = new List<string> { "32", "51", "102", "157", "194", "270", "376", "390", "392", "620", "621", "622", "624", "635", "5325", "5326", "5327", "5328" };
			base.AtlasList = new List<string>
			{
				"StoryBase",
				string.Empty,
				string.Empty,
				string.Empty,
				"TutorialV2"
			};
			// InitAtlas must complete before the Image calls below read tut.Atlas and tut.Atlas5.
			yield return StartCoroutine(InitAtlas());
			QuestBattle05 tut = this;
			StoryCharacter asmoName = Character("アスモデウス", "ffffff");
			StoryCharacter rineName = Character("リィネ", "ffffff");
			StoryCharacter magiName = Character("マギ", "ffffff");
			StoryCharacter blade = Character("ブレイドドラゴン", "ffffff");
			Vector2 bgSize = new Vector2(320f, 265f);
			Vector2 size = new Vector2(250f, 230f);
			Vector2 size2 = new Vector2(320f, 230f);
			Vector2 size3 = new Vector2(240f, 240f);
			Vector2 size4 = new Vector2(350f, 250f);
			Vector2 size5 = new Vector2(240f, 240f);
			Vector2 FaceSize = new Vector2(70f, 63f);
			Vector2 FaceSize2 = new Vector2(60f, 50f);
			Vector2 miniFace70x60 = new Vector2(30f, 30f);
			StoryImage bladeImage = tut.@Image("247", size, tut.Atlas5);
			StoryImage asmo = tut.@Image("asmo_base", size, tut.Atlas);
			StoryImage asmo_redeye = tut.@Image("asmo_redeye", size, tut.Atlas);
			StoryImage asmo_Normal = tut.@Image("asmo_normal", FaceSize2, tut.Atlas);
			StoryImage asmo_angry = tut.@Image("asmo_angry", FaceSize2, tut.Atlas);
			StoryImage asmo_lonely = tut.@Image("asmo_lonely", FaceSize2, tut.Atlas);
			StoryImage asmo_sad = tut.@Image("asmo_sad", FaceSize2, tut.Atlas);
			StoryImage asmo_shy = tut.@Image("asmo_shy", FaceSize2, tut.Atlas);
			StoryImage asmo_shyero = tut.@Image("asmo_shyero", FaceSize2, tut.Atlas);
			StoryImage asmo_smile = tut.@Image("asmo_smile", FaceSize2, tut.Atlas);
			StoryImage asmo_surprise = tut.@Image("asmo_surprise", FaceSize2, tut.Atlas);
			StoryImage asmo_zitome = tut.@Image("asmo_zitome", FaceSize2, tut.Atlas);
			StoryImage asmo_kiss = tut.@Image("asmo_kiss", FaceSize2, tut.Atlas);
			StoryImage magi = tut.@Image("magi_base", size, tut.Atlas);
			StoryImage magi_normal = tut.@Image("magi_normal", miniFace70x60, tut.Atlas);
			StoryImage magi_angry = tut.@Image("magi_angry", miniFace70x60, tut.Atlas);
			StoryImage magi_kirari = tut.@Image("magi_kirari", miniFace70x60, tut.Atlas);
			StoryImage magi_komaru = tut.@Image("magi_komaru", miniFace70x60, tut.Atlas);
			StoryImage magi_niyari = tut.@Image("magi_niyari", miniFace70x60, tut.Atlas);
			StoryImage magi_sad = tut.@Image("magi_sad", miniFace70x60, tut.Atlas);
			StoryImage magi_shy = tut.@Image("magi_shy", miniFace70x60, tut.Atlas);
			StoryImage magi_smile = tut.@Image("magi_smile", miniFace70x60, tut.Atlas);
			StoryImage magi_surprise = tut.@Image("magi_surprise", miniFace70x60, tut.Atlas);
			StoryImage magi_zitome = tut.@Image("magi_zitome", miniFace70x60, tut.Atlas);
			StoryImage magi_ase = tut.@Image("magi_ase", miniFace70x60, tut.Atlas);
			StoryImage Rin = tut.@Image("rine_base", size, tut.Atlas);
			StoryImage Rin_nomal = tut.@Image("nomal", FaceSize, tut.Atlas);
			StoryImage Rin_angry01 = tut.@Image("angry01", FaceSize, tut.Atlas);
			StoryImage Rin_angry02 = tut.@Image("angry02", FaceSize, tut.Atlas);
			StoryImage Rin_ase = tut.@Image("ase", FaceSize, tut.Atlas);
			StoryImage Rin_kira01 = tut.@Image("kira01", FaceSize, tut.Atlas);
			StoryImage Rin_kira02 = tut.@Image("kira02", FaceSize, tut.Atlas);
			StoryImage Rin_komaru01 = tut.@Image("komaru01", FaceSize, tut.Atlas);
			StoryImage Rin_komaru02 = tut.@Image("komaru02", FaceSize, tut.Atlas);
			StoryImage Rin_komaru03 = tut.@Image("komaru03", FaceSize, tut.Atlas);
			StoryImage Rin_other01 = tut.@Image("other01", FaceSize, tut.Atlas);
			StoryImage Rin_other02 = tut.@Image("other02", FaceSize, tut.Atlas);
			StoryImage Rin_sad01 = tut.@Image("sad01", FaceSize, tut.Atlas);
			StoryImage Rin_sad02 = tut.@Image("sad02", FaceSize, tut.Atlas);
			StoryImage Rin_sad03 = tut.@Image("sad03", FaceSize, tut.Atlas);
			StoryImage Rin_sad04 = tut.@Image("sad04", FaceSize, tut.Atlas);
			StoryImage Rin_shock = tut.@Image("shock", FaceSize, tut.Atlas);
			StoryImage Rin_smile01 = tut.@Image("smile01", FaceSize, tut.Atlas);
			StoryImage Rin_smile02 = tut.@Image("smile02", FaceSize, tut.Atlas);
			StoryImage Rin_strong = tut.@Image("strong", FaceSize, tut.Atlas);
			StoryImage Rin_surprise01 = tut.@Image("surprise01", FaceSize, tut.Atlas);
			StoryImage Rin_surprise02 = tut.@Image("surprise02", FaceSize, tut.Atlas);
			StoryImage Rin_tere01 = tut.@Image("tere01", FaceSize, tut.Atlas);
			StoryImage Rin_tere02 = tut.@Image("tere02", FaceSize, tut.Atlas);
			StoryImage Rin_tere03 = tut.@Image("tere03", FaceSize, tut.Atlas);
			// Set before the first Show so every character placement uses this offset.
			base.DefaultOffset = new Vector2(0f, -94f);
			yield return ChangeTutorialSceneState();
			Utility.Singleton<Utility.G>.Instance.Storage.Set("TutorialV2NoPlayBattleStartAnimation", false);
			// From here on the battle state machine is held in place between steps. Only
			// UserAttack and the last step of this method lower it.
			DefaultSceneStateAction.ForceStopChangeState = true;
			// Units are resolved by card id before the buttons, because GetMainButtonObject takes
			// the resolved status.
			rineUnitStatus = GetUnitStatusByCardId("0099");
			asmoUnitStatus = GetUnitStatusByCardId("0116");
			magiUnitStatus = GetUnitStatusByCardId("0164");
			rineButton = QuestBattleMain.GetMainButtonObject(rineUnitStatus);
			asmoButton = QuestBattleMain.GetMainButtonObject(asmoUnitStatus);
			// Polls each frame until the blackout object is inactive, so the message window does
			// not open under it.
			while (BlackOut.Instance.gameObject.activeSelf)
			{
				yield return null;
			}
			yield return ShowMessageWindow();
			// Shows the enemy portrait for the opening taunt, then hides it before the player's
			// first attack.
			Show("Center", bladeImage);
			yield return Animate("Center", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5325");
			yield return M(blade, "グルルルル……。さぁ、かかってこい！", 15, 0.025f);
			yield return Animate("Center", "fadeout", 0.6f);
			Hide("Center");
			yield return HideMessageWindow();
			// Main buttons are enabled right before each UserAttack so the player can act during
			// that turn.
			DefaultSceneStateAction.EnableMainButtons();
			yield return StartCoroutine(UserAttack());
			yield return ShowMessageWindow();
			Show("Right", asmo, asmo_angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("390");
			yield return M(asmoName, "流石、ブレイドドラゴン。強い…。", 15, 0.025f);
			SoundManager.Instance.PlayStoryVoice("620");
			yield return M(asmoName, "ここは敵の魔力を吸収する\nブロッキングを使いましょう。", 15, 0.025f);
			Show("Right", Rin, Rin_surprise02);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5326");
			yield return M(rineName, "ブロッキング？", 15, 0.025f);
			Show("Right", asmo, asmo_angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("621");
			yield return M(asmoName, "敵の攻撃に合わせて\n味方をタップすると、敵の\n魔力を吸収し、ダメージを軽減します。", 15, 0.025f);
			Show("Right", Rin, Rin_komaru01);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5327");
			yield return M(rineName, "おおっ！\n でも難しそうだな……。", 15, 0.025f);
			Show("Right", asmo, asmo_angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("622");
			yield return M(asmoName, "ターゲットにされた悪魔が\n白く光るのが目印です。", 15, 0.025f);
			SoundManager.Instance.PlayStoryVoice("5328");
			yield return M(asmoName, "敵の攻撃が当たる直前に\nタイミングよくタップしてください。", 15, 0.025f);
			yield return Animate("Right", "fadeout", 0.6f);
			Hide("Right");
			yield return HideMessageWindow();
			// Passes false before each enemy turn and true before each later player turn.
			yield return StartCoroutine(QuestBattleMain.ShowStartTurnAnimation(false));
			// First enemy turn: both hits pause for the block prompt.
			yield return StartCoroutine(EnemyAttack());
			yield return ShowMessageWindow();
			Show("Right", Rin, Rin_kira01);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("270");
			yield return M(rineName, "おぉっ！\n魔王さまが魔力を吸収したぞ！", 15, 0.025f);
			Show("Right", asmo, asmo_angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("194");
			yield return M(asmoName, "その調子です！\n吸収した魔力は次々と\n魔王さまの中に蓄積されます。", 15, 0.025f);
			SoundManager.Instance.PlayStoryVoice("392");
			yield return M(asmoName, "この暴竜を倒すには、\n魔王さまの最大魔力が必要です。\nさらに力を溜めましょう！", 15, 0.025f);
			yield return Animate("Right", "fadeout", 0.6f);
			Hide("Right");
			yield return HideMessageWindow();
			// Second round repeats the player-attack then enemy-attack pattern after the
			// explanation dialogue.
			yield return StartCoroutine(QuestBattleMain.ShowStartTurnAnimation(true));
			DefaultSceneStateAction.EnableMainButtons();
			yield return StartCoroutine(UserAttack());
			yield return StartCoroutine(QuestBattleMain.ShowStartTurnAnimation(false));
			yield return StartCoroutine(EnemyAttack());
			yield return ShowMessageWindow();
			Show("Right", asmo, asmo_angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("624");
			yield return M(asmoName, "こ、この感覚は……。\n魔王さまが蓄積した魔力と、\n私たちの魔力が共鳴している……？", 15, 0.025f);
			Show("Right", Rin, Rin_angry02);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("635");
			yield return M(rineName, "アスモもか、私も感じるぞ。", 15, 0.025f);
			Show("Right", Rin, Rin_angry01);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("32");
			yield return M(rineName, "もうすぐ魔力が全開になりそうなのだ。", 15, 0.025f);
			yield return Animate("Right", "fadeout", 0.6f);
			Hide("Right");
			yield return HideMessageWindow();
			// Third round. After it, the dialogue leads into the gauge-button step.
			yield return StartCoroutine(QuestBattleMain.ShowStartTurnAnimation(true));
			DefaultSceneStateAction.EnableMainButtons();
			yield return StartCoroutine(UserAttack());
			yield return StartCoroutine(QuestBattleMain.ShowStartTurnAnimation(false));
			yield return StartCoroutine(EnemyAttack());
			yield return ShowMessageWindow();
			Show("Right", Rin, Rin_angry01);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("51");
			yield return M(rineName, "おぉ！\u3000魔王さまの魔力が全開に！\nこの力があれば、スゴイ技が\n発動できそうなのだ！！", 15, 0.025f);
			Show("Right", Rin, Rin_tere03);
			SoundManager.Instance.PlayStoryVoice("157");
			yield return M(rineName, "せ、せっかくの連携技なのだから、\n技に名前をつけたいのだ！", 15, 0.025f);
			Show("Right", asmo, asmo_angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("376");
			yield return M(asmoName, "……私たちのマギアブレイク。", 15, 0.025f);
			Show("Right", Rin, Rin_angry01);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("102");
			yield return M(rineName, "マギアブレイクか！\n良い名前だぞ、アスモ！\nよし、魔王さま、発動させてなのだ！", 15, 0.025f);
			yield return Animate("Right", "fadeout", 0.6f);
			Hide("Right");
			yield return HideMessageWindow();
			yield return new WaitForSeconds(0.5f);
			// The gauge-max cutin plays only when BackEffectActive is on. The gauge button is
			// enabled either way.
			if (Models.EnviromentOption.GetInstance().BackEffectActive)
			{
				yield return StartCoroutine(QuestBattleMain.ShowGaugeMaxCutin());
			}
			// Finds the gauge by the child name "MagiaBreakGauge" under go_ButtonArea.
			TutorialBattle.ViewModel.MagiaBreakGauge gauge = QuestBattleMain.go_ButtonArea.transform.FindChild("MagiaBreakGauge").gameObject.GetComponent<TutorialBattle.ViewModel.MagiaBreakGauge>();
			yield return StartCoroutine(gauge.enableButton());
			// Message window, tap shield and overlay are hidden so the arrowed button can receive
			// taps.
			MessageWindow.SetActive(false);
			StoryController.NoTapShield.SetActive(false);
			StoryController.Overlay.SetActive(false);
			// Replaces the six-entry list that EnemyAttack left behind, giving 2.0 for every entry
			// before the gauge attack.
			NextDamageList = new List<double> { 2.0, 2.0, 2.0, 2.0, 2.0, 2.0 };
			NewQuestBattle.LeaderSkillGame.GameMain leaderSkillGame = QuestBattleMain.go_LeaderSkillGame.GetComponent<NewQuestBattle.LeaderSkillGame.GameMain>();
			// Tapping this arrow calls tapMagiabreak, which starts leader skill 0 and deactivates
			// the arrow, ending the wait loop below.
			arrow = ShowArrow(new Vector3(80f, 44f, 0f), new Vector3(0f, 0f, 230f), 1f, new Vector3(0f, 1.04f, -10f), new Vector3(1.01f, 1.01f, 0f), "tapMagiabreak");
			ShowInfoText("ミニマギをタップして\nマギアブレイクを発動！!", -40f, 40f);
			while (arrow != null && arrow.activeSelf)
			{
				yield return null;
			}
			// Fixed 2.5 s pause, then the script polls each frame until the cached enemy reports
			// IsDead.
			yield return new WaitForSeconds(2.5f);
			while (!enemy_a.IsDead)
			{
				yield return null;
			}
			// Releases the hold on state changes so the battle can continue past the tutorial.
			DefaultSceneStateAction.ForceStopChangeState = false;
			yield return null;
		}

		/// <summary>
		/// Hands one turn to the player. It sets the damage list, hides the shield and window, and
		/// waits until AllOwnEndAction reports that every own unit has acted. It then runs the
		/// drop-item state change with the hold lifted, and finally restores the hold and the
		/// dialogue UI for the next lines.
		/// </summary>
		private IEnumerator UserAttack()
		{
			DefaultSceneStateAction.SetEndActions(false);
			// Six entries: about 0.02 first, then 1.0 for the remaining five.
			base.NextDamageList = new List<double> { 0.019999999552965164, 1.0, 1.0, 1.0, 1.0, 1.0 };
			StoryController.NoTapShield.SetActive(false);
			MessageWindow.SetActive(false);
			while (!QuestBattleMain.battle.AllOwnEndAction())
			{
				yield return null;
			}
			// The hold is lowered only for this one state change and set again immediately after.
			// Otherwise ChangeGatheringDropItemState would run while changes are forced to stop.
			DefaultSceneStateAction.ForceStopChangeState = false;
			yield return ChangeGatheringDropItemState(true, null);
			DefaultSceneStateAction.ForceStopChangeState = true;
			// Window and shield come back before returning, because StartAnimation shows dialogue
			// next.
			MessageWindow.SetActive(true);
			StoryController.NoTapShield.SetActive(true);
		}

		/// <summary>
		/// Scripts two enemy hits. The first targets rineUnitStatus with 0.3 damage entries and a
		/// gauge update of 7. The second targets asmoUnitStatus with 0.1 entries and 27. Each hit
		/// sets the target, swaps the button overlays and marks NextBlocked. It also sets
		/// IsBlockingBeforeStop and starts BlockingBeforeAction, whose callback freezes own units
		/// and places an arrow handled by clickArrow. After both hits the handlers and flags are
		/// reset.
		/// </summary>
		private IEnumerator EnemyAttack()
		{
			SetEnemyAttackedUnitHandler();
			DefaultSceneStateAction.IsEnemyAttack = true;
			GameObject arrow = null;
			base.NextDamageList = new List<double> { 0.30000001192092896, 0.30000001192092896, 0.30000001192092896, 0.30000001192092896, 0.30000001192092896, 0.30000001192092896 };
			TutorialBattle.ViewModel.UnitObject enemyUnit = QuestBattleMain.GetUnitObject(enemy_a);
			SetNextTarget(rineUnitStatus);
			rineButton.transform.FindChild("OverLay").gameObject.SetActive(false);
			rineButton.transform.FindChild("BlockOverlay").gameObject.SetActive(true);
			DefaultSceneStateAction.NextBlocked = true;
			DefaultSceneStateAction.UpdateGaugeValue = 7;
			DefaultSceneStateAction.IsEnemyAttack = true;
			enemyUnit.IsBlockingBeforeStop = true;
			// The callback freezes own units and places the block arrow. Tapping it runs
			// clickArrow, which clears IsBlockingBeforeStop so the attack can proceed.
			StartCoroutine(enemyUnit.moveManager.BlockingBeforeAction(delegate
			{
				StopOwnUnits();
				arrow = ShowArrow(new Vector3(-79.14f, -10.2f, 0f), new Vector3(0f, 0f, 180f), 1f, new Vector3(0f, 0.84f, -10f), new Vector3(2.94f, 1.22f, 0f), "clickArrow");
			}));
			ShowInfoText("悪魔が白く光ったら、タップして敵の攻撃をブロック!", 40f, 0f);
			// Waits for the enemy's attack on the chosen target to finish before setting up the
			// second hit.
			yield return EnemyAttackToUnit(enemy_a);
			// Short 0.3 s gap between the two scripted hits.
			yield return new WaitForSeconds(0.3f);
			base.NextDamageList = new List<double> { 0.10000000149011612, 0.10000000149011612, 0.10000000149011612, 0.10000000149011612, 0.10000000149011612, 0.10000000149011612 };
			SetNextTarget(asmoUnitStatus);
			asmoButton.transform.FindChild("OverLay").gameObject.SetActive(false);
			asmoButton.transform.FindChild("BlockOverlay").gameObject.SetActive(true);
			DefaultSceneStateAction.NextBlocked = true;
			DefaultSceneStateAction.UpdateGaugeValue = 27;
			enemyUnit.IsBlockingBeforeStop = true;
			StartCoroutine(enemyUnit.moveManager.BlockingBeforeAction(delegate
			{
				StopOwnUnits();
				arrow = ShowArrow(new Vector3(78f, -152f, 0f), new Vector3(0f, 0f, 180f), 1f, new Vector3(0f, 0.84f, -10f), new Vector3(2.94f, 1.22f, 0f), "clickArrow");
			}));
			ShowInfoText("ブロッキングにはSUCCESSとPERFECTがあるぞ！", -40f, -140f);
			yield return EnemyAttackToUnit(enemy_a);
			// Clears the attacked-unit handler and the blocking flags, so later turns are not
			// treated as scripted blocks.
			RemoveEnemyAttackedUnitHandler();
			DefaultSceneStateAction.IsEnemyAttack = false;
			DefaultSceneStateAction.NextBlocked = false;
			DefaultSceneStateAction.UpdateGaugeValue = 0;
			// After both blocks, the combo display is shrunk to half size and moved to a fixed
			// position.
			QuestBattleMain.go_BlockingCombo.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			QuestBattleMain.go_BlockingCombo.transform.localPosition = new Vector3(105f, 30f, -500f);
		}

		/// <summary>
		/// Freezes every own unit's sprite animation by turning off looping, marking it waiting,
		/// disabling it and resetting it. SetUnitWaitMotion undoes this.
		/// </summary>
		public void StopOwnUnits()
		{
			for (int i = 0; i < QuestBattleMain.battle.OwnUnitStatuses.Count; i++)
			{
				TutorialBattle.ViewModel.UnitObject unitObject = QuestBattleMain.GetUnitObject(QuestBattleMain.battle.OwnUnitStatuses[i]);
				UISpriteAnimation component = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				component.loop = false;
				component.isAnimationWait = true;
				component.enabled = false;
				component.Reset();
			}
		}

		/// <summary>
		/// Re-enables every own unit's sprite animation and sets its wait motion, reversing
		/// StopOwnUnits.
		/// </summary>
		public void SetUnitWaitMotion()
		{
			for (int i = 0; i < QuestBattleMain.battle.OwnUnitStatuses.Count; i++)
			{
				TutorialBattle.ViewModel.UnitObject unitObject = QuestBattleMain.GetUnitObject(QuestBattleMain.battle.OwnUnitStatuses[i]);
				UISpriteAnimation component = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				component.enabled = true;
				unitObject.moveManager.SetWaitMotion();
			}
		}

		/// <summary>
		/// Arrow callback named in both EnemyAttack arrows. It clears the hint and releases the
		/// enemy's pre-block stop. It then restores both buttons' overlays, whichever one was
		/// targeted, restarts own-unit animation and hides the arrow.
		/// </summary>
		private void clickArrow(GameObject clickedArrow)
		{
			Logger.Log("clickArrow!!!!!!!!!!!!!");
			OffInfoText();
			TutorialBattle.ViewModel.UnitObject unitObject = QuestBattleMain.GetUnitObject(enemy_a);
			unitObject.IsBlockingBeforeStop = false;
			rineButton.transform.FindChild("BlockOverlay").gameObject.SetActive(false);
			asmoButton.transform.FindChild("BlockOverlay").gameObject.SetActive(false);
			rineButton.transform.FindChild("OverLay").gameObject.SetActive(true);
			asmoButton.transform.FindChild("OverLay").gameObject.SetActive(true);
			SetUnitWaitMotion();
			clickedArrow.SetActive(false);
		}

		/// <summary>
		/// Arrow callback for the gauge step. It starts leader skill 0 and hides the arrow, which
		/// ends the wait loop in StartAnimation.
		/// </summary>
		private void tapMagiabreak(GameObject clickedArrow)
		{
			QuestBattleMain.StartLeaderSkill(0);
			OffInfoText();
			clickedArrow.SetActive(false);
		}
	}
}
