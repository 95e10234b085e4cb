/*
 * Sends profile edits (nickname, comment, birth year and birth month) to Urls.UPDATE_USER_INFO.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateUserInfoLogStructure

    public class UpdateUserInfoLogStructure : ApiLogBase
    {
        public string Nickname { get; set; }
        public string Comment { get; set; }
        public int BirthYear { get; set; }
        public int BirthMonth { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateUserInfo : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_USER_INFO;
        }
    }

    public class UpdateUserInfo : ApiBase<UpdateUserInfoLogStructure, ServerForUpdateUserInfo>
    {
        /// <summary>
        /// Prefills the nickname and comment from the local user, so fields the caller leaves alone
        /// keep their current values. Birth year and month are not prefilled and stay 0 unless set.
        /// </summary>
        public override void Init()
        {
            St.Nickname = Singleton<G>.Instance.User.St.Nickname;
            St.Comment = Singleton<G>.Instance.User.St.Comment;
        }
    }
}
