/*
 * Change owner data: a facility id, the current card key and the new card key.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandChangeOwnerStructure : ApiLogBase
    {
        public string UcardKey { get; set; }

        public string FacilityId { get; set; }

        public string NewUcardKey { get; set; }
    }
}
