/*
 * Cached user data: a user id and a list of CachedUserFacilityStructure entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ExpandGetCachedUserDataStructure : ApiLogBase

	{
        public String UserId { get; set; }
        public List<CachedUserFacilityStructure> CachedUfacilities { get; set; }
	}
}
