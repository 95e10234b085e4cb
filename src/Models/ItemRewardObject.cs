/*
 * Represents an item reward. The item is looked up by item_id through ItemStructure.Get on each
 * call, and the count comes from item_num. Name and image come from the looked-up item, and the
 * summary is name, "×" and amount.
 */
namespace Models
{
    public class ItemRewardObject : RewardObject
    {
        public ItemRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public ItemStructure GetContent()
        {
            return ItemStructure.Get(rewardData.item_id);
        }
		
		public override string GetRewardType()
        {
            return "item";
        }

        public override string GetName()
        {
            return GetContent().Name;
        }

        public override int GetAmount()
        {
            // A count of zero or below is shown as 1, so item_num -2 gives "name×1"; a positive
            // count such as 4 passes through unchanged.
            if(rewardData.item_num <= 0)
            {
                return 1;
            }

            return rewardData.item_num;
        }

        public override string GetAmountPrefix()
        {
            return "×";
        }

        public override string GetAmountPostFix()
        {
            return string.Empty;
        }

        public override string GetSummary()
        {
            return string.Format("{0}×{1}", GetName(), GetAmount());
        }

        public override AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            return GetContent().ImageAssetBundleInfo;
        }

    }
}
