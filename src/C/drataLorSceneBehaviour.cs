using System;
using System.Linq;
using UnityEngine;
using Models;

namespace C
{
	public abstract class drataLorSceneBehaviour : drataLorBehaviour
	{
		public virtual void Start()
		{
			// Keeps the first UIRoot found and destroys any others, so only one UI root remains
			// when scenes are loaded together.
			GameObject[] tagObjs = GameObject.FindGameObjectsWithTag("UIRoot");
			if (tagObjs.Count<GameObject>() > 1)
			{
				for (int i = 0; i < tagObjs.Count<GameObject>(); i++)
				{
					if (i != 0)
					{
						UnityEngine.Object.Destroy(tagObjs[i]);
					}
				}
			}
		}

		public virtual void UpdateHeaderView()
		{
			// FindWithTag returns null when no object has the tag, so that case is checked
			// before GetComponent is called.
			GameObject tagObj = GameObject.FindWithTag("SceneController");
			SceneController component = (tagObj != null) ? tagObj.GetComponent<SceneController>() : null;
			if (component == null)
			{
				return;
			}
			component.UpdateHeaderView();
		}
	}
}
