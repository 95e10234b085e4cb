/*
 * One greeting message with recipient, poster and body. Its Status is compared with the status
 * codes in the user's greeting data to decide whether the post is removed or already read.
 */
namespace Models
{
    public class GreetingPostStructure : BaseStructure
    {
        public GreetingPostStructure(){}
        
        /// <summary>
        /// ユーザID
        /// </summary>
        public string UserId { get; set; }
        
        /// <summary>
        /// 投函主ユーザID（公式からはオフィシャルID）
        /// </summary>
        public string OwnerId { get; set; }
        
        /// <summary>
        /// 本文
        /// </summary>
        public string Body { get; set; }
        
        /// <summary>
        /// ステータス
        /// </summary>
        public int Status { get; set; }
        
        /// <summary>
        /// メッセージの削除判定を行う
        /// g.user.St.GreetingData.RemoveStatusを削除中と判断する
        /// </summary>
        public bool IsRemovePost {
            get
            {
                // Each read fetches the current greeting data, so a change to its status codes
                // applies to every post without editing them.
                var greetingStructure = GreetingStructure.Get();
                return Status == greetingStructure.RemoveStatus;
            }
        }

        /// <summary>
        /// メッセージの既読判定を行う
        /// g.user.St.GreetingData.CheckedStatusを既読と判断する
        /// </summary>
        public bool IsCheckedPost {
            get
            {
                // Reads CheckedStatus the same way, so a post is read only when its Status equals
                // that value exactly.
                var greetingStructure = GreetingStructure.Get();
                return Status == greetingStructure.CheckedStatus;
            }
        }
    }
}
