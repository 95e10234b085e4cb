/*
 * Holds one card's master data: stats, skill ids, comments, level settings, flags, a nested move
 * setting and keys for asset bundles. Properties marked NoExport resolve those keys into related
 * records on every access by calling the other structures' Get methods, and CubeRate combines two
 * lookups. Static methods read the card list, which SetAll can replace through _all, and filter,
 * sort or count it. Instance methods pick out the quests whose TargetCardId is this card.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models
{
    public class CardStructure : BaseStructure
    {	
		public CardStructure (){}
		
		/// <summary>
		/// When non-null, All, and through it Get and GetByImageId, use this list instead of
		/// DataSecond.St.Cards. AllEnemies, AllNoEnemies and GetAllCardCountByType read DataSecond
		/// directly and ignore it.
		/// </summary>
		[NoExport]
		public static List<CardStructure> _all;
		
		public string ImageId{ get; set; }
		public string ViewId{ get; set; }
		public string Name{ get; set; }
		public int SortKey{ get; set; }
		public string TypeKey{ get; set; }
		public string RankKey{ get; set; }
		public int PowerMax{ get; set; }
		public int PowerMin{ get; set; }
		public int PowerGrowth{ get; set; }
		public int DefenceMax{ get; set; }
		public int DefenceMin{ get; set; }
		public int DefenceGrowth{ get; set; }
		public int HealMax{ get; set; }
		public int HealMin{ get; set; }
		public int HealGrowth{ get; set; }
		public int HpMax{ get; set; }
		public int HpMin{ get; set; }
		public int HpGrowth{ get; set; }
		public int SellGold{ get; set; }
		public int BattlePt{ get; set; }
		public string SkillId{ get; set; }
		public int SkillCount{ get; set; }
		public string LeaderSkillId{ get; set; }
		public string Comment{ get; set; }
		public string FirstGetComment{ get; set; }
		public string UnionResultComment{ get; set; }
		public string SkillComment{ get; set; }
		public int MaxLimitBreakCount{ get; set; }
		public int LimitBreakMaxlvup{ get; set; }
		public int DefaultMaxLevel{ get; set; }
		public int MaxLevel{ get; set; }
		public string LevelTableType{ get; set; }
		public string UnionKeikenTableType{ get; set; }
		public bool IsEnemy{ get; set; }
		public bool IsMonster{ get; set; }
		public bool IsSozai{ get; set; }
		public string SparkTextPrefabGroupKey{ get; set; }
		/// <summary>
		/// Compared through CardMoveSettingStructure.SameValue, which dereferences both sides, so
		/// SameValue below needs this set on both cards.
		/// </summary>
		public CardMoveSettingStructure MoveSetting{ get; set; }
		public string DotImagesAssetBundleInfoKey{ get; set; }
		public string StoryImageAssetBundleInfoKey{ get; set; }
		public string Image128x128AbInfoKey{ get; set; }
		public string Image140x140AbInfoKey{ get; set; }
		public string Image166x156AbInfoKey{ get; set; }
		public string Image480x480AbInfoKey{ get; set; }
		public string Image640x158AbInfoKey{ get; set; }
		public string Voice1AbInfoKey{ get; set; }
		public string Voice2AbInfoKey{ get; set; }
		public string Voice3AbInfoKey{ get; set; }
		public string Voice4AbInfoKey{ get; set; }
		
		/// <summary>
		/// Compares Id and then each stored field in turn, returning false at the first difference.
		/// Both cards must be non-null, since neither is checked. The NoExport lookup properties
		/// are not compared, while SortKey, ImageId and the asset keys are.
		/// </summary>
		public static bool SameValue(CardStructure x, CardStructure y)
		{
			if (x.Id != y.Id)
			{
				return false;
			}
			if (x.ViewId != y.ViewId)
			{
				return false;
			}
			if (x.Name != y.Name)
			{
				return false;
			}
			if (x.SortKey != y.SortKey)
			{
				return false;
			}
			if (x.TypeKey != y.TypeKey)
			{
				return false;
			}
			if (x.RankKey != y.RankKey)
			{
				return false;
			}
			if (x.PowerMax != y.PowerMax)
			{
				return false;
			}
			if (x.PowerMin != y.PowerMin)
			{
				return false;
			}
			if (x.PowerGrowth != y.PowerGrowth)
			{
				return false;
			}
			if (x.DefenceMax != y.DefenceMax)
			{
				return false;
			}
			if (x.DefenceMin != y.DefenceMin)
			{
				return false;
			}
			if (x.DefenceGrowth != y.DefenceGrowth)
			{
				return false;
			}
			if (x.HealMax != y.HealMax)
			{
				return false;
			}
			if (x.HealMin != y.HealMin)
			{
				return false;
			}
			if (x.HealGrowth != y.HealGrowth)
			{
				return false;
			}
			if (x.HpMax != y.HpMax)
			{
				return false;
			}
			if (x.HpMin != y.HpMin)
			{
				return false;
			}
			if (x.HpGrowth != y.HpGrowth)
			{
				return false;
			}
			if (x.SellGold != y.SellGold)
			{
				return false;
			}
			if (x.BattlePt != y.BattlePt)
			{
				return false;
			}
			if (x.SkillId != y.SkillId)
			{
				return false;
			}
			if (x.SkillCount != y.SkillCount)
			{
				return false;
			}
			if (x.LeaderSkillId != y.LeaderSkillId)
			{
				return false;
			}
			if (x.Comment != y.Comment)
			{
				return false;
			}
			if (x.FirstGetComment != y.FirstGetComment)
			{
				return false;
			}
			if (x.UnionResultComment != y.UnionResultComment)
			{
				return false;
			}
			if (x.SkillComment != y.SkillComment)
			{
				return false;
			}
			if (x.MaxLimitBreakCount != y.MaxLimitBreakCount)
			{
				return false;
			}
			if (x.LimitBreakMaxlvup != y.LimitBreakMaxlvup)
			{
				return false;
			}
			if (x.DefaultMaxLevel != y.DefaultMaxLevel)
			{
				return false;
			}
			if (x.MaxLevel != y.MaxLevel)
			{
				return false;
			}
			if (x.LevelTableType != y.LevelTableType)
			{
				return false;
			}
			if (x.UnionKeikenTableType != y.UnionKeikenTableType)
			{
				return false;
			}
			if (!CardMoveSettingStructure.SameValue(x.MoveSetting, y.MoveSetting))
			{
				return false;
			}
			if (x.ImageId != y.ImageId)
			{
				return false;
			}
			if (x.DotImagesAssetBundleInfoKey != y.DotImagesAssetBundleInfoKey)
			{
				return false;
			}
			if (x.StoryImageAssetBundleInfoKey != y.StoryImageAssetBundleInfoKey)
			{
				return false;
			}
			if (x.Image128x128AbInfoKey != y.Image128x128AbInfoKey)
			{
				return false;
			}
			if (x.Image140x140AbInfoKey != y.Image140x140AbInfoKey)
			{
				return false;
			}
			if (x.Image166x156AbInfoKey != y.Image166x156AbInfoKey)
			{
				return false;
			}
			if (x.Image480x480AbInfoKey != y.Image480x480AbInfoKey)
			{
				return false;
			}
			if (x.Image640x158AbInfoKey != y.Image640x158AbInfoKey)
			{
				return false;
			}
			if (x.Voice1AbInfoKey != y.Voice1AbInfoKey)
			{
				return false;
			}
			if (x.Voice2AbInfoKey != y.Voice2AbInfoKey)
			{
				return false;
			}
			if (x.Voice3AbInfoKey != y.Voice3AbInfoKey)
			{
				return false;
			}
			if (x.Voice4AbInfoKey != y.Voice4AbInfoKey)
			{
				return false;
			}
			if (x.IsEnemy != y.IsEnemy)
			{
				return false;
			}
			if (x.IsMonster != y.IsMonster)
			{
				return false;
			}
			if (x.IsSozai != y.IsSozai)
			{
				return false;
			}
			if (x.SparkTextPrefabGroupKey != y.SparkTextPrefabGroupKey)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each lookup property below passes its key to the target type's Get on every read and
		/// caches nothing, so it reflects the current master list.
		/// </summary>
		[NoExport]
		public AssetBundleInfoStructure DotImagesAssetBundleInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.DotImagesAssetBundleInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure StoryImageAssetBundleInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.StoryImageAssetBundleInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Image128x128AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Image128x128AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Image140x140AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Image140x140AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Image166x156AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Image166x156AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Image480x480AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Image480x480AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Image640x158AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Image640x158AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Voice1AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Voice1AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Voice2AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Voice2AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Voice3AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Voice3AbInfoKey); 
			}
		}
		
		[NoExport]
		public AssetBundleInfoStructure Voice4AbInfo
		{
			get { 
				return AssetBundleInfoStructure.Get (this.Voice4AbInfoKey); 
			}
		}
		
		/// <summary>
		/// Resolved from RankKey. CubeSell reads Id from this result, so it needs RankKey to
		/// resolve to a record.
		/// </summary>
		[NoExport]
		public CardRankStructure Rank
		{
			get { 
				return CardRankStructure.Get (this.RankKey); 
			}
		}
		
		[NoExport]
		public CardTypeStructure Type
		{
			get { 
				return CardTypeStructure.Get (this.TypeKey); 
			}
		}
		
		[NoExport]
	    public CardSkillStructure Skill
	    {
	        get
	        {
	            return CardSkillStructure.Get(this.SkillId);
	        }
	    }
	    [NoExport]
	    public LeaderCardSkillStructure LeaderSkill
	    {
	        get
	        {
	            return LeaderCardSkillStructure.Get(this.LeaderSkillId);
	        }
	    }
	    /// <summary>
	    /// True when CardEvolutionStructure.GetByTargetCard finds a record for this card; IsEvBase
	    /// does the same with GetByBaseCard.
	    /// </summary>
	    [NoExport]
	    public bool IsEvTarget
	    {
	        get
	        {
		        Models.CardEvolutionStructure app = CardEvolutionStructure.GetByTargetCard(this);
		        if (app != null)
		        {
		            return true;
		        }
		        return false;
	        }
	    }
	    [NoExport]
	    public bool IsEvBase
	    {
	        get
	        {
		        Models.CardEvolutionStructure app = CardEvolutionStructure.GetByBaseCard(this);
		        if (app != null)
		        {
		            return true;
		        }
		        return false;
	        }
	    }
	    /// <summary>
	    /// Delegates to CardEvolutionStructure.IsMaterialCard; unlike the two properties above, it
	    /// does not test for a found record itself.
	    /// </summary>
	    [NoExport]
	    public bool IsEvMaterial
	    {
	        get
	        {
	            return CardEvolutionStructure.IsMaterialCard(this);
	        }
	    }
	    [NoExport]
	    public CubeSellStructure CubeSell
	    {
	        get
	        {
	            // Looks the record up by the rank's Id, not by RankKey.
	            return CubeSellStructure.GetByCardRank(this.Rank.Id);
	        }
	    }
	    /// <summary>
	    /// A per-card rate from CubeSellRateStructure keyed by this card's Id wins. Otherwise
	    /// TradeNum of the rank-based CubeSell record is used, and with neither the rate is 0.
	    /// </summary>
	    [NoExport]
	    public int CubeRate
	    {
	        get
	        {
		        int tradeRate = 0;
		        CubeSellRateStructure cubeSellRate = CubeSellRateStructure.Get(this.Id);
		        if (cubeSellRate != null)
		        {
		            tradeRate = cubeSellRate.TradeRate;
		        }
		        else
		        {
		            CubeSellStructure cubeSell = this.CubeSell;
		            if (cubeSell != null)
		            {
		                tradeRate = cubeSell.TradeNum;
		            }
		        }
		        return tradeRate;
	        }
	    }
	    /// <summary>
	    /// Scans every quest from QuestStructure.All() for a TargetCardId equal to this Id. It then
	    /// orders the matches by the position of the first LeaderOnly action in each quest's
	    /// CardAbility.ActionDatas.
	    /// </summary>
	    public List<QuestStructure> GetCardQuests()
	    {
	        List<QuestStructure> list = new List<QuestStructure>();
	        foreach (QuestStructure current in QuestStructure.All())
	        {
	            if (current.TargetCardId != this.Id)
	            {
	                continue;
	            }
	            list.Add(current);
	        }
	        list.Sort((QuestStructure a, QuestStructure b) => {
	            // FindIndex returns -1 when no LeaderOnly action exists, so such quests sort
	            // first: indexes -1 and 2 give -1 - 2 = -3, which places the first quest ahead.
	            // List.Sort is not stable, so ties keep no fixed order.
	            int compOrderA = a.CardAbility.ActionDatas.FindIndex((C.NewQuestBattle.Model.BattleActionDataStructure x) =>
	                x.StateKey == "LeaderOnly"
	            );
	            int compOrderB = b.CardAbility.ActionDatas.FindIndex((C.NewQuestBattle.Model.BattleActionDataStructure x) =>
	                x.StateKey == "LeaderOnly"
	            );
	            return compOrderA - compOrderB;
	        });
	        return list;
	    }
	    /// <summary>
	    /// Like GetCardQuests but unsorted. It keeps only quests whose RestrictionGetCard
	    /// restrictions are all cleared by this user for this card, as decided by
	    /// AllRestrictionIsClearedBy. The result keeps the order of QuestStructure.All().
	    /// </summary>
	    public List<QuestStructure> GetGetCardRestictedCardQuests(UserStructure user)
	    {
	        List<QuestStructure> quests = new List<QuestStructure>();
	        foreach (QuestStructure quest in QuestStructure.All())
	        {
	            if (quest.TargetCardId != this.Id)
	            {
	                continue;
	            }
	            if (quest.AllRestrictionIsClearedBy<RestrictionGetCard>(user, this.Id))
	            {
	                quests.Add(quest);
	            }
	        }
	        return quests;
	    }
	    /// <summary>
	    /// Searches All(), so a list given to SetAll is used when set; the search itself is done by
	    /// BaseStructure.BinarySearchFromList.
	    /// </summary>
	    public static CardStructure Get(string key)
	    {
	        List<CardStructure> all = CardStructure.All();
	        CardStructure result = BaseStructure.BinarySearchFromList<CardStructure>(all, key);
	        return result;
	    }

		/// <summary>
		/// Linear scan that returns the first card whose ImageId equals the argument, or null when
		/// none does. If several match, the earliest in All() wins.
		/// </summary>
		public static CardStructure GetByImageId(string imageId)
		{
            foreach (CardStructure item in All())
            {
                if (item.ImageId == imageId)
                {
					return item;
                }
            }
			return null;
		}
	    
	    /// <summary>
	    /// Passing null restores the DataSecond list as the source for All.
	    /// </summary>
	    public static void SetAll(List<CardStructure> all)
	    {
	        _all = all;
	    }
	    
	    /// <summary>
	    /// Checked on each call, so SetAll takes effect at once for later calls to All, Get and
	    /// GetByImageId.
	    /// </summary>
	    public static List<CardStructure> All()
	    {
	        if (_all != null)
	        {
	            return _all;
	        }
	        return Singleton<Utility.G>.Instance.DataSecond.St.Cards;
	    }

		/// <summary>
		/// Collects cards with IsEnemy set, in ascending SortKey order. The returned list is new,
		/// so sorting it leaves the master list's order unchanged.
		/// </summary>
		public static List<CardStructure> AllEnemies()
		{
			List<CardStructure> arrayList = new List<CardStructure>();
			for (int i = 0; i < Singleton<Utility.G>.Instance.DataSecond.St.Cards.Count; i++)
			{
				if (Singleton<Utility.G>.Instance.DataSecond.St.Cards[i].IsEnemy)
				{
					arrayList.Add(Singleton<Utility.G>.Instance.DataSecond.St.Cards[i]);
				}
			}
			// Subtracting the SortKeys gives a negative result when a comes first, so the order is
			// ascending: SortKey 3 and 10 give -7.
			arrayList.Sort((CardStructure a, CardStructure b) =>
				a.SortKey - b.SortKey
			);
			return arrayList;
		}
		
		/// <summary>
		/// The complement of AllEnemies: cards without IsEnemy, also sorted by ascending SortKey
		/// into a new list.
		/// </summary>
		public static List<CardStructure> AllNoEnemies()
		{
			List<CardStructure> arrayList = new List<CardStructure>();
			for (int i = 0; i < Singleton<Utility.G>.Instance.DataSecond.St.Cards.Count; i++)
			{
				if (!Singleton<Utility.G>.Instance.DataSecond.St.Cards[i].IsEnemy)
				{
					arrayList.Add(Singleton<Utility.G>.Instance.DataSecond.St.Cards[i]);
				}
			}
			arrayList.Sort((CardStructure a, CardStructure b) =>
				a.SortKey - b.SortKey
			);
			return arrayList;
		}
        /// <summary>
        /// Counts cards whose resolved Type has a KeyName equal to the argument, so the argument is
        /// a key name, not a type Id. Each card's TypeKey must resolve, because Type is
        /// dereferenced.
        /// </summary>
        public static int GetAllCardCountByType(string type)
		{
        	return Singleton<Utility.G>.Instance.DataSecond.St.Cards.FindAll ((CardStructure card) => 
				{
					return card.Type.KeyName == type;
				}
			).Count;
		}
	}
}
