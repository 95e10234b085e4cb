/*
 * Shows a gacha point reward. GetContent wraps rewardData.gacha_pt in a new GachaPtStructure, and
 * the name, amount and image are read back from it.
 */
namespace Models
{
    public class GachaPtRewardObject : RewardObject
    {
        public GachaPtRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public GachaPtStructure GetContent()
        {
            return new GachaPtStructure
            {
                Value = this.rewardData.gacha_pt,
            };
        }
		
		public override string GetRewardType()
        {
            return "gacha_pt";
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
            return "Pt";
        }

        public override string GetSummary()
        {
            // The summary puts the amount first and leaves out the "Pt" postfix, so 50 points
            // under name N read "50N".
            return string.Format("{0}{1}", GetAmount(), GetName());
        }

        public override AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            return GetContent().ItemObject.ImageAssetBundleInfo;
        }

    }
}
