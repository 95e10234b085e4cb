/*
 * The user's greeting data: every post plus the two Status values that mark a post as read or
 * removed, reached through the user held by the G singleton.
 */
using System.Collections.Generic;

namespace Models
{
    public class GreetingStructure : BaseStructure
    {
        public GreetingStructure(){}
        /// <summary>
        /// 削除されたメッセージの駐留日数ステータス
        /// </summary>
        public int RemoveStatus { get; set; }

        /// <summary>
        /// 既読のメッセージの駐留日数ステータス
        /// </summary>
        public int CheckedStatus { get; set; }

        /// <summary>
        /// メッセージリスト（消去、既読含む全て）
        /// </summary>
        public List<GreetingPostStructure> Greetings { get; set; }

        /// <summary>
        /// 未読メッセージ
        /// </summary>
        public List<GreetingPostStructure> NewGreetingPosts {
            get
            {
                // Builds a new list on each read, dropping posts whose Status equals CheckedStatus
                // or RemoveStatus and keeping the rest in their original order. Each post's checks
                // call Get again, so they compare against the instance the user holds, which need
                // not be this one.
                int size = this.Greetings.Count;
                List<GreetingPostStructure> newLi = new List<GreetingPostStructure>();
                for ( int i = 0; i < size; ++i )
                {
                    GreetingPostStructure st = this.Greetings[i];
                    if ( st.IsCheckedPost ) {
                        continue;
                    }
                    if ( st.IsRemovePost ) {
                        continue;
                    }
                    newLi.Add( st );
                }
                return newLi;
            }            
        }
        /// <summary>
        /// g.user.St.GreetingDataから取得
        /// </summary>
        /// <returns></returns>
        public static GreetingStructure Get()
        {
            return Utility.Singleton<Utility.G>.Instance.User.St.GreetingData;
        } 
    }
}
