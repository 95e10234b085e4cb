/*
 * Fills one list row for an expedition quest that is under way and keeps its countdown running.
 * Init stores the quest structure and selects the frame, sprite group and red background tint. It
 * shows the element icon, or dims the row when the quest is not open, and picks the Complete or
 * InProgress icon by comparing the finish time with the clock. UpdateView then writes the name and
 * level, starts the remaining-time coroutine and requests the reward textures, which arrive
 * asynchronously. The coroutine refreshes a label and a gauge every half second and plays the
 * completion tween once the finish time plus one second has passed. Init must run before
 * UpdateView, because every later step reads Structure and SelectSpObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Models;
using C.Object;
using C.Quest.Object;
using Utility;
using Utility.Server;

namespace C.Expedition.Object
{
	public class ExpeditionIndexObject : ListObjectBase
	{
		// 各GameObject(prefab)
		public GameObject BossLevel;
		public GameObject LabelHp;
		public GameObject QuestName;
		Transform Advance;
		public GameObject go_NewIcon;
		public GameObject MoveAdvanceIcon;
		public GameObject StageElementsType;
		public GameObject StageElementsNoneType;
		public GameObject DynamicParts;
		public GameObject SpObjects;
		public GameObject FrameObjects;
		public GameObject CommonObject;
		GameObject SelectSpObject;
		GameObject SelectFrameObject;
		public GameObject Background;	// prefabに仕込んだ背景。常設
		private bool ClearShowMode;			// クリア後のクエスト表示モード
		private int RemainTime;		// 残り挑戦可能時間

		// 追加するデータ
		protected UserExpeditionQuestStructure Structure;
		protected QuestResultLogStructure QuestLogStructure;

		bool OpenQuestFlag = true;

		int lastClearStageIndex = -1;
		string EventType = string.Empty;

		public void SetLog(QuestResultLogStructure logSt)
		{
			QuestLogStructure = logSt;
		}

		public UserExpeditionQuestStructure GetStructure()
		{
			return Structure;
		}

		// 必要な情報のみコピー
		public void Copy(QuestShowObject obj)
		{
			// Only the prefab references and the list position are taken over from the quest row;
			// Structure, OpenQuestFlag and the selected sprite group and frame are left for Init
			// to set.
			Position = obj.Position;
			ListViewController = obj.ListViewController;
			BossLevel = obj.BossLevel;
			LabelHp = obj.LabelHp;
			QuestName = obj.QuestName;
			go_NewIcon = obj.go_NewIcon;
			MoveAdvanceIcon = obj.MoveAdvanceIcon;
			StageElementsType = obj.StageElementsType;
			StageElementsNoneType = obj.StageElementsNoneType;
			DynamicParts = obj.DynamicParts;
			SpObjects = obj.SpObjects;
			FrameObjects = obj.FrameObjects;
			CommonObject = obj.CommonObject;
			Background = obj.Background;
		}

		/// <summary>
		/// Converts 0–255 style channels to Unity's 0–1 range by dividing by 256 and mapping zero
		/// or negative values to 0; for example clr(73, 0, 0, 200) gives about (0.285, 0, 0,
		/// 0.781).
		/// </summary>
		Color clr(int r, int g, int b, int a)
		{
			return new Color(r > 0 ? r / 256f : 0, g > 0 ? g / 256f : 0, b > 0 ? b / 256f : 0, a > 0 ? a / 256f : 0);
		}

		public void Init(UserExpeditionQuestStructure st, bool openFlag)
		{
			Structure = st;
			OpenQuestFlag = openFlag;

			var frameName = "Frame_normal";
			var spObject = "Expedition";
			var backColor = clr(73, 0, 0, 200);

			// progres if necessary -- 遠征開放にフラグは要らない
			CommonObject.transform.FindChild("parts/NeedHp").gameObject.SetActive(false);
			// event point bonus
			DynamicParts.transform.FindChild("BonusCharge").gameObject.SetActive(false);
			// masked type if nessesary
			LabelHp.SetActive(false);
			// 別のスプライトを選択する
			SelectSpObject = SpObjects.transform.FindChild(spObject).gameObject;
			// 背景色を指定する
			Background.GetComponent<UISprite>().color = backColor;
			// フレームをどれにするか
			SelectFrameObject = FrameObjects.transform.FindChild(frameName).gameObject;

			SelectFrameObject.SetActive(true);
			SelectSpObject.SetActive(true);
			if (OpenQuestFlag)
			{
				// A null enemy type shows the no-type marker instead of the element icon.
				var cardType = Structure.Quest.GetEnemyType;
				if (cardType == null)
				{
					StageElementsNoneType.SetActive(true);
				}
				else
				{
					StageElementsType.transform.FindChild("icon").GetComponent<UISprite>().spriteName = cardType.IconSpriteName;
					StageElementsType.SetActive(true);
				}
			}
			else
			{
				StageElementsType.SetActive(false);
				// DimColor reads SelectSpObject, so it can only run after the sprite group lookup
				// above.
				DimColor();
			}

			// 遠征成否確認
			if (HasExpeditionFinished())
			{
				// 遠征成功時
				SelectIcon("Complete");
			}
			else
			{
				// 遠征中
				SelectIcon("InProgress");
			}
		}

		/// <summary>
		/// Activates every child of the selected sprite group's "static" node whose name equals
		/// iconName and deactivates the rest; it does nothing if no sprite group was selected or
		/// the group has no static node.
		/// </summary>
		private void SelectIcon(string iconName)
		{
			if (SelectSpObject == null)
			{
				return;
			}

			Transform staticTransform = SelectSpObject.transform.FindChild("static");
			if (staticTransform == null)
			{
				return;
			}

			int n = staticTransform.childCount;
			for (int i = 0; i < n; i++)
			{
				Transform tr = staticTransform.GetChild(i);
				if (tr.name == iconName)
				{
					tr.gameObject.SetActive(true);
				}
				else
				{
					tr.gameObject.SetActive(false);
				}
			}
		}

		// 報酬の表示
		private void DisplayReward()
		{
			// The reward block is moved to a fixed spot, and compText and hatena are hidden, so
			// that only the reward icons show in it.
			var rootTransform = DynamicParts.transform.FindChild("Advance_complete");
			rootTransform.localPosition = new Vector3(-51f, -11.5f, 0f);
			rootTransform.gameObject.SetActive(true);
			rootTransform.FindChild("compText").gameObject.SetActive(false);
			rootTransform.FindChild("hatena").gameObject.SetActive(false);

			var rewards = Structure.Quest.RewardDatas;

			for (int i = 0; i < rewards.Count; i++)
			{
				var rewardData = rewards[i];
				if (rewardData == null)
				{
					continue;
				}

				// Reward i is drawn into slot RewardIconNames[i], so list position decides the
				// slot: the third reward goes to Icon02. Null entries leave their slot untouched.
				var targetName = "Advance_complete/" + RewardIconNames[i];

				var abInfo = rewardData.ToRewardObject().GetImageAssetBundleInfo();
				var abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
				// Runs when the texture arrives, and a null texture leaves the slot hidden. For a
				// quest that is not open, the icon is tinted 0.6 grey to match the rest of the
				// dimmed row.
				abRequest.SetCallback(texture =>
				{
					if (texture == null)
					{
						return;
					}

					var target = DynamicParts.transform.FindChild(targetName).gameObject;
					target.SetActive(true);
					SetUITexture(target, texture);
					if (!OpenQuestFlag)
					{
						var t = target.GetComponent<UITexture>();
						t.color = new Color(0.6f, 0.6f, 0.6f);
					}
				});

				// The load coroutine is started through G.Instance rather than this component's
				// own StartCoroutine.
				G.Instance.StartCoroutine(abRequest.Load(null, false, true));
			}
		}

		private static string[] RewardIconNames = new string[]{ "Icon00", "Icon01", "Icon02", "Icon03" };


		/// <summary>
		/// Adds whole minutes to the stored start time; a start of 10:00 with 90 minutes gives
		/// 11:30.
		/// </summary>
		private DateTime GetDateTime(Models.Util.UtilTime time, int minute)
		{
			DateTime dateTime = time.GetDateTime();
			TimeSpan span = new TimeSpan(0, minute, 0);
			return dateTime + span;
		}

		public bool HasExpeditionFinished()
		{
			// 終了時間
			var finishTime = GetDateTime(Structure.StartTime, Structure.TimeRequired);
			var currentTime = DateTime.Now;

			// The comparison is strict: with a finish at 11:30:00, the expedition counts as
			// finished only after that instant.
			return finishTime < currentTime;
		}

		/// <summary>
		/// Returns early at each missing node, and also when Complete is already active. Init
		/// activates Complete for expeditions that were already over, so those rows never get this
		/// effect.
		/// </summary>
		private void PlayExpeditionFinishEffect()
		{
			// 遠征完了ボタンを表示
			if (SelectSpObject == null)
			{
				return;
			}

			Transform staticTransform = SelectSpObject.transform.FindChild("static");
			if (staticTransform == null)
			{
				return;
			}

			Transform completeButton = staticTransform.FindChild("Complete");
			if (completeButton == null)
			{
				return;
			}

			if (completeButton.gameObject.activeSelf)
			{
				// 既に表示済みのためエフェクト不要
				return;
			}

			// Complete is activated before its tween so it can fade in. InProgress is not
			// deactivated; it is only faded to alpha 0.
			completeButton.gameObject.SetActive(true);

			// 遠征中はすりガラスするエフェクトを再生
			Transform inProgressButton = staticTransform.FindChild("InProgress");
			if (inProgressButton == null)
			{
				return;
			}

			var inProgressButtonScale = inProgressButton.localScale;
			TweenScale tweenScaleInProgress = inProgressButton.gameObject.GetComponent<TweenScale>();
			if (tweenScaleInProgress == null)
			{
				tweenScaleInProgress = inProgressButton.gameObject.AddComponent<TweenScale>();
			}
			// Begin starts a one-second tween, and the from and to values written just after it
			// set the range that actually plays: InProgress grows from its own scale to twice that
			// while its alpha goes from 1 to 0.
			TweenScale.Begin(inProgressButton.gameObject, 1f, inProgressButtonScale * 1f);
			tweenScaleInProgress.from = inProgressButtonScale * 1.0f;
			tweenScaleInProgress.to = inProgressButtonScale * 2.0f;

			TweenAlpha tweenAlphaInProgress = inProgressButton.gameObject.GetComponent<TweenAlpha>();
			if (tweenAlphaInProgress == null)
			{
				tweenAlphaInProgress = inProgressButton.gameObject.AddComponent<TweenAlpha>();
			}
			TweenAlpha.Begin(inProgressButton.gameObject, 1f, 1f);
			tweenAlphaInProgress.from = 1.0f;
			tweenAlphaInProgress.to = 0.0f;
			tweenAlphaInProgress.alpha = 1.0f;

			// 遠征成功時は光臨エフェクトを再生
			var completeButtonScale = completeButton.localScale;
			TweenScale tweenScaleComplete = completeButton.gameObject.GetComponent<TweenScale>();
			if (tweenScaleComplete == null)
			{
				tweenScaleComplete = completeButton.gameObject.AddComponent<TweenScale>();
			}
			// Complete does the reverse, shrinking from twice its scale to its own scale while its
			// alpha rises from 0 to 1.
			TweenScale.Begin(completeButton.gameObject, 1f, completeButtonScale * 2f);
			tweenScaleComplete.from = completeButtonScale * 2f;
			tweenScaleComplete.to = completeButtonScale * 1f;

			TweenAlpha tweenAlphaComplete = completeButton.gameObject.GetComponent<TweenAlpha>();
			if (tweenAlphaComplete == null)
			{
				tweenAlphaComplete = completeButton.gameObject.AddComponent<TweenAlpha>();
			}
			TweenAlpha.Begin(completeButton.gameObject, 1f, 0f);
			tweenAlphaComplete.from = 0.0f;
			tweenAlphaComplete.to = 1.0f;
			tweenAlphaComplete.alpha = 0.0f;
		}

		private IEnumerator UpdateRemainTime()
		{
			var remainTimeTransform = DynamicParts.transform.FindChild("LeftTime");
			remainTimeTransform.gameObject.SetActive(true);
			var remainTimeLabel = remainTimeTransform.FindChild("Label").gameObject;
			var remainTimePrefix = remainTimeTransform.FindChild("Prefix").gameObject;

			UILabel remainTimeText = remainTimeLabel.GetComponent<UILabel>();
			UILabel remainTimePrefixLabel = remainTimePrefix.GetComponent<UILabel>();

			// 更新にゲーム上の過渡が反映されないから動的に変更を行う
			remainTimePrefixLabel.text = "遠征完了まで";
			var backgroundTexObject = DynamicParts.transform.FindChild("Gauge").gameObject;
			backgroundTexObject.SetActive(true);

			var progressBar = backgroundTexObject.GetComponent<UIFillProgressBar>();

			// Multiplying by the reciprocal gives the percent elapsed. With TimeRequired 60 and 15
			// minutes left, the result is (60 - 15) * 100 / 60 = 75.
			var recipTimeRequired = 1.0 / Structure.TimeRequired;
			// The added second lets the countdown display reach 0:00:00 before the loop ends.
			var finishDateTime = GetDateTime(Structure.StartTime, Structure.TimeRequired) + new TimeSpan(0, 0, 1);

			var currentDateTime = DateTime.Now;
			while (currentDateTime < finishDateTime)
			{
				var remainTime = finishDateTime - currentDateTime;
				// Hours are total hours floored, so they can pass 23: 26 h 5 min 3 s left shows
				// "26:05:03". At the start, a 90-minute expedition shows "1:30:01" because of the
				// added second.
				var hours = (int)Math.Floor(remainTime.TotalHours);
				remainTimeText.text = string.Format("{0}:{1:D2}:{2:D2}", hours, remainTime.Minutes, remainTime.Seconds);

				// At the very start, elapsed time is about minus one second, and the int cast
				// truncates that small negative value to 0.
				var progress = (int)((Structure.TimeRequired - remainTime.TotalMinutes) * 100.0 * recipTimeRequired);
				progressBar.SetValueCurrent(progress);

				yield return new WaitForSeconds(0.5f);

				currentDateTime = DateTime.Now;
			}

			// Reached once the loop ends, including when the finish time had already passed before
			// the first check, in which case the loop body never ran.
			PlayExpeditionFinishEffect();

			progressBar.SetValueCurrent(100);

			// Only the time label is hidden; the prefix label stays visible to carry the
			// completion text.
			remainTimeLabel.SetActive(false);

			remainTimePrefixLabel.text = "遠征が完了しました";
			yield return null;
		}


		public void UpdateView()
		{
			UpdateText(QuestName, Structure.Quest.Name);
			// レベルを表示
			BossLevel.GetComponent<UILabel>().text = Structure.Quest.Level.ToString();

			StartCoroutine(UpdateRemainTime());

			DisplayReward();

		}

		/// <summary>
		/// Greys out a quest that is not open. Text is set to 156/256 per channel, and images are
		/// set to white at alpha 166/256, about 0.65.
		/// </summary>
		void DimColor()
		{
			var textColor = clr(156,156,156,255);
			var imgColor = clr(255,255,255,166);

			changeDimColor(SelectSpObject.transform.FindChild("static/Thumb"),textColor);
			changeDimColor(CommonObject.transform.FindChild("parts/NeedHp"),textColor);
			changeDimColor(CommonObject.transform.FindChild("parts/BossImage"),imgColor);
			changeDimColor(DynamicParts.transform.FindChild("BonusCharge/Text"),textColor);
			var lastadvance = DynamicParts.transform.FindChild("Advance");
			// One name is built per child index: three children under Advance give Icon00, Icon01
			// and Icon02. Names that are not found are ignored by changeDimColor.
			for(int i=0;i< lastadvance.childCount;i++)
			{
				changeDimColor(lastadvance.FindChild("Icon0" + i),textColor);
			}
			changeDimColor(DynamicParts.transform.FindChild("QuestName"),textColor);
			changeDimColor(DynamicParts.transform.FindChild("LabelHp"),textColor);
			changeDimColor(DynamicParts.transform.FindChild("LabelBossLv"),textColor);
		}

		/// <summary>
		/// Colours the node's UISprite if it has one, otherwise its UILabel. Null targets and nodes
		/// with neither component are left alone.
		/// </summary>
		void changeDimColor(Transform tgt,Color colo)
		{
			if (tgt != null )
			{
				if (tgt.GetComponent<UISprite>() != null)
				{
					tgt.GetComponent<UISprite>().color = colo;
				}
				else if (tgt.GetComponent<UILabel>() != null)
				{
					tgt.GetComponent<UILabel>().color = colo;
				}
			}
		}
	}
}
