namespace Models
{
    /// <summary>
    /// Request to spin the roulette RouletteKey; the answer gives LuckyNumber, the index of the
    /// reward won.
    /// </summary>
    public class DoRouletteBonusLogStructure : ApiLogBase
    {
        public int RouletteKey { get; set; }
        public int LuckyNumber { get; set; }
    }

    public class ServerForDoRouletteBonus : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.PUT_ROULETTE_BONUS;
        }
    }

    public class DoRouletteBonus : ApiBase<DoRouletteBonusLogStructure, ServerForDoRouletteBonus>
    {
    }
}
