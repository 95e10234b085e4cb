/*
 * Prices a gacha pull paid in summon cubes, where number is how many pulls are done in one go.
 * GetPullValue multiplies the gacha's per-pull cube cost by number. GetRestDoCount works out how
 * many such batches the user's cubes can pay for, limited by the gacha's remaining restricted
 * pulls and by 99. GetRestDoCountPlus runs the same calculation but returns text, showing "99+"
 * above 99.
 */
namespace Models
{
    public class GachaTypeCube : GachaType
    {
        public GachaTypeCube(GachaStructure gacha, int number) : base(gacha, number) { }

        public override string GetText()
        {
            ConstantsStructure constants = ConstantsStructure.Get();
            return constants.CUBE_NAME;
        }

        public override int GetGachaItemHaveCount(UserStructure user)
        {
            return user.SummonCube;
        }

        public override int GetPullValue()
        {
            return this.gacha.SummonCube * this.number;
        }

        public override int GetRestDoCount(UserStructure user)
        {
            // A negative restricted count is treated as no pull limit, and a value of zero or more
            // turns the limit on.
            int restGachaCount = this.gacha.GetRestrictedGachaCount();
            bool isRestricteGacha = restGachaCount >= 0;
            UserGachaStructure userGacha = this.gacha.uGacha();
            if (userGacha != null)
            {
                restGachaCount -= userGacha.TotalCount;
            }

            // Integer division turns remaining single pulls into remaining batches. For example, a
            // limit of 10 with 3 used and number 5 gives (10-3)/5 = 1.
            restGachaCount = restGachaCount / this.number;
            if (this.gacha.SummonCube > 0 && (isRestricteGacha == false || restGachaCount >= 1))
            {
                // For example, 250 cubes with a per-pull cost of 5 and number 10 gives 250/50 = 5
                // batches before the limit and the 99 cap are applied.
                int count = user.SummonCube / (this.gacha.SummonCube * this.number);
                if (isRestricteGacha && count > restGachaCount)
                {
                    count = restGachaCount;
                }

                if (count > 99)
                {
                    return 99;
                }

                return count;
            }
            return 0;
        }

        public override string GetRestDoCountPlus(UserStructure user)
        {
            int restGachaCount = this.gacha.GetRestrictedGachaCount();
            bool isRestricteGacha = restGachaCount >= 0;
            UserGachaStructure userGacha = this.gacha.uGacha();
            if (userGacha != null)
            {
                restGachaCount -= userGacha.TotalCount;
            }

            restGachaCount = restGachaCount / this.number;
            // These steps match GetRestDoCount, so a change to one should be mirrored in the other
            // to keep the number and the text in step.
            if (this.gacha.SummonCube > 0 && (isRestricteGacha == false || restGachaCount >= 1))
            {
                int count = user.SummonCube / (this.gacha.SummonCube * this.number);
                if (isRestricteGacha && count > restGachaCount)
                {
                    count = restGachaCount;
                }

                if (count > 99)
                {
                    return "99+";
                }

                return count.ToString();
            }
            return "0";
        }

        public override string GetRestDoCountPlus(int restDoCount)
        {
            if (restDoCount > 99)
            {
                return "99+";
            }
            return restDoCount.ToString();
        }
    }
}
