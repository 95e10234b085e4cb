/*
 * Cube sale rates of the third master data set, each keyed to a card rank: GetByCardRank finds a
 * row by rank key, Rank resolves that key to its rank row, and SameValue compares rank key and
 * cube count.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// How many cubes a card of the rank TradeCardRank sells for.
    /// </summary>
    public class CubeSellStructure : BaseStructure
    {
        public string TradeCardRank { get; set; }
        public int TradeNum { get; set; }

        [LitJson.NoExport]
        public CardRankStructure Rank
        {
            get { return CardRankStructure.Get(TradeCardRank); }
        }

        public static bool SameValue(CubeSellStructure x, CubeSellStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.TradeCardRank == y.TradeCardRank && x.TradeNum == y.TradeNum;
        }

        /// <summary>
        /// A linear Find on TradeCardRank rather than the Id binary search; the first matching row
        /// wins, and null comes back when none matches or the list is null.
        /// </summary>
        public static CubeSellStructure GetByCardRank(string rankKey)
        {
            List<CubeSellStructure> all = All();
            if (all == null)
            {
                return null;
            }
            return all.Find(x => x.TradeCardRank == rankKey);
        }

        public static List<CubeSellStructure> All()
        {
            return G.Instance.DataThird.St.CubeSellData;
        }
    }
}
