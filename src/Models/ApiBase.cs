using System;
using System.Collections;
using Utility;
using Utility.Server;

namespace Models
{
    /// <summary>
    /// Base of the API classes. St is the request: Process posts it as json_data to the url of
    /// TServer and reads the answer back into St, so after the call St holds what the server
    /// returned (St.Error, St.User and the data flags of ApiLogBase included).
    /// </summary>
    public abstract class ApiBase<TStructure, TServer> : ModelsBaseWithServer<TStructure, TServer>
        where TStructure : ApiLogBase, new()
        where TServer : DratalorServerBase, new()
    {
        /// <summary>
        /// The retry popup after a failed connection offers no way to give up.
        /// </summary>
        public bool noGiveup = false;

        /// <summary>
        /// A failed connection ends the call at once instead of asking to retry.
        /// </summary>
        public bool noRetry = false;

        /// <summary>
        /// An error the call ends with is shown in a popup before the callback runs.
        /// </summary>
        public bool showErrorPopup = true;

        public virtual void Init() {}

        public virtual bool ShouldProcess()
        {
            return true;
        }

        /// <summary>
        /// Sends St and calls back true once the answer is read without error; the user and the
        /// master data flags it carries are applied first. Nothing is sent when ShouldProcess
        /// is false, and the callback gets false.
        /// </summary>
        public IEnumerator Process(Action<bool> callback = null)
        {
            if (!ShouldProcess())
            {
                if (callback != null)
                {
                    callback(false);
                }
                yield break;
            }
            string request = ToJsonString();
            while (true)
            {
                ResetServerError();
                TStructure sent = St;
                yield return Server.PutJson(json => {
                    // An answer that failed its hash check arrives as null without an error.
                    if (String.IsNullOrEmpty(json) && String.IsNullOrEmpty(Server.GetServerErrorStr()))
                    {
                        assignJsonAssignError();
                    }
                    GetStringCallback(json);
                }, request);
                if (St.Error == null)
                {
                    break;
                }
                // St is replaced only by an answer that was read: its error is the server's own.
                if (!ReferenceEquals(St, sent) || noRetry)
                {
                    if (showErrorPopup)
                    {
                        PopupArea.Instance.Show(St.Error.Message);
                    }
                    if (callback != null)
                    {
                        callback(false);
                    }
                    yield break;
                }
                int choice = 0;
                if (noGiveup)
                {
                    PopupArea.Instance.Show(St.Error.Message, "リトライ", () => choice = 1);
                }
                else
                {
                    PopupArea.Instance.Confirm(St.Error.Message, "リトライ", () => choice = 1, "キャンセル", () => choice = -1);
                }
                while (choice == 0)
                {
                    yield return null;
                }
                if (choice < 0)
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    yield break;
                }
            }
            if (GetUser() != null)
            {
                UpdateUser();
            }
            // New master data is loaded by the next check, which G runs when the app regains focus.
            if (ShouldUpdateMelleTorata())
            {
                Singleton<G>.Instance.ResetNextCheckDt();
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        /// <summary>
        /// Takes the user of the answer as the current user.
        /// </summary>
        protected virtual void UpdateUser()
        {
            Singleton<G>.Instance.User.St = St.User;
        }

        public ErrorLogStructure GetServerError()
        {
            return St.Error;
        }

        public UserStructure GetUser()
        {
            return St.User;
        }

        public bool ShouldUpdateMelleTorata()
        {
            return St.ShouldUpdateData;
        }
    }
}
