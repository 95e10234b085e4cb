/*
 * Holds one map spot on the road between two areas, either a reward spot or a quest spot. A spot
 * links to its world, both end areas, an optional quest and reward, and the road icon drawn for
 * it. IsCleared checks a user's progress according to the spot type. Spots come from the G
 * singleton's DataThird. Get searches them by id and GetByQuest by quest key.
 */
using System;

using System.Collections.Generic;

namespace Models
{
	
/// <summary>マスターデータを取得 [TransmissionDataTable.SpotStructure]</summary>
public class SpotStructure : BaseStructure
{
    #region Variable
	/// <summary>ワールドマップ.ID</summary>
	public string WorldId { get; set; }
	/// <summary>スポット開放条件</summary>
	public List<RestrictionData> Restrictions { get; set; }
	/// <summary>イベント種別</summary>
	public string EventTypeKey { get; set; }
	/// <summary>POS情報</summary>
	public string PosKey { get; set; }
	/// <summary>スタートエリア</summary>
	public string StartAreaKey { get; set; }
	/// <summary>終了エリア</summary>
	public string EndAreaKey { get; set; }
	public RewardData RewardData { get; set; }
	public string QuestKey { get; set; }


	/// <summary>
	/// Compares the stored fields, the reward through RewardData.SameValue, and Restrictions
	/// element by element in order. A null list equals only another null list.
	/// </summary>
	public static bool SameValue(SpotStructure x, SpotStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.WorldId != y.WorldId) return false;
		if (x.EventTypeKey != y.EventTypeKey) return false;
		if (x.PosKey != y.PosKey) return false;
		if (x.StartAreaKey != y.StartAreaKey) return false;
		if (x.EndAreaKey != y.EndAreaKey) return false;
		if (x.QuestKey != y.QuestKey) return false;
		if(!Models.RewardData.SameValue(x.RewardData, y.RewardData)) return false;
		if(x.Restrictions != null && y.Restrictions != null)
		{
			if (x.Restrictions.Count != y.Restrictions.Count) return false;
			for (int i = 0; i < x.Restrictions.Count; i++) if (!RestrictionData.SameValue(x.Restrictions[i], y.Restrictions[i])) return false;
		}
		else if (x.Restrictions != null || y.Restrictions != null) return false;
		return true;
	}
	#endregion

	#region NotSerialized
	/// <summary>MapGimmickのキー</summary>
	[LitJson.NoExport]
	public string MapObjectKey { get { return string.Format("Road{0}_{1}_{2}", StartAreaKey, EndAreaKey, PosKey); ; } }
	/// <summary>ルートのキー</summary>
	[LitJson.NoExport]
	public string OnRoadKey { get { return AreaStructure.GetRoadKey(StartArea, EndArea); } }
	/// <summary> 探索してID一致のもの</summary>
	[LitJson.NoExport]
	public MapRoadIconStructure MapRoadIcon
	{
		// Linear scan of the world's RoadIcons for an id equal to MapObjectKey, and null when none
		// matches. That key keeps direction and position: start "3", end "12" and PosKey "1" give
		// "Road3_12_1". OnRoadKey is "Road3_12" for either direction.
		get
		{
			foreach (MapRoadIconStructure road in this.World.RoadIcons)
				if (road.Id == MapObjectKey) return road;
			return null;
		}
	}

	[LitJson.NoExport]
	public WorldStructure World { get { return WorldStructure.Get(WorldId); } }
	[LitJson.NoExport]
	public AreaStructure StartArea { get { return AreaStructure.Get(StartAreaKey); } }
	[LitJson.NoExport]
	public AreaStructure EndArea { get { return AreaStructure.Get(EndAreaKey); } }
	[LitJson.NoExport]
	public QuestStructure Quest { get { return QuestStructure.Get(QuestKey); } }
	
	/// <summary>報酬データ</summary>
	[LitJson.NoExport]
	public RewardObject RewardObject
	{
		// Null when the spot has no RewardData.
		get {
			if(RewardData!=null) {
				return RewardData.ToRewardObject();
			}
			return null;
		}
	}
	#endregion

	/// <summary>クリア済み</summary>
	public bool IsCleared(UserStructure user)
	{
		// A "reward" spot counts as cleared once the user's ClearedSpotIds holds this Id. A
		// "quest" spot defers to the user's record for the linked quest. Any other type, or a
		// quest spot whose QuestKey resolves to no quest, is never cleared.
		if(EventTypeKey == "reward") {
			if(user.ClearedSpotIds.Contains(Id)) {
				return true;
			}
			return false;
		}
		else {
			QuestStructure quest=Quest;
			if(EventTypeKey == "quest" && quest!=null) {
				UserQuestStructure userQuest=user.GetUQuest(quest.Id);
				if(userQuest.IsCleared) {
					return true;
				}
				return false;
			}
			else {
				return false;
			}
		}
	}

	#region 条件
	/// <summary>全ての区間開放条件を取得</summary>
	public List<RestrictionBase> GetAllRestrictions()
	{
		return new RestrictionHandler(Restrictions).GetAllRestrictions();
	}
	/// <summary>全ての開放条件を満たしているか</summary>
	public bool AllRestrictionIsCleared(UserStructure user)
	{
		return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
	}
	/// <summary>指定の開放条件を全て満たしているか</summary>
	public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
	{
		return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
	}
	/// <summary>指定の開放条件を取得</summary>
	public T GetRestrictionOf<T>() where T : RestrictionBase
	{
		return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
	}
	/// <summary>
	/// Uses a fixed newline joiner, unlike QuestStructure's summary methods, which take one.
	/// </summary>
	public string GetRestrictionSummaryText()
	{
		string summaryText = new RestrictionHandler(Restrictions).GetSummaryText("\n");
		if (String.IsNullOrEmpty(summaryText)) return string.Empty;
		return string.Format("開放条件\n{0}", summaryText);
	}
	#endregion

	#region Cache
	public static SpotStructure GetByQuest(QuestStructure quest)
	{
		// Linear scan returning the first spot whose QuestKey equals the quest's Id, or null.
		foreach(var st in Utility.Singleton<Utility.G>.Instance.DataThird.St.Spots) {
			if(st.QuestKey == quest.Id) {
				return st;
			}
		}
		return null;
	}

	public static SpotStructure Get(string key)
	{
		List<SpotStructure> all = All();
		SpotStructure st=BaseStructure.BinarySearchFromList<SpotStructure>(all,key);
		return st;
	}

	public static List<SpotStructure> All()
	{
		return Utility.Singleton<Utility.G>.Instance.DataThird.St.Spots;
	}
	#endregion
}
}
