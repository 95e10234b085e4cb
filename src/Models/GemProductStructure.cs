/*
 * Gem product record with title, description, coin and gem amounts and a sort order, read from the
 * DataThird list of the G singleton.
 */
using System.Collections.Generic;

namespace Models
{
    public class GemProductStructure : BaseStructure
    {
        public GemProductStructure() { }


        public string Title { get; set; }
        public string Desc { get; set; }

        public int Coin { get; set; }
        public int Gem { get; set; }

        public int Order { get; set; }


        /// <summary>
        /// Linear scan that returns the first product whose Id equals key, or null when the list is
        /// null or nothing matches.
        /// </summary>
        public static GemProductStructure Get(string key)
        {
            List<GemProductStructure> all = All();
            if (all == null)
            {
                return null;
            }

            int count = all.Count;
            for (int i = 0; i < count; ++i)
            {
                GemProductStructure product = all[i];
                if (product.Id == key)
                {
                    return product;
                }
            }

            return null;
        }

        public static List<GemProductStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataThird.St.GemProducts;
        }

    }
}
