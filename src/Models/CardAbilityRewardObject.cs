/*
 * Wraps a reward entry whose card_ability_id names a card ability and answers the RewardObject
 * display hooks with fixed values: type "card_ability", an amount of 1 with no prefix or postfix,
 * the ability's name as both name and summary, and no image.
 */
namespace Models
{
    public class CardAbilityRewardObject : RewardObject
    {
        public CardAbilityRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public CardAbilityStructure GetContent()
        {
            // The ability is looked up again on every call, so GetName and GetSummary show
            // whatever CardAbilityStructure.Get returns for the id at that moment.
            return CardAbilityStructure.Get(this.rewardData.card_ability_id);
        }
		
		public override string GetRewardType()
        {
            return "card_ability";
        }

        public override string GetName()
        {
            return GetContent().Name;
        }

        public override int GetAmount()
        {
            return 1;
        }

        public override string GetAmountPrefix()
        {
            return string.Empty;
        }

        public override string GetAmountPostFix()
        {
            return string.Empty;
        }

        public override string GetSummary()
        {
            return GetName();
        }

        public override AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            return null;
        }

    }
}
