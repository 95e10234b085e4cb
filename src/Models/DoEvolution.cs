using Utility;

namespace Models
{
    /// <summary>
    /// Request to evolve the user card UcardKey; the answer names the evolved card and whether
    /// its card is new to the user.
    /// </summary>
    public class DoEvolutionLogStructure : ApiLogBase
    {
        public string UcardKey { get; set; }
        public string ResultUcardKey { get; set; }
        public bool NewCardFlg { get; set; }
    }

    public class ServerForDoEvolution : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EVOLUTION_DO;
        }
    }

    /// <summary>
    /// Evolves the base card chosen with SetBaseUcard.
    /// </summary>
    public class DoEvolution : ApiBase<DoEvolutionLogStructure, ServerForDoEvolution>
    {
        UserCardStructure baseUcard;

        public override void Init()
        {
            baseUcard = null;
            InitData();
        }

        public void SetBaseUcard(UserCardStructure ucard)
        {
            baseUcard = ucard;
            St.UcardKey = ucard == null ? null : ucard.Id;
        }

        public UserCardStructure GetBaseUcard()
        {
            return baseUcard;
        }

        public string GetResultUcardKey()
        {
            return St.ResultUcardKey;
        }

        public bool GetNewCardFlg()
        {
            return St.NewCardFlg;
        }
    }
}
