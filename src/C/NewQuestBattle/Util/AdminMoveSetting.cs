/*
 * Editor tool for tuning one unit's movement and attack timing inside a running battle.
 * SetupQuestBattleData fills the QuestBattle instance from up to six card ids, or from the user's
 * current deck, and can add a debug quest, skill, leader skill and ability. When applyChanges is
 * set, OnUpdate runs UpdateMoveSetting, then ApplyMoveSetting, then SetCopyText. UpdateMoveSetting
 * can load a card's stored setting into the fields and then packs the fields into a new
 * MoveSetting. ApplyMoveSetting hands that MoveSetting to the own unit at deckPosition, and
 * SetCopyText writes the fields as one tab-separated row.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.ViewModel;
using Models;
using UnityEngine;
using Utility;

namespace C.NewQuestBattle.Util
{
	/// <summary>
	/// ユニット動き用の設定を動的に変更する機能を実行するスクリプト
	/// </summary>
	public class AdminMoveSetting: drataLorBehaviour
	{
		/// <summary>
		/// プレイ中のバトル情報
		/// </summary>
		public QuestBattle battle;

		/// <summary>
		/// デバッグを行うかどうか
		/// </summary>
		public bool IsDebug;

		/// <summary>
		/// ダメージ無し設定で行うか
		/// </summary>
		public bool NoDamageMode;

		/// <summary>
		/// デバッグするステージのインデックス番号
		/// </summary>
		public int debugStageIndex;

		/// <summary>
		/// 設定を適用するユニットのデッキ上の位置
		/// </summary>
		public int deckPosition;

		/// <summary>
		/// デバッグする時のデッキに設定するカードID1
		/// </summary>
		public string[] deckCardIds = new string[6];

		/// <summary>
		/// デバッグ検証する時に設定する攻撃スキルID
		/// </summary>
		public string debugSkillId = string.Empty;

		/// <summary>
		/// デバッグ検証する時に設定するリーダースキルID
		/// </summary>
		public string debugLeaderSkillId = string.Empty;

		/// <summary>
		/// デバッグ検証する時に設定するアビリティID
		/// </summary>
		public string debugAbilityId = string.Empty;

		/// <summary>
		/// デバッグ検証する時に設定するクエストID
		/// </summary>
		public string debugQuestId = string.Empty;

		/// <summary>
		/// ユニット配置設定
		/// </summary>
		public CardMoveSettingStructure MoveSetting{ get; set; }

		/// <summary>
		/// ドット間隔
		/// </summary>
		public int DotSize;

		/// <summary>
		/// ユニットの高さ(px)
		/// </summary>
		public float UnitHeight;

		/// <summary>
		/// ユニットの管理版倍率
		/// </summary>
		public float UnitMagnification;

		/// <summary>
		/// ユニットのX座標
		/// </summary>
		public double UnitPositionX;

		/// <summary>
		/// ユニットのY座標
		/// </summary>
		public double UnitPositionY;

		/// <summary>
		/// ユニットのX中心座標を算出する時の補正値
		/// </summary>
		public float CenterPositionX;

		/// <summary>
		/// ユニットのY中心座標を算出する時の補正値
		/// </summary>
		public float CenterPositionY;

		/// <summary>
		/// 攻撃移動タイプ
		/// </summary>
		public string AttackMoveType;

		/// <summary>
		/// 攻撃前待機フレーム数
		/// </summary>
		public int AttackWaitFrame;

		/// <summary>
		/// 攻撃移動フレーム数
		/// </summary>
		public int AttackMoveFrame;

		/// <summary>
		/// 攻撃フレーム数
		/// </summary>
		public int AttackFrame;

		/// <summary>
		/// 攻撃移動時間
		/// </summary>
		public double AttackMoveTime;

		/// <summary>
		/// アタック時(攻撃後)待機時間
		/// </summary>
		public double AttackingBeforeWait;

		/// <summary>
		/// エフェクト表示待機時間
		/// </summary>
		public double EffectWait;

		/// <summary>
		/// エフェクト位置X
		/// </summary>
		public double EffectPositionX;

		/// <summary>
		/// エフェクト位置Y
		/// </summary>
		public double EffectPositionY;

		/// <summary>
		/// エフェクト大きさ補正値
		/// </summary>
		public double EffectSize;

		/// <summary>
		/// 攻撃移動距離
		/// </summary>
		public double AttackDistance;

		/// <summary>
		/// スキル吹き出し表示位置
		/// </summary>
		public float UnitDistance;

		/// <summary>
		/// 攻撃アニメーション繰り返し数
		/// </summary>
		public int AttackAnimationLoopCount;

		/// <summary>
		/// 攻撃回数
		/// </summary>
		public int AttackCount;

		/// <summary>
		/// 0から１回目までの待機時間
		/// </summary>
		public double AttackingWait0_1;

		/// <summary>
		/// 1から2回目までの待機時間
		/// </summary>
		public double AttackingWait1_2;

		/// <summary>
		/// 2から3回目までの待機時間
		/// </summary>
		public double AttackingWait2_3;

		/// <summary>
		/// 3から4回目までの待機時間
		/// </summary>
		public double AttackingWait3_4;

		/// <summary>
		/// 4から5回目までの待機時間
		/// </summary>
		public double AttackingWait4_5;

		/// <summary>
		/// 攻撃後に戻る前の待機時間
		/// </summary>
		public double WaitBeforeBack;

		/// <summary>
		/// 攻撃後の戻り時間
		/// </summary>
		public double AttackBackTime;

		/// <summary>
		/// 通常スキルを使う敵ユニットの攻撃アニメーション
		/// </summary>
		public string SkillAttackMotion;

		/// <summary>
		/// スキル投射時間加速係数
		/// </summary>
		public double SkillSpeedUpFactor;

		/// <summary>
		/// View側の編集完了フラグ
		/// </summary>
		public bool applyChanges;

		/// <summary>
		/// コピー用の値取得元カードのベースキー
		/// </summary>
		public string baseCardKey;

		/// <summary>
		/// カードID
		/// </summary>
		public string CardId;

		/// <summary>
		/// カード名
		/// </summary>
		public string CardName;

		/// <summary>
		/// コピー用テキスト
		/// </summary>
		public string CopyText;

		/// <summary>
		/// Unity用Awake
		/// </summary>
		public void Awake()
		{

		}

		/// <summary>
		/// 管理用のデッキが有効かどうか
		/// </summary>
		/// <returns><c>true</c>, if admin deck was haved, <c>false</c> otherwise.</returns>
		public bool HaveAdminDeck()
		{
			// Every slot must hold an id that CardStructure.Get resolves, and the first empty or
			// unknown id returns false, so five valid cards plus one blank slot is rejected.
			int count = 0;

			for (int i=0; i<this.deckCardIds.Length; i++)
			{
				var id = this.deckCardIds[i];
				if (string.IsNullOrEmpty(id) == true)
				{
					return false;
				}

				var structure =  Models.CardStructure.Get(id);
				if (structure == null)
				{
					return false;
				}

				count++;
			}

			// Reached only when every slot passed, so count equals the array length; a zero-length
			// array gives false here.
			if (count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// クエストバトルデータをセットアップする。
		/// </summary>
		public void SetupQuestBattleData()
		{
			var user = Models.User.GetInstance();
			// The quest with id main1 always supplies battleCond, even when a debug quest replaces
			// battle.quest below.
			var mainStructure = Models.QuestStructure.Get("main1");
			var udeck = user.St.GetCurrentDeck(false);
			var uideck = user.St.GetItemDeck();
			// Stays null, so the fallback deck below always gets a null slot in place of a helper
			// leader card.
			Models.CachedUserStructure helper = null;
			var mainCondition = mainStructure.BattleCondition;
			var stageIndex = 0;

			this.battle = QuestBattle.GetInstance();
			this.battle.battleCond = mainCondition;
			this.battle.user = user.St;
			this.battle.udeck = udeck;
			this.battle.uideck = uideck;
			this.battle.helper = helper;

			//デバッグモードの時は指定したクエストとステージに差し替える。
			if (string.IsNullOrEmpty(this.debugQuestId) == false)
			{
				this.battle.quest = Models.QuestStructure.Get(this.debugQuestId);
				this.battle.stageIndex = this.debugStageIndex;
			}
			else
			{
				this.battle.quest = mainStructure;
				this.battle.stageIndex = stageIndex;
			}
			
			// Battle status and the first enemies are set up here, before any own units are added.
			this.battle.InitBattleStatus();
			this.battle.SetInitialEnemy();

			//ユニット検証用のデッキを手動で設定する。
			int count = 0;
			// One entry per slot, null for an empty or unknown id, so list index matches deck
			// slot; count tallies only real cards.
			List<UserCardStructure> userCards = new List<UserCardStructure>();

			for (int i=0; i<this.deckCardIds.Length; i++)
			{
				var id = this.deckCardIds[i];
				if (string.IsNullOrEmpty(id) == true)
				{
					userCards.Add(null);
					continue;
				}

				var structure =  Models.CardStructure.Get(id);
				if (structure == null)
				{
					userCards.Add(null);
					continue;
				}

				var userCard = new UserCardStructure();
				// Each card is built at its maximum level and limit break count with the attribute
				// balance and no stat bonuses.
				userCard.Level = structure.MaxLevel;
				userCard.Keiken = 0;
				userCard.LimitBreakCount = structure.MaxLimitBreakCount;
				userCard.CardId = structure.Id;
				userCard.AttrId = "balance";
				// NoDamageMode sets the power factor to 0 and the defence and heal factors to 256;
				// otherwise all four factors are 1.
				if (this.NoDamageMode == true)
				{
					userCard.HpFactor = 1;
					userCard.PowerFactor = 0;
					userCard.DefenceFactor = 256;
					userCard.HealFactor = 256;
				}
				else
				{
					userCard.HpFactor = 1;
					userCard.PowerFactor = 1;
					userCard.DefenceFactor = 1;
					userCard.HealFactor = 1;
				}
				userCard.HpPlus = 0;
				userCard.PowerPlus = 0;
				userCard.DefencePlus = 0;
				userCard.HealPlus = 0;
				userCard.Uskills = new List<UserCardSkillStructure>();
				
				var skill = structure.Skill;
				if (skill != null)
				{
					// The card's own skill is attached first, so a debug skill added later comes
					// after it in Uskills.
					userCard.AddSkill(skill, 1);
				}

				userCards.Add(userCard);
				count++;
			}

			//管理画面でからのデッキが指定されていれば
			//指定されているデッキを使用する。
			if (count == 0)
			{
				// No slot held a valid id, so the user's current deck is used, plus one trailing
				// slot for the helper card or null.
				userCards = this.battle.udeck.Ucards();
				if (this.battle.helper != null)
				{
					userCards.Add(this.battle.helper.LeaderUcard);
				}
				else
				{
					userCards.Add(null);
				}
				
				List<Utility.Interfaces.ModelsUnitInterface> unitStatuses = new List<Utility.Interfaces.ModelsUnitInterface>();
				for (var i=0; i<userCards.Count; i++)
				{
					// Every non-null card runs SetLeaderPosKey with its index, so the key ends at
					// the last filled slot.
					if (userCards[i] != null)
					{
						// Only this branch rebuilds CardAbilities from the user's data before the
						// debug ability is added.
						userCards[i].CardAbilities = userCards[i].GetAvailCardAbilities(this.battle.user, false);
						
						//スキル追加
						if (string.IsNullOrEmpty(this.debugSkillId) == false)
						{
							// The debug skill, leader skill and ability go to every non-null card,
							// not only the one at deckPosition.
							userCards[i].AddSkill(CardSkillStructure.Get(this.debugSkillId), 1);
						}
						//リーダースキル追加
						if (string.IsNullOrEmpty(this.debugLeaderSkillId) == false)
						{
							userCards[i].LeaderSkill = LeaderCardSkillStructure.Get(this.debugLeaderSkillId);
						}
						//アビリティー追加
						if (string.IsNullOrEmpty(this.debugAbilityId) == false)
						{
							userCards[i].CardAbilities.Add(CardAbilityStructure.Get(this.debugAbilityId));
						}
						
						// 現在のデッキ上の設置ポジションを指定する。
						// (0がリーダーポジション)
						this.battle.udeck.SetLeaderPosKey(i);
					}

					// Null slots are passed on too, so AddOwnUnits gets one entry per slot, empty
					// ones included.
					unitStatuses.Add(userCards[i]);
				}

				this.battle.InitOwnUnits();
				this.battle.AddOwnUnits(unitStatuses);
			}
			else
			{
				// Manually built deck: the same per-card debug additions as above, but
				// CardAbilities is not rebuilt.
				List<Utility.Interfaces.ModelsUnitInterface> unitStatuses = new List<Utility.Interfaces.ModelsUnitInterface>();
				for (var i=0; i<userCards.Count; i++)
				{
					if (userCards[i] != null)
					{
						//スキル追加
						if (string.IsNullOrEmpty(this.debugSkillId) == false)
						{
							userCards[i].AddSkill(CardSkillStructure.Get(this.debugSkillId), 1);
						}
						//リーダースキル追加
						if (string.IsNullOrEmpty(this.debugLeaderSkillId) == false)
						{
							userCards[i].LeaderSkill = LeaderCardSkillStructure.Get(this.debugLeaderSkillId);
						}
						//アビリティー追加
						if (string.IsNullOrEmpty(this.debugAbilityId) == false)
						{
							userCards[i].CardAbilities.Add(CardAbilityStructure.Get(this.debugAbilityId));
						}
						
						// 現在のデッキ上の設置ポジションを指定する。
						// (0がリーダーポジション)
						this.battle.udeck.SetLeaderPosKey(i);
					}

					unitStatuses.Add(userCards[i]);
				}

				this.battle.InitOwnUnits();
				this.battle.AddOwnUnits(unitStatuses);
			}

			// Runs after AddOwnUnits, giving each own unit status UpdateMp(100) and the leader
			// gauge UpdateLeaderSkillGauge(100).
			for (int i=0; i<this.battle.OwnUnitStatuses.Count; i++)
			{
				this.battle.OwnUnitStatuses[i].UpdateMp(100);
			}

			this.battle.UpdateLeaderSkillGauge(100);
			// An item made from item id 1 is placed with SetItem under key 1 with the count
			// argument 1.
			var item = UserItemStructure.Create(ItemStructure.Get("1"));
			this.battle.uideck.SetItem("1", item, 1);
			
			//カード効果発動
			this.battle.ProcessOwnCardAbilityEffects();
			// Own then enemy ability effects run last, after units, MP, the gauge and the item are
			// in place.
			this.battle.ProcessEnemyCardAbilityEffects();
		}

		/// <summary>
		/// 画面入力項目の値を实データに適用する。
		/// </summary>
		public void UpdateMoveSetting()
		{
			// When baseCardKey names a card with a move setting, its values overwrite every edited
			// field first; otherwise the fields are used as typed.
			var obj = CardStructure.Get(this.baseCardKey);
			if (obj != null)
			{
				var setting = obj.MoveSetting;
				if (setting != null)
				{
					this.DotSize = setting.DotSize;
					this.UnitHeight = setting.UnitHeight;
					this.UnitMagnification = setting.UnitMagnification;
					this.UnitPositionX = setting.UnitPositionX;
					this.UnitPositionY = setting.UnitPositionY;
					this.CenterPositionX = setting.CenterPositionX;
					this.CenterPositionY = setting.CenterPositionY;
					this.AttackMoveType = setting.AttackMoveType;
					this.AttackWaitFrame = setting.AttackWaitFrame;
					this.AttackMoveFrame = setting.AttackMoveFrame;
					this.AttackFrame = setting.AttackFrame;
					this.AttackMoveTime = setting.AttackMoveTime;
					this.AttackingBeforeWait = setting.AttackingBeforeWait;
					this.EffectWait = setting.EffectWait;
					this.AttackDistance = setting.AttackDistance;
					this.UnitDistance = setting.UnitDistance;
					this.AttackAnimationLoopCount = setting.AttackAnimationLoopCount;
					this.AttackCount = setting.AttackCount;
					this.AttackingWait0_1 = setting.AttackingWait0_1;
					this.AttackingWait1_2 = setting.AttackingWait1_2;
					this.AttackingWait2_3 = setting.AttackingWait2_3;
					this.AttackingWait3_4 = setting.AttackingWait3_4;
					this.AttackingWait4_5 = setting.AttackingWait4_5;
					this.WaitBeforeBack = setting.WaitBeforeBack;
					this.AttackBackTime = setting.AttackBackTime;
					this.SkillAttackMotion = setting.SkillAttackMotion;
					this.SkillSpeedUpFactor = setting.SkillSpeedUpFactor;

					//同じカードをすぐに再設定できないように。
					this.baseCardKey = string.Empty;
				}
			}

			// A new object on each call, so a unit given the previous MoveSetting keeps the old
			// one. EffectPositionX, EffectPositionY and EffectSize are not copied in either
			// direction.
			this.MoveSetting = new CardMoveSettingStructure();
			this.MoveSetting.DotSize = this.DotSize;
			this.MoveSetting.UnitHeight = this.UnitHeight;
			this.MoveSetting.UnitMagnification = this.UnitMagnification;
			this.MoveSetting.UnitPositionX = this.UnitPositionX;
			this.MoveSetting.UnitPositionY = this.UnitPositionY;
			this.MoveSetting.CenterPositionX = this.CenterPositionX;
			this.MoveSetting.CenterPositionY = this.CenterPositionY;
			this.MoveSetting.AttackMoveType = this.AttackMoveType;
			this.MoveSetting.AttackWaitFrame = this.AttackWaitFrame;
			this.MoveSetting.AttackMoveFrame = this.AttackMoveFrame;
			this.MoveSetting.AttackFrame = this.AttackFrame;
			this.MoveSetting.AttackMoveTime = this.AttackMoveTime;
			this.MoveSetting.AttackingBeforeWait = this.AttackingBeforeWait;
			this.MoveSetting.EffectWait = this.EffectWait;
			this.MoveSetting.AttackDistance = this.AttackDistance;
			this.MoveSetting.UnitDistance = this.UnitDistance;
			this.MoveSetting.AttackAnimationLoopCount = this.AttackAnimationLoopCount;
			this.MoveSetting.AttackCount = this.AttackCount;
			this.MoveSetting.AttackingWait0_1 = this.AttackingWait0_1;
			this.MoveSetting.AttackingWait1_2 = this.AttackingWait1_2;
			this.MoveSetting.AttackingWait2_3 = this.AttackingWait2_3;
			this.MoveSetting.AttackingWait3_4 = this.AttackingWait3_4;
			this.MoveSetting.AttackingWait4_5 = this.AttackingWait4_5;
			this.MoveSetting.WaitBeforeBack = this.WaitBeforeBack;
			this.MoveSetting.AttackBackTime = this.AttackBackTime;
			this.MoveSetting.SkillAttackMotion = this.SkillAttackMotion;
			this.MoveSetting.SkillSpeedUpFactor = this.SkillSpeedUpFactor;
		}

		/// <summary>
		/// 毎Update時に実行
		/// </summary>
		public override void OnUpdate()
		{
			if (this.applyChanges == true)
			{
				// Must run first, because ApplyMoveSetting and showMpMaxEffect read MoveSetting,
				// and SetCopyText should show any values just loaded from baseCardKey.
				this.UpdateMoveSetting();
				this.ApplyMoveSetting();
				this.SetCopyText();

				this.applyChanges = false;
			}
		}

		/// <summary>
		/// カーの動き設定を適用する。
		/// </summary>
		public void ApplyMoveSetting()
		{
			// Walks every own unit object; only a unit whose deckPosition matches gets the new
			// setting and a rebuilt move manager.
			var main = NewQuestBattleMain.Instance;
			for(int i=0; i<main.go_OwnUnits.Count; i++)
			{
				var unit = main.go_OwnUnits[i].GetComponent<UnitObject>();
				if (unit.Structure.deckPosition == this.deckPosition)
				{
					unit.MoveSetting = this.MoveSetting;
					// The manager is replaced before TruePosition is read, so the shown position
					// comes from the new setting.
					unit.moveManager = new UnitMoveManager(unit, this.MoveSetting);
					unit.InitPosition(unit.transform.parent);

					//表示位置を更新する。
					unit.transform.localPosition = unit.moveManager.TruePosition;
					unit.moveManager.SetWaitMotion(false);

					this.CreateUnitHeightDebugGo(main, unit);
					// A toggle, so each apply flips the icon: two applies in a row leave it as it
					// started.
					this.ToggleUnitTargetIcon (unit);
				}

				// Outside the match check, so every own unit's effect is placed using the current
				// MoveSetting's UnitHeight.
				this.showMpMaxEffect(unit);
			}
		}

		/// <summary>
		/// 奥義ゲージ達成エフェクトを表示する
		/// </summary>
		/// <param name="unitObject">UnitObject.</param>
		public void showMpMaxEffect(UnitObject unitObject)
		{
			GameObject effectMpMax = unitObject.transform.FindChild("MpMaxUnitEffect").gameObject;

			// Half the unit height below the origin plus 20; for UnitHeight 120, y = -60 + 20 =
			// -40. The effect sits at z -10.
			float y = ((- (float)this.MoveSetting.UnitHeight) / 2) + 20;
			effectMpMax.transform.localPosition = new Vector3(0,y,-10);
			effectMpMax.SetActive(true);
		}

		/// <summary>
		/// ユニットの重なりを優先するインジケーターのトグル
		/// </summary>
		/// <param name="unitObject">UnitObject.</param>
		public void ToggleUnitTargetIcon(UnitObject unitObject)
		{
			GameObject gameObj = unitObject.gameObject;

			Transform targetIcon = gameObj.transform.FindChild ("TargetIcon");
			// The new state is the inverse of the icon's own active flag, not of its parents'.
			bool nextState = !targetIcon.gameObject.activeSelf;

			targetIcon.gameObject.SetActive (nextState);
		}

		/// <summary>
		/// ユニットの本当の高さを表示するための目印を生成する。
		/// </summary>
		/// <param name="unit">Unit.</param>
		public void CreateUnitHeightDebugGo(NewQuestBattleMain quest, UnitObject unit)
		{
			var moveSetting = this.MoveSetting;

			// Any marker from an earlier apply is removed first. Object.Destroy waits until the
			// frame ends, so the old marker briefly sits beside the new one with the same name.
			var unitHeightGo = unit.transform.FindChild("UnitHeightForDebug");
			if (unitHeightGo != null)
			{
				UnityEngine.Object.Destroy(unitHeightGo.gameObject);
			}

			GameObject obj = (GameObject)UnityEngine.Object.Instantiate(
				quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Admin/UnitHeight")
				);
			// The parent is set before the local values, so scale and position below are relative
			// to the unit.
			obj.transform.parent = unit.transform;
			// A bar 5 wide and UnitHeight tall, placed 20 to the right of the unit origin; for
			// UnitHeight 120 the bar is 5 by 120.
			obj.transform.localScale = new Vector3(5f, (float)moveSetting.UnitHeight, 1f);
			obj.transform.localPosition = new Vector3(20, 0, -1);
			obj.transform.name = "UnitHeightForDebug";
			obj.SetActive (true);
		}

		/// <summary>
		/// コピー用テキストを設定する。
		/// </summary>
		public void SetCopyText()
		{
			// Column order is fixed at 29 entries. N0 rounds to whole numbers with group
			// separators, so an AttackMoveTime of 0.4 is written as 0 and 1200 as 1,200.
			var list = new string[] {
				this.CardId, //カードID
				this.CardName, //カード名
				this.DotSize.ToString("N0"), //ドット間隔
				this.UnitHeight.ToString("N0"), // ユニットの高さ(px)
				this.UnitMagnification.ToString("N2"), //ユニットの管理版倍率
				this.UnitPositionX.ToString("N0"), //ユニットのX座標
				this.UnitPositionY.ToString("N0"), // ユニットのY座標
				this.CenterPositionX.ToString("N0"), // ユニットのX中心座標を算出する時の補正値
				this.CenterPositionY.ToString("N0"), //ユニットのY中心座標を算出する時の補正値
				this.AttackMoveType.ToString(), //攻撃移動タイプ
				this.AttackWaitFrame.ToString("N0"), //攻撃前待機フレーム数
				this.AttackMoveFrame.ToString("N0"), //攻撃移動フレーム数
				this.AttackFrame.ToString("N0"), //攻撃フレーム数
				this.AttackMoveTime.ToString("N0"), //攻撃移動時間
				this.AttackingBeforeWait.ToString("N2"), // アタック時(攻撃後)待機時間
				this.EffectWait.ToString("N2"), //エフェクト表示待機時間
				this.AttackDistance.ToString("N2"), //攻撃移動距離
				this.UnitDistance.ToString("N2"), // スキル吹き出し表示位置
				this.AttackAnimationLoopCount.ToString("N0"), //攻撃アニメーション繰り返し数
				this.AttackCount.ToString("N0"), //攻撃回数
				this.AttackingWait0_1.ToString("N2"), //待機時間0_1
				this.AttackingWait1_2.ToString("N2"), //待機時間1_2
				this.AttackingWait2_3.ToString("N2"), //待機時間2_3
				this.AttackingWait3_4.ToString("N2"), //待機時間3_4
				this.AttackingWait4_5.ToString("N2"), //待機時間4_5
				this.WaitBeforeBack.ToString("N2"), //攻撃後に戻る前の待機時間
				this.AttackBackTime.ToString("N2"), // 攻撃後の戻り時間
				this.SkillAttackMotion, //攻撃アニメーション
				this.SkillSpeedUpFactor.ToString("N2"), //スキル投射時間加速係数
			};

			// Joined with tabs; a null string entry becomes an empty column, so the column count
			// stays the same.
			this.CopyText = string.Join("\t", list);
		}
	}
}
