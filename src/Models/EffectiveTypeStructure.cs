/*
 * Lists effective types, each with a name, an icon and an order value, read from the DataThird
 * store.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	//ユーザーの施設ポテンシャル構造体です
	public class EffectiveTypeStructure : BaseStructure {
		public EffectiveTypeStructure() { }

		public string Name { get; set; }
		public string Icon { get; set; }
		public int Order { get; set; }

		public static List<EffectiveTypeStructure> All() {
			return (Singleton<G>.Instance.DataThird.St.EffectiveType);
		}
	}
}
