/*
 * Holds one card attribute record (a name, a type name, a display order and a map of named double
 * factors). Callers can compare two records by value or read records from the shared attribute
 * list on the Singleton<Utility.G> instance at DataThird.St.CardAttributes. Get looks one record
 * up by key, and All returns the whole list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models
{
	/// <summary>
	/// カード属性構造体
	/// </summary>	
    public class CardAttributeStructure : BaseStructure
    {	
		public CardAttributeStructure (){}
		
		/// <summary>
		/// 名称
		/// </summary>
		public string Name{ get; set; }
		/// <summary>
		/// タイプ名
		/// </summary>
		public string TypeName{ get; set; }
		/// <summary>
		/// 表示順
		/// </summary>
		public int Order{ get; set; }
		/// <summary>
		/// カード属性パラメータ
		/// </summary>
		public Dictionary<string, double> ParamFactors{ get; set; }
		
		/// <summary>
		/// Two nulls are equal and a single null is not, and Id is not compared. ParamFactors match
		/// when both are null, or when the counts agree and every key of x is in y with an exactly
		/// equal double; with equal counts that means the key sets are identical.
		/// </summary>
		public static bool SameValue(CardAttributeStructure x, CardAttributeStructure y)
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
			if (x.TypeName != y.TypeName)
			{
				return false;
			}
			if (x.Order != y.Order)
			{
				return false;
			}
			if (x.ParamFactors != null && y.ParamFactors != null)
			{
				if (x.ParamFactors.Count != y.ParamFactors.Count)
				{
					return false;
				}
				
				foreach(var kv in x.ParamFactors)
				{
					if (!y.ParamFactors.ContainsKey(kv.Key))
					{
						return false;
					}
					if (y.ParamFactors[kv.Key] != kv.Value)
					{
						return false;
					}
				}
			}
			else if (x.ParamFactors != null || y.ParamFactors != null)
			{
				return false;
			}
			return true;
		}
		
	    public static CardAttributeStructure Get(string key)
	    {
	        List<CardAttributeStructure> all = CardAttributeStructure.All();
	        CardAttributeStructure result = BaseStructure.BinarySearchFromList<CardAttributeStructure>(all, key);
	        return result;
	    }
	    
	    /* 全てのカード属性のリストを取得 */
	    public static List<CardAttributeStructure> All()
	    {
	        return Singleton<Utility.G>.Instance.DataThird.St.CardAttributes;
	    }
	}
}
