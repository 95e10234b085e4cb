/*
 * Log type for selling cards, holding sold user-card keys, card keys, removed user-card keys and
 * the resulting gold. Its constructor creates all three key lists empty, so readers see empty
 * lists instead of null until they are filled.
 */
using System.Collections.Generic;

namespace Models
{
	public class SellUcardLogStructure : ApiLogBase
	{
        public SellUcardLogStructure()
            : base()
        {
            CardKeys = new List<string>();
            UcardKeys = new List<string>();
            RemovedUcardKeys = new List<string>();
        }

		//UserCardキー(保有カードキー)
		public List<string> UcardKeys { get; set; }

		//コイン数
		public int	Gold	{ get; set; }

        //売却されたカードキー
        public List<string> CardKeys { get; set; }

        //消滅させたカード(カードプール経由したカードのみ)
        public List<string> RemovedUcardKeys { get; set; }
	}
}
