/*
 * Expand cancel data: facility and construction ids plus the construction material entries held in
 * RevertItemData.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ExpandCancelStructure : ApiLogBase

	{
        public string FacilityId { get; set; }
		public string ConstructionId { get; set;}
        public List<ConstructionMaterialTableStructure> RevertItemData { get; set; }
	}
}
