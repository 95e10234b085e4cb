/*
 * Drop-down sort menu with four stat options. Awake binds each button's OnClick to its handler and
 * starts with Power selected. The main button toggles the menu. Each option notifies
 * SortChangeEvent subscribers, relabels the main button, closes the menu and records its type for
 * GetCurrentSortType.
 */
using System;
using UnityEngine;
using Models;
using C.Object;
using Utility.Server;

namespace C.Ucard.Object
{
	internal class SortObjectController : drataLorBehaviour
	{
		public event SortChangeEventHandler SortChangeEvent;
		public GameObject mainButton;
		public GameObject mainButtonParamLabel;
		public GameObject menuObject;
		public GameObject buttonPower;
		public GameObject buttonDefense;
		public GameObject buttonHeal;
		public GameObject buttonHp;
		public delegate void SortChangeEventHandler(GameObject sender, SortObjectControllerSortType type);

		private SortObjectControllerSortType currentType;


		private void Awake() 
		{

			SetButtonEvent(this.buttonPower, "OnClick", base.gameObject, "OnPowerClicked");
			SetButtonEvent(this.buttonDefense, "OnClick", base.gameObject, "OnDefenseClicked");
			SetButtonEvent(this.buttonHeal, "OnClick", base.gameObject, "OnHealClicked");
			SetButtonEvent(this.buttonHp, "OnClick", base.gameObject, "OnHpClicked");
			SetButtonEvent(this.mainButton, "OnClick", base.gameObject, "OnMainClicked");

			// Default selection; the main label is not changed here, so its starting text comes
			// from the scene.
			this.currentType = SortObjectControllerSortType.Power;
		}

		public SortObjectControllerSortType GetCurrentSortType() {
			return this.currentType;
		}

		public void OnMainClicked(GameObject sender)
		{
			// Flips the menu based on its own active state, so repeated clicks alternate between
			// open and closed.
			this.menuObject.SetActive(!this.menuObject.activeSelf);
		}

		public void OnPowerClicked(GameObject sender) {
			// The event and the label change happen only when a subscriber exists. Closing the
			// menu and recording the type happen in every case. The other three handlers follow
			// the same steps.
			if (this.SortChangeEvent != null) {
				this.SortChangeEvent(sender, SortObjectControllerSortType.Power);
				// NGUI color markup followed by the option's name.
				this.UpdateText(this.mainButtonParamLabel, "[ffffaa]攻撃");
			}
			this.menuObject.SetActive(false);
			this.currentType = SortObjectControllerSortType.Power;
		}
		
		public void OnDefenseClicked(GameObject sender) {
			if (this.SortChangeEvent != null) {
				this.SortChangeEvent(sender, SortObjectControllerSortType.Defense);
				this.UpdateText(this.mainButtonParamLabel, "[ffffaa]防御");
			}
			this.menuObject.SetActive(false);
			this.currentType = SortObjectControllerSortType.Defense;
		}

		public void OnHealClicked(GameObject sender) {
			if (this.SortChangeEvent != null) {
				this.SortChangeEvent(sender, SortObjectControllerSortType.Heal);
				this.UpdateText(this.mainButtonParamLabel, "[ffffaa]回復");
			}
			this.menuObject.SetActive(false);
			this.currentType = SortObjectControllerSortType.Heal;
		}

		public void OnHpClicked(GameObject sender) {
			if (this.SortChangeEvent != null) {
				this.SortChangeEvent(sender, SortObjectControllerSortType.Hp);
				this.UpdateText(this.mainButtonParamLabel, "[ffffaa]HP");
			}
			this.menuObject.SetActive(false);
			this.currentType = SortObjectControllerSortType.Hp;
		}

		private void DrawMenuButtons() {

		}
	}
}
