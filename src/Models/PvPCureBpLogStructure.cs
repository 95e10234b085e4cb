/*
 * Log type for PvPCureBp, holding a single int consumption-type code.
 */
namespace Models
{
    public class PvPCureBpLogStructure : ApiLogBase
    {
        //消費種別
        public int ConsumeType { get; set; }
    }
}
