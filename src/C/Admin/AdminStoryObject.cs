/*
 * List row holding a StoryStructure; UpdateView writes the story name into the StoryName label, so
 * Init must be called first.
 */
using UnityEngine;
using C.Object;
using Models;
using Utility;

namespace C.Admin
{
	public class AdminStoryObject : ListObjectBase
	{
		public GameObject StoryName;

		protected StoryStructure Structure;

		public void Init(StoryStructure st)
		{
			Structure = st;
		}

		public StoryStructure GetStructure()
		{
			return Structure;
		}

		public void UpdateView()
		{
			StoryName.GetComponent<UILabel>().text = Structure.GetStoryName();
		}
	}
}
