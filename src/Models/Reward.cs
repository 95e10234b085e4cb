/*
 * Holds one reward record and turns it into a typed reward. RewardData carries snake_case fields,
 * several of which may be set at once. SameValue compares two records field by field, including
 * the contents of card_data. ToRewardObject picks the first non-empty field in a fixed order and
 * wraps the whole record in the matching RewardObject subclass. RewardObject keeps that record so
 * subclasses can answer display queries about name, amount, summary and thumbnail.
 */
using System;
using System.Collections.Generic;
using Models.Util;

namespace Models
{
	/// <summary>
	/// 報酬データ
	/// </summary>
	public class RewardData
	{
		public	RewardData()
		{
			
		}
		public	string	item_id
		{
			get;
			set;
		}
		public	int	item_num
		{
			get;
			set;
		}
		public	int	gold
		{
			get;
			set;
		}
		public	int	gacha_pt
		{
			get;
			set;
		}
		public	int	coin
		{
			get;
			set;
		}
		public	string	card_id
		{
			get;
			set;
		}
		/// <summary>
		/// This maps string keys to counts. SameValue compares it by content rather than by
		/// reference.
		/// </summary>
		public	Dictionary<string,int>	card_data
		{
			get;
			set;
		}
		public	string	card_ability_id
		{
			get;
			set;
		}
		public	int	cube
		{
			get;
			set;
		}
		public	int	gem
		{
			get;
			set;
		}
		public	string	equipment_id
		{
			get;
			set;
		}
		public	int	equipment_num
		{
			get;
			set;
		}

		/// <summary>
		/// 値が同じならtrue
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static bool SameValue( RewardData x , RewardData y )
		{
			// Equal when both are null.
			if( x == null && y == null )
			{
				return	true;
			}
			if( x == null || y == null )
			{
				return	false;
			}
			if( x.item_id != y.item_id )
			{
				return	false;
			}
			if( x.item_num != y.item_num )
			{
				return	false;
			}
			if( x.gold != y.gold )
			{
				return	false;
			}
			if( x.gacha_pt != y.gacha_pt )
			{
				return	false;
			}
			if( x.coin != y.coin )
			{
				return	false;
			}
			if( x.card_id != y.card_id )
			{
				return	false;
			}
			if( x.card_ability_id != y.card_ability_id )
			{
				return	false;
			}
			if( x.cube != y.cube )
			{
				return	false;
			}
			if( x.gem != y.gem )
			{
				return	false;
			}
			if( x.equipment_id != y.equipment_id )
			{
				return	false;
			}
			if( x.equipment_num != y.equipment_num )
			{
				return	false;
			}

			// This compares counts first, then checks that every key of x exists in y with the
			// same number. With equal counts, that makes the check cover both directions. Two null
			// maps count as equal, and one null with one non-null is unequal.
			if( x.card_data != null && y.card_data != null ) // 両方Nullではない
			{
				if( x.card_data.Count != y.card_data.Count )
				{
					return	false;
				}
				// 要素数同じだったら全比較
				Dictionary<string,int>.KeyCollection keys = x.card_data.Keys;
				foreach( string key in keys )// 存在しないキーを持ってたらfalse
				{
					if( !y.card_data.ContainsKey( key ) )
					{
						return	false;
					}
					if( x.card_data[ key ] != y.card_data[ key ] )
					{
						return	false;
					}
				}
			}
			else if( x.card_data == null && y.card_data != null )
			{
				return	false;
			}
			else if( x.card_data != null && y.card_data == null )
			{
				return	false;
			}

			return	true;
		}

		/// <summary>
		/// 報酬オブジェクト化
		/// </summary>
		/// <returns></returns>
		public	RewardObject	ToRewardObject()
		{
			// Order decides the reward type. A record with both item_id and gold becomes an
			// ItemRewardObject. A record with none of the checked fields set returns null.
			// card_data, item_num and equipment_num are not used to choose the type.
			if( !string.IsNullOrEmpty( item_id ) )
			{
				return	new ItemRewardObject( this );
			}
			if( gold != 0 )
			{
				return	new GoldRewardObject( this );
			}
			if( gacha_pt != 0 )
			{
				return	new GachaPtRewardObject( this );
			}
			if( coin != 0 )
			{
				return	new CoinRewardObject( this );
			}
			if( !string.IsNullOrEmpty( card_id ) )
			{
				return	new CardRewardObject( this );
			}
			if( !string.IsNullOrEmpty( card_ability_id ) )
			{
				return	new CardAbilityRewardObject( this );
			}
			if( cube != 0 )
			{
				return	new CubeRewardObject( this );
			}
			if( gem != 0 )
			{
				return	new GemRewardObject( this );
			}
			if( !string.IsNullOrEmpty( equipment_id ) )
			{
				return	new EquipmentRewardObject( this );
			}
			return	null;
		}
	}

	/// <summary>
	/// 報酬の抽象
	/// </summary>
	public abstract class RewardObject
	{
		/// <summary>
		/// This is the record passed in by ToRewardObject, which subclasses read when answering the
		/// abstract queries.
		/// </summary>
		protected RewardData rewardData;
		public	RewardObject( RewardData rewardData )
		{
			this.rewardData = rewardData;
		}

		/// <summary>
		/// 報酬の種類を文字列で取得
		/// </summary>
		/// <returns></returns>
		public abstract string GetRewardType();
		public abstract string GetName();
		public abstract int GetAmount();
		public abstract string	GetAmountPrefix();
		public abstract string GetAmountPostFix();
		/// <summary>
		/// 報酬内容の文章を取得
		/// </summary>
		/// <returns></returns>
		public abstract string GetSummary();

		/// <summary>
		/// サムネイル画像のAssetBundleInfoを取得
		/// </summary>
		/// <returns></returns>
		public abstract AssetBundleInfoStructure GetImageAssetBundleInfo();
	}
}
