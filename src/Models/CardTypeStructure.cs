/*
 * Holds one card type record with a name, a key name and a display order, and maps the key name to
 * icon and party-line sprite names. It also finds types by key or by key name in
 * DataThird.St.CardTypes on the Singleton<Utility.G> instance.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models
{
	/// <summary>
	/// カードタイプ構造体
	/// </summary>	
    public class CardTypeStructure : BaseStructure
    {	
		public CardTypeStructure (){}
		
		/// <summary>
		/// 名称
		/// </summary>
		public string Name{ get; set; }
		/// <summary>
		/// キー名
		/// </summary>
		public string KeyName{ get; set; }
		/// <summary>
		/// 表示順
		/// </summary>
		public int Order{ get; set; }
		
		/// <summary>
		/// Two nulls are equal and a single null is not; Name, KeyName and Order are compared, but
		/// Id is not.
		/// </summary>
		public static bool SameValue(CardTypeStructure x, CardTypeStructure y)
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
			if (x.KeyName != y.KeyName)
			{
				return false;
			}
			if (x.Order != y.Order)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// 属性アイコンのスプライトファイル名を取得
		/// </summary>
		[NoExport]
		public string IconSpriteName
		{
		    get {
				string str = string.Empty;
				// fire, any unlisted KeyName and a null KeyName all fall to the default branch and
				// get the fire icon. TypelineSpriteName below uses the same six keys and the same
				// default.
				switch (KeyName)
			    {
					case "fire":
					    default:
					        str = "IconFire";
					        break;
					case "water":
					        str = "IconWater";
					        break;
					case "earth":
					        str = "IconEath";
					        break;
					case "thunder":
					        str = "IconThunder";
					        break;
					case "ha":
					        str = "IconHa";
					        break;
					case "ja":
					        str = "IconDevil";
					        break;
				}
				return str;
		    }
		}
		
		/// <summary>
		/// パーティ編成中のキャラクター背景帯のスプライトファイル名を取得
		/// </summary>
		[NoExport]
		public string TypelineSpriteName
		{
		    get {
				string str = string.Empty;
				switch (KeyName)
			    {
					case "fire":
					    default:
					        str = "UcardIconParty_Fire";
					        break;
					case "water":
					        str = "UcardIconParty_Water";
					        break;
					case "earth":
					        str = "UcardIconParty_Earth";
					        break;
					case "thunder":
					        str = "UcardIconParty_Thunder";
					        break;
					case "ha":
					        str = "UcardIconParty_Ha";
					        break;
					case "ja":
					        str = "UcardIconParty_Ja";
					        break;
				}
				return str;
		    }
		}
		
	    /// <summary>
	    /// Looks up by the record key through BaseStructure.BinarySearchFromList, whereas
	    /// GetByKeyName below matches KeyName by linear search.
	    /// </summary>
	    public static CardTypeStructure Get(string key)
	    {
	        List<CardTypeStructure> all = CardTypeStructure.All();
	        CardTypeStructure result = BaseStructure.BinarySearchFromList<CardTypeStructure>(all, key);
	        return result;
	    }
	    
	    /* 全てのカードタイプのリストを取得 */
	    public static List<CardTypeStructure> All()
	    {
	        return Singleton<Utility.G>.Instance.DataThird.St.CardTypes;
	    }
	    
		/// <summary>
		/// Uses ordinal string equality, so a null argument matches only a null KeyName.
		/// </summary>
		public bool IsKeyName(string keyname)
		{
			return this.KeyName == keyname;
		}
		
		/// <summary>
		/// Returns the first type whose KeyName equals the argument exactly, comparing
		/// case-sensitively, or null when List.Find finds none.
		/// </summary>
		public static CardTypeStructure GetByKeyName(string keyname)
		{
			return All().Find((CardTypeStructure cardType) => {
				return cardType.IsKeyName(keyname);
			});
		}
	}
}
