/*
 * Represents one gacha from the user's data and answers display, cost and eligibility questions
 * about it. A gacha counts as rank-up when RankupStatus is non-empty. RankupStatus maps each rank
 * key to an inner map holding "order", "count" and "rank_name". The current rank key is the entry
 * whose "order" equals the Rank of the user's UserGachaStructure, found through uGacha. Per-rank
 * lookups in the *Dict maps fall back to the flat fields when a key is absent. GetGachaType builds
 * the cost strategy named by GachaType.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Models.Util;
using System.Linq;
using Utility;

namespace Models
{
	public class GachaStructure : BaseStructure
	{
		public GachaStructure() : base() {}
		public string Name { get; set; }
		public int Order { get; set; }
		public string DescStr { get; set; }
		public string GachaType { get; set; }
		public int GachaCount { get; set; }
		public int MaxGachaCount { get; set; }
		public string ItemId { get; set; }
		public int ItemNum { get; set; }
		public int Coin { get; set; }
		public int GachaPt { get; set; }
		public int SummonCube { get; set; }
		public UtilTime Open { get; set; }
		public UtilTime Close { get; set; }
		public bool IsEvent { get; set; }
		public bool IsCount { get; set; }
		public List<RestrictionData> Restrictions { get; set; }
		public string GachaVisualAbInfoKey { get; set; }

		public List<string> RecommendCardIds { get; set; }
		public List<string> GachaVisualAbInfoKeys { get; set; }
		public List<string> CardCatchCopy { get; set; }
		/// <summary>
		/// For each rank, "order" and "count" are unboxed straight to int and "rank_name" is cast
		/// to string, so the stored objects must already have those types or the casts throw.
		/// </summary>
		public Dictionary<string, Dictionary<string, object>> RankupStatus { get; set; }
		public Dictionary<string, List<string>> GachaVisualAbInfoKeysDict { get; set; }
		public Dictionary<string, List<string>> RecommendCardIdsDict { get; set; }
		public Dictionary<string, List<string>> CardCatchCopyDict { get; set; }
		public Dictionary<string, string> RankVisualAbInfoKeyDict { get; set; }
		public Dictionary<string, string> DescStrDict { get; set; }

		[NoExport]
		public AssetBundleInfoStructure GachaVisualAssetBundleInfo
		{
			get
			{
				return AssetBundleInfoStructure.Get(this.GachaVisualAbInfoKey);
			}
		}
		
		[NoExport]
		public List<AssetBundleInfoStructure> GachaVisualAssetBundleInfos
		{
			get
			{
				// A gacha that is not rank-up resolves GachaVisualAbInfoKeys directly. Keys with
				// no AssetBundleInfoStructure are skipped, so the result may be shorter than the
				// key list, or empty.
				if(IsRankUpGacha() == false)
				{
					List<AssetBundleInfoStructure> infos = new List<AssetBundleInfoStructure>();
					
					int count = this.GachaVisualAbInfoKeys.Count;
					for(int i = 0; i < count; i++)
					{
						string key = GachaVisualAbInfoKeys[i];
						AssetBundleInfoStructure info = AssetBundleInfoStructure.Get (key);
						if (info == null)
						{
							continue;
						}
						infos.Add(info);
					}
					
					return infos;
				}
				
				// ランクアップガチャ
				List<AssetBundleInfoStructure> rinfos = new List<AssetBundleInfoStructure>();
				
				// An empty rank key (no user record, or no rank matching the user's Rank) falls
				// back to the flat GachaVisualAbInfoKeys when the dict has no entry for it.
				string rankKey = GetCurrentRankKey();
				List<string> abInfoKeys = GetRankUpGachaVisualAbInfoKeys(rankKey);
				int rcount = abInfoKeys.Count;
				for(int i = 0; i < rcount; i++)
				{
					string key = abInfoKeys[i];
					AssetBundleInfoStructure info = AssetBundleInfoStructure.Get (key);
					if (info == null)
					{
						continue;
					}
					rinfos.Add(info);
				}
				
				return rinfos;
			}
		}

		public string GetCurrentDescStr()
		{
			if(IsRankUpGacha () == false)
			{
				return this.DescStr;
			}
			
			string rankKey = GetCurrentRankKey();
			UserGachaStructure ugacha = uGacha();
			// With no current rank, the "default" template has %s replaced by the pulls left.
			// Without a user record this is the default count plus one. With a record it is
			// NextRankupCount plus one, e.g. NextRankupCount 4 shows 5.
			if(string.IsNullOrEmpty(rankKey))
			{
				int rankRestCount = (int)this.RankupStatus["default"]["count"] + 1;
				if(ugacha != null)
				{
					// 次のランクまであと回数
					rankRestCount = ugacha.NextRankupCount + 1;
				}
				return this.DescStrDict["default"].Replace("%s", rankRestCount.ToString());
			}
			
			// Throws KeyNotFoundException if DescStrDict has no entry for the current rank key.
			string descStr = this.DescStrDict[rankKey];
			if(descStr.Contains("s"))
			{
				return descStr.Replace("%s", ugacha.NextRankupCount.ToString());
			}
			return descStr;
		}

		public string GetRankupGachaDescStr(string rankKey)
		{
			int rankRestCount = 0;
			if(IsRankUpGacha () == false)
			{
				return this.DescStr;
			}
			
			UserGachaStructure ugacha = uGacha();
			// ガチャランクの状態分からない場合は最初のランク表示
			if(string.IsNullOrEmpty(rankKey) || ugacha == null)
			{
				var defaultRankKey = "default" ;
				rankRestCount = (int)this.RankupStatus[defaultRankKey]["count"] + 1;
				// This branch receives a non-empty rankKey only when there is no user record, so
				// the NextRankupCount override below applies only to an empty rankKey. A rankKey
				// replaces the default only when its count exceeds the default count plus one.
				// E.g. default count 2 gives 3, so a rank with count 5 shows 6 and uses its own
				// text.
				if(!string.IsNullOrEmpty(rankKey) && rankRestCount < (int)this.RankupStatus[rankKey]["count"])
				{
					rankRestCount = (int)this.RankupStatus[rankKey]["count"] + 1;
					defaultRankKey = rankKey;
				}
				if(ugacha != null)
				{
					// 次のランクまであと回数
					rankRestCount = ugacha.NextRankupCount + 1;
				}
				return this.DescStrDict[defaultRankKey].Replace("%s", rankRestCount.ToString());
			}
			
			string descStr = this.DescStrDict[rankKey];
			int currentOrder = this.GetCurrentRankOrder();
			int rankOrder = this.GetRankorder(rankKey);
			int currentRankCount = this.GetCurrentRankCount();
			int rankCount = this.GetRankCount(rankKey);
			// For a rank other than the current one, this adds the rank's count plus one, minus
			// the gap between counts. E.g. NextRankupCount 2, target count 5 and current count 3
			// give 2 + (5 + 1 - 2) = 6. For the current rank nothing is added, so NextRankupCount
			// is shown as is.
			if (System.Math.Abs(currentOrder - rankOrder) > 0)
			{
				rankRestCount = (int)this.RankupStatus[rankKey]["count"] + 1 - System.Math.Abs(currentRankCount - rankCount);
			}
			int restCount = ugacha.NextRankupCount + rankRestCount;
			if(descStr.Contains("s"))
			{
				return descStr.Replace("%s", restCount.ToString());
			}
			return descStr;
		}

		public List<AssetBundleInfoStructure> GetRankupGachaVisualAssetBundleInfos(string rankKey)
		{
			// Same resolution as the rank-up branch of GachaVisualAssetBundleInfos, but for a rank
			// the caller chooses. A null rankKey throws, because Dictionary.ContainsKey rejects
			// null.
			List<AssetBundleInfoStructure> infos = new List<AssetBundleInfoStructure>();
			List<string> abInfoKeys = GetRankUpGachaVisualAbInfoKeys(rankKey);
			int rcount = abInfoKeys.Count;
			for(int i = 0; i < rcount; i++)
			{
				string key = abInfoKeys[i];
				AssetBundleInfoStructure info = AssetBundleInfoStructure.Get (key);
				if (info == null)
				{
					continue;
				}
				infos.Add(info);
			}
			return infos;
		}
		
		public AssetBundleInfoStructure GetRankupRankVisualAssetBundleInfos(string rankKey)
		{
			// Returns null both when the rank has no visual key and when that key resolves to
			// nothing.
			string infoKey = GetRankUpRankVisualAbInfoKey(rankKey);
			if (string.IsNullOrEmpty(infoKey))
			{
				return null;
			}
			AssetBundleInfoStructure info = AssetBundleInfoStructure.Get (infoKey);
			if (info == null)
			{
				return null;
			}
			return info;
		}
		
		public AssetBundleInfoStructure GetCurrentRankupRankVisualAssetBundleInfo()
		{
			// Same lookup as GetRankupRankVisualAssetBundleInfos, applied to the current rank;
			// returns null when there is no current rank.
			var rankKey = GetCurrentRankKey();
			if (string.IsNullOrEmpty(rankKey))
			{
				return null;
			}
			string infoKey = GetRankUpRankVisualAbInfoKey(rankKey);
			if (string.IsNullOrEmpty(infoKey))
			{
				return null;
			}
			AssetBundleInfoStructure info = AssetBundleInfoStructure.Get (infoKey);
			if (info == null)
			{
				return null;
			}
			return info;
		}
		
		public List<RestrictionBase> GetAllRestrictions()
		{
			return new RestrictionHandler(this.Restrictions).GetAllRestrictions();
		}
		
		public bool AllRestrictionIsCleared(UserStructure user)
		{
			RestrictionHandler restrictionHandlerRestrictionHandler = new RestrictionHandler (this.Restrictions);
			return restrictionHandlerRestrictionHandler.AllRestrictionIsCleared (user);
		}
		
		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
		{
			RestrictionHandler restrictionHandlerRestrictionHandler = new RestrictionHandler (this.Restrictions);
			return restrictionHandlerRestrictionHandler.AllRestrictionIsClearedBy<T>(user, restrictionValue);
		}

		// 該当ガチャ回数制限が有れば、そのガチャ回数制限を返す。なければ-1を返す。
		public int GetRestrictedGachaCount()
		{
			// Each restriction value holds '&'-joined terms such as id<N or id>N. Only '<' terms
			// naming this gacha's Id count, and the smallest N wins. E.g. "g1<10&g1<5&g2<3" on
			// gacha g1 gives 5. With no matching term the result stays -1.
			var handler = new RestrictionHandler(this.Restrictions);
			var restrictions = handler.GetRestrictionUserGachaCount();
			var minimum = -1;
			foreach (var restriction in restrictions)
			{
				var splittedRestrictions = restriction.RestrictionValue.Split('&');
				foreach (var splittedRestriction in splittedRestrictions)
				{
					var splittedKeyValue = splittedRestriction.Split(new char[]{ '<', '>' });
					// A term that splits into anything but two parts (no separator, or more than
					// one) is logged and skipped.
					if (splittedKeyValue.Length != 2)
					{
						Logger.LogError("Illigal RestrictionUserGachaCount");
						Logger.LogError(splittedRestriction);
						continue; // エラー
					}
					
					if (splittedKeyValue[0] != this.Id) continue;
					
					// 自分に対する物
					if (splittedRestriction.IndexOf ('>') > -1) continue; // ガチャ回数上限ではない！
					
					// int.Parse throws on a count that is not numeric.
					minimum = (minimum < 0) ? int.Parse(splittedKeyValue[1]) : Math.Min(minimum, int.Parse(splittedKeyValue[1]));
				}
			}
			
			return minimum;
		}

		public T GetRestrictionOf<T>() where T : RestrictionBase
		{
			return new RestrictionHandler(this.Restrictions).GetRestrictionOf<T>();
		}

		public GachaType GetGachaType(int gachaCount)
		{
			GachaType gachaType = null;
			// An unrecognised GachaType string leaves the result null, so callers must check for
			// null.
			switch (this.GachaType)
			{
			case "use_coin":
				gachaType = new GachaTypeCoin(this, gachaCount);
				break;
			case "use_gacha_pt":
				gachaType = new GachaTypeGachaPt(this, gachaCount);
				break;
			case "use_summon_cube":
				gachaType = new GachaTypeCube(this, gachaCount);
				break;
			}
			return gachaType;
		}
		
		/// <summary>
		/// Ten pulls per draw; GachaTypeCoin multiplies its per-pull cost by this number.
		/// </summary>
		public GachaType Get10RenGachaType()
		{
			return GetGachaType(10);
		}
		
		public GachaType GetGachaType()
		{
			return GetGachaType(1);
		}
		
		public static GachaStructure Get(string key)
		{
			// Linear scan of the user's gacha list using BaseStructure.IsKey; the first hit is
			// returned.
			foreach (GachaStructure gachaStructure in GachaStructure.All())
			{
				if (gachaStructure.IsKey(key))
				{
					return gachaStructure;
				}
			}
			return null;
		}
		
		public static GachaStructure GetByOrder(int order)
		{
			// Returns the first gacha with the given Order; when orders repeat, list position
			// decides.
			foreach (GachaStructure gachaStructure in GachaStructure.All())
			{
				if (gachaStructure.Order != order)
				{
					continue;
				}
				return gachaStructure;
			}
			return null;
		}
		
		public static List<GachaStructure> FindAvailable(UserStructure user)
		{
			// Drops gachas with Order -1 or with uncleared restrictions, then sorts by Order. LINQ
			// OrderBy is stable, so equal orders keep their list order.
			List<GachaStructure> gachas = GachaStructure.All();
			List<GachaStructure> availableGachas = new List<GachaStructure>();
			for (int i = 0; i < gachas.Count; i++)
			{
				// order=-1はガチャを非表示設定
				if (gachas[i].Order == -1)
				{
					continue;
				}
				if (!gachas[i].AllRestrictionIsCleared(user))
				{
					continue;
				}
				availableGachas.Add(gachas[i]);
			}
			
			availableGachas = availableGachas.OrderBy((GachaStructure gacha) => { return gacha.Order; }).ToList();
			return availableGachas;
		}
		
		public static List<GachaStructure> FindAvailableAsDefaultStructure(UserStructure user)
		{
			// A shallow copy: the entries are the same objects, and only list slots are replaced
			// below.
			List<GachaStructure> gachas = new List<GachaStructure>(GachaStructure.All());
			gachas.OrderBy((GachaStructure gacha) => { return gacha.Order; });
			List<GachaStructure> availableGachas = new List<GachaStructure>();
			for (int i = 0; i < gachas.Count; i++)
			{
				// order=-1はガチャを非表示設定
				if (gachas[i].Order == -1)
				{
					continue;
				}
				// A gacha that is not yet open is still shown if an uncleared timer restriction
				// exists. It is swapped for its default version in a local copy of the list
				// returned by All().
				if (!gachas[i].AllRestrictionIsCleared(user))
				{
					List<RestrictionData> restrictionDatas = gachas[i].Restrictions;
					GachaStructure gacha = null;
					// Restrictions must be non-null here. Each uncleared RestrictionTimer swaps in
					// the default entry, which must exist for this Id. Other restriction kinds are
					// ignored, so a gacha held back only by non-timer restrictions is dropped,
					// while a swapped gacha is kept whatever its other restrictions are.
					int count = restrictionDatas.Count;
					int j = 0;
					for (;j < count; j++)
					{
						// 解放タイマーのみ確認する。MVP版
						RestrictionBase restriction = restrictionDatas[j].ToRestrictionObject();
						if (restriction is RestrictionTimer)
						{
							if (!restriction.IsCleared(user))
							{
								gacha = DefaultGachaStructure.GetAsGachaStructure (gachas[i].Id);
								gachas[i] = gacha;
							}
						}
						else
						{
							continue;
						}
					}
					if (gacha == null)
					{
						continue;
					}
				}
				availableGachas.Add(gachas[i]);
			}
			
			availableGachas = availableGachas.OrderBy((GachaStructure gacha) => { return gacha.Order; }).ToList();
			return availableGachas;
		}
		
		public static List<GachaStructure> All()
		{
			return Singleton<G>.Instance.User.St.Gachas;
		}
		
		public UserGachaStructure uGacha()
		{
			// Finds the user's progress record for this gacha by Id. The rank helpers treat a
			// missing record as no current rank.
			return Singleton<G>.Instance.User.St.GetUgacha(Id);
		}
		
		public bool IsRankUpGacha()
		{
			if(RankupStatus != null && RankupStatus.Count > 0)
			{
				return true;
			}
			return false;
		}
		
		// 渡されたランクでの必要ガチャ回数
		public int GetRankCount(string rankKey)
		{
			// A null or empty rankKey gives 1, and an unknown non-empty key throws.
			// GetCurrentRankCount, GetCurrentRankOrder and GetRankorder follow the same rule.
			if(!string.IsNullOrEmpty(rankKey))
			{
				return (int)this.RankupStatus[rankKey]["count"];
			}
			return 1;
		}
		
		// 現在のランクでの必要ガチャ回数
		public int GetCurrentRankCount()
		{
			var key = GetCurrentRankKey();
			if(!string.IsNullOrEmpty(key))
			{
				return (int)this.RankupStatus[key]["count"];
			}
			return 1;
		}
		
		// 現在のランクの出現率オーダー
		public int GetCurrentRankOrder()
		{
			var key = GetCurrentRankKey();
			if(!string.IsNullOrEmpty(key))
			{
				return (int)this.RankupStatus[key]["order"];
			}
			return 1;
		}
		
		
		// 渡されたランクの出現率オーダー
		public int GetRankorder(string rankKey)
		{
			if(!string.IsNullOrEmpty(rankKey))
			{
				return (int)this.RankupStatus[rankKey]["order"];
			}
			return 1;
		}

		public string GetCurrentRankName()
		{
			var key = GetCurrentRankKey();
			if(!string.IsNullOrEmpty(key))
			{
				return (string)this.RankupStatus[key]["rank_name"];
			}
			return string.Empty;
		}
		
		public string GetRankName(string rankKey)
		{
			if(!string.IsNullOrEmpty(rankKey))
			{
				return (string)this.RankupStatus[rankKey]["rank_name"];
			}
			return string.Empty;
		}
		
		// 現在のランクはマスターデータから取得
		public string GetCurrentRankKey()
		{
			// Returns empty when RankupStatus is null, when there is no user record, or when no
			// rank's "order" equals the user's Rank. E.g. ranks a (order 1) and b (order 2) with
			// Rank 2 give "b".
			var key = string.Empty;
			if(RankupStatus == null)
			{
				return key;
			}
			UserGachaStructure ugache = uGacha();
			if(ugache == null)
			{
				return key;
			}
			foreach (KeyValuePair<string, Dictionary<string, object>> kvp in RankupStatus)
			{
				// 現在のランク
				var order = (int)kvp.Value["order"];
				if(order == ugache.Rank)
				{
					key = kvp.Key;
					break;
				}
			}
			return key;
		}
		
		public List<string> GetAllRankKey()
		{
			var rankKeys = new List<string>();
			if(IsRankUpGacha())
			{
				// A copy of the keys in dictionary enumeration order, which need not follow
				// "order"; GetAllRankKeyInOrder sorts them.
				rankKeys = new List<string>(RankupStatus.Keys);
			}
			return rankKeys;
		}
		
		// 並び替えあり
		public List<KeyValuePair<int, string>> GetAllRankKeyInOrder(bool isDesc)
		{
			var rankKeys = new List<KeyValuePair<int, string>>();
			if(RankupStatus == null)
			{
				return rankKeys;
			}
			
			// Pairs each rank's order with its key, then sorts by order. E.g. orders 3, 1, 2 give
			// 1, 2, 3 ascending or 3, 2, 1 descending. List.Sort is unstable, so ranks with equal
			// orders may come out in any order.
			foreach (KeyValuePair<string, Dictionary<string, object>> kvp in RankupStatus) {
				var order = (int)kvp.Value["order"];
				var key = kvp.Key;
				rankKeys.Add(new KeyValuePair<int, string>(order, key));
			}
			
			if(isDesc)
			{
				// 降順
				rankKeys.Sort((KeyValuePair<int, string> f, KeyValuePair<int, string> s) => {
					return s.Key - f.Key;
				});
			}
			else
			{
				// 昇順
				rankKeys.Sort((KeyValuePair<int, string> f, KeyValuePair<int, string> s) => {
					return f.Key - s.Key;
				});
			}
			
			return rankKeys;
		}

		//ガチャランク毎ガチャ演出リソース情報取得
		public List<string> GetRankUpGachaVisualAbInfoKeys(string rankKey)
		{
			//ガチャランク毎ガチャ演出リソース情報取得
			if(GachaVisualAbInfoKeysDict.ContainsKey(rankKey))
			{
				return GachaVisualAbInfoKeysDict[rankKey];
			}
			return GachaVisualAbInfoKeys;
		}
		
		public string GetRankUpRankVisualAbInfoKey(string rankKey)
		{
			//ガチャランク表示ランクリソース情報取得
			if(RankVisualAbInfoKeyDict.ContainsKey(rankKey))
			{
				return RankVisualAbInfoKeyDict[rankKey];
			}
			return string.Empty;
		}
		
		public List<string> GetRecommendCardIds(string rankKey)
		{
			//ガチャランク毎出現カードID
			if(RecommendCardIdsDict.ContainsKey(rankKey))
			{
				return RecommendCardIdsDict[rankKey];
			}
			return RecommendCardIds;
		}

		//ガチャランク毎出現カードコピー取得
		public List<string> GetCardCatchCopy(string rankKey)
		{
			//ガチャランク毎出現カードコピー取得
			if(CardCatchCopyDict.ContainsKey(rankKey))
			{
				return CardCatchCopyDict[rankKey];
			}
			return CardCatchCopy;
		}
	}
}
