/*
 * Scene controller for the gacha index, adding nothing to GachaBase.
 */
using UnityEngine;
using Utility;
using Server = Utility.Server;
using Models;

namespace C
{
	public class GachaIndexController:GachaBase
	{
		public GachaIndexController ():base() {}
	}
}
