/*
 * Draws one road segment on the map. Init names, places, scales and rotates it from its road data.
 * UpdateView picks the sprites by the road's size and shows the filled background only for roads
 * listed as opened; the frame stays visible either way.
 */
using System;
using UnityEngine;
using Models;
using UIScripts;
using Utility;

namespace C.Quest.PageObject
{
	public class MapRoadObject : drataLorBehaviour
	{
		public void Awake()
		{
			this.initUpdateTargetRef();
		}

		public void initUpdateTargetRef()
		{
			this.Background = base.gameObject.transform.FindChild("Background").gameObject;
			this.Frame = base.gameObject.transform.FindChild("Frame").gameObject;
		}

		public void Init(MapRoadStructure road, WorldStatusStructure worldStatus)
		{
			this.Structure = road;
			this.WorldStatus = worldStatus;
			base.gameObject.name = this.Structure.Id;
			base.transform.localPosition = this.Structure.position;
			base.transform.localScale = this.Structure.scale;
			base.transform.localEulerAngles = this.Structure.rotation;
		}

		public void Reset()
		{
			UIButtonInteraction[] components = base.gameObject.GetComponents<UIButtonInteraction>();
			foreach (UIButtonInteraction o in components)
			{
				UnityEngine.Object.Destroy(o);
			}
			UIButtonMessage[] buttonMessages = base.gameObject.GetComponents<UIButtonMessage>();
			foreach (UIButtonMessage buttonMessage in buttonMessages)
			{
				UnityEngine.Object.Destroy(buttonMessage);
			}
			// Structure and WorldStatus are set to null here, so Init has to run before the next
			// UpdateView.
			this.Structure = null;
			this.WorldStatus = null;
		}

		public void UpdateView()
		{
			UISprite component = this.Background.GetComponent<UISprite>();
			// Sprite names are built from spriteSize, so a size of 2 gives "road_2_bg" and
			// "road_2_frame"; the atlas needs sprites named to that pattern.
			component.spriteName = string.Format("road_{0}_bg", this.Structure.spriteSize);
			UISprite frameSprite = this.Frame.GetComponent<UISprite>();
			frameSprite.spriteName = string.Format("road_{0}_frame", this.Structure.spriteSize);
			if (this.WorldStatus.OpenedRoadIds.Contains(this.Structure.Id))
			{
				this.Background.SetActive(true);
			}
			else
			{
				this.Background.SetActive(false);
			}
		}

		public GameObject Background;

		public GameObject Frame;

		public MapRoadStructure Structure;

		public WorldStatusStructure WorldStatus;
	}
}
