/*
 * Base scene behaviour that reads, saves and removes the newcomer gacha log in G.Instance.Storage
 * under the single key "NewCommerGachaLog".
 */
using UnityEngine;
using System.Collections.Generic;
using Models;
using Utility.Server;
using Utility;

namespace C {
	public class GachaBase : drataLorSceneBehaviour {
		public GachaLogStructure GetGachaLog(){
			// The "as" cast yields null when the stored value is not a GachaLogStructure.
			return G.Instance.Storage.Get ("NewCommerGachaLog") as GachaLogStructure;
		}

		public void SaveGachaLog(GachaLogStructure gachaLog){
			G.Instance.Storage.Set ("NewCommerGachaLog", gachaLog);
		}

		public void RemoveGachaLog(){
			G.Instance.Storage.Remove ("NewCommerGachaLog");
		}
	}
}
