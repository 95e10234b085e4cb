/*
 * Turns a card reward entry into a fresh UserCardStructure and takes the reward's display values
 * from it. GetContent copies the card id and, when card_data is present, any keiken, level and
 * limit_break_count entries it holds. It then sets every factor to 1.0 and every plus to 0.0.
 * GetName, GetSummary and GetImageAssetBundleInfo each rebuild that structure before reading its
 * card.
 */
namespace Models
{
    public class CardRewardObject : RewardObject
    {
        public CardRewardObject(RewardData rewardData)
            : base(rewardData)
        {
        }

        public UserCardStructure GetContent()
        {
            // A new instance is built on every call, so changes made to a returned object are not
            // seen by later calls.
            var u = new UserCardStructure();
            u.CardId = this.rewardData.card_id;
            if(this.rewardData.card_data != null)
            {
                // Each key is read only when present; a missing key leaves that property at
                // whatever value the new UserCardStructure starts with.
                if (this.rewardData.card_data.ContainsKey("keiken"))
                {
                    u.Keiken = this.rewardData.card_data["keiken"];
                }
                if (this.rewardData.card_data.ContainsKey("level"))
                {
                    u.Level = this.rewardData.card_data["level"];
                }
                if (this.rewardData.card_data.ContainsKey("limit_break_count"))
                {
                    u.LimitBreakCount = this.rewardData.card_data["limit_break_count"];
                }
            }
            u.HpFactor = 1.0;
            u.PowerFactor = 1.0;
            u.DefenceFactor = 1.0;
            u.HealFactor = 1.0;
            u.HpPlus = 0.0;
            u.PowerPlus = 0.0;
            u.DefencePlus = 0.0;
            u.HealPlus = 0.0;

            return u;
        }

        public override string GetRewardType()
        {
            return "card";
        }

        public override string GetName()
        {
            var u = GetContent();
            var card = u.Card;
            // Level 1 or below shows the bare card name; level 5 on a card named Slime yields
            // "SlimeLv5".
            if(u.Level <= 1)
            {
                return card.Name;
            }
            return string.Format("{0}Lv{1}", card.Name, u.Level);
        }

        public override int GetAmount()
        {
            return 1;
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
            return GetName();
        }

        public override AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            return GetContent().Card.Image140x140AbInfo;
        }


    }
}
