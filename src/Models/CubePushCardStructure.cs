using Utility;

namespace Models
{
    /// <summary>
    /// The card that the cube exchange screen features, with its picture, text and dot motion.
    /// </summary>
    public class CubePushCardStructure : BaseStructure
    {
        public string CardKey { get; set; }
        public string MainVisualAbInfoKey { get; set; }
        public string PushText { get; set; }
        public CubePushCardMotionStructure Motion { get; set; }

        [LitJson.NoExport]
        public CardStructure Card
        {
            get { return CardStructure.Get(CardKey); }
        }

        [LitJson.NoExport]
        public AssetBundleInfoStructure MainVisualAbInfo
        {
            get { return AssetBundleInfoStructure.Get(MainVisualAbInfoKey); }
        }

        public static bool SameValue(CubePushCardStructure x, CubePushCardStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.CardKey == y.CardKey && x.MainVisualAbInfoKey == y.MainVisualAbInfoKey && x.PushText == y.PushText
                && CubePushCardMotionStructure.SameValue(x.Motion, y.Motion);
        }

        public static CubePushCardStructure Get()
        {
            return G.Instance.DataThird.St.CubePushCard;
        }
    }

    /// <summary>
    /// The sprite animation the featured card plays: the name prefix of its frames ("wait",
    /// "attack"...), which is what the sprite animation takes.
    /// </summary>
    public class CubePushCardMotionStructure : BaseStructure
    {
        public string NamePrefix { get; set; }

        public static implicit operator string(CubePushCardMotionStructure motion)
        {
            return motion == null || motion.NamePrefix == null ? "wait" : motion.NamePrefix;
        }

        public static bool SameValue(CubePushCardMotionStructure x, CubePushCardMotionStructure y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.NamePrefix == y.NamePrefix;
        }
    }
}
