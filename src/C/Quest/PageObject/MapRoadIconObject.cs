/*
 * Drives a spot icon on a map road, showing a boss icon for quest spots and an item icon
 * otherwise. Init places and scales the icon from the spot's map road icon data. UpdateView picks
 * the sprites and one of three states from the world status: opened shows the colored icon,
 * waiting shows the gray one, and anything else hides the whole object. Reset removes the button
 * and tween components and puts the inner icons back to their default positions and colors.
 */
using System;
using UnityEngine;
using Models;
using UIScripts;
using Utility;

namespace C.Quest.PageObject
{
	public class MapRoadIconObject : drataLorBehaviour
	{
		public void Awake()
		{
			this.initUpdateTargetRef();
		}

		public void initUpdateTargetRef()
		{
			this.ActiveIcon = base.gameObject.transform.FindChild("IconActive").gameObject;
			this.GrayIcon = base.gameObject.transform.FindChild("IconGray").gameObject;
			// Arrow is not looked up here, so it must already be assigned on the component before
			// Awake runs; it stays hidden until VisArrow is called.
			this.Arrow.SetActive(false);
		}

		public void Init(SpotStructure spot, WorldStatusStructure worldStatus)
		{
			this.Structure = spot;
			this.WorldStatus = worldStatus;
			MapRoadIconStructure mapRoadIcon = this.Structure.MapRoadIcon;
			base.gameObject.name = mapRoadIcon.Id;
			base.transform.localPosition = mapRoadIcon.position;
			base.transform.localScale = mapRoadIcon.scale;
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
			UIButtonScale[] buttonScales = base.gameObject.GetComponents<UIButtonScale>();
			foreach (UIButtonScale buttonScale in buttonScales)
			{
				UnityEngine.Object.Destroy(buttonScale);
			}
			TweenScale[] scaleTweens = base.gameObject.GetComponents<TweenScale>();
			foreach (TweenScale scaleTween in scaleTweens)
			{
				UnityEngine.Object.Destroy(scaleTween);
			}
			TweenAlpha[] alphaTweens = base.gameObject.GetComponents<TweenAlpha>();
			foreach (TweenAlpha alphaTween in alphaTweens)
			{
				UnityEngine.Object.Destroy(alphaTween);
			}
			this.Structure = null;
			this.WorldStatus = null;
			// Returns the icon children to fixed offsets and plain white, undoing any movement or
			// tint applied to them since Init.
			this.ActiveIcon.transform.FindChild("Icon").localPosition = new Vector3(0f, 31f, 0f);
			this.GrayIcon.transform.FindChild("Icon").localPosition = new Vector3(0f, 21f, 0f);
			this.ActiveIcon.transform.FindChild("Icon").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
			this.GrayIcon.transform.FindChild("Icon").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
			this.ActiveIcon.SetActive(true);
			this.GrayIcon.SetActive(false);
		}

		public SpotStructure GetStructure()
		{
			return this.Structure;
		}

		public void UpdateView()
		{
			GameObject gameObject = this.ActiveIcon.transform.FindChild("Icon").gameObject;
			if (this.Structure.EventTypeKey == "quest")
			{
				gameObject.GetComponent<UISprite>().spriteName = "icon_boss";
			}
			else
			{
				gameObject.GetComponent<UISprite>().spriteName = "icon_item";
			}
			GameObject grayIconObject = this.GrayIcon.transform.FindChild("Icon").gameObject;
			if (this.Structure.EventTypeKey == "quest")
			{
				grayIconObject.GetComponent<UISprite>().spriteName = "icon_boss_gray";
			}
			else
			{
				grayIconObject.GetComponent<UISprite>().spriteName = "icon_item_gray";
			}
			// The opened list is checked first, so a spot id that appears in both the opened and
			// waited lists is shown as opened.
			if (this.WorldStatus.OpenedSpotIds.Contains(this.Structure.MapRoadIcon.Id))
			{
				base.gameObject.SetActive(true);
				this.IsOpened = true;
				this.ActiveIcon.SetActive(true);
				this.GrayIcon.SetActive(false);
			}
			else if (this.WorldStatus.WaitedSpotIds.Contains(this.Structure.MapRoadIcon.Id))
			{
				base.gameObject.SetActive(true);
				this.IsOpened = false;
				this.ActiveIcon.SetActive(false);
				this.GrayIcon.SetActive(true);
			}
			else
			{
				// With the root deactivated, a later VisArrow call shows nothing until UpdateView
				// finds the spot opened or waited.
				base.gameObject.SetActive(false);
				this.IsOpened = false;
				this.ActiveIcon.SetActive(false);
				this.GrayIcon.SetActive(false);
			}
		}

		public void VisArrow()
		{
			this.Arrow.SetActive(true);
		}

		public GameObject ActiveIcon;

		public GameObject GrayIcon;

		public GameObject Arrow;

		public SpotStructure Structure;

		public WorldStatusStructure WorldStatus;

		/// <summary>
		/// True only in the opened state that UpdateView sets.
		/// </summary>
		public bool IsOpened;
	}
}
