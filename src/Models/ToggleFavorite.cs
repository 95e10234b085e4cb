/*
 * Binds a request carrying RequestUserId to the server class whose URL is Urls.TOGGLE_FAVORITE;
 * ToggleFavorite adds nothing beyond its ApiBase.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region ToggleFavoriteLogStructure
    public class ToggleFavoriteLogStructure : ApiLogBase
    {
        public string RequestUserId { get; set; }
    }
    #endregion

    #region ToggleFavorite
    public class ServerForToggleFavorite : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.TOGGLE_FAVORITE;
        }
    }

    public class ToggleFavorite : ApiBase<ToggleFavoriteLogStructure, ServerForToggleFavorite>
    {
    }
    #endregion
}
