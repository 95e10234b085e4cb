/*
 * Sends an event battle point value to Urls.UPDATE_BATTLE_PT. Do stores the value in
 * St.EffectPoint, and PutJson's completion handler then logs any St.Error and calls back with
 * false, otherwise with true.
 */
using System;
using System.Collections;
using Utility;
using Utility.Server;
using UnityEngine;

namespace Models
{
    #region UpdateBattlePtStructure
    public class UpdateBattlePtStructure : ApiLogBase
    {
        public int EffectPoint { get; set; }
    }
    #endregion

    #region UPDATE_EVENT_BATTLE_POINT
    public class ServerForUpdateBattlePt : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.UPDATE_BATTLE_PT;
        }
    }

    public class UpdateBattlePt : ApiBase<UpdateBattlePtStructure, ServerForUpdateBattlePt>
    {
        public IEnumerator Do(int effectPoint, Action<bool> callback)
        {
            St.EffectPoint = effectPoint;
            return PutJson(() => 
                        {
                            // Success is judged only by St.Error being null. Nothing from the
                            // response is copied into the local user here.
                            if (St.Error != null)
                            {
                                Logger.Log(St.Error.ToString());
                                callback(false);
                                return;
                            }
                            callback(true);
                        });
        }
    }
    #endregion
}
