/*
 * Holds one card rarity record and derives from it the maximum card level and the sprite names
 * used for its icon, card frame and image. Records are read from DataThird.St.CardRanks on the
 * Singleton<Utility.G> instance. Get finds one by key through BaseStructure.BinarySearchFromList,
 * and SameValue compares two by value.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models
{
	/// <summary>
	/// カードレア度構造体
	/// </summary>	
    public class CardRankStructure : BaseStructure
    {	
		public CardRankStructure (){}
		
		/// <summary>
		/// 名称
		/// </summary>
		public string Name{ get; set; }
		/// <summary>
		/// 略称
		/// </summary>
		public string Abbr{ get; set; }
		/// <summary>
		/// Selects the sprite names below; the values 1 to 6 each have their own names.
		/// </summary>
		public int IntVal{ get; set; }
		/// <summary>
		/// 限界突破前の最大レベル
		/// </summary>
		public int DefaultMaxLevel{ get; set; }
		/// <summary>
		/// 最大突破限界数
		/// </summary>
		public int LimitBreakCount{ get; set; }
		/// <summary>
		/// 1回の突破で上がるレベル数
		/// </summary>
		public int LimitBreakMaxlvup{ get; set; }
		/// <summary>
		/// Stored as given and compared by SameValue; the MaxLevel property below computes its own
		/// value and does not read this one.
		/// </summary>
		public int MaxLv{ get; set; }
		
		/// <summary>
		/// Two nulls are equal and a single null is not; every declared property is compared, but
		/// Id is not.
		/// </summary>
		public static bool SameValue(CardRankStructure x, CardRankStructure y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			if (x.Name != y.Name)
			{
				return false;
			}
			if (x.Abbr != y.Abbr)
			{
				return false;
			}
			if (x.IntVal != y.IntVal)
			{
				return false;
			}
			if (x.DefaultMaxLevel != y.DefaultMaxLevel)
			{
				return false;
			}
			if (x.LimitBreakCount != y.LimitBreakCount)
			{
				return false;
			}
			if (x.LimitBreakMaxlvup != y.LimitBreakMaxlvup)
			{
				return false;
			}
			if (x.MaxLv != y.MaxLv)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// カードの最大レベル
		/// </summary>
		[NoExport]
		public int MaxLevel
		{
			// Level cap after all limit breaks: with DefaultMaxLevel 50, LimitBreakCount 4 and
			// LimitBreakMaxlvup 5 it returns 50 + 4 * 5 = 70.
			get {
		        return this.DefaultMaxLevel + (this.LimitBreakCount * this.LimitBreakMaxlvup);			
			}
		}
		
		/// <summary>
		/// IntVal 1 and any value outside 1 to 6 share the default branch, so an unexpected rank
		/// shows the rank 1 sprite. The two properties below follow the same mapping.
		/// </summary>
		[NoExport]
		public string RateIconSpriteName
		{
		    get {
		        string spriteName = string.Empty;
		        switch (this.IntVal)
		        {
		        case 1:
		        default:
		            spriteName = "IconRank01_N";
		            break;
		        case 2:
		            spriteName = "IconRank02_N+";
		            break;
		        case 3:
		            spriteName = "IconRank03_R";
		            break;
		        case 4:
		            spriteName = "IconRank04_SR";
		            break;
		        case 5:
		            spriteName = "IconRank05_UR";
		            break;
		        case 6:
		            spriteName = "IconRank06_LGR";
		            break;
		        }
		        return spriteName;
		    }
		}

		[NoExport]
		public string RateUcardSpriteName
		{
		    get {
		        string spriteName = string.Empty;
		        switch (this.IntVal)
		        {
		        case 1:
		        default:
		            spriteName = "UcardRank01_N";
		            break;
		        case 2:
		            spriteName = "UcardRank02_N+";
		            break;
		        case 3:
		            spriteName = "UcardRank03_R";
		            break;
		        case 4:
		            spriteName = "UcardRank04_SR";
		            break;
		        case 5:
		            spriteName = "UcardRank05_UR";
		            break;
		        case 6:
		            spriteName = "UcardRank06_LGR";
		            break;
		        }
		        return spriteName;
		    }
		}
		
		[NoExport]
		public string RateImageSpriteName
		{
		    get {
		        string spriteName = string.Empty;
		        switch (this.IntVal)
		        {
		        case 1:
		        default:
		            spriteName = "image_n";
		            break;
		        case 2:
		            spriteName = "image_n+";
		            break;
		        case 3:
		            spriteName = "image_r";
		            break;
		        case 4:
		            spriteName = "image_sr";
		            break;
		        case 5:
		            spriteName = "image_ur";
		            break;
		        case 6:
		            spriteName = "image_lgr";
		            break;
		        }
		        return spriteName;
		    }
		}
	    /// <summary>
	    /// Searches the list from All() through BaseStructure.BinarySearchFromList; what it returns
	    /// for an unknown key depends on that helper.
	    /// </summary>
	    public static CardRankStructure Get(string key)
	    {
	        List<CardRankStructure> all = CardRankStructure.All();
	        CardRankStructure result = BaseStructure.BinarySearchFromList<CardRankStructure>(all, key);
	        return result;
	    }
	    
	    /* 全てのカードレア度のリストを取得 */
	    public static List<CardRankStructure> All()
	    {
	        // Each call reads the list from the singleton again, so Get and All see whatever list
	        // it currently holds.
	        return Singleton<Utility.G>.Instance.DataThird.St.CardRanks;
	    }
	}
}
