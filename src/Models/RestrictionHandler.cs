/*
 * Holds a list of stored restriction records and answers questions about them as a group. Every
 * query converts each record into a fresh restriction object through ToRestrictionObject, so no
 * objects are cached. Records whose type key is unknown are skipped, and some methods log a
 * warning when that happens. Taken together, the restrictions combine with AND, so an empty list
 * counts as cleared.
 */
using System.Collections.Generic;
using Models.Util;
using Utility;

namespace Models
{
	public class RestrictionHandler
	{
		/// <summary>
		/// The list passed to the constructor is stored by reference, so later changes to it affect
		/// every query.
		/// </summary>
		List<RestrictionData>	Restrictions { get; set;	}

		public RestrictionHandler( List<RestrictionData> restrictions )
		{
			Restrictions = restrictions;
		}

		/// <summary>
		/// Records are filtered by type key before conversion, and null records are skipped.
		/// </summary>
		public List<RestrictionUserGachaCount>	GetRestrictionUserGachaCount()
		{
			List<RestrictionUserGachaCount>	ret = new List<RestrictionUserGachaCount>();
			foreach( RestrictionData data in Restrictions )
			{
				if( data == null ) continue;
				if( data.RestrictionType != RestrictionUserGachaCount.RestrictionTypeName ) continue;
				var restriction = data.ToRestrictionObject() as RestrictionUserGachaCount;
				if( restriction == null ) continue;
				ret.Add( restriction );
			}
			return	ret;
		}


		/// <summary>
		/// 全制約インスタンスを取得
		/// </summary>
		/// <returns></returns>
		public List<RestrictionBase>	GetAllRestrictions()
		{
			List<RestrictionBase>	ret = new List<RestrictionBase>();

			// Records with unknown types are logged and left out of the result.
			for( int i = 0 ; i < Restrictions.Count ; i ++ )
			{
				RestrictionBase restiction = Restrictions[i].ToRestrictionObject();

				if( restiction == null )
				{
					Logger.LogWarning( "Restriction Not Found type : " + Restrictions[i].RestrictionType );
					continue;
				}

				ret.Add( restiction );
			}

			return	ret;
		}

		/// <summary>
		/// 制約条件をすべて満たしていればtrue
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public bool	AllRestrictionIsCleared( UserStructure user )
		{
			// All restrictions must clear. An empty list, or one holding only unknown types,
			// returns true.
			for( int i = 0 ; i < Restrictions.Count ; i ++ )
			{
				RestrictionBase restiction = Restrictions[i].ToRestrictionObject();

				if( restiction == null )
				{
					Logger.LogWarning( "Restriction Not Found type : " + Restrictions[i].RestrictionType );
					continue;
				}
				if( !restiction.IsCleared( user ) ) return false;
			}
			return	true;
		}

		/// <summary>
		/// T型の制約条件をすべて満たしていればtrue
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="user"></param>
		/// <returns></returns>
		public bool	AllRestrictionIsClearedBy<T>( UserStructure user , string restrictionValue ) where T : RestrictionBase
		{
			// The entry whose exact runtime type is T and whose value equals restrictionValue is
			// held back and checked last, while every other entry must clear first. Because of the
			// exact GetType match, subclasses of T do not count. If no entry matches, the result
			// is false. If several entries match, only the last one is tested.
			RestrictionBase	foundRes = null;
			for( int i = 0 ; i < Restrictions.Count ; i ++ )
			{
				RestrictionBase restiction = Restrictions[i].ToRestrictionObject();
				if( restiction == null ) continue;
				if( typeof(T) == restiction.GetType() && restiction.RestrictionValue == restrictionValue )
				{
					foundRes = restiction;
					continue;
				}
				// Tが含まれていなければ他に制限があるのでfalseが確定（判定が面倒なのでまとめて判定にしとく）
				else if( !restiction.IsCleared( user ) ) return false;
			}
			if ( foundRes == null ) return false;
			return	foundRes.IsCleared( user );
		}

		/// <summary>
		/// T型の制約条件を取得
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T	GetRestrictionOf<T>() where T : RestrictionBase
		{
			for( int i = 0 ; i < Restrictions.Count ; i ++ )
			{
				RestrictionBase restiction = Restrictions[i].ToRestrictionObject();
				if( restiction == null ) continue;
				// Returns the first entry whose runtime type is exactly T, or null if there is
				// none.
				if( typeof(T) == restiction.GetType() ) return	(T)restiction;
			}
			return	null;
		}

		/// <summary>
		/// 制約条件説明文を取得する
		/// </summary>
		/// <returns></returns>
		public string	GetSummaryText( string joinner = "\n" )
		{
			string	ret = string.Empty;
			for( int i = 0 ; i < Restrictions.Count ; i ++ )
			{
				RestrictionBase restiction = Restrictions[i].ToRestrictionObject();
				if( restiction == null ) continue;
				// The joiner is dropped for the last index, so three entries give "a\nb\nc" with
				// no trailing separator.
				if ( Restrictions.Count - 1 <= i ) {
					joinner = string.Empty;
				}
				ret += restiction.GetSummaryText() + joinner;
			}
			return	ret;
		}
	}
}
