/*
 * Presents request. Init starts the key and type lists empty, sets IsReceived to false and Page to
 * 1. ReceivablePresentCount counts the listed presents.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetAndUpdatePresent : ApiBase<GetAndUpdatePresentLogStructure, ServerForGetAndUpdatePresent>
    {
        public override void Init()
        {
            St.ReceivePresentKeys = new List<string>();
            St.ReceiveTypes = new List<string>();
            St.IsReceived = false;
            St.Page = 1;
        }

        /// <summary>
        /// Gives 0 while Presents is null, so it can be read before any response has filled the
        /// list.
        /// </summary>
        public int ReceivablePresentCount {
            get
            {
                if (St.Presents == null)
                {
                    return 0;
                }

                return St.Presents.Count;
            }
        }
    }
}
