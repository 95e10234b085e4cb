/*
 * Holds one logged reward grant with its raw RewardData and the amounts before and after. The
 * RewardObject and Name properties are recomputed on each read by converting RewardData and taking
 * that object's summary.
 */
namespace Models
{
    public class GetRewardLog : BaseStructure
    {
        public string type { get; set; }

        public RewardData RewardData { get; set; }

        public int AmountBefore { get; set; }

        public int AmountAfter { get; set; }

        public string UcardKey { get; set; }

        public bool UcardIsNew { get; set; }

        public RewardObject RewardObject
        {
            get
            {
                return this.RewardData.ToRewardObject();
            }
        }

        public string Name
        {
            get
            {
                return this.RewardObject.GetSummary();
            }
        }
    }
}
