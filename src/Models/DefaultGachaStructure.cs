/*
 * Looks up default gacha definitions by id in the list held on Singleton<G>.Instance.DataSecond.
 * It can also turn one into a plain GachaStructure, so code that works with GachaStructure lists
 * can put the default version in place of a live entry.
 */
using System.Collections.Generic;
using Models.Util;
using Utility;

namespace Models
{
	public class DefaultGachaStructure : GachaStructure
	{
		public DefaultGachaStructure() : base() {}

		public static GachaStructure GetAsGachaStructure(string id)
		{
			// Copies field by field into a new base-class instance; list and dictionary fields
			// share references with the default entry. RecommendCardIdsDict is not assigned here.
			// A missing id makes Get return null, so the first property read throws.
			GachaStructure gachaStructure = new GachaStructure();
			DefaultGachaStructure gacha = DefaultGachaStructure.Get (id);
			gachaStructure.Id = gacha.Id;
			gachaStructure.Name = gacha.Name;
			gachaStructure.Order = gacha.Order;
			gachaStructure.DescStr = gacha.DescStr;
			gachaStructure.GachaType = gacha.GachaType;
			gachaStructure.GachaCount = gacha.GachaCount;
			gachaStructure.MaxGachaCount = gacha.MaxGachaCount;
			gachaStructure.ItemId = gacha.ItemId;
			gachaStructure.ItemNum = gacha.ItemNum;
			gachaStructure.Coin = gacha.Coin;
			gachaStructure.GachaPt = gacha.GachaPt;
			gachaStructure.SummonCube = gacha.SummonCube;
			gachaStructure.Open = gacha.Open;
			gachaStructure.Close = gacha.Close;
			gachaStructure.IsEvent = gacha.IsEvent;
			gachaStructure.IsCount = gacha.IsCount;
			gachaStructure.Restrictions = gacha.Restrictions;
			gachaStructure.GachaVisualAbInfoKey = gacha.GachaVisualAbInfoKey;
			gachaStructure.RecommendCardIds = gacha.RecommendCardIds;
			gachaStructure.GachaVisualAbInfoKeys = gacha.GachaVisualAbInfoKeys;
			gachaStructure.CardCatchCopy = gacha.CardCatchCopy;
			gachaStructure.RankupStatus = gacha.RankupStatus;
			gachaStructure.GachaVisualAbInfoKeysDict = gacha.GachaVisualAbInfoKeysDict;
			gachaStructure.CardCatchCopyDict = gacha.CardCatchCopyDict;
			gachaStructure.RankVisualAbInfoKeyDict = gacha.RankVisualAbInfoKeyDict;
			gachaStructure.DescStrDict = gacha.DescStrDict;
			return gachaStructure;
		}

		public static DefaultGachaStructure Get(string id)
		{
			// Linear scan with ordinal string equality. The first match wins, and null is returned
			// when nothing matches.
			List<DefaultGachaStructure> defaultGachas = DefaultGachaStructure.All();
			int count = defaultGachas.Count;
			for (int i = 0; i < count; i++)
			{
				DefaultGachaStructure gacha = defaultGachas[i];
				if (gacha.Id != id)
				{
					continue;
				}
				return gacha;
			}
			return null;
		}

		public static List<DefaultGachaStructure> All()
		{
			return Singleton<G>.Instance.DataSecond.St.DefaultGachas;
		}
	}
}
