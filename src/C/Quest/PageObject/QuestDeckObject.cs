/*
 * Shows a quest party: the deck's total battle point cost, each member unit and one friend slot.
 * UpdateView fills Units in the order the deck returns its cards, and fills Friend with the
 * friend's leader card or an empty slot. UpdateUnitView sets the level, type line and leader mark,
 * while loadImage asynchronously loads the unit's dot animation material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using C.Object;

namespace C.Quest.PageObject
{
	public class QuestDeckObject : ListObjectBase
	{
		public void Init(UserBattleDeckStructure st)
		{
			this.Structure = st;
		}

		public void SetFriend(CachedUserStructure friend)
		{
			this.FriendStructure = friend;
		}

		public void UpdateUnitView(GameObject unit, UserCardStructure ucard, bool isFriend)
		{
			unit.SetActive(true);
			GameObject gameObject = unit.transform.FindChild("TypeLine").gameObject;
			GameObject levelNum = unit.transform.FindChild("Num").gameObject;
			GameObject unitSprite = unit.transform.FindChild("Unit/Sprite").gameObject;
			GameObject circle = unit.transform.FindChild("Circle").gameObject;
			if (ucard != null)
			{
				gameObject.SetActive(true);
				levelNum.SetActive(true);
				unitSprite.SetActive(true);
				circle.SetActive(true);
				CardStructure card = ucard.Card;
				levelNum.GetComponent<UILabel>().text = string.Format("Lv.{0}", ucard.Level);
				string typelineSpriteName = card.Type.TypelineSpriteName;
				gameObject.GetComponent<UISprite>().spriteName = typelineSpriteName;
				// The leader mark is managed only for own-deck slots; the friend slot's mark is
				// left as it is.
				if (!isFriend)
				{
					GameObject leaderMark = unit.transform.FindChild("LeaderMark").gameObject;
					if (this.Structure.LeaderUcard.Id == ucard.Id)
					{
						leaderMark.SetActive(true);
					}
					else
					{
						leaderMark.SetActive(false);
					}
				}
				this.renderDotImage(unitSprite, ucard);
				// The card's center offset is added to the sprite's current local position, not to
				// a fixed origin.
				Vector3 localPosition = unitSprite.transform.localPosition;
				localPosition.x += (float)card.MoveSetting.CenterPositionX;
				localPosition.y += (float)card.MoveSetting.CenterPositionY;
				unitSprite.transform.localPosition = localPosition;
			}
			else
			{
				gameObject.SetActive(false);
				levelNum.SetActive(false);
				unitSprite.SetActive(false);
				circle.SetActive(false);
				// A null card hides every part of the slot and clears the level text; this is how
				// the friend slot looks when there is no friend.
				levelNum.GetComponent<UILabel>().text = string.Empty;
			}
		}

		private void renderDotImage(GameObject cardImage, UserCardStructure ucard)
		{
			this.loadImage(cardImage, ucard);
		}

		private void loadImage(GameObject cardImage, UserCardStructure ucard)
		{
			CardStructure ucardCard = ucard.Card;
			var loadAssetBundleInfo = ucardCard.DotImagesAssetBundleInfo;
			if(loadAssetBundleInfo == null)
			{
				// Without bundle info the sprite keeps whatever it showed before; a null material
				// from the load is skipped the same way.
				Logger.Log("loadAssetBundleInfo is null");
				return;
			}

			var manager = new AssetBundleRequestManager<Material>(loadAssetBundleInfo);
			manager.SetCallback(delegate(Material material) {
				if(material == null){
					return;
				}

				CardMoveSettingStructure moveSetting = ucardCard.MoveSetting;
				// The loaded material plays the "wait" animation, timed by the card's
				// AttackWaitFrame setting.
				this.SetUISpriteAnimation(cardImage, material, loadAssetBundleInfo, moveSetting.AttackWaitFrame, "wait");
			});
			base.StartCoroutine(manager.Load(null, false, true));
		}

		public void UpdateView()
		{
			int num = 0;
			this.Cost.GetComponent<UILabel>().text = this.Structure.TotalBattlePt().ToString();
			// Units is indexed by position, so it needs at least as many entries as the deck has
			// cards.
			foreach (UserCardStructure ucard in this.Structure.Ucards())
			{
				this.UpdateUnitView(this.Units[num], ucard, false);
				num++;
			}
			if (this.FriendStructure != null)
			{
				this.UpdateUnitView(this.Friend, this.FriendStructure.LeaderUcard, true);
			}
			else
			{
				this.UpdateUnitView(this.Friend, null, true);
			}
		}

		public const int FRIEND_DECK_INDEX_NO = 6;

		public GameObject Cost;

		public GameObject Friend;

		public GameObject MagiaBreak;

		public List<GameObject> Units;

		public UserBattleDeckStructure Structure;

		public CachedUserStructure FriendStructure;
	}
}
