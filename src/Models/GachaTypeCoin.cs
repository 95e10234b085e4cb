/*
 * Coin-paid gacha cost: one draw of number pulls costs Coin times number. The draws left are the
 * user's coins divided by that cost, capped by any pull limit on this gacha and by 99.
 */
using LitJson;
using Utility;

namespace Models
{
	public class GachaTypeCoin : GachaType
	{
		public GachaTypeCoin(GachaStructure gacha, int number) : base(gacha, number)
		{
		}
		
		public override string GetText()
		{
			ConstantsStructure constants = ConstantsStructure.Get();
			return constants.COIN_NAME;
		}
		
		public override int GetGachaItemHaveCount(UserStructure user)
		{
			return user.Coin;
		}

		public override int GetPullValue()
		{
			return this.gacha.Coin * this.number;
		}
		
		public override int GetRestDoCount(UserStructure user)
		{
			// 回数制限チェック
			int restrictionCount = gacha.GetRestrictedGachaCount();
			bool isRestricted = (restrictionCount >= 0);
			var ugacha = gacha.uGacha ();
			if (ugacha != null)
			{
				restrictionCount -= ugacha.TotalCount;
			}
			restrictionCount /= this.number;
			
			// Zero or negative Coin always yields 0 draws, as does a limit with no whole draw
			// left.
			if(this.gacha.Coin > 0)
			{
				if (isRestricted == false || restrictionCount >= 1) // 回数制限が有る時、あと0回しかできない時はありえない。
				{
					// E.g. 2500 coins at 100 per pull with 10 pulls per draw gives 2, lowered to
					// the limit when one applies.
					int restDoCount = user.Coin / (this.gacha.Coin * this.number);
					if (isRestricted && restDoCount > restrictionCount) restDoCount = restrictionCount;
					if (restDoCount > 99) {
						// 99以上は全部一緒に見えるから、処理速度的に99で打ち止め
						return 99;
					}
					return restDoCount;
				}
			}
			return 0;
		}

		public override string GetRestDoCountPlus(UserStructure user)
		{
			// 回数制限チェック
			int restrictionCount = gacha.GetRestrictedGachaCount();
			bool isRestricted = (restrictionCount >= 0);
			var ugacha = gacha.uGacha ();
			if (ugacha != null)
			{
				restrictionCount -= ugacha.TotalCount;
			}
			restrictionCount /= this.number;

			if(this.gacha.Coin > 0)
			{
				if (isRestricted == false || restrictionCount >= 1) // 回数制限が有る時、あと0回しかできない時はありえない。
				{
					int restDoCount = user.Coin / (this.gacha.Coin * this.number);
					if (isRestricted && restDoCount > restrictionCount) restDoCount = restrictionCount;
					if (restDoCount > 99) {
						// 99以上は全部一緒に見えるから、処理速度的に99で打ち止め
						return "99+";
					}
					return restDoCount.ToString();
				}
			}
			return "0";
		}

		public override string GetRestDoCountPlus(int restDoCount)
		{
			if (restDoCount > 99) {
				// 99以上は全部一緒に見えるから、処理速度的に99で打ち止め
					return "99+";
			}
			return restDoCount.ToString();
		}
	}
}
