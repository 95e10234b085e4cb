/*
 * Shows a coin reward amount through the RewardObject hooks. GetContent wraps rewardData.coin in a
 * new CoinStructure, and the name, amount and image are all read back from it. The summary joins
 * name, amount and the "個" postfix with no spaces, so name N with 300 coins reads "N300個".
 */
namespace Models
{
    public class CoinRewardObject : RewardObject
    {
        public CoinRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public CoinStructure GetContent()
        {
            return new CoinStructure
            {
                Value = this.rewardData.coin,
            };
        }
		
		public override string GetRewardType()
        {
            return "coin";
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
            return "個";
        }

        public override string GetSummary()
        {
            return string.Format("{0}{1}{2}", GetName(), GetAmount(), GetAmountPostFix());
        }

        public override AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            return GetContent().ItemObject.ImageAssetBundleInfo;
        }

    }
}
