/*
 * Shows a cube reward amount through the RewardObject hooks. GetContent wraps rewardData.cube in a
 * new CubeStructure, and the name, amount and image (through its ItemObject) are all read back
 * from it. The summary joins name, amount and "個" with no spaces, so 5 cubes under name N read
 * "N5個".
 */
namespace Models
{
    public class CubeRewardObject : RewardObject
    {
        public CubeRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public CubeStructure GetContent()
        {
            return new CubeStructure
            {
                Value = this.rewardData.cube,
            };
        }
		
		public override string GetRewardType()
        {
            return "cube";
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
