/*
 * Log type for RaidBossSendRescueRequest, holding one raid boss key and the target user IDs.
 */
using System.Collections.Generic;

namespace Models
{
    public class SendRescueRequestLogStructure : ApiLogBase
    {
        //対象となる死亡村民の受注キー
        public string RaidBbKey { get; set; }
        //リクエストを送りたいユーザーID
        public List<string> TargetIds { get; set; }
    }
}
