/*
 * Holds one quest's master record: sort keys, type, area or chapter, stage ids, rewards, and two
 * restriction lists, one for opening the quest and one for departing on it. Related records such
 * as stages, target card, area, chapter, story and battle condition are resolved through each
 * type's Get on every access. Main quests chain to their parent through PrevKey. All normally
 * reads quests from the G singleton's DataFirst, but a list passed to SetAll replaces that source
 * for Get, All and AreaStructure.GetQuests.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.QuestStructure]</summary>
public class QuestStructure : BaseStructure
{
    #region Variable
	//master ソート順2
	public int SortKey { get; set; }
	//master quest/mainquest
	public int QuestSortType { get; set; }
	/// <summary>クエスト種別</summary>
	public string QuestType { get; set; }
	/// <summary>クエストアイコン種別</summary>
	public string QuestIconType { get; set; }
	/// <summary>クエスト名</summary>
	public string Name { get; set; }
	/// <summary>エリアクエスト：ワールドマップ.ID,メインクエスト:章ID </summary>
	public string ChapterId { get; set; }
	/// <summary>エリアクエスト：フィールドID</summary>
	public string AreaId { get; set; }
	/// <summary>ターゲットカード</summary>
	public string TargetCardId { get; set; }
	/// <summary>クエストPt(ミッション達成ポイント)</summary>
	public int QuestPt { get; set; }
	/// <summary>ボスレベル</summary>
	public int BossLevel { get; set; }
	/// <summary>ステージ選択種別（0:順番にすすむ,1:選択可能）</summary>
	public string StageChoiceType { get; set; }
	/// <summary>ステージIDリスト</summary>
	public List<string> StageIds { get; set; }
	/// <summary>クエスト開始時ストーリー</summary>
	public string OpenStoryId { get; set; }
	/// <summary>クエスト開放条件</summary>
	public List<RestrictionData> Restrictions { get; set; }
	/// <summary>クエスト武具スキル</summary>
	public string CardAbilityId { get; set; }
	/// <summary>初回クリア報酬</summary>
	public RewardData ClearRewardData { get; set; }
	/// <summary>完了報酬</summary>
	public List<RewardData> CompleteRewardDatas { get; set; }
	/// <summary>廃墟遺産輝く箱出現確率</summary>
	public string SecretBoxAppearRateKey { get; set; }
	/// <summary>バトルコンディション</summary>
	public string BattleConditionKey { get; set; }
	/// <summary>敵の属性</summary>
	public string EnemyType { get; set; }
	/// <summary>デバッグフラグ</summary>
	public bool IsDebug { get; set; }
	/// <summary> クエスト出発条件</summary>
	public List<RestrictionData> DepartRestrictions { get; set; }

	/// <summary>
	/// Compares the scalar fields first, then StageIds in order, the first-clear reward,
	/// CompleteRewardDatas and Restrictions element by element in order. A null list equals only
	/// another null list.
	/// </summary>
	public static bool SameValue(QuestStructure x, QuestStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.SortKey != y.SortKey) return false;
		if (x.QuestSortType != y.QuestSortType) return false;
		if (x.QuestType != y.QuestType) return false;
		if (x.QuestIconType != y.QuestIconType) return false;
		if (x.Name != y.Name) return false;
		if (x.ChapterId != y.ChapterId) return false;
		if (x.AreaId != y.AreaId) return false;
		if (x.TargetCardId != y.TargetCardId) return false;
		if (x.QuestPt != y.QuestPt) return false;
		if (x.BossLevel != y.BossLevel) return false;
		if (x.StageChoiceType != y.StageChoiceType) return false;
		if (x.OpenStoryId != y.OpenStoryId) return false;
		if (x.CardAbilityId != y.CardAbilityId) return false;
		if (x.SecretBoxAppearRateKey != y.SecretBoxAppearRateKey) return false;
		if (x.BattleConditionKey != y.BattleConditionKey) return false;
		if (x.EnemyType != y.EnemyType) return false;
		if (x.IsDebug != y.IsDebug) return false;
		if(x.StageIds != null && y.StageIds != null)
		{
			if (x.StageIds.Count != y.StageIds.Count) return false;
			for (int i = 0; i < x.StageIds.Count; i++) if (x.StageIds[i] != y.StageIds[i]) return false;
		}
		else if (x.StageIds != null || y.StageIds != null) return false;
		if(!RewardData.SameValue(x.ClearRewardData, y.ClearRewardData)) return false;
		if(x.CompleteRewardDatas != null && y.CompleteRewardDatas != null)
		{
			if (x.CompleteRewardDatas.Count != y.CompleteRewardDatas.Count) return false;
			for (int i = 0; i < x.CompleteRewardDatas.Count; i++) if (!RewardData.SameValue(x.CompleteRewardDatas[i], y.CompleteRewardDatas[i])) return false;
		}
		else if (x.CompleteRewardDatas != null || y.CompleteRewardDatas != null) return false;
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
	/// <summary>
	/// This and the lookups below call the target type's Get again on every access; nothing is kept
	/// between calls.
	/// </summary>
	[LitJson.NoExport]
	public CardTypeStructure GetEnemyType { get { return CardTypeStructure.Get(EnemyType); } }
	
	[LitJson.NoExport]
	public BattleConditionStructure BattleCondition { get { return BattleConditionStructure.Get(BattleConditionKey); } }
	
	[LitJson.NoExport]
	public SecretBoxAppearRateTypeStructure SecretBoxAppearRateType { get { return SecretBoxAppearRateTypeStructure.Get(SecretBoxAppearRateKey); } }
	
	[LitJson.NoExport]
	public StoryStructure OpenStory { get { return StoryStructure.Get(OpenStoryId); } }
	
	/// <summary> 最後のステージ</summary>
	[LitJson.NoExport]
	public StageStructure LastStage { get { List<StageStructure> ret = Stages; return ret[ret.Count - 1]; } }
	/// <summary> 始まりから終わりのステージ</summary>
	[LitJson.NoExport]
	public List<StageStructure> Stages
	{
		// Builds a new list from StageIds in order on each access. LastStage and GetStageByIndex
		// both rebuild it, and every id takes a slot whatever StageStructure.Get returns for it.
		get {
			List<StageStructure> result = new List<StageStructure>();
			foreach (string stageKey in StageIds) result.Add(StageStructure.Get(stageKey));
			return result;
		}
	}

	[LitJson.NoExport]
	public CardStructure TargetCard { get { return CardStructure.Get(TargetCardId); } }
	[LitJson.NoExport]
	public CardAbilityStructure CardAbility { get { return CardAbilityStructure.Get(CardAbilityId); } }
	[LitJson.NoExport]
	public AreaStructure Area { get { return AreaStructure.Get(AreaId); } }
	[LitJson.NoExport]
	public ChapterStructure Chapter { get { return ChapterStructure.Get(ChapterId); } }
	
		
	/// <summary> 親クエスト</summary>
	[LitJson.NoExport]
	public string PrevKey
	{
		get {
			// Only main quests chain, and the parent key comes from QuestSortType, not from Id:
			// QuestSortType 5 gives "main4". The start quest (IsDefault) has no parent and gets
			// null.
			if (QuestType != "main") return null;
			if (IsDefault) return null;
			int prevValue = QuestSortType - 1;
			return string.Format("main{0}", prevValue);
		}
	}

	/// <summary>始まりのメインクエスト</summary>
	[LitJson.NoExport]
	public bool IsDefault
	{
		get {
			// Only a main quest whose Id is exactly "main0" is the start of the chain.
			if (QuestType != "main") return false;
			if (Id == "main0") return true;
			return false;
		}
	}
	#endregion
	
	#region 出発条件
	/// <summary>全ての区間開放条件を取得</summary>
	public List<RestrictionBase> GetAllDepartRestrictions()
	{
		return new RestrictionHandler(DepartRestrictions).GetAllRestrictions();
	}
	/// <summary>全ての開放条件を満たしているか</summary>
	public bool AllDepartRestrictionIsCleared(UserStructure user)
	{
		return new RestrictionHandler(DepartRestrictions).AllRestrictionIsCleared(user);
	}
	/// <summary>
	/// Returns string.Empty when the handler's summary is null or empty, so no bare header is
	/// shown. Otherwise the summary is prefixed with the header line. joinner is passed on to
	/// RestrictionHandler.GetSummaryText.
	/// </summary>
	public string GetDepartRestrictionSummaryText(string joinner)
	{
		string summaryText = new RestrictionHandler(DepartRestrictions).GetSummaryText(joinner);
		if (String.IsNullOrEmpty(summaryText)) return string.Empty;
		return string.Format("出発条件\n{0}", summaryText);
	}
	#endregion

	#region Method
	/// <summary>
	/// Rebuilds Stages on each call and returns null for an index at or past the end.
	/// </summary>
	public StageStructure GetStageByIndex(int index)
	{
		List<StageStructure> all = Stages;
		if (index >= all.Count) return null;
		return all[index];
	}
	
	/// <summary>
	/// Returns null when there are no complete rewards or index is past the end. Otherwise that
	/// entry is converted with ToRewardObject.
	/// </summary>
	public RewardObject GetCompleteRewardByIndex(int index)
	{
		if (CompleteRewardDatas == null || CompleteRewardDatas.Count <= index) return null;
		return CompleteRewardDatas[index].ToRewardObject();
	}
	#endregion
	
	#region 開放条件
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
	/// Same shape as GetDepartRestrictionSummaryText, but over Restrictions and with the
	/// opening-condition header.
	/// </summary>
	public string GetRestrictionSummaryText(string joinner)
	{
		string summaryText = new RestrictionHandler(Restrictions).GetSummaryText(joinner);
		if (String.IsNullOrEmpty(summaryText)) return string.Empty;
		return string.Format("開放条件\n{0}", summaryText);
	}
	#endregion
	
	#region Cache
	public static QuestStructure Get(string key)
	{
		List<QuestStructure> all = All();
		QuestStructure st=BaseStructure.BinarySearchFromList<QuestStructure>(all,key);
		return st;
	}

	//デバッグ用クエスト情報
	[LitJson.NoExport]
	public static List<QuestStructure> _all;
	/// <summary>
	/// A non-null list overrides DataFirst for All; passing null makes All read DataFirst again.
	/// </summary>
	public static void SetAll(List<QuestStructure> all)
	{
		_all=all;
	}
	public static List<QuestStructure> All()
	{
		if(_all!=null) return _all;

		return Utility.Singleton<Utility.G>.Instance.DataFirst.St.Quests;
	}
	#endregion
}
}
