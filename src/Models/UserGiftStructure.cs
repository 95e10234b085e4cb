/*
 * A gift that a user holds, recording the sending user and a gift Id, which Gift resolves against
 * the gift master on each read.
 */
namespace Models
{
    // cachedusersturecture継承によりあきらかになるメンバ
    // Id
    public class UserGiftStructure : CachedUserStructure
    {
        public UserGiftStructure() { }

        public string FromUserId { get; set; }
        public string GiftId { get; set; }

        /// <summary>
        /// ギフトマスターから該当のギフトを取得する
        /// </summary>
        public GiftStructure Gift
        {
            get { return GiftStructure.Get( this.GiftId ); }
        }
    }
}
