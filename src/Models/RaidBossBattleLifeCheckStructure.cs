/*
 * Log type for RaidBossBattleLifeCheck, holding a raid boss key and its battle data.
 */
namespace Models
{
    public class RaidBossBattleLifeCheckStructure : ApiLogBase
    {
        //死亡村民の受注キー
        public string RaidBbKey { get; set; }
        //死亡村民
        public RaidBossBattleStructure RaidBb { get; set; }
    }
}
