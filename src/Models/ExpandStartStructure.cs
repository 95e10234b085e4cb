/*
 * Expand start data: the facility id and the construction id.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ExpandStartStructure : ApiLogBase

	{
        public string FacilityId { get; set; }
		public string ConstructionId { get; set;}
	}
}
