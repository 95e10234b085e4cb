/*
 * Log type for RaidRewardNotification, holding raid boss keys and raid boss battle records.
 */
using System.Collections.Generic;

namespace Models
{
    public class RaidRewardNotificationStructure : ApiLogBase
    {
        public List<string> RaidBbKeys { get; set; }
        public List<RaidBossBattleStructure> RaidBbs { get; set; }
    }
}
