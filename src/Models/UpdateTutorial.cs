/*
 * Sends a tutorial step and nickname to Urls.UPDATE_TUTORIAL. The constructor sets the inherited
 * noGiveup flag, and Init does nothing, so both fields come from the caller.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateTutorialLogStructure

    public class UpdateTutorialLogStructure : ApiLogBase
    {
        public string TutorialStep { get; set; }
        public string Nickname { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateTutorial : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_TUTORIAL;
        }
    }

    public class UpdateTutorial : ApiBase<UpdateTutorialLogStructure, ServerForUpdateTutorial>
    {

        public UpdateTutorial()
        {
            noGiveup = true;
        }

        public override void Init()
        {
            
        }
    }
}
