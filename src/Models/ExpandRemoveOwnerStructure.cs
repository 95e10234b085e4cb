/*
 * Remove owner data, which holds only the facility id involved.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandRemoveOwnerStructure : ApiLogBase
    {
        public string FacilityId { get; set; }
    }
}
