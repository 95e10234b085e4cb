/*
 * Tracks a user's run of one expedition quest. Its Id names the ExpeditionQuestStructure, a
 * non-empty SelectDeckKey marks it running, and the finish time is StartTime plus TimeRequired
 * minutes, compared with the local clock. The two comparers order lists either by quest attributes
 * or by finish time.
 */
using System;
using System.Collections.Generic;
using Models.Util;

namespace Models
{
	public class UserExpeditionQuestStructure : BaseStructure
	{
		public static List<UserExpeditionQuestStructure> AllQuests = null; // 依存関係対応で、クエスト円は外から突っ込む。

		public UserExpeditionQuestStructure() : base() {}

		public UtilTime StartTime { get; set; }
		public int TimeRequired { get; set; }
		public string SelectDeckKey { get; set; }
		public bool HasCleared { get; set; }

		public static int CompareQuestLevelBaseTimeId(UserExpeditionQuestStructure x, UserExpeditionQuestStructure y)
		{
			var qx = x.Quest;
			var qy = y.Quest;
			return ExpeditionQuestStructure.CompareLevelBaseTimeId(qx, qy);
		}

		public static int CompareRemainTimeLevelBaseTimeId(UserExpeditionQuestStructure x, UserExpeditionQuestStructure y)
		{
			// 終わってる物は、レベルベースで比較
			if (x.HasFinished() && y.HasFinished())
			{
				return CompareQuestLevelBaseTimeId(x, y);
			}
		
			// 終わってない物は、残り時間でしょ？
			return DateTime.Compare(x.GetFinishDateTime(), y.GetFinishDateTime());
		}

		public ExpeditionQuestStructure Quest { get { return ExpeditionQuestStructure.Get(this.Id); } }

		public bool IsRunning()
		{
			return !string.IsNullOrEmpty(this.SelectDeckKey);
		}

		public bool HasFinished()
		{
			return GetFinishDateTime() < DateTime.Now;
		}

		public DateTime GetFinishDateTime()
		{
			return StartTime.GetDateTime() + new TimeSpan(0, TimeRequired, 0);
		}

	}
}
