/*
 * Declares the raid reward notification endpoint and its API class. Init starts RaidBbKeys as an
 * empty list, and SetRaidBbKeys fills it from a list of raid boss battles.
 */
using System.Collections.Generic;

namespace Models
{
    public class ServerForRaidRewardNotification : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.RAID_BB_REWARD_NOTIFICATION;
        }
    }

    public class RaidRewardNotification : ApiBase<RaidRewardNotificationStructure, ServerForRaidRewardNotification>
    {
        public override void Init()
        {
            St.RaidBbKeys = new List<string>();
        }

        /// <summary>
        ///  渡されたクエストリストからレイドバトルのものだけを保存する
        /// </summary>
        /// <param name="bbList">クエストの情報</param>
        public void SetRaidBbKeys(List<RaidBossBattleStructure> bbList)
        {
            // Appends the Id of every non-null entry in list order, and nulls are the only entries
            // skipped. It adds to the list Init creates without clearing it, so a second call
            // appends after the earlier keys.
            for (int i = 0; i < bbList.Count; i++)
            {
                RaidBossBattleStructure bb = bbList[i];
                if (bb == null)
                {
                    continue;
                }
                St.RaidBbKeys.Add(bb.Id);
            }
        }
    }

}
