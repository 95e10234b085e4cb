/*
 * Story script data: the script key and the list of story script structures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class GetStoryScriptStructure : ApiLogBase
	{
        public String StoryScriptKey { get; set; }
        public List<StoryScriptStructure> StoryScrips { get; set; }
	}
}
