/*
 * Declares the player-title endpoint and its API class, whose constructor sets noGiveup.
 * UpdateUser copies only RankKey from GetUser() into the local user, even though the request log
 * carries TitleId. The explicit IDeferredServerApi members forward to the inherited
 * GetServerError, GetUser and ShouldUpdateMelleTorata.
 */
namespace Models
{
	public class ServerForModifyPlayerTitle : Utility.Server.DratalorServerBase
	{
		protected override void Init
		()
		{
			this.Url = Urls.MODIFY_PLAYER_TITLE;
		}
	}

    public class ModifyPlayerTitle : ApiBase<ModifyPlayerTitleLogStructure, ServerForModifyPlayerTitle> , IDeferredServerApi
    {
        public ModifyPlayerTitle()
        {
            noGiveup = true;
        }

        protected override void UpdateUser()
        {
            UserStructure st = GetUser();
            Utility.Singleton<Utility.G>.Instance.User.St.RankKey = st.RankKey;
        }

        #region IDeferredServerApi 実装
        /// <summary>
        /// These explicit implementations are callable only through an IDeferredServerApi
        /// reference.
        /// </summary>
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
        #endregion
    }
}
