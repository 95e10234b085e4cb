/*
 * Sends the tutorial card choice, with its card and user-card ids, to Urls.UPDATE_TUTORIAL_CARD.
 * UpdateTutorialCard adds no logic of its own. Its explicit IDeferredServerApi members forward to
 * the inherited GetServerError, GetUser and ShouldUpdateMelleTorata.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region TutorialChoiceCardStructure
    public class TutorialChoiceCardStructure : ApiLogBase
    {
        public string CardId { get; set; }
        public string UcardId { get; set; }
        public UserStructure User { get; set; }
    }
    #endregion

    #region UpdateTutorialCard
    public class ServerForUpdateTutorialCard : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.UPDATE_TUTORIAL_CARD;
        }
    }

    public class UpdateTutorialCard : ApiBase<TutorialChoiceCardStructure, ServerForUpdateTutorialCard>, IDeferredServerApi
    {
        ErrorLogStructure IDeferredServerApi.GetServerError()
        {
            return GetServerError();
        }

        UserStructure IDeferredServerApi.GetUser()
        {
            return GetUser();
        }

        bool IDeferredServerApi.ShouldUpdateMelleTorata()
        {
            return ShouldUpdateMelleTorata();
        }
    }
    #endregion
}
