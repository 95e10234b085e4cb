/*
 * Sends whether the player agreed to the terms of use to Urls.UPDATE_AGREEMENT. The constructor
 * sets the inherited noGiveup flag. UpdateUser copies AgreedToTermsOfUse from the user GetUser
 * returns into the local user.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateAgreementLogStructure
    public class UpdateAgreementLogStructure : ApiLogBase
    {
        public bool DoesAgreed { get; set; }
    }
    #endregion

    #region UpdateAgreementr
    public class ServerForUpdateAgreement : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.UPDATE_AGREEMENT;
        }
    }

    public class UpdateAgreement : ApiBase<UpdateAgreementLogStructure, ServerForUpdateAgreement>, IDeferredServerApi
    {
        public UpdateAgreement()
        {
            noGiveup = true;
        }

        /// <summary>
        /// Copies only the agreement flag; every other field of the returned user is left as it is
        /// locally.
        /// </summary>
        protected override void UpdateUser()
        {
            var user = GetUser();
            Singleton<G>.Instance.User.St.AgreedToTermsOfUse = user.AgreedToTermsOfUse;
        }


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
