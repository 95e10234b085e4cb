/*
 * Level-up data: the user facility key and the construction key to level up.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ExpandLevelUpStructure : ApiLogBase

	{
        public string UfacilityKey { get; set; }
		public string LevelupConstructionKey { get; set;}
	}
}
