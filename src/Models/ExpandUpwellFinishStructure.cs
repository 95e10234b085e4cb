/*
 * Upwell finish data: a user facility key, whether gems are used, and how many.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ExpandUpwellFinishStructure : ApiLogBase

	{
        public string UfacilityKey { get; set; }

        public bool UseGem { get; set; }

        public int UseGemNum { get; set; }
	}
}
