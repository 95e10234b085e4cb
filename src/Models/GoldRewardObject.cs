/*
 * Shows a gold reward. GetContent wraps rewardData.gold in a new GoldStructure, and the name,
 * amount and image are read back from it.
 */
namespace Models
{
    public class GoldRewardObject : RewardObject
    {
        public GoldRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public GoldStructure GetContent()
        {
            return new GoldStructure
            {
                Value = this.rewardData.gold,
            };
        }
		
		public override string GetRewardType()
        {
            return "gold";
        }

        public override string GetName()
        {
            return GetContent().Name;
        }

        public override int GetAmount()
        {
            return GetContent().Value;
        }

        public override string GetAmountPrefix()
        {
            return string.Empty;
        }

        public override string GetAmountPostFix()
        {
            return "G";
        }

        public override string GetSummary()
        {
            // The summary puts the amount before the name and leaves out the "G" postfix, so 1000
            // gold under name N reads "1000N".
            return string.Format("{0}{1}", GetAmount(), GetName());
        }

        public override AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            return GetContent().ItemObject.ImageAssetBundleInfo;
        }

    }
}
