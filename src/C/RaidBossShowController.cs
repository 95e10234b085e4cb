/*
 * Drives the raid boss detail screen. AfterInit checks that the event is running, then resolves
 * the selected battle from Storage and the user's membership in it, and sends the user to another
 * scene if any of these is missing. Otherwise it binds the buttons and calls UpdateView, which
 * draws the boss, timers, rewards, BP icons and member list. Every battle button first awaits
 * raidLifeCheck, which disables the quest buttons and sets isRaidInvalid. It then either offers
 * attack point recovery through ConfRecoveryRaidAttackPt or stores the point count and plays the
 * cutin, after which goNext moves to QuestHelper. raidBb, raidBbMember and isRaidInvalid are the
 * state these methods share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Utility.Server;
using Utility;
using Models;
using System;
using System.Linq;
using C.Object;

namespace C
{
    public class RaidBossShowController : C.drataLorSceneBehaviour
    {
		// ボス情報
		public GameObject go_BossStatus;
		public GameObject go_BossMainView;
		public GameObject go_BosslabelCombo;
		public GameObject go_BossName;
		public GameObject go_BossLevel;
		public GameObject go_BossHp;
		public GameObject go_BossGaugeHp;
		public GameObject go_BossFinder;
		public GameObject go_BossEscapeDelta;
		public GameObject go_BossImage;
		public GameObject go_BossDotImage;
		public GameObject go_BossBattleUnit;
		public GameObject go_BossDotEffect;

		// ランキング情報
		public GameObject go_BossRankingView;

		// 報酬情報
		public GameObject go_BossRewardView;
		public GameObject go_BpCount;
		public GameObject go_RewardImage;

		// ボタン関連
		public GameObject go_BtnBack;
		public GameObject go_BtnStartBattle;
		public GameObject go_BtnStartFullPowerBattle;
		public GameObject go_BtnStartRescueBattle;
		public GameObject go_BtnSendRescueRequest;
		public GameObject go_BtnShowMember;
		public GameObject go_BtnShowRewards;
		public GameObject go_BtnAreaMap;
		public GameObject go_BtnRaidMemberClose;

		public GameObject go_Overlay;

		public GameObject go_RaidMemberView;

		public GameObject go_listObjectRoot;
		// 名前を更新するオブジェクト
		private GameObject go_labelCureBp;

		// 参加者リスト更新に必要なプレファブ
		public GameObject prefab_attackLogListView;
		/// <summary>
		/// Public, but AfterInit overwrites it with the component found on go_listObjectRoot, so
		/// any Inspector value is discarded.
		/// </summary>
		public VirticalListViewController listViewController;

		// ユーザ情報
		public Models.User user;
		/// <summary>
		/// Holds the copy re-read from user.St.RaidBoss by id, not the object taken from Storage. A
		/// successful rescue request replaces it again.
		/// </summary>
		public Models.RaidBossBattleStructure raidBb;
		public Models.RaidBossBattleMemberStructure raidBbMember;

        /// <summary>
        /// Every path listed here is loaded by loadPrefabs in AfterInit. createRaidAttackCutin
        /// fetches the cutin by this same string, so the two must match.
        /// </summary>
        public override List<string> prefabNames
        {
            get
            {
                return new List<string>()
                {
                    "Prefab/RaidBoss/RaidAttackCutin",
                };
            }
        }

		// 更新対象のオブジェクトの参照を初期化する
		private void initUpdateTargetRef()
		{
			// 次のBPまでの回復量カウント
			go_labelCureBp =
				go_BpCount.transform.FindChild("LabelBpCureMaxDelta").gameObject;
		}

		/// <summary>
		/// go_labelCureBp is resolved here, before AfterInit, because UpdateNextBpCureDelta writes
		/// to it from UpdateView and every second afterwards. go_BpCount must have a child named
		/// LabelBpCureMaxDelta.
		/// </summary>
		public void Awake()
		{
			initUpdateTargetRef();
		}

        public override void AfterInit()
        {
            // initView turns the overlay on first. It is only closed once every check below
            // passes, so each early return leaves the screen covered until the scene changes.
            loadPrefabs();
            initView();

			listViewController =
				go_listObjectRoot.GetComponent<VirticalListViewController>();

			// ユーザ情報
			user = G.Instance.User;

			// When the event has no data or its time is over, the popup's callback goes to Mypage
			// and nothing else on this screen is set up.
			if(user.St.RaidBoss == null || !user.St.RaidBoss.IsEventTime)
			{
				PopupArea.Instance.Show(FormatText.EVENT_FINISH, () => {
					G.Instance.StartCoroutine(
							ChangeScene(
								Models.SceneName.Mypage,
								string.Empty
							)
					);	
				});
				return;
			}
			
			// 遷移時に必ず上書きされている前提、上書きできていない場合は表示されない想定(もしくは過去データを元に処理される)
			raidBb =
				G.Instance.Storage.Get(DataKeyWord.SELECTED_RAIDBOSS_BATTLE) as Models.RaidBossBattleStructure;
			// 別のボスに参加していた場合
			if(raidBb != null)
			{
				// The stored battle is only used for its Id; the current data comes from
				// user.St.RaidBoss. If that lookup returns null, the null is written back to
				// Storage and the check below sends the user away through goBackForce.
				raidBb = user.St.RaidBoss.GetRaidBb(raidBb.Id);

				G.Instance.Storage.Set(DataKeyWord.SELECTED_RAIDBOSS_BATTLE, raidBb);
			}

			// 参戦情報がない場合
			if(raidBb == null)
			{
				StartCoroutine(goBackForce());
				return;
			}

			// A null member means this user is not in the battle, so goBack returns to the raid
			// list.
			raidBbMember =
							raidBb.GetMember(user.St.Id);

			// 参加していない場合
			if(raidBbMember == null)
			{
				StartCoroutine(goBack());
				return;
			}

			// オーバーレイ閉じる
			closeOverlay();

			// Buttons are bound before UpdateView, and the handlers rely on raidBb and
			// raidBbMember already being non-null.
			SetupEvents();

            UpdateView();
        }

		private void initView()
		{
			go_Overlay.SetActive(true);
		}

		// オーバーレイ閉じる
		private void closeOverlay()
		{
			go_Overlay.SetActive(false);
		}

		// ボタンイベント設定
		public void SetupEvents()
		{
			// Each call binds the button's OnClick to a method on this gameObject by its name as a
			// string. Renaming any handler method therefore requires changing its string here too.
			SetButtonEvent(
				go_BtnStartBattle,
				"OnClick",
				gameObject,
				"startBattle",
				true);

			SetButtonEvent(
				go_BtnStartFullPowerBattle,
				"OnClick",
				gameObject,
				"startFullPowerBattle",
				true);

			SetButtonEvent(
				go_BtnStartRescueBattle,
				"OnClick",
				gameObject,
				"startRescueBattle",
				true);

			SetButtonEvent(
				go_BtnSendRescueRequest,
				"OnClick",
				gameObject,
				"sendRescueRequest",
				true);

			SetButtonEvent(
				go_BtnShowMember,
				"OnClick",
				gameObject,
				"showMember",
				true);

			SetButtonEvent(
				go_BtnShowRewards,
				"OnClick",
				gameObject,
				"goShowRewards",
				true);

			SetButtonEvent(
				go_BtnAreaMap,
				"OnClick",
				gameObject,
				"goShowTop",
				true);

			SetButtonEvent(
				go_BtnRaidMemberClose,
				"OnClick",
				gameObject,
				"hideMember",
				true);

		}

		/// <summary>
		/// Only the colliders of the three battle buttons are toggled, so their look does not
		/// change. raidLifeCheck turns them off; the cancel and failure paths turn them back on.
		/// </summary>
		public void EnabledQuestBtns(bool enabled)
		{
			go_BtnStartBattle.GetComponent<BoxCollider>().enabled = enabled;
			go_BtnStartFullPowerBattle.GetComponent<BoxCollider>().enabled = enabled;
			go_BtnStartRescueBattle.GetComponent<BoxCollider>().enabled = enabled;
		}

		// 更新
		public void UpdateView()
		{

			// ボタンラベル修正
			Transform trans_btn_showPanel = go_BtnAreaMap.transform;
			UpdateText(trans_btn_showPanel.FindChild("Label1").gameObject, "イベント");
			UpdateText(trans_btn_showPanel.FindChild("Label2").gameObject, "情報");


			// ボスのステータス
			RenderBossViewObjectsWithRaidData();

			// ボスのHPゲージ
			RenderBossHpGauge();

			// 残り10分以外はまとめて更新するように修正する場合は、この処理を削る
			InvokeRepeating("updateBossEscapeDelta", 0.0f, 0.5f);

			updateRaidCardImage();

			// 参加者数のテキストを更新
			SetRaidJoinMemberCount();

			// ボスのイベントPtの情報を更新
			SetNextEventPtRewardData();

			// ランキングview で使うプレハブを設定
			var go_eventPtLabel =
				go_BossRankingView.transform.FindChild("LabelEventPt").gameObject;

			// ランキングview で使うプレハブを設定
			var go_rankingPt =
				go_BossRankingView.transform.FindChild("LabelRankingPt").gameObject;

			// Both labels read the event user's totals directly, not anything on raidBb.
			UpdateText(go_eventPtLabel, user.St.RaidBoss.EventUser.EventPt.ToString());
			UpdateText(go_rankingPt, user.St.RaidBoss.EventUser.EventPtRanking.ToString());

			// 次のBP回復までのタイマー表示の更新を開始
			RenderNextBpCureCount();

			// 次のBP回復までのタイマー表示の更新を開始
			InvokeRepeating("UpdateNextBpCureDelta", 0.0f, 1.0f);

			// かませ出撃回数
			RenderRescueFreeAttackCountData();

			// The rescue request button stays visible only for the finder who has already battled
			// at least once. Otherwise it is hidden and the BP block moves down to y -130 to take
			// its place.
			if(!raidBb.IsFinder(user.St) ||
				raidBbMember.BattleCount == 0)
			{
				go_BtnSendRescueRequest.SetActive(false);
				go_BpCount.transform.localPosition = new Vector3(0.0f, -130.0f, 0.0f);
			}

			// 救助、参加者人数が1人以上のときに非活性にする
			if(raidBb.MemberCount > 1)
			{
				// More than one member means others have already joined, so the request button is
				// greyed out and its collider disabled.
				disableBtnRescue();
			}

			// Rebuilds the member list from scratch, so calling UpdateView again does not
			// duplicate rows.
			updateBbMembers();

			return;
		}

		/// <summary>
		/// Reads raidBb.Boss for the background, name and type icon, and raidBb for the combo,
		/// level and finder.
		/// </summary>
		public void RenderBossViewObjectsWithRaidData()
		{
			// ボスstatus
			var bossStatus = raidBb.Boss;

			// 背景
			if(bossStatus.Rank == 1)
			{
				var go_BackGround = go_BossMainView.transform.FindChild("BackgroundNormal").gameObject;
				go_BackGround.SetActive(true);
			}
			else
			{
				var go_BackGround = go_BossMainView.transform.FindChild("BackgroundRare").gameObject;
				go_BackGround.SetActive(true);
			}

            // ボス名前
            UpdateText(go_BossName, bossStatus.Name);

			// コンボカウント
			if ( raidBb.CurrentComboCount > 0)
			{
				go_BosslabelCombo.SetActive(true);
				UpdateText(
					go_BosslabelCombo,
					string.Format(
						"[41e057]{0}[ffffff]コンボ 攻撃力[41e057]{1}[ffffff]倍",
						raidBb.CurrentComboCount,
						raidBb.GetComboPowerupFactor()
					)
				);
            }

			// ボスレベル
			UpdateText(go_BossLevel, "LV:[ffff99]" + raidBb.BossLevel.ToString());

			// ボス属性
			var icon_type =
				go_BossStatus.transform.FindChild("IconType").gameObject;
			var icon_uiSprite = icon_type.GetComponent<UISprite>();
			icon_uiSprite.spriteName = bossStatus.BossEnemyCard.Card.Type.IconSpriteName;
			icon_type.SetActive(true);

			// 発見者
			if(raidBb.IsFinder(G.Instance.User.St))
			{
				UpdateText(
					go_BossFinder,
					"発見者:[ffff99]自分"
				);
			}
			else
			{
				UpdateText(
					go_BossFinder,
					"発見者:[ffff99]" + raidBb.FinderNickname
				);
			}
        }

		public void SetRaidJoinMemberCount()
		{
			var go_MemberCount = go_BtnShowMember.transform.FindChild("LabelMember").gameObject;

			int memberCount = raidBb.MemberCount;

			// The count is capped at 99 and padded to two digits, so 5 shows as 05 and 120 shows
			// as 99.
			if (memberCount > 99)
			{
				memberCount = 99;
			}

			UpdateText(
				go_MemberCount,
				"参加者:[ffff99]" +
				memberCount.ToString("d2") +
				"[ffffff]人"
			);
		}

		public void SetNextEventPtRewardData()
		{
			var go_labelPt =
				go_BossRewardView.transform.FindChild("LabelNextEventPt").gameObject;

			// 次にもらえるポイントの総計情報
			// ミッション更新中に情報が消滅する場合があるのでnullチェック含めて行う
			if( user.St.RaidBoss.EventUser.NextMission != null )
			{
				// 次の
				var nextParam =
					user.St.RaidBoss.EventUser.NextMission.CheckEventPt -
					user.St.RaidBoss.EventUser.EventPt;

				if( nextParam <= 0 )
				{
					nextParam = 0;
				}
				
				UpdateText(go_labelPt, nextParam.ToString());

				loadImage();
			}
			else
			{
				UpdateText(go_labelPt, "-");
				return;
			}
		}

		public void RenderNextBpCureCount()
		{
			// Refreshes the timer text first, then lights the icons.
			UpdateNextBpCureDelta();

			int currentAttackCount = user.St.RaidBoss.EventUser.CurrentAttackPt;

			// BPを一つずつ塗り替える処理
			var go_bp_icons = go_BpCount.transform.FindChild("BpIcons").gameObject;


			// Icons are matched to points by child index. With 2 points, children 0 and 1 of
			// BpIcons turn white and the rest keep their prefab colour.
			for(int i = 0; i < currentAttackCount; i++)
			{
				Transform trans_bp = go_bp_icons.transform.GetChild(i);

				// 存在しない場合非処理
				if(trans_bp == null)
				{
					continue;
				}

				UISprite icon = trans_bp.GetComponent<UISprite>();
				icon.color = new Color(1.0f,1.0f,1.0f);
			}
		}

		/// <summary>
		/// The text shows current/max toughness, and the gauge receives their ratio as a float. For
		/// example, 750/1000 sends 0.75 to SetValueF.
		/// </summary>
		public void RenderBossHpGauge()
		{
			// HP
			UpdateText(
				go_BossHp,
				string.Format("{0}/{1}",raidBb.BossToughness,raidBb.MaxBossToughness)
			);

			// ゲージ
			go_BossGaugeHp.SendMessage(
				"SetValueF",
				(float)raidBb.BossToughness /
				(float)raidBb.MaxBossToughness);
		}

		public void RenderRescueFreeAttackCountData()
		{
			// かませの場合(発見者でもなく、今回の挑戦参加者でもないの場合)
			if(!raidBb.IsFinder(user.St) &&
				raidBbMember.BattleCount == 0)
			{
				// かませボタン表示
				go_BtnStartRescueBattle.SetActive(true);

				// 回数表示を更新
				var go_labelCountAttack =
					go_BtnStartRescueBattle.transform.FindChild("RescueFreeAttackCount").gameObject;

				UpdateText(
					go_labelCountAttack,
					user.St.RaidBoss.EventUser.RescueFreeAttackCount
				);
			}
			// 通常の挑戦処理
			else
			{
				go_BtnStartBattle.SetActive(true);
				go_BtnStartFullPowerBattle.SetActive(true);

				// スタミナが足りないので消費事項を表示する
				if(user.St.RaidBoss.EventUser.CurrentAttackPt < 1)
				{
					GameObject go_useCoinMessage =
						go_BtnStartBattle.transform.FindChild("LabelUseCoin").gameObject;

					GameObject go_goLabel =
						go_BtnStartBattle.transform.FindChild("Label").gameObject;

							go_goLabel.transform.localPosition =
							new Vector3(-34.0f, -14.0f, -1.0f);

					go_useCoinMessage.SetActive(true);
				}

				// スタミナが足りないので消費事項を表示する
				if(user.St.RaidBoss.EventUser.CurrentAttackPt < 3)
				{
					GameObject go_useCoinMessage =
						go_BtnStartFullPowerBattle.transform.FindChild("LabelUseCoin").gameObject;
				
					GameObject go_AttackFactor =
						go_BtnStartFullPowerBattle.transform.FindChild("AttackFactor").gameObject;

					go_AttackFactor.SetActive(false);

					go_useCoinMessage.SetActive(true);
				}
			}
        }

        // イメージ
        private void loadImage()
        {
			var thumb = go_RewardImage.transform.FindChild("Thumb").gameObject;
			var loading = go_RewardImage.transform.FindChild("Loading").gameObject;
			var question = go_RewardImage.transform.FindChild("Question").gameObject;
			var name = go_RewardImage.transform.FindChild("Name").gameObject;

			var rewardObject = user.St.RaidBoss.EventUser.NextMission.RewardObject;
			var abInfo = rewardObject.GetImageAssetBundleInfo();

			if (abInfo == null)
			{
				return;
			}

			question.SetActive(false);

			loading.SetActive (true);

			var assetBundle = new Utility.Server.AssetBundleRequestManager<Texture2D> (abInfo);
			assetBundle.SetCallback(
				(Texture2D texture) => {

					// 取得失敗時は処理を行わない
					if (texture == null) 
					{
						return;
					}

					SetUITexture(thumb, texture);
					loading.SetActive(false);
				});

			// The load runs on G.Instance's coroutine runner rather than this component's.
			G.Instance.StartCoroutine (assetBundle.Load());
		}

		/// <summary>
		/// Disables the collider and tints the icon, image and label to 50% grey. Nothing in this
		/// class restores them.
		/// </summary>
		public void disableBtnRescue()
		{
			go_BtnSendRescueRequest.GetComponent<BoxCollider>().enabled = false;

			var go_btn_icon =
				go_BtnSendRescueRequest.transform.FindChild("Icon").gameObject;

			var go_btn_image =
				go_BtnSendRescueRequest.transform.FindChild("Image").gameObject;

			var go_btn_label =
				go_BtnSendRescueRequest.transform.FindChild("Label").gameObject;


			go_btn_icon.GetComponent<UISprite>().color = new Color(0.5f,0.5f,0.5f );
			go_btn_image.GetComponent<UISprite>().color = new Color(0.5f,0.5f,0.5f );
			go_btn_label.GetComponent<UILabel>().color = new Color(0.5f,0.5f,0.5f );
		}

		/// <summary>
		/// Picks a format by remaining time. Time up shows 00:00, 2 days 5 hours shows 2日, 3 hours
		/// 7 minutes shows 03:07 as hours:minutes, and 9 minutes 5 seconds shows 09:05 as
		/// minutes:seconds.
		/// </summary>
		public void updateBossEscapeDelta()
		{
			TimeSpan delta = raidBb.EscapeDelta;

			var text = string.Empty;

			if(delta  <= TimeSpan.Zero)
			{
				text = "00:00";
			}
			// 24時間以上ある場合
			else if(delta.Days > 0)
			{
				text = string.Format("{0}日",delta.Days);
			}
			// あと一日以内の場合
			else
			{

				if(delta.Hours > 0)
				{
					text = string.Format("{0}:{1}",
						delta.Hours.ToString("d2"),
						delta.Minutes.ToString("d2")
					);
				}
				else
				{
					text = string.Format("{0}:{1}",
						delta.Minutes.ToString("d2"),
						delta.Seconds.ToString("d2")
					);
				}
			}

			UpdateText(go_BossEscapeDelta,text);
		}

		/// <summary>
		/// Runs every second. A positive delta uses TimeSpan's default format, so 12 minutes 34
		/// seconds shows as 00:12:34. A zero or negative delta clears the label.
		/// </summary>
		public void UpdateNextBpCureDelta()
		{
			// あと特定時刻まで
			// H H : M M
			var orgNextBpTime = user.St.RaidBoss.EventUser.BpCureNextDelta;


			var convertNextBpTime = string.Empty;

			if(orgNextBpTime > TimeSpan.Zero)
			{
				convertNextBpTime = string.Format("回復まであと[ffff99]{0}",orgNextBpTime.ToString());
			}

			UpdateText(go_labelCureBp, convertNextBpTime);
		}

		/// <summary>
		/// Loads the boss's dot animation material and applies it with the wait animation. Only
		/// after a non-null material arrives does showDotImage position and reveal the unit, so a
		/// failed load leaves it hidden.
		/// </summary>
		public void updateRaidDotImage()
		{
			var card = raidBb.Boss.BossEnemyCard.Card;

			var moveSetting = card.MoveSetting;
			var abInfo = card.DotImagesAssetBundleInfo;

			if (abInfo == null)
			{
				return;
			}

			// アニメーションを表示
			var assetBundle = new Utility.Server.AssetBundleRequestManager<Material>(abInfo);

			// 設定後の実行処理
			assetBundle.SetCallback(
				(Material material) => {

					// 取得失敗時は処理を行わない
					if (material == null) 
					{
						return;
					}

					SetUISpriteAnimation(
							go_BossDotImage, 
							material,
							abInfo,
							5,
							"wait");

					// ドットがロードできたら表示
					G.Instance.StartCoroutine(showDotImage(moveSetting));

				});

			StartCoroutine(assetBundle.Load());
			return;
		}

		/// <summary>
		/// Scales the dot image's parent evenly in x and y. The unit is placed at the negated
		/// centre X, 10 below the centre Y, at z -300. The effect is placed half the unit height
		/// below it, minus 10, and the battle unit is raised by half the height with its x kept.
		/// The battle unit is then made fully opaque within a single frame.
		/// </summary>
		public IEnumerator showDotImage(CardMoveSettingStructure moveSetting)
		{
			GameObject dotUnit =
				go_BossDotImage.transform.parent.gameObject;

			// 拡大率
			dotUnit.transform.localScale = 
				new Vector3(
						moveSetting.UnitMagnification,
						moveSetting.UnitMagnification,
						1.0f
						);


			// 表示位置修整
			dotUnit.transform.localPosition =
				new Vector3(
						- moveSetting.CenterPositionX,
						moveSetting.CenterPositionY - 10.0f,
						-300.0f
						);

			// ドットエフェクト位置調整
			go_BossDotEffect.transform.localPosition =
				new Vector3(
						0.0f,
						- (moveSetting.UnitHeight / 2.0f) - 10.0f,
						0.0f
						);

			// 場所調整
			go_BossBattleUnit.transform.localPosition =
				new Vector3(
						go_BossBattleUnit.transform.localPosition.x,
						(moveSetting.UnitHeight / 2.0f),
						0.0f
						);

			// 透明度
			go_BossBattleUnit.GetComponent<UIPanel>().alpha = 1.0f;

			// ドットエフェクトを活性化
			go_BossDotEffect.SetActive(true);

			yield return null;
		}

		/// <summary>
		/// Loads the raid boss illustration into go_BossImage. Missing asset info or a null texture
		/// leaves the image unchanged.
		/// </summary>
		public void updateRaidCardImage()
		{
			var abInfo = raidBb.Boss.RaidImageAssetBundleInfo;

			if (abInfo == null)
			{
				return;
			}

			// アニメーションを表示
			var assetBundle = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);

			// 設定後の実行処理
			assetBundle.SetCallback(
				(Texture2D texture) => {

					// 取得失敗時は処理を行わない
					if (texture == null) 
					{
						return;
					}

					SetUITexture(go_BossImage, texture);

				});

			StartCoroutine(assetBundle.Load());
			return;
		}

		// フルコイン消費して攻撃
		public IEnumerator startFullPowerBattle()
		{
			yield return StartCoroutine(raidLifeCheck());

			if( isRaidInvalid )
			{
				// The raid ended or the check failed, so the user leaves for another scene with
				// the buttons still disabled.
				DoInvalidAction();
				yield break;
			}

			// ポイントが足りない場合
			if( user.St.RaidBoss.EventUser.CurrentAttackPt <
				user.St.RaidBoss.EventUser.MaxAttackPt )
			{

				ConfRecoveryRaidAttackPt(
				FormatText.NOT_ENOUGH_RAID_ATTACK_PT,
				user.St.Coin,
				() => {

					G.Instance.Storage.Set(
							DataKeyWord.SELECTED_RAIDBOSS_BATTLE_ATTACKPT,
							user.St.RaidBoss.EventUser.MaxAttackPt);

					createRaidAttackCutin(user.St.RaidBoss.EventUser.MaxAttackPt);
				},
				() => {
					EnabledQuestBtns(true);	
				});
			}
			// ポイントが足りている場合
			else
			{
				G.Instance.Storage.Set(
					DataKeyWord.SELECTED_RAIDBOSS_BATTLE_ATTACKPT,
					user.St.RaidBoss.EventUser.MaxAttackPt);

				createRaidAttackCutin(user.St.RaidBoss.EventUser.MaxAttackPt);
			}

			yield return null;
		}

		// ポップアップで確認して攻撃
		public IEnumerator startBattle()
		{
			yield return StartCoroutine(raidLifeCheck());

			if( isRaidInvalid )
			{
				DoInvalidAction();
				yield break;
			}

			// ポイントが足りない場合
			if( user.St.RaidBoss.EventUser.CurrentAttackPt < 1 )
			{	
				ConfRecoveryRaidAttackPt(
				FormatText.NOT_ENOUGH_RAID_ATTACK_PT,
				user.St.Coin,
				() => {

					G.Instance.Storage.Set(
							DataKeyWord.SELECTED_RAIDBOSS_BATTLE_ATTACKPT,
							1);

					createRaidAttackCutin(1);
				},
				() => {
					EnabledQuestBtns(true);	
				});
			}
			// ポイントが足りている場合
			else
			{
				G.Instance.Storage.Set(
					DataKeyWord.SELECTED_RAIDBOSS_BATTLE_ATTACKPT,
					1);

				createRaidAttackCutin(1);
			}

			yield return null;
		}

		// かませ出撃
		public IEnumerator startRescueBattle()
		{
			yield return StartCoroutine(raidLifeCheck());

			if( isRaidInvalid )
			{
				DoInvalidAction();
				yield break;
			}

			int rescueCount = user.St.RaidBoss.EventUser.RescueFreeAttackCount;

			// かませか無料攻撃を持っている場合
			if( rescueCount > 0 )
			{
				G.Instance.Storage.Set(
					DataKeyWord.SELECTED_RAIDBOSS_BATTLE_ATTACKPT,
					0);

				createRaidAttackCutin(0);
				yield break;
			}
			// かませで無料攻撃がない場合
			else
			{
				NormalPopup.Instance.Confirm(
					FormatText.RAID_RESCUE_CAUTION_NO_FREE_ATTACK,
					"OK",
					() => {
						G.Instance.StartCoroutine(startBattle());
					},
					"キャンセル",
					() => {
						EnabledQuestBtns(true);
					},
					150);
			}

			yield return null;
		}

		/// <summary>
		/// Takes the leader of the deck under the first raid deck key. It parents the cutin beside
		/// the boss view at z -500, initialises it with the battle and point count, and then waits
		/// in goNext for it to finish.
		/// </summary>
		public void createRaidAttackCutin(int useAttackPt)
		{

			UserCardStructure leaderCard =
				user.St.GetDeck(UserBattleDeckStructure.GetDeckType().RaidDeckKey[0]).LeaderUcard;

			RaidBossBattleStructure raidBb =
				this.raidBb;

			var prefab_raidAttackCutin = getPrefab("Prefab/RaidBoss/RaidAttackCutin");
			var go_raidAttackCutin = GetInstantiate(prefab_raidAttackCutin);

			go_raidAttackCutin.transform.parent =
				go_BossMainView.transform.parent;

			go_raidAttackCutin.transform.localPosition =
				new Vector3(0.0f, 0.0f, -500.0f);

			go_raidAttackCutin.transform.localScale =
				new Vector3(1.0f, 1.0f, 1.0f);

			RaidAttackCutin cutin =
				go_raidAttackCutin.GetComponent<RaidAttackCutin>();

			cutin.Init(
					leaderCard,
					raidBb,
					useAttackPt
			);

			cutin.Appear();

			StartCoroutine(goNext(cutin));
		}


		/// <summary>
		/// Written only by raidLifeCheck and read right after each check, so its value is only
		/// meaningful straight after a check.
		/// </summary>
		private bool isRaidInvalid = false;

		// レイドが無効だったとき
		public void DoInvalidAction()
		{
			// Goes to the raid list, or to Mypage when the user has no active raid left. Does
			// nothing if the last check passed.
			if(isRaidInvalid)
			{
				var nextSceneName = SceneName.RaidBossList.ToString();
				// 参加中レイドイベントが存在しない場合はマイページに飛ぶ
				if(user.St.GetActiveRaidBossList.Count <= 0)
				{
					nextSceneName = SceneName.Mypage.ToString();
				}
				G.Instance.StartCoroutine(ChangeScene(nextSceneName, string.Empty));
			}
			return;
		}

		// クエスト準備へ
		public IEnumerator goNext(RaidAttackCutin raidCutin)
		{
			// カットインが出し終わったら
			while(!raidCutin.IsCutinEnd)
			{
				yield return null;
			}

			// シーンの判断、ポイント設定など全てをQuestHelperに移譲
			G.Instance.Storage.Set(DataKeyWord.SCENE_OF_RAID, true);
			G.Instance.StartCoroutine(ChangeScene(SceneName.QuestHelper, UseTransitionAnim.Default));

			yield return null;
		}

		public void ConfRecoveryRaidAttackPt(string addmsg, int coin, Action okCallback, Action ngCallback)
		{
			// Branches in order: a held cure item, then coins on hand, then the shop if coins can
			// be bought, else a plain popup whose OK runs ngCallback. The icon starts as the coin
			// image and switches to the item image only in the first branch.
			string message = addmsg.Length > 0 ? addmsg + "\n" : string.Empty;
			int width = 0;
			int height = PopupArea.Instance.DefaultHeight;
			string okLabel = string.Empty;
			string ngLabel = string.Empty;
			Action ok = () => { };
			Action ng = () => { };

			CoinStructure baseCoin = new CoinStructure();
			AssetBundleInfoStructure abInfo = baseCoin.ItemObject.ImageAssetBundleInfo;
			ItemStructure item = user.St.RaidBoss.BpCureItem;
			UserItemStructure userItem = user.St.GetUitem(item);

			// アイテムが使用可能な場合
			if (userItem.Num > 0)
			{
				abInfo = item.ImageAssetBundleInfo;
				message += string.Format(FormatText.POPUP_CONFIRM_CURE_RAID_ATTACK_PT_BY_ITEM, item.Name,userItem.Num, user.St.RaidBoss.EventUser.CurrentAttackPt, user.St.RaidBoss.EventUser.MaxAttackPt);
				width = 280;

				okLabel = "使用";
				ngLabel = "キャンセル";

				// The item and coin branches both call RecoveryAttackPt. It sends the same
				// request, with no argument naming which resource to spend.
				ok = () => {
					// 新規にラベルをセットして処理を実行
					RecoveryAttackPt(okCallback);
				};

				ng = ngCallback;
			}
			// 魔石で購入可能な場合
			else if (coin > 0)
			{
				message += string.Format(FormatText.POPUP_CONFIRM_CURE_RAID_ATTACK_PT_BY_COIN, coin, G.Instance.User.St.RaidBoss.EventUser.CurrentAttackPt, G.Instance.User.St.RaidBoss.EventUser.MaxAttackPt);
				width = 280;

				okLabel = "はい";
				ngLabel = "いいえ";

				ok = () => {
					// 新規にラベルをセットして処理を実行
					RecoveryAttackPt(okCallback);
				};

				ng = ngCallback;
			}
			// 魔石で購入不可能な場合
			else if (user.St.CanPurchaseCoin())
			{
				message += FormatText.POPUP_SUGGEST_STONE;
				width = 280;

				okLabel = "魔石購入";
				ngLabel = "キャンセル";

				ok = () => 
				{
					// The shop branch never calls okCallback, so the attack is not started.
					G.Instance.StartCoroutine(ChangeScene(SceneName.ShopBuy, UseTransitionAnim.Default));
				};

				ng = ngCallback;
			}
			else
			{
				PopupArea.Instance.Show(message, "OK", ngCallback);
				return;
			}
			ImagePopup.Instance.Confirm(abInfo, message, okLabel, ok, ngLabel, ng, width);
		}
		private void RecoveryAttackPt(Action okCallback)
		{

			// On success it plays the recovery sound and shows a confirmation whose OK runs
			// okCallback, which stores the point count and starts the cutin.
			RaidBossBattleCureBp RaidPtcure = new RaidBossBattleCureBp();
			// 回復するエネルギー情報を取得
			G.Instance.StartCoroutine(
				RaidPtcure.Process(
					(result) =>
					{

						// On failure okCallback does not run and the attack does not start; the
						// attack buttons are enabled again.
						if (result)
						{
							// 回復SE再生
							SoundManager.Instance.PlaySE(SeType.SE026);

							PopupArea.Instance.Show(
								FormatText.SHOP_CURE_RAID_ATTACK_PT,
								okCallback
							);
						}
						else
						{
							EnabledQuestBtns(true);
						}
					}
				)
			);
		}

		// レイドの生存確認
		private IEnumerator raidLifeCheck()
		{
			// The buttons stay disabled after a successful check, so a second tap cannot start
			// another attack before the scene changes.
			EnabledQuestBtns(false);

			RaidBossBattleLifeCheck lifeChecker = new RaidBossBattleLifeCheck();
			lifeChecker.Init();
			// The request carries only the raid id.
			lifeChecker.St.RaidBbKey = raidBb.Id;

			bool checking = true;
			// The callback may run frames later, so the loop below waits on the checking flag;
			// without it, callers would read isRaidInvalid before the result arrives.
			StartCoroutine(lifeChecker.Process(
				(result) =>
				{
					if(result)
					{
						isRaidInvalid = lifeChecker.St.RaidBb.IsInvalid;
					}
					else
					{
						// 接続エラーで確認に失敗した場合は無効扱いにする
						isRaidInvalid = true;

						// ボタンを有効化
						EnabledQuestBtns(true);
					}

					checking = false;
				}
			));
			while(checking)
			{
				yield return null;
			}

			yield return null;
		}

		// 開始失敗時、OKでレイドイベント一覧に戻る
		public IEnumerator goBack()
		{
			G.Instance.StartCoroutine(
				ChangeScene(
					Models.SceneName.RaidBossList,
					UseTransitionAnim.Default
				)
			);

			yield return null;
		}

		// 開始失敗時、OKですぐ戻れないときはクエスト一覧に戻る
		public IEnumerator goBackForce()
		{
			// With no active raid left, a popup leads to the quest index; otherwise the user goes
			// straight to the raid list.
			int activeBossList = user.St.GetActiveRaidBossList.Count;
			if (activeBossList <= 0)
			{
				NormalPopup.Instance.Show(FormatText.RAID_ESCAPED, "OK",
					() =>
					{
						G.Instance.StartCoroutine(ChangeScene(
						SceneName.QuestIndex,
						UseTransitionAnim.Default
						));
					}, 150);
			}
			else
			{
				G.Instance.StartCoroutine(
					ChangeScene(
						Models.SceneName.RaidBossList,
						UseTransitionAnim.Default
					)
				);
			}
			yield return null;
		}

		public IEnumerator sendRescueRequest()
		{

			// Local checks run before any request, in order: the user must be the finder, must
			// have battled, and no one else may have joined yet. Each failure shows its own popup.
			if (!raidBb.IsFinder(user.St))
			{
				PopupArea.Instance.Show(
					FormatText.RAID_RESCUE_CAUTION_NO_FINDER,
					() => {
						EnabledQuestBtns(true);
					}
				);

				yield break;
			}
			// 1回も出撃していない場合
			else if (raidBbMember.BattleCount == 0)
			{
				PopupArea.Instance.Show(
					FormatText.RAID_RESCUE_CAUTION_NO_ATTACK,
					() => {
						EnabledQuestBtns(true);
					}
				);
				yield break;
			}
			// すでに応援要請済み
			else if (raidBb.MemberCount > 1)
			{
				PopupArea.Instance.Show(
					FormatText.RAID_RESCUE_CAUTION_PROCESSED,
					() => {
						EnabledQuestBtns(true);
					}
				);
				yield break;
			}

			// The life check disables the battle buttons; both success and failure of the request
			// re-enable them below.
			yield return StartCoroutine(raidLifeCheck());

			if (isRaidInvalid)
			{
				DoInvalidAction();
				yield break;
			}

			// 共闘申請を送信
			RaidBossSendRescueRequest sendRequest = new RaidBossSendRescueRequest();

			// リクエストを送信
			sendRequest.St.RaidBbKey = raidBb.Id;
			G.Instance.StartCoroutine(
				sendRequest.Process(
					(result) =>
					{

						// On success the popup shows how many targets were asked. raidBb is then
						// re-read and stored, and the view is redrawn.
						if (result)
						{
							// 成功時の処理
							PopupArea.Instance.Show(
								string.Format(
									FormatText.RAID_RESCUE_CAUTION_PROCESS,
									sendRequest.St.TargetIds.Count
								), null
							);

							// ユーザ情報を更新
							raidBb = user.St.RaidBoss.GetRaidBb(raidBb.Id);
							G.Instance.Storage.Set(
							DataKeyWord.SELECTED_RAIDBOSS_BATTLE,
							raidBb);

							// 各種更新
							UpdateView();
						}

						EnabledQuestBtns(true);


					}
				)
			);

			yield return null;
		}

		// 報酬一覧を開く
		public IEnumerator goShowRewards()
		{
			// Opens the web page at a relative path in the overlay web view.
			Overlayer.Instance.ShowWebViewWithUrl("html_raid_boss/mission_list");
			yield return null;
		}

		// イベント情報を開く
		public IEnumerator goShowTop()
		{
			Overlayer.Instance.ShowWebViewWithUrl("html_raid_boss/top");
			yield return null;
		}

		// 同じレイドに飛び込んだ人達を表示する
		public void updateBbMembers()
		{

			listViewController.ClearGameObjects();

			var members =
				raidBb.GetMembers();

			for(int i = 0; i < members.Count; i++)
			{
				var go = GetInstantiate(prefab_attackLogListView);

				var count = listViewController.AddListGameObject(go);
				var listView = go.GetComponent<RaidBossAttackLogListViewObject>();
				listView.SetPosition(count, listViewController);
				listView.Init(members[i]);
				listView.UpdateView();

				// 各ユーザーがタッチしたときのイベント
				SetButtonEvent(
					listView.go_btn_showDetail,
					"OnClick",
					gameObject,
					"showHelperDetail",
					true
				);
			}

			var beforeName = SceneChangeManager.Instance.GetBeforeSceneName();

			// NGUIで座標管理している関係で、
			// 他所から来たときは再描画してもグリグリ動いてしまうので飛んできた先での表示座標を固定
			if(beforeName == SceneName.FriendShow.ToString()
				|| beforeName == SceneName.InfoUser.ToString())
			{
                go_RaidMemberView.transform.localPosition = new Vector3(0.0f, -60.0f, -700.0f);
            }
		}


		// プロフィールを開く
		public IEnumerator showHelperDetail(GameObject go)
		{
			// ヘルパーオブジェクトを取得
			var listView = NGUITools.FindInParents<RaidBossAttackLogListViewObject>(go);
			if(listView == null)
			{
				yield break;
			}

			var bbMember = listView.GetStructure();

			G.Instance.Storage.Set(DataKeyWord.FRIEND_NEXT_SCENE_NAME, SceneName.RaidBossShow.ToString());
			G.Instance.Storage.Set(DataKeyWord.SHOW_FRIEND_KEY, bbMember.CachedUser);

			// 自分ならマイページへ
			if(bbMember.CachedUser.Id == user.St.Id)
			{
                StartCoroutine(
                   ChangeScene(
                       SceneName.InfoUser,
                       UseTransitionAnim.Default
                       )
                   );
            }
			else
			{
                StartCoroutine(
				ChangeScene(
					SceneName.FriendShow,
					UseTransitionAnim.Default
					)
				);
			}
			yield return null;
		}


		// 参加メンバー一覧を表示させる
		public IEnumerator showMember()
		{
			// 動いていれば開かない
			if (go_RaidMemberView.transform.localPosition.y != -460.0f)
			{
				yield break;
			}

			// 座標更新
			go_RaidMemberView.transform.localPosition =
				new Vector3(0.0f, -460.0f, -700.0f);

			iTween.MoveTo(
					 go_RaidMemberView,
					 iTween.Hash(
						 "y", -60.0f,
						 "islocal", true,
						 "movetopath", false,
						 "time", 0.5f
					 )
			);
			yield return null;
		}

		// 参加メンバー一覧を非表示にする
		public IEnumerator hideMember()
		{
			// 動いていれば閉じない
			if (go_RaidMemberView.transform.localPosition.y != -60.0f)
			{
				yield break;
			}

			// 移動する
			iTween.MoveTo(
					 go_RaidMemberView,
					 iTween.Hash(
						 "y", -460.0f,
						 "islocal", true,
						 "movetopath", false,
						 "time", 0.5f
					 )
			);

			yield return null;
		}
	}
}
