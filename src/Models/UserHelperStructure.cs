/*
 * A cached helper user: not a friend, ReceiveGiftDt cleared so CanReceiveGift starts true, and
 * GachaPt returns the helper reward constant.
 */
using Models.Util;
using Utility;

namespace Models
{
	public class UserHelperStructure : CachedUserStructure
	{
		public UserHelperStructure() : base()
		{
			this.ReceiveGiftDt = null; // ヘルパーの未来の喜びは知らない方が良い。ffs項目なので、基底クラスが持ってはいる。
			this.IsFriend = false;
		}

		public override int GachaPt { get {
				return ConstantsStructure.Get().HELPER_USE_REWARD_GACHA_PT; } }
	}
}
