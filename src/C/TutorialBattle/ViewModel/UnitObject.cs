/*
 * Shows one battle unit on screen and keeps that view in step with its UnitStatus. Events from the
 * status become sprite animations, floating damage, heal and miss text, effect prefabs and sounds.
 * Init must run first: it stores the battle and resource-manager singletons and the status, places
 * the unit, starts its wait animation and hooks the status handlers, which OnDestroy removes.
 * Movement and larger animations go to a UnitMoveManager created on first use from this object and
 * MoveSetting. Most visual work runs as coroutines on this component, and OnUpdate rotates the
 * status icon on a timer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Models;
using C.NewQuestBattle.Model;
using C.TutorialBattle.Util;

namespace C.TutorialBattle.ViewModel
{
	/// <summary>
	/// v2 クエストバトルのキャラWidget
	/// </summary>
	public class UnitObject : drataLorBehaviour
	{
		// ユニットのクリック
		public event ClickUnitHandler clickHandler;

		public QuestBattle battle;
		/// <summary>
		/// Supplies the materials, prefabs and audio for every effect method below, so those
		/// methods depend on Init having assigned it.
		/// </summary>
		public QuestBattleResourceManager resourceManager;
		/// <summary>
		/// The unit's battle status. Its events drive this view, and its ucard.Card supplies the
		/// sprite bundle, move settings, type key and voice. It stays null until Init, which is why
		/// OnUpdate and OnDestroy check it.
		/// </summary>
		public UnitStatus Structure;

		/// <summary>
		/// Reassigned by ShowDotAnimation to the UnitImage/dot child, which plays the frame
		/// animation.
		/// </summary>
		public GameObject go_UnitImage;
		/// <summary>
		/// Looked up on first use by showTargetEnemyIcon.
		/// </summary>
		public GameObject go_TargetIcon;
		public GameObject go_DropsParent;
		/// <summary>
		/// Created on demand by showBlockShild and destroyed 1.5 s later. Unity's overloaded null
		/// check then treats it as null, so the next block creates a fresh shield.
		/// </summary>
		public GameObject go_BlockShild;
		/// <summary>
		/// The MpMaxUnitEffect child, found on first use by showMpChargeEffect. It is shown while a
		/// skill is usable and hidden otherwise and on death.
		/// </summary>
		public GameObject go_MpMaxEffect;
		/// <summary>
		/// Holds the critical text while it is on screen. While this is non-null, showCriticalText
		/// creates no second one for this unit.
		/// </summary>
		public GameObject go_Critical;

		/// <summary>
		/// Prefab paths for the hit text; showSparkText picks one uniformly at random.
		/// </summary>
		private List<string> sparkPrefabNames = new List<string>()
		{
			"QuestTxtEffect/TextF03_doka",
			"QuestTxtEffect/TextF04_baki",
			"QuestTxtEffect/TextF17_bishi"
		};
		/// <summary>
		/// Counts the spark texts currently alive. It goes up when one is created and down after
		/// that one is destroyed 1.5 s later; no new spark is created while the count is above 3.
		/// </summary>
		public int ShowSparkTextCount = 0;

		/// <summary>
		/// Set true when the appear or regenerate animation reports completion.
		/// </summary>
		public bool IsActive = false;

		// 移動中かどうかのフラグ
		public bool IsMoving = false;

		/// <summary>
		/// True from the moment OnUpdateToughness schedules StartDead until EndDead runs, so a
		/// second lethal update does not start another death animation.
		/// </summary>
		public bool IsDeading;

		/// <summary>
		/// When true, playAttackSE skips the per-type sound but still plays the common hit sound.
		/// </summary>
		public bool IsDammyAction; //スキル発動時のパネル削り(エビローのジェル回収)

		/// <summary>
		/// Instantiated on the first skill hit and reused by later calls of
		/// showUpdateTotalToughnessText.
		/// </summary>
		public GameObject go_TotalDamage;
		public TotalDamageText TotalDamageText;

		/// <summary>
		/// Side of the field. False mirrors the unit image, bends the damage-text arc to the left
		/// and puts the status icon on the left. True also forces damage text to red.
		/// </summary>
		public bool IsRightPosition = true;
		protected UserCardSkillStructure ExecUSkill; // 発動予定のUSkill
		/// <summary>
		/// The first two entries of Structure.USkills, copied in Init; each stays null when the
		/// unit has fewer skills. OnUpdateMp tests both with CanUseSkill.
		/// </summary>
		public UserCardSkillStructure uskill1;
		public UserCardSkillStructure uskill2;

		// 攻撃前に盾ステートがかかっていて攻撃が停止された場合のフラグ
		public bool IsBlockingBeforeStop = false;

		public string AttackingState = null;

		/// <summary>
		/// キャラ移動量管理(移動、回転、拡縮)クラス
		/// </summary>
		UnitMoveManager _moveManager;
		/// <summary>
		/// Built on first read from this object and MoveSetting, so Structure must already be set.
		/// Inside Init, that first read happens in InitPosition.
		/// </summary>
		public UnitMoveManager moveManager
		{
			get
			{
				if (this._moveManager == null)
				{
					this._moveManager = new UnitMoveManager(this, this.MoveSetting);
				}
				return this._moveManager;
			}
			set { this._moveManager = value; }
		}

		CardMoveSettingStructure _MoveSetting;

		/// <summary>
		/// 立ち位置情報
		/// </summary>
		public CardMoveSettingStructure MoveSetting
		{
			// Falls back to the card's own move setting on first read and caches it; reading it
			// before Init sets Structure throws a null reference.
			get
			{
				if (this._MoveSetting == null)
				{
					this._MoveSetting = this.Structure.ucard.Card.MoveSetting;
				}
				return this._MoveSetting;
			}
			set { this._MoveSetting = value; }
		}

		public void Init(UnitStatus unitStatus, Transform parent)
		{
			// Structure is assigned before InitPosition because InitPosition reads moveManager and
			// MoveSetting, and both need the card.
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();
			this.Structure = unitStatus;
			InitPosition(parent);
			UpdateView();
			// Each subscription here is undone in OnDestroy; keep the two lists matched when
			// adding handlers.
			Structure.addBattleStateHandler += OnAddBattleState;
			Structure.delBattleStateHandler += OnDelBattleState;
			Structure.updateToughnessHandler += OnUpdateToughness;
			Structure.updateMpHandler += OnUpdateMp;
			Structure.regenerateHandler += Regeneration;
			Structure.missAttackHandler += MissAttack;

			// Count checks avoid indexing past the end; a unit with one skill leaves uskill2 null.
			if (Structure.USkills.Count >= 1)
				this.uskill1 = Structure.USkills[0];
			if (Structure.USkills.Count >= 2)
				this.uskill2 = Structure.USkills[1];
			
			// Only enemy units become clickable. The collider is enabled and its center and the
			// target icon are moved to z -1, then OnClicked is registered as this object's click
			// callback.
			if (! unitStatus.IsPlayerUnit)
			{
				BoxCollider box = this.GetComponent<BoxCollider>();
				Transform TagetIcon = this.transform.FindChild("TargetIcon");
				box.enabled = true;
				box.center = new Vector3(0.0f, 0.0f, -1.0f);
				TagetIcon.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
				this.SetButtonEvent(this.gameObject, "OnClick", this.gameObject, "OnClicked", false);
			}
		}

		public void InitPosition(Transform parent)
		{
			//ScaleとRotationはCardMoveSetting指定が難しいので数値固定
			Vector3 rootScale = this.transform.localScale;
			this.transform.parent = parent;
			this.transform.localScale = rootScale;

			// The starting spot comes from moveManager; this is the first access, which creates
			// it.
			this.transform.localPosition = this.moveManager.InitialPosition;
			Transform UnitImageTransform = this.transform.FindChild("UnitImage");
			// Scales the image uniformly in x and y by UnitMagnification and leaves z at 1.
			UnitImageTransform.localScale = new Vector3(this.MoveSetting.UnitMagnification, this.MoveSetting.UnitMagnification, 1);
			// Left-side units get a turned image and a mirrored center X, and both sides drop 10
			// units. For example, CenterPositionX 12 and CenterPositionY 30 give (-12, 20, 0) on
			// the left and (12, 20, 0) on the right.
			if (IsRightPosition == false)
			{
				UnitImageTransform.localRotation = new Quaternion(0.0f, 180.0f, 0.0f, 0.0f);
				UnitImageTransform.localPosition = new Vector3(-this.MoveSetting.CenterPositionX, this.MoveSetting.CenterPositionY - 10f, 0);
			}
			else
			{
				UnitImageTransform.localPosition = new Vector3(this.MoveSetting.CenterPositionX, this.MoveSetting.CenterPositionY - 10f, 0);
			}
		}

		public void UpdateView()
		{
			ShowDotAnimation();
		}

		public virtual void ShowDotAnimation()
		{
			// Plays the card's "wait" frames at AttackWaitFrame from the dot-image bundle, then
			// puts moveManager into its wait motion.
			AssetBundleInfoStructure DotImageAssetBundle = Structure.ucard.Card.DotImagesAssetBundleInfo;
			this.go_UnitImage = this.transform.FindChild("UnitImage/dot").gameObject;
			this.SetUISpriteAnimation(go_UnitImage,
			                          resourceManager.GetMaterial(DotImageAssetBundle.Id),
			                          DotImageAssetBundle,
			                          this.MoveSetting.AttackWaitFrame,
			                          "wait");
			moveManager.SetWaitMotion();
		}


		public void OnClicked()
		{
			// Passes the status to subscribers and does nothing when there are none.
			if (this.clickHandler != null)
				this.clickHandler(Structure);
		}

		// カードの登場アニメーション
		public void Appear()
		{
			// IsMoving stays true until the appear animation calls back; the callback then marks
			// the unit active.
			this.IsMoving = true;
			StartCoroutine(
			               this.moveManager.AppearAnimation(
				() => 
				{
					this.IsActive = true;
					this.IsMoving = false;
				}
			));
		}

		//カードの再生成
		public void Regenerate()
		{
			IsMoving = true;
			// Updates the MP glow before the regenerate animation starts so it matches the
			// restored status.
			UpdateBackEffectActive();
			StartCoroutine(
			               this.moveManager.RegenerateAnimation(
				() => 
				{
					this.IsActive = true;
					IsMoving = false;
				}
			));
		}

		public void NextBattle()
		{
			StartCoroutine(moveManager.NextBattleAnimation());
		}

		// 固有スキル発動
		public void StartSpecialAction()
		{
			// Builds an overlay for the special action: the first wait frame, light cyan, on
			// UnitEffectImage. It copies the unit image's position and rotation and the dot's
			// scale, and uses z -20 to draw in front. The dot animation is set not to loop first.
			GameObject unitImage = this.transform.FindChild("UnitImage").gameObject;
			GameObject dot = unitImage.transform.FindChild("dot").gameObject;
			UISpriteAnimation dotSpriteAnimation = dot.GetComponent<UISpriteAnimation>();
			dotSpriteAnimation.loop = false;
			
			Vector3 orgPos = unitImage.transform.localPosition;
			Vector3 orgScale = dot.transform.localScale;
			Quaternion orgRot = unitImage.transform.localRotation;
			
			GameObject unitEffectImage = this.transform.FindChild("UnitEffectImage").gameObject;
			GameObject dotEffect = unitEffectImage.transform.FindChild("dotEffect").gameObject;
			AssetBundleInfoStructure DotImageAssetBundle = Structure.ucard.Card.DotImagesAssetBundleInfo;
			this.SetUISprite(dotEffect,
			                 resourceManager.GetMaterial(DotImageAssetBundle.Id),
			                 DotImageAssetBundle,
			                 "wait00");
			
			unitEffectImage.transform.localScale = new Vector3(this.MoveSetting.UnitMagnification, this.MoveSetting.UnitMagnification, 1);
			unitEffectImage.transform.localRotation = orgRot;
			unitEffectImage.transform.localPosition = new Vector3(orgPos.x, orgPos.y, -20);
			dotEffect.transform.localScale = orgScale;
			dotEffect.GetComponent<UISprite>().color = new Color(0.79f, 0.98f, 1.00f, 1);
			StartCoroutine(moveManager.StartSpecialActionAnimation(unitEffectImage, dotEffect));
		}


		// エフェクトアニメーション
		public void EffectAnimation(List<UnitObject> targets, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
		{
			StartCoroutine(moveManager.EffectAnimation(targets, uskill, leaderSkill));
		}

		// 攻撃アニメーション
		public void AttackAnimation(List<UnitObject> enemies, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
		{
			StartCoroutine(this.moveManager.AttackAnimation(enemies, uskill, leaderSkill));
		}

		public void playAttackSE()
		{
			// The per-type sound is chosen by TypeKey "1" to "6". Any other key leaves
			// AttackEffectId empty. The common hit sound after this block plays even for dummy
			// actions.
			if (!IsDammyAction)
			{
				//キャラタイプ別のSEを再生
				string TypeKey = Structure.ucard.Card.TypeKey;
				string AttackEffectId = String.Empty;
				if (TypeKey == "1")
					AttackEffectId = "SE019";
				if (TypeKey == "2")
					AttackEffectId = "SE020";
				if (TypeKey == "3")
					AttackEffectId = "SE021";
				if (TypeKey == "4")
					AttackEffectId = "SE022";
				if (TypeKey == "5")
					AttackEffectId = "SE023";
				if (TypeKey == "6")
					AttackEffectId = "SE024";
				
				SoundManager.Instance.PlaySE(AttackEffectId);
			}

			SoundManager.Instance.PlaySE("SE018");
		}

		public void playAttackVoice()
		{
			// Cards without voice info play no attack voice.
			if (Structure.ucard.Card.Voice4AbInfo == null)
				return;
			AudioClip audio = this.resourceManager.GetAudio(Structure.ucard.Card.Voice4AbInfo.Id);
			SoundManager.Instance.PlayVoice(audio);
		}

		// 攻撃時のTxtエフェクト
		public IEnumerator showSparkText()
		{
			// The hit sound plays three times before any check, so it is heard even when battle
			// effects are off or the spark limit is reached.
			for (int i = 0; i < 3; i++)
			{
				//見栄えは悪くなったが全段攻撃に音をつける
				SoundManager.Instance.PlaySE("SE018");
			}

			if (EnviromentOption.GetInstance().BattleEffectActive == false)
				yield break;
			if (ShowSparkTextCount > 3)
				yield break;
			ShowSparkTextCount++;

			// The int overload of Random.Range excludes the upper bound, giving an index from 0 to
			// Count-1.
			int rnd = UnityEngine.Random.Range(0, sparkPrefabNames.Count);
			GameObject spark = this.GetInstantiate(resourceManager.GetPrefab(this.sparkPrefabNames[rnd]));
			spark.name = "SparkText";
			float height = this.MoveSetting.UnitHeight;
			// The text lands near the unit's top with random jitter: x from -40 to 40, and y from
			// 0 to 10 above half the height. For UnitHeight 100 and jitter 5, local y is 55. z
			// -300 keeps it in front.
			float x = UnityEngine.Random.Range(-40f, 40f);
			float y = UnityEngine.Random.Range(0f, 10f);

			spark.transform.parent = this.transform;
			spark.transform.localScale = new Vector3(4, 4, 1);
			spark.transform.localPosition = new Vector3(
				x, height / 2 + y,
			                                            -300
			);
			// The spark lives 1.5 s; the count is lowered only after it is destroyed.
			yield return new WaitForSeconds(1.5f);

			Destroy(spark);
			ShowSparkTextCount--;
			yield return null;
		}

		// クリティカルのTxtエフェクト
		public IEnumerator showCriticalText()
		{
			for (int i = 0; i < 3; i++)
			{
				//見栄えは悪くなったが全段攻撃に音をつける
				SoundManager.Instance.PlaySE("SE018");
			}

			if (EnviromentOption.GetInstance().BattleEffectActive == false)
				yield break;

			// At most one critical text per unit while the previous one exists.
			if (go_Critical != null)
				yield break;

			go_Critical = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/Critical"));
			float height = this.MoveSetting.UnitHeight;
			go_Critical.transform.parent = this.transform;
			go_Critical.transform.localScale = new Vector3(0.5f, 0.5f, 1);
			go_Critical.transform.localPosition = new Vector3(
				0, height / 2 + 20,
				- 460
			);
			yield return new WaitForSeconds(1.5f);
			Destroy(go_Critical);
			yield return null;
		}

		/// <summary>
		/// 耐久値が減ったときに、ダメージを表示します
		/// </summary>
		/// <param name="update">Update.</param>
		/// <param name="actionLog">Action Log.</param>
		public void OnUpdateToughness(UnitStatus unitStatus, Int32 update, Int32 realUpdate, ActionLog actionLog)
		{
			// Updates on an inactive unit are ignored entirely, including the death check below.
			if (this.gameObject.activeSelf)
			{
				// A change of zero or less with a log takes the damage paths. A positive change,
				// or one without a log, shows green heal text. For example, -120 from an "attack"
				// log plays the hit animation and shows "-120", plus total text when it came from
				// a skill. A change of 0 shows "0" without the hit animation.
				if ((update <= 0) && (actionLog != null))
				{
					// 攻撃
					if (actionLog.LogType == "attack")
					{
						if (update < 0)
						{
							// 攻撃で減った
							StartCoroutine(this.moveManager.AttackedAnimation());
						}

						// 攻撃のノーマルダメージ表示
						StartCoroutine(this.showUpdateToughnessText(update, actionLog));

						// スキル使用でだけ表示する
						if (actionLog.IsSkill || actionLog.IsLeaderSkill)
						{
							StartCoroutine(this.showUpdateTotalToughnessText(update, actionLog));
						}
					}
					else if (actionLog.LogType == "poison")
					{
						SoundManager.Instance.PlaySE("SE018");
						if (update < 0)
						{
							// 攻撃で減った
							StartCoroutine(this.moveManager.AttackedAnimation());
						}

						// 攻撃のノーマルダメージ表示
						StartCoroutine(this.showUpdateToughnessText(update, actionLog));
					}
					else
					{
						// Log types other than attack and poison are shown with the heal-style
						// text even when the value is not positive.
						StartCoroutine(this.createHealText(update, null));
					}
				}
				else
				{
					// 回復
					StartCoroutine(this.createHealText(update, null));
				}


				// Death is scheduled once; IsDeading blocks repeats until EndDead clears it.
				if (this.Structure.IsWillDead && !this.IsDeading)
				{
					this.IsDeading = true;
					StartCoroutine(this.StartDead());
				}
			}
		}

		// 攻撃時のトータルダメージ表示
		private IEnumerator showUpdateTotalToughnessText(int update, ActionLog actionLog)
		{

			// The total-damage widget is created once, attached to this unit through Init and
			// reused; Appear receives the change value and a delay of 0.
			if (go_TotalDamage == null)
			{
				go_TotalDamage = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/TutorialTotalDamageText"));
				go_TotalDamage.SetActive(true);
				TotalDamageText = go_TotalDamage.GetComponent<TotalDamageText>();
				TotalDamageText.Init(this.transform);
			}

			if (TotalDamageText != null)
			{
				TotalDamageText.Appear(update, 0f);
			}

			yield return null;
		}

		// 攻撃時のダメージ表示
		private IEnumerator showUpdateToughnessText(int update, ActionLog actionLog)
		{
			// Critical and sparked hits get the larger critical text; every other hit uses normal
			// text, which colors itself by type affinity.
			if (actionLog.IsCritical || actionLog.IsSparked)
			{
				StartCoroutine(this.createCriticalDamageText(update, actionLog));
			}
			else
			{
				if (actionLog.IsStrongType == false && actionLog.IsWeakType == false)
				{
					// 通常攻撃
					StartCoroutine(this.createNormalDamageText(update, actionLog));
				}
				else
				{
					StartCoroutine(this.createNormalDamageText(update, actionLog));
				}
			}
			yield break;
		}

		// クリティカルのダメージ表示
		public IEnumerator createCriticalDamageText(int update, ActionLog actionLog)
		{
			GameObject damageText = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/CriticalDamageText"));
			// Attaching to the unit's parent keeps the text apart from the unit's own movement and
			// mirroring. It starts at the unit's position at z -500, and its scale of 50 exceeds
			// normal text's 40.
			damageText.transform.parent = this.transform.parent;
			damageText.transform.FindChild("Label").GetComponent<UILabel>().text = update.ToString();
			damageText.transform.localScale = new Vector3(50, 50, 1);
			damageText.transform.localPosition = new Vector3(
				this.transform.localPosition.x,
				this.transform.localPosition.y,
				- 500
			);
			damageText.SetActive(true);
			StartCoroutine(this.DamageTextAnimation(damageText, true));
			yield return null;
		}

		// 通常攻撃のダメージ表示
		public IEnumerator createNormalDamageText(int update, ActionLog actionLog)
		{

			GameObject damageText = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/DamageText"));
			damageText.GetComponent<UILabel>().text = update.ToString();
			damageText.transform.parent = this.transform.parent;

			damageText.transform.localScale = new Vector3(40, 40, 1);
			damageText.transform.localPosition = new Vector3(
				this.transform.localPosition.x,
				this.transform.localPosition.y,
				- 500
			);
			damageText.SetActive(true);

			// 属性相性で色を変える
			if (actionLog.IsWeakType == true)
				damageText.GetComponent<UILabel>().color = new Color(1.0f, 0.89f, 0);
			if (actionLog.IsStrongType == true)
				damageText.GetComponent<UILabel>().color = new Color(0.17f, 0.32f, 0.53f, 1f);

			if (this.IsRightPosition == true)
				damageText.GetComponent<UILabel>().color = new Color(1, 0, 0);

			StartCoroutine(this.DamageTextAnimation(damageText, false));

			yield return null;
		}

		// HP回復のダメージ表示
		public IEnumerator createHealText(int update, ActionLog actionLog)
		{
			// Heal text shows the raw value with green color, a small random offset (x ±10, y 0 to
			// 10) and its own sound.
			GameObject damageText = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/DamageText"));

			damageText.transform.parent = this.transform.parent;
			damageText.GetComponent<UILabel>().text = update.ToString();

			damageText.transform.localScale = new Vector3(40, 40, 1);
			float x = UnityEngine.Random.Range(-10f, 10f);
			float y = UnityEngine.Random.Range(0f, 10f);

			damageText.transform.localPosition = new Vector3(
				this.transform.localPosition.x + x,
				this.transform.localPosition.y + y,
				- 500
			);
			TweenAlpha[] tweens = damageText.GetComponents<TweenAlpha>();
			damageText.SetActive(true);

			SoundManager.Instance.PlaySE("SE026");
			damageText.GetComponent<UILabel>().color = new Color(0, 0.8f, 0);
			// Uses the second TweenAlpha on the prefab, so the prefab must carry at least two.
			tweens[1].enabled = true;

			// Scale falls from 40 to 1 over one second, shrinking the text as it fades.
			iTween.ScaleTo(damageText,
			               iTween.Hash(
				"x", 1,
				"y", 1,
				"islocal", true,
				"time", 1f,
				"easetype", iTween.EaseType.easeOutQuad
			));
			yield return null;
		}

		// ダメージ表示のアニメーション制御
		public IEnumerator DamageTextAnimation(GameObject damageText, bool isCritical)
		{
            Vector3 basePosition = damageText.transform.localPosition;
			// Builds a 10-point arc. x moves 3 per point, right for right-side units and left
			// otherwise. The y offsets run 0, 15, 30, 45, 60, 75, 60, 45, 30, 15, and x ends 27
			// from the start.
			Vector3[] movepath = new Vector3[10];
			float x = 0;
			float y = 0;
			if (IsRightPosition == true)
			{
				for (int i = 0; i < 10; i++)
				{
					movepath[i].Set(basePosition.x + x, basePosition.y + y, basePosition.z);
					x += 3;
					if (i < 5)
					{
						y += 15;
					}
					else
					{
						y -= 15;
					}
				}
			}
			else
			{
				for (int i = 0; i < 10; i++)
				{
					movepath[i].Set(basePosition.x + x, basePosition.y + y, basePosition.z);
					x -= 3;
					if (i < 5)
					{
						y += 15;
					}
					else
					{
						y -= 15;
					}
				}
			}

			// Normal text fades through the first TweenAlpha; critical text stays opaque.
			if (isCritical == false)
			{
				TweenAlpha[] tweens = damageText.GetComponents<TweenAlpha>();
				tweens[0].enabled = true;
			}
			
			// The path starts at the text's current position, so there is no separate move to its
			// start. Over 1.6 s the text follows the arc while its scale falls to 10.
			iTween.MoveTo(damageText, 
			              iTween.Hash(
				"path", movepath,
				"movetopath", false,
				"islocal", true,
				"time", 1.6f,
				"easetype", iTween.EaseType.easeOutExpo
			));
			
			iTween.ScaleTo(damageText,
			               iTween.Hash(
				"x", 10,
				"y", 10,
				"islocal", true,
				"time", 1.6f,
				"easetype", iTween.EaseType.easeOutExpo
			));
			yield return null;
		}

		public IEnumerator createMissText()
		{
			// The miss text is created hidden and appears after 1 s. It then fades and rises 30
			// units above the unit over 2.6 s at constant speed.
			GameObject missText = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/MissText"));
			missText.SetActive(false);
			missText.transform.parent = this.transform.parent;

			missText.transform.localScale = new Vector3(20, 20, 1);

			missText.transform.localPosition = new Vector3(
				this.transform.localPosition.x,
				this.transform.localPosition.y,
				- 500
			);
			TweenAlpha tween = missText.GetComponent<TweenAlpha>();

			yield return new WaitForSeconds(1.0f);
			missText.SetActive(true);

			tween.enabled = true;

			iTween.MoveTo(missText, 
			              iTween.Hash(
				"y", this.transform.localPosition.y + 30,
				"islocal", true,
				"time", 2.6f,
				"easetype", iTween.EaseType.linear
			));
			yield return null;
		}

		// mpチャージエフェクト表示制御
		public void UpdateBackEffectActive()
		{
			// Reruns the MP check with placeholder arguments; OnUpdateMp reads only the unit's own
			// skills.
			OnUpdateMp(null, 0, 0);
		}

		// mpチャージエフェクト表示制御
		public void OnUpdateMp(UnitStatus unitStatus, Int32 updated, Int32 realUpdate)
		{
			// Shows the glow if either stored skill is usable; showMpChargeEffect itself returns
			// early when the glow is already on. Otherwise an active glow is turned off.
			if (Structure.CanUseSkill(uskill1) || Structure.CanUseSkill(uskill2))
			{
				StartCoroutine(showMpChargeEffect());
			}
			else
			{
				if ((go_MpMaxEffect != null) && go_MpMaxEffect.activeSelf)
				{
					go_MpMaxEffect.SetActive(false);
				}
			}
		}

		// キャラステータスアイテム更新
		public void OnAddBattleState(UnitStatus unitStatus, BattleStateBase battleState)
		{
			UpdateStatusIconView();
		}

		// キャラステータスアイテム更新
		public void OnDelBattleState(UnitStatus unitStatus, BattleStateBase battleState)
		{
			UpdateStatusIconView();
		}

		public void OnChangeTargetEnemy(UnitStatus unitStatus, Boolean showTargetSelect)
		{
			// Units are matched by deckPosition. Each receiving unit hides its icon unless it is
			// the selected one.
			if (unitStatus != null && unitStatus.deckPosition == Structure.deckPosition)
			{
				this.showTargetEnemyIcon(showTargetSelect);
			}
			else
			{
				this.showTargetEnemyIcon(false);
			}
		}

		// ターゲットの敵からだけ呼べばオッケー
		public void showTargetEnemyIcon(Boolean flg)
		{
    		if (this.go_TargetIcon == null)
            {
                this.go_TargetIcon = this.transform.FindChild("TargetIcon").gameObject;
            }
            this.go_TargetIcon.SetActive(flg);
		}

		// 近距離攻撃の盾エフェクト
		public IEnumerator showBlockShild()
		{
			// The block sound plays even when battle effects are off.
			SoundManager.Instance.PlaySE("SE029");

			if (EnviromentOption.GetInstance().BattleEffectActive == false)
				yield break;
			
			if (this.go_BlockShild == null)
			{
				this.go_BlockShild = this.GetInstantiate(resourceManager.GetPrefab("QuestAttackEffect/AttackEffect_Blocking"));
			}
			
			this.go_BlockShild.transform.parent = this.transform;
			// The shield sits in front of the unit, offset by its distance: UnitDistance 20 gives
			// x -52.
			this.go_BlockShild.transform.localPosition = new Vector3(-32 - this.MoveSetting.UnitDistance, 24, -1);
			this.go_BlockShild.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
			yield return new WaitForSeconds(1.5f);
			Destroy(this.go_BlockShild);
			yield return null;
		}

		// パーフェクトブロック表示
		public IEnumerator showBlockPerfectText()
		{
			// Placed like the critical text above the unit, but at z -550.
			GameObject go = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BlockPerfectText"));
			float height = this.MoveSetting.UnitHeight;
			
			go.transform.parent = this.transform;
			go.transform.localScale = new Vector3(0.5f, 0.5f, 1);
			go.transform.localPosition = new Vector3(
				0, height / 2 + 20,
				- 550
			);
			yield return null;
		}

		// 完全ブロック表示
		public IEnumerator showBlockSuccessText()
		{
			GameObject go = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BlockSuccessText"));
			float height = this.MoveSetting.UnitHeight;
			
			go.transform.parent = this.transform;
			go.transform.localScale = new Vector3(0.5f, 0.5f, 1);
			go.transform.localPosition = new Vector3(
				0, height / 2 + 20,
				- 550
			);
			yield return null;
		}

		// mpMAX表示
		public IEnumerator showMpChargeEffect()
		{
			// Nothing is shown for a dead unit or a unit without an MpMaxUnitEffect child.
			if (! Structure.IsAlive)
				yield break;

			if (this.go_MpMaxEffect == null)
			{
				Transform MpMaxUnitEffect = this.transform.FindChild("MpMaxUnitEffect");
				if (MpMaxUnitEffect != null)
				{
					this.go_MpMaxEffect = MpMaxUnitEffect.gameObject;
				}
				else
				{
					yield break;
				}
			}
			
			// バックエフェクト表示
			if (EnviromentOption.GetInstance().BackEffectActive == false)
			{
				this.go_MpMaxEffect.SetActive(false);
				yield break;
			}
			
			// An already visible glow is not restarted, so its sound plays only when the glow
			// turns on.
			if (this.go_MpMaxEffect.activeSelf)
				yield break;
			
			// -UnitHeight/2 + 20 puts the glow near the unit's feet; UnitHeight 100 gives y -30.
			float positionY = this.MoveSetting.UnitHeight / 2f * -1 + 20;
			this.go_MpMaxEffect.transform.localPosition = new Vector3(0, positionY, -10);
			
			this.go_MpMaxEffect.SetActive(true);
			yield return new WaitForSeconds(0.6f);
			SoundManager.Instance.PlaySE("SE014");
		}

		// 再生成表示
		public IEnumerator showRegenerateEffect()
		{
			if (EnviromentOption.GetInstance().BattleEffectActive == false)
				yield break;
			
			GameObject go = this.GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/ReGenerateEffect"));
			float positionY = this.MoveSetting.UnitHeight / 2f * -1 + 20;
			
			go.transform.parent = this.gameObject.transform;
			go.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
			// z 50 places the regenerate effect behind the unit; it is destroyed after 2.5 s.
			go.transform.localPosition = new Vector3(0, positionY, 50);
			yield return new WaitForSeconds(2.5f);
			Destroy(go);
			yield return null;
		}

		// スキル発動時の光
		public IEnumerator showUseSkillEffect()
		{
			if (EnviromentOption.GetInstance().BattleEffectActive == false)
				yield break;
			
			SoundManager.Instance.PlaySE("SE017");
			
			GameObject go = this.GetInstantiate(resourceManager.GetPrefab("QuestSkillEffect/SkillEffect_SkillStart"));
			float positionY = this.MoveSetting.UnitHeight / 2f * -1 + 20;
			
			go.transform.parent = this.gameObject.transform;
			go.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
			// Like the regenerate effect, this one sits behind the unit (z 40) at foot height and
			// is destroyed after 2.5 s.
			go.transform.localPosition = new Vector3(0, positionY, 40);
			yield return new WaitForSeconds(2.5f);
			Destroy(go);
			yield return null;
		}

		// 死亡フラグをセットします
		public IEnumerator StartDead()
		{
			// Checks once per frame and holds back the death animation while any unit still
			// targets this one; EndDead runs when the animation finishes.
			while (this.Structure.targettingCount > 0) //targeting中は死ねません
				yield return null;
			
			StartCoroutine(this.moveManager.DeadAnimation(new Action(this.EndDead)));
		}


		// 死亡フラグをセットします
		public void EndDead()
		{
			// The status is marked dead only after the animation; IsDeading is cleared and the MP
			// glow hidden.
			this.Structure.SetAsDead();
			this.IsDeading = false;

			if (this.go_MpMaxEffect != null)
			{
				this.go_MpMaxEffect.SetActive(false);
			}
		}

		// 再生成を通知
		public void Regeneration(UnitStatus unitStatus)
		{
			Regenerate();
		}

		// 攻撃ミスを通知
		public void MissAttack(UnitStatus unitStatus)
		{
			StartCoroutine(this.createMissText());
		}

		// 破壊時に呼ばれます
		public void OnDestroy()
		{
			// Unity calls this when the object is destroyed. Removing the handlers stops status
			// events from reaching a destroyed view; the null check covers objects that never ran
			// Init.
			if (Structure != null)
			{
				Structure.addBattleStateHandler -= OnAddBattleState;
				Structure.delBattleStateHandler -= OnDelBattleState;
				Structure.updateToughnessHandler -= OnUpdateToughness;
				Structure.updateMpHandler -= OnUpdateMp;
				Structure.regenerateHandler -= Regeneration;
				Structure.missAttackHandler -= MissAttack;
			}
		}

		/// <summary>
		/// OnUpdate adds frame time here, and once it exceeds the interval of 2 s the next status
		/// icon is shown. An index of -1 makes the next change start at the first state.
		/// </summary>
		public Single statusIconViewUpdateDelta = 0f;
		public Single statusIconViewUpdateInterval = 2f;
		public Int32 statusIconViewIndex = -1;
		public Boolean startChangeIconView = false;

		public void UpdateStatusIconView()
		{
			// Resetting index and timer makes a changed state list show from its first entry right
			// away.
			this.statusIconViewIndex = -1;
			this.statusIconViewUpdateDelta = 0f;
			if (this.Structure.IsAlive)
			{
				StartCoroutine(this.changeStatusIconView());
			}
			else
			{
				// バステ表示を非表示にして、エフェクトを消す
				GameObject Status = this.transform.FindChild("Status").gameObject;
				Status.SetActive(false);
				GameObject Dot = this.gameObject.transform.FindChild("UnitImage/dot").gameObject;
				UISprite DotSprite = Dot.GetComponent<UISprite>();
				TweenColor DotTweenColor = Dot.GetComponent<TweenColor>();
				if (DotTweenColor != null)
				{
					DotTweenColor.enabled = false;
				}
				DotSprite.color = new Color(1, 1, 1, 1);
			}
		}


		public List<BattleStateBase> GetViewableStates()
		{
			// Keeps only states with an icon name and showEffect set, in their original order; an
			// empty list means nothing to show.
			List<BattleStateBase> stateList = this.Structure.GetAllState();
			List<BattleStateBase> viewableStates = new List<BattleStateBase>();
			if (stateList.Count == 0)
			{
				return viewableStates;
			}
			
			// 表示可能なステートのみに絞る
			for (Int32 i = 0; i < stateList.Count; ++i)
			{
				if (String.IsNullOrEmpty(stateList[i].iconSpriteName))
				{
					continue;
				}
				if (stateList[i].showEffect == false)
				{
					continue;
				}
				
				viewableStates.Add(stateList[i]);
			}
			return viewableStates;
		}

		public IEnumerator changeStatusIconView()
		{
			// A run already in progress makes this call return; every path that finishes clears
			// the flag.
			if (this.startChangeIconView)
			{
				yield break;
			}
			
			this.startChangeIconView = true;
			
			List<BattleStateBase> stateList = this.GetViewableStates();
			
			GameObject Status = this.transform.FindChild("Status").gameObject;
			UISprite StatusSprite = Status.transform.FindChild("Image").gameObject.GetComponent<UISprite>();
			GameObject Dot = this.gameObject.transform.FindChild("UnitImage/dot").gameObject;
			UISprite DotSprite = Dot.GetComponent<UISprite>();
			TweenColor DotTweenColor = Dot.GetComponent<TweenColor>();
			
			if (stateList.Count <= 0)
			{
				// 表示するステートがないのでオフにして終わり
				Status.SetActive(false);
				if (DotTweenColor != null)
				{
					DotTweenColor.enabled = false;
				}
				DotSprite.color = new Color(1, 1, 1, 1);
				this.startChangeIconView = false;
				yield break;
			}
			
			// ビューインデックスを更新
			if (this.statusIconViewIndex + 1 >= stateList.Count)
			{
				this.statusIconViewIndex = 0;
			}
			else
			{
				this.statusIconViewIndex++;
			}
			
			// 表示するステートを更新
			StatusSprite.spriteName = stateList[this.statusIconViewIndex].iconSpriteName;
			// Buff states pulse the sprite between white and the state color through a ping-pong
			// tween, creating one over 0.5 s if none exists. Other states set a fixed tint.
			if (stateList[this.statusIconViewIndex].EfficacyType == BattleStateBase.BattleStateEfficacyType.UpType)
			{
				DotSprite.color = new Color(1, 1, 1);
				if (DotTweenColor != null)
				{
					DotTweenColor.enabled = false;
					DotTweenColor.@from = new Color(1, 1, 1);
					DotTweenColor.to = stateList[this.statusIconViewIndex].unitColor;
					DotTweenColor.Reset();
					DotTweenColor.enabled = true;
				}
				else
				{
					DotTweenColor = TweenColor.Begin(Dot, 0.5f, stateList[this.statusIconViewIndex].unitColor);
					DotTweenColor.@from = new Color(1, 1, 1);
					DotTweenColor.style = UITweener.Style.PingPong;
				}
			}
			else
			{
				if (DotTweenColor != null)
				{
					DotTweenColor.enabled = false;
				}
				DotSprite.color = stateList[this.statusIconViewIndex].unitColor;
			}
			
			// The icon sits at the unit's top, 18 units to the right, or mirrored to -18 for
			// left-side units.
			float x = 18;
			if (this.IsRightPosition == false)
			{
				x = -18;
			}
			
			float y = this.MoveSetting.UnitHeight / 2f;
			Status.transform.localPosition = new Vector3(x, y, -1);
			Status.SetActive(true);
			
			this.startChangeIconView = false;
			
			yield return null;
		}


		/// <summary>
		/// フレーム毎の処理
		/// </summary>
		public override void OnUpdate()
		{
			// Units that have not run Init do nothing per frame.
			if (this.Structure == null)
			{
				return;
			}
			
			// The frame that passes the interval resets the timer without adding its own time and
			// advances the icon; all other frames only accumulate time.
			if (this.statusIconViewUpdateDelta > this.statusIconViewUpdateInterval)
			{
				this.statusIconViewUpdateDelta = 0f;
				StartCoroutine(this.changeStatusIconView());
			}
			else
			{
				this.statusIconViewUpdateDelta += Time.deltaTime;
			}
		}
	}

}
