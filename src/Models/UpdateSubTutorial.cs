/*
 * Sends a sub-tutorial completion flag key to Urls.UPDATE_SUBTUTORIAL.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateSubTutorialLogStructure
    public class UpdateSubTutorialLogStructure : ApiLogBase
    {
        public string SubTutorialCompleteFlgKey { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateSubTutorial : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_SUBTUTORIAL;
        }
    }

    // logの構造体とserverを関連づける。
    public class UpdateSubTutorial : ApiBase<UpdateSubTutorialLogStructure, ServerForUpdateSubTutorial>
    {
        /// <summary>
        /// Init does nothing here, so SubTutorialCompleteFlgKey is left for the caller to set on
        /// St.
        /// </summary>
        public override void Init()
        {

        }
    }
}
