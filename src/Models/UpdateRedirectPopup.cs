/*
 * Sends a redirect-popup completion flag key to Urls.UPDATE_REDIRECT_POPUP.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateRedirectPopupLogStructure
    public class UpdateRedirectPopupLogStructure : ApiLogBase
    {
        public string RedirectPopupCompleteFlgKey { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateRedirectPopup : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_REDIRECT_POPUP;
        }
    }

    // logの構造体とserverを関連づける。
    public class UpdateRedirectPopup : ApiBase<UpdateRedirectPopupLogStructure, ServerForUpdateRedirectPopup>
    {
        /// <summary>
        /// Init does nothing here, so the caller is left to set RedirectPopupCompleteFlgKey on St
        /// before the request.
        /// </summary>
        public override void Init()
        {

        }
    }
}
