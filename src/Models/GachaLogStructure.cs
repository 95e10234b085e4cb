using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A draw: the request (GachaKey, GachaType, GachaCount) and the cards it gave, one entry per
    /// card in CardKeys, UcardKeys and NewCardFlgs. viewIndex is the card the reveal screens
    /// show; PresentNum counts the cards sent to the present box for lack of room.
    /// </summary>
    public class GachaLogStructure : ApiLogBase
    {
        public GachaLogStructure()
        {
            CardKeys = new List<string>();
            UcardKeys = new List<string>();
            NewCardFlgs = new List<bool>();
        }

        public string GachaKey { get; set; }
        public string GachaType { get; set; }
        public int GachaCount { get; set; }
        public List<string> CardKeys { get; set; }
        public List<string> UcardKeys { get; set; }
        public List<bool> NewCardFlgs { get; set; }
        public int PresentNum { get; set; }
        public int viewIndex { get; set; }

        public CardStructure GetViewCard()
        {
            if (CardKeys == null || viewIndex < 0 || viewIndex >= CardKeys.Count)
            {
                return null;
            }
            return CardStructure.Get(CardKeys[viewIndex]);
        }

        public string GetUcardKeyByIndex(int index)
        {
            if (UcardKeys == null || index < 0 || index >= UcardKeys.Count)
            {
                return null;
            }
            return UcardKeys[index];
        }

        public string GetViewUcardKey()
        {
            return GetUcardKeyByIndex(viewIndex);
        }

        public bool IsNewUcard()
        {
            return NewCardFlgs != null && viewIndex >= 0 && viewIndex < NewCardFlgs.Count && NewCardFlgs[viewIndex];
        }

        /// <summary>
        /// True while a card after the shown one is left.
        /// </summary>
        public bool HaveNext()
        {
            return CardKeys != null && viewIndex + 1 < CardKeys.Count;
        }
    }

    public class ServerForDoGacha : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.PUT_GACHA;
        }
    }

    /// <summary>
    /// Draws St.GachaCount cards from the gacha St.GachaKey; the answer lists the cards drawn.
    /// </summary>
    public class DoGacha : ApiBase<GachaLogStructure, ServerForDoGacha>
    {
    }
}
