/*
 * Log type for RaidBossBattleCureBp, carrying one success message string.
 */
namespace Models
{
    public class RaidBossBattleCureBpLogStructure : ApiLogBase
    {
        // 特殊攻撃回数回復成功時の演出テキスト（Response側で明示的にセットすること）
        public string SuccessMessage { get; set; }
    }
}
