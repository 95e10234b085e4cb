/*
 * Sends a card lock toggle for UcardKey to Urls.TOGGLE_UCARD_LOCK and, after the response, copies
 * the server's cards into the local user.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region ToggleUcardLockLogStructure
    public class ToggleUcardLockLogStructure : ApiLogBase
    {
        public string UcardKey { get; set; }
    }
    #endregion

    #region ToggleUcardLock
    public class ServerForToggleUcardLock : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.TOGGLE_UCARD_LOCK;
        }
    }

    public class ToggleUcardLock : ApiBase<ToggleUcardLockLogStructure, ServerForToggleUcardLock>
    {
        /// <summary>
        /// Replaces each local card whose id matches a card in the server's list. Server cards with
        /// no local match are not added, and local cards absent from the list are kept.
        /// </summary>
        protected override void UpdateUser()
        {
            foreach (UserCardStructure ucard in St.User.Ucards)
            {
                int index = Utility.Singleton<Utility.G>.Instance.User.St.Ucards.FindIndex(x => x.Id == ucard.Id);
                if (index > -1)
                {
                    Utility.Singleton<Utility.G>.Instance.User.St.Ucards[index] = ucard;
                }
            }
        }
    }
    #endregion
}
