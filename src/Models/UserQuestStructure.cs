/*
 * Tracks a user's progress on one quest: stage indexes started and cleared, opened secret boxes, a
 * per-day play count, and creation and clear times. Stage progress is indexed by position in the
 * quest's StageIds, while whether the quest itself is cleared depends only on ClearedDt.
 */
using System;
using System.Collections.Generic;

namespace Models
{
	// UserQuestStructureの構造
	//     
	//     id:
	//         ClearedStageIndex	
	//         StartedStageIndex	
	//         SerectBoxIndex	
	//         DailyCount	
	//         CreatedDt	
	//         ClearedDt	
	//         
	// 
	public class UserQuestStructure : BaseStructure
	{
		public UserQuestStructure()
		{
		}
		
		public List<int> ClearedStageIndex { get; set; }
		public List<int> StartedStageIndex { get; set; }
		public List<int> OpenedSecretBoxIndexes { get; set; }
		public Dictionary<string, int> DailyCount { get; set; }
		
		
		public Models.Util.UtilTime CreatedDt { get; set; }
		public Models.Util.UtilTime ClearedDt { get; set; }
		
		public static UserQuestStructure CreateFromQuest(QuestStructure quest)
		{
			// Starts with empty collections and no dates, so IsNew is true and IsCleared is false
			// until progress is recorded.
			UserQuestStructure ret = new UserQuestStructure() {
				Id = quest.Id,
				ClearedStageIndex = new List<int>(),
				StartedStageIndex = new List<int>(),
				OpenedSecretBoxIndexes = new List<int>(),
				DailyCount = new Dictionary<string, int>(),
				CreatedDt = null,
				ClearedDt = null
			};
			
			return ret;
		}
		
		public QuestStructure Quest
		{
			get { return QuestStructure.Get(Id); }
		}
		
		public bool CanGo
		{
			get {
				// Random-stage quests stay playable after clearing; other quests close once
				// ClearedDt is set.
				if (Quest.StageChoiceType == "random") {
					return true;
				}
				if (IsCleared) {
					return false;
				}
				return true;
			}
		}
		
		public bool AllStageIsCleared
		{
			get {
				QuestStructure quest = Quest;
				List<string> stageIds = quest.StageIds;
				// Checks every index from 0 to StageIds.Count-1; extra or repeated cleared indexes
				// are ignored, and a quest with no stages counts as all cleared.
				for (int i = 0; i < stageIds.Count; ++i) {
					if (!ClearedStageIndex.Contains(i)) {
						return false;
					}
				}
				return true;
			}	
		}
		
		public void SetClearedStageIndex(int index)
		{
			// No duplicate check, so clearing a stage twice stores its index twice.
			ClearedStageIndex.Add(index);
		}
		
		public bool IsStartedStageIndex(int index)
		{
			return StartedStageIndex.Contains(index);
		}
		
		public bool IsCleared
		{
			get {
				if (ClearedDt != null) {
					return true;
				}
				return false;
			}
		}
		
		public bool IsNew
		{
			get { return StartedStageIndex.Count == 0; }
		}
		
		public void UpdateDailyCount(int count)
		{
			// The key is the local date, for example 251231 for the last day of a year. A
			// missing key starts from zero.
			DateTime now = DateTime.Now;
			string key = now.ToString("yyMMdd");
			DailyCount[key] = (DailyCount.ContainsKey(key) ? DailyCount[key] : 0) + count;
		}
		
		public int GetDailyCount()
		{
			DateTime now = DateTime.Now;
			string key = now.ToString("yyMMdd");
			// Returns zero on a day that has no entry yet, including right after CreateFromQuest.
			return DailyCount.ContainsKey(key) ? DailyCount[key] : 0;
		}
	}
}
