/*
 * Request log for production. ItemKeys reads and writes the same list as FormulaKeys. The two
 * NoExport fields keep track of the temporary ids given to cards produced on the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;
using Utility.Server;
using LitJson;

namespace Models
{
    public class ExcecuteProductionLogStructure : ApiLogBase
    {
        public List<string> FormulaKeys { get; set; }

        public List<string> ItemKeys
        {
            get
            {
                return FormulaKeys;
            }

            set
            {
                FormulaKeys = value;
            }
        }

        [NoExport]
        private int CardProductionAmount;

        [NoExport]
        private List<string> ProducedUcardIds = new List<string>();

        /// <summary>
        /// The counter starts at 0, so the first id is "produced_1" and the next "produced_2".
        /// Every id issued is also recorded.
        /// </summary>
        public string EmitTempUserCardId()
        {
            CardProductionAmount++;

            string temp_ucardid = String.Format("produced_{0}", CardProductionAmount);
            ProducedUcardIds.Add(temp_ucardid);

            return temp_ucardid;
        }

        /// <summary>
        /// A card produced on the device is not available; any other card is.
        /// </summary>
        public bool IsAvailable(UserCardStructure ucard)
        {
            if(IsProducedCard(ucard)) {
                return false;
            }

            return true;
        }

        public bool IsProducedCard(UserCardStructure ucard)
        {
            return ProducedUcardIds.Contains(ucard.Id);
        }
    }
}
