/*
 * Expand finish data: facility and construction ids, whether gems are used and how many, and an
 * expand construction id.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ExpandFinishStructure : ApiLogBase

	{
        public string FacilityId { get; set; }
		public string ConstructionId { get; set; }
        public bool UseGem { get; set; }

        public string ExpandConstructionId { get; set; }
        public int UseGemNum { get; set; }
	}
}
