/*
 * List row bound to one WorldStructure: Initialize must run before UpdateView, which writes the
 * structure's name and an area caption built from its SortKey.
 */
using UnityEngine;
using Models;

namespace C.Info
{
	public class WorldObject : C.Object.ListObjectBase
	{
		// ワールド名ラベル
		public GameObject WorldName = null;

		// エリア番号ラベル
		public GameObject AreaName = null;
		public WorldObject()
		{
		}

		public void Initialize(WorldStructure st)
		{
			Structure = st;
		}

		protected WorldStructure Structure {get; set;}

		public void UpdateView()
		{
			WorldName.GetComponent<UILabel>().text = Structure.Name;
			// For example, a SortKey of 3 gives the caption エリア3.
			AreaName.GetComponent<UILabel>().text = "エリア" + Structure.SortKey.ToString();
		}

		public WorldStructure GetStructure()
		{
			return this.Structure;
		}
	}
}
