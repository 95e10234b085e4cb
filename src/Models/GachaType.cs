/*
 * Base for gacha cost strategies. It keeps the gacha and the number of pulls per draw given at
 * construction. Subclasses picked by GachaStructure.GetGachaType supply the currency name, the
 * user's balance, the remaining draw counts and the total cost.
 */
using LitJson;
using Models.Util;
using Utility;

namespace Models
{
	public abstract class GachaType
	{
		protected GachaStructure gacha;
		
		protected int number;
		
		public GachaType(GachaStructure gacha, int number)
		{
			this.gacha = gacha;
			this.number = number;
		}

		public int GetNumber()
		{
			return number;
		}
		
		public abstract string GetText();
		
		public abstract int GetGachaItemHaveCount(UserStructure user);
		
		public abstract int GetRestDoCount(UserStructure user);
		
		public abstract string GetRestDoCountPlus(UserStructure user);

		public abstract string GetRestDoCountPlus(int restDoCount);

		public abstract int GetPullValue();
	}
}
