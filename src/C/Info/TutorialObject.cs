/*
 * List row that stores a tutorial flag and shows a world name while clearing the second label;
 * both label objects need a UILabel.
 */
using UnityEngine;

namespace C.Info
{
	public class TutorialObject : C.Object.ListObjectBase
	{
		// ワールド名ラベル
		public GameObject WorldName = null;

		// エリア名ラベル
		public GameObject AreaName = null;

		// チュートリアルかどうか
		public bool IsTutorial = false;

		public TutorialObject()
		{
		}

		public void Initialize()
		{
		}

		public void UpdateView(string name, bool isTutorial)
		{
			IsTutorial = isTutorial;
			WorldName.GetComponent<UILabel>().text = name;
			AreaName.GetComponent<UILabel>().text = string.Empty;
		}
	}
}
