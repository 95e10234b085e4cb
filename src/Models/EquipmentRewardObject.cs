/*
 * Represents an equipment reward. The equipment is looked up by equipment_id through
 * EquipmentStructure.Get on each call, and the count comes from equipment_num. Name and image come
 * from the looked-up equipment, and the summary is name, "×" and amount.
 */
namespace Models {
    public class EquipmentRewardObject : RewardObject {
        public EquipmentRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public EquipmentStructure GetContent()
        {
            return EquipmentStructure.Get(rewardData.equipment_id);
        }
		
		public override string GetRewardType()
        {
            return "equipment";
        }

        public override string GetName()
        {
            return GetContent().Name;
        }

        public override int GetAmount()
        {
            // A count of zero or below is shown as 1, so equipment_num 0 gives "name×1"; a
            // positive count such as 3 passes through unchanged.
            if(rewardData.equipment_num <= 0)
            {
                return 1;
            }

            return rewardData.equipment_num;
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
            return GetContent().GetImageAssetBundleInfo();
        }

    }
}
