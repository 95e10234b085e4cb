/*
 * Drives one area marker on the quest world map. Awake caches the child objects, and Init places
 * the marker from the area's map base data. InitUQuest supplies the user's quests for the area.
 * UpdateView draws the name and icon, counts the card quests still open to the player into a
 * badge, shades the icon by whether the area is opened, and sets up the gacha icons. Reset removes
 * the button components and clears the data, so Init must run again before the next UpdateView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Models;
using UIScripts;
using Utility;
using Utility.Server;

namespace C.Quest.PageObject
{
	public class MapBaseObject : drataLorBehaviour
	{
		public void Awake()
		{
			this.initUpdateTargetRef();
		}

		/// <summary>
		/// The quest count badge starts hidden and is shown only once UpdateView finds at least one
		/// qualifying quest.
		/// </summary>
		public void initUpdateTargetRef()
		{
			this.BaseIcon = base.gameObject.transform.FindChild("BaseImage").gameObject;
			this.BaseName = base.gameObject.transform.FindChild("Labels/Label").gameObject;
			this.QuestNum = base.gameObject.transform.FindChild("Labels/QuestNum").gameObject;
			this.QuestNumTxt = base.gameObject.transform.FindChild("Labels/QuestNum/Label").gameObject;
			this.GachaIcons = base.gameObject.transform.FindChild("gacha").gameObject;
			this.EventQuestBase = base.gameObject.transform.FindChild("NowEvent").gameObject;
			this.QuestNum.SetActive(false);
		}

		public void Init(AreaStructure area, WorldStatusStructure worldStatus)
		{
			this.Structure = area;
			this.WorldStatus = worldStatus;
			MapBaseStructure mapBase = this.Structure.MapBase;
			base.gameObject.name = mapBase.Id;
			base.transform.localPosition = mapBase.position;
			base.transform.localScale = new Vector3(1f, 1f, 1f);
			// Cleared here because UpdateView shows the event marker from this flag, and only
			// getMapObjectIconCount sets it to true.
			this.IsEventQuestBase = false;
		}

		public void Reset()
		{
			UIButtonInteraction[] components = base.gameObject.GetComponents<UIButtonInteraction>();
			foreach (UIButtonInteraction o in components)
			{
				UnityEngine.Object.Destroy(o);
			}
			UIButtonMessage[] components2 = base.gameObject.GetComponents<UIButtonMessage>();
			foreach (UIButtonMessage o2 in components2)
			{
				UnityEngine.Object.Destroy(o2);
			}
			this.Structure = null;
			this.WorldStatus = null;
			this.BaseIcon.SetActive(true);
			this.GachaIcons.SetActive(false);
		}

		/// <summary>
		/// Counts card quests that are not random-stage, not yet cleared and whose restrictions the
		/// user meets; for example, three such quests show "3" on the badge and none hides it. Any
		/// event quest also flags the base, but only once the tutorial is done. With no quest list
		/// it exits at once and leaves the badge and flag as they were.
		/// </summary>
		private IEnumerator getMapObjectIconCount(UserStructure user)
		{
			if (this.uQuests == null)
			{
				yield break;
			}
			List<UserQuestStructure> result = new List<UserQuestStructure>();
			for (int i = 0; i < this.uQuests.Count; i++)
			{
				UserQuestStructure uQuest = this.uQuests[i];
				QuestStructure quest = uQuest.Quest;
				if (Singleton<G>.Instance.User.St.EndTutorial && quest.QuestType == "event")
				{
					this.IsEventQuestBase = true;
				}
				if (quest.QuestType == "card")
				{
					if (quest.StageChoiceType != "random")
					{
						if (quest.QuestType == "card")
						{
							if (!uQuest.IsCleared)
							{
								if (quest.AllRestrictionIsCleared(user))
								{
									result.Add(uQuest);
								}
							}
						}
					}
				}
			}
			if (result.Count == 0)
			{
				this.QuestNum.SetActive(false);
			}
			else
			{
				this.QuestNum.SetActive(true);
				this.QuestNumTxt.GetComponent<UILabel>().text = result.Count.ToString();
			}
			yield return null;
		}

		public void InitUQuest(List<UserQuestStructure> uQuests)
		{
			this.uQuests = uQuests;
		}

		public void UpdateView()
		{
			UserStructure st = Singleton<G>.Instance.User.St;
			this.BaseName.GetComponent<UILabel>().text = this.Structure.Name;
			UISprite component = this.BaseIcon.GetComponent<UISprite>();
			MapBaseStructure mapBase = this.Structure.MapBase;
			component.spriteName = mapBase.spriteName;
			this.BaseIcon.transform.localScale = mapBase.scale;
			this.BaseIcon.transform.localPosition = mapBase.innerPosition;
			// StartCoroutine runs the coroutine immediately up to its first yield, and the
			// counting loop has no yield, so IsEventQuestBase is already updated when it is read
			// at the end of this method.
			base.StartCoroutine(this.getMapObjectIconCount(st));
			bool flag = this.WorldStatus.OpenedAreaIds.Contains(mapBase.Id);
			if (flag)
			{
				this.SetAsOpen();
			}
			else
			{
				this.SetAsClose();
			}
			if (this.Structure.IsGachaArea)
			{
				int childCount = this.GachaIcons.transform.childCount;
				for (int i = 0; i < childCount; i++)
				{
					GameObject gameObject = this.GachaIcons.transform.GetChild(i).gameObject;
					// Children whose name starts with "icon" stay visible, switch between the
					// color and grayed sprite, and spin only when the area is open; all other
					// children are simply hidden while the area is closed.
					if (gameObject.name.IndexOf("icon") != 0)
					{
						gameObject.SetActive(flag);
					}
					else
					{
						gameObject.GetComponent<UISprite>().spriteName = ((!flag) ? "gacha_icon_grayout" : "gacha_icon");
						gameObject.GetComponent<TweenRotation>().enabled = flag;
					}
				}
				this.GachaIcons.SetActive(true);
			}
			this.EventQuestBase.SetActive(this.IsEventQuestBase);
		}

		public void SetAsOpen()
		{
			this.IsOpened = true;
			this.BaseIcon.SetActive(true);
			UISprite component = this.BaseIcon.GetComponent<UISprite>();
			component.color = new Color(1f, 1f, 1f, 1f);
		}

		public void SetAsClose()
		{
			this.IsOpened = false;
			UISprite component = this.BaseIcon.GetComponent<UISprite>();
			// A closed area keeps its icon visible but tinted to 30% brightness; SetAsOpen
			// restores full white.
			component.color = new Color(0.3f, 0.3f, 0.3f, 1f);
		}

		public GameObject BaseIcon;

		public GameObject BaseName;

		public GameObject QuestNum;

		public GameObject QuestNumTxt;

		private GameObject GachaIcons;

		private GameObject EventQuestBase;

		public AreaStructure Structure;

		public WorldStatusStructure WorldStatus;

		public bool IsOpened;

		public bool IsEventQuestBase;

		/// <summary>
		/// Set by InitUQuest; it must be supplied before UpdateView, or the badge count is skipped.
		/// </summary>
		private List<UserQuestStructure> uQuests;
	}
}
