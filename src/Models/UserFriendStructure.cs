/*
 * A cached user who is a friend: the constructor sets IsFriend, and GachaPt returns the friend
 * reward constant.
 */
using Models.Util;
using Utility;

namespace Models
{
	public class UserFriendStructure : CachedUserStructure
	{
		public UserFriendStructure() : base()
		{
			this.IsFriend = true;
		}

		public bool IsFriendRequestFromUser { get; set; }
		public bool IsFriendRequestToUser { get; set; }

		public override int GachaPt { get {
				return ConstantsStructure.Get().FRIEND_USE_REWARD_GACHA_PT; } }
	}
}
