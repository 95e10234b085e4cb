/*
 * Fills one list row for an expedition quest that can be started, reusing the parts of a quest
 * row. Init stores the structure and picks the frame, the sprite group and a blue background tint.
 * It then shows the element icon or its no-type marker, or dims the row when the quest is not
 * open. UpdateView writes the name and level, shows the quest's base duration in the time slot and
 * requests the reward textures, which arrive asynchronously. Init must come first, because
 * UpdateView reads Structure and DimColor reads the sprite group that Init selects.
 */
using System;
using UnityEngine;
using Models;
using C.Object;
using C.Quest.Object;
using Utility;
using Utility.Server;

namespace C.Expedition.Object
{
	public class ExpeditionShowObject : ListObjectBase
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
			// Only the prefab references and the list position are taken over; Structure,
			// OpenQuestFlag and the chosen sprite group and frame are set later by Init.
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
		/// Divides each channel by 256 and maps zero or negative values to 0; for example clr(0,
		/// 16, 58, 200) gives about (0, 0.0625, 0.227, 0.781).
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
			var backColor = clr(0, 16, 58, 200);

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
				// DimColor reads SelectSpObject, so it has to follow the lookup above.
				DimColor();
			}
		}

		// 報酬の表示
		private void DisplayReward()
		{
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

				// Reward i goes into slot RewardIconNames[i], so the second reward fills Icon01.
				// Null entries leave their slot untouched.
				var targetName = "Advance_complete/" + RewardIconNames[i];

				var abInfo = rewardData.ToRewardObject().GetImageAssetBundleInfo();
				var abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
				// A null texture leaves the slot hidden. A quest that is not open gets its icon
				// tinted 0.6 grey like the rest of the dimmed row.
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

				G.Instance.StartCoroutine(abRequest.Load(null, false, true));
			}
		}

		private static string[] RewardIconNames = new string[]{ "Icon00", "Icon01", "Icon02", "Icon03" };


		/// <summary>
		/// Writes a fixed duration taken from the quest, not a live countdown.
		/// </summary>
		private void DisplayTimeRequired()
		{
			// 基本遠征時間を表示
			var leftTimeTransform = DynamicParts.transform.FindChild("LeftTime");
			leftTimeTransform.gameObject.SetActive(true);
			var leftTimeLabel = DynamicParts.transform.FindChild("LeftTime/Label").gameObject;
			var prefixLabel = DynamicParts.transform.FindChild("LeftTime/Prefix").gameObject;

			// BaseTimeRequired is in whole minutes, so the seconds always read 00. A value of 150
			// shows "2:30:00", and 1500 shows "25:00:00" because hours are floored total hours.
			var timeSpan = new TimeSpan(0, Structure.Quest.BaseTimeRequired, 0);
			var hours = (int)System.Math.Floor(timeSpan.TotalHours);
			var timeText = string.Format("{0}:{1:D2}:{2:D2}", hours, timeSpan.Minutes, timeSpan.Seconds);
			leftTimeLabel.GetComponent<UILabel>().text = timeText;


			var prefixText = "基本遠征時間";
			prefixLabel.GetComponent<UILabel>().text = prefixText;
		}


		public void UpdateView()
		{
			UpdateText(QuestName, Structure.Quest.Name);
			// レベルを表示
			BossLevel.GetComponent<UILabel>().text = Structure.Quest.Level.ToString();

			DisplayTimeRequired();

			DisplayReward();

		}

		/// <summary>
		/// Greys out a quest that is not open: text is set to 156/256 per channel, and images to
		/// white at alpha 166/256.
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
			// Child count 3 under Advance yields Icon00, Icon01 and Icon02. Names that are not
			// found are ignored.
			for(int i=0;i< lastadvance.childCount;i++)
			{
				changeDimColor(lastadvance.FindChild("Icon0" + i),textColor);
			}
			changeDimColor(DynamicParts.transform.FindChild("QuestName"),textColor);
			changeDimColor(DynamicParts.transform.FindChild("LabelHp"),textColor);
			changeDimColor(DynamicParts.transform.FindChild("LabelBossLv"),textColor);
		}

		/// <summary>
		/// A UISprite takes precedence over a UILabel. Null targets and nodes with neither
		/// component are left unchanged.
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
