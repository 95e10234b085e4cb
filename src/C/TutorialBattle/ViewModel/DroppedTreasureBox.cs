/*
 * Presents a clickable treasure box reward that can be opened. Init stores the reward model and
 * deck position, parents the object and hides the touch hint. It also routes the object's click to
 * OnClicked while leaving the collider disabled, and turns on a glow effect when background
 * effects are active. A caller enables the collider and may show the hint. A click then disables
 * the collider and raises clickHandler with this box, and Open swaps the closed model for the open
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class DroppedTreasureBox : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* public Models */
		public QuestBattleRewardStructure Structure;
		public int deckPosition;

		public GameObject go_DropsParent;
		public event ClickDropTreasureBoxHandler clickHandler;

		/* constructed by unity engine */
		public DroppedTreasureBox ()
		{
		}

		public void Init(QuestBattleRewardStructure treasureBox, Transform parentTransform, int deckPosition){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();

			this.Structure = treasureBox;
			this.deckPosition = deckPosition;

			this.transform.parent = parentTransform;
			this.transform.localScale = new Vector3(1, 1, 0);

			UpdateView();

			// The collider starts off, so clicks are ignored until EnableButtonEvent is called.
			DisableButtonEvent();
			SetButtonEvent(this.gameObject, "OnClick", this.gameObject, "OnClicked", true);
			/* じわじわ光るエフェクト */
			if(EnviromentOption.GetInstance().BackEffectActive){
				GameObject go_TreasureBoxOpen_effect = (gameObject.transform.FindChild("TreasureBoxOpen/QuestTresureEffect")).gameObject;
				go_TreasureBoxOpen_effect.SetActive(true);	
			}
		}

		public void UpdateView(){
			GameObject go_align = (gameObject.transform.FindChild("TouchObject")).gameObject;
			go_align.SetActive(false);
		}
		public void EnableButtonEvent(){
			GetComponent<BoxCollider>().enabled = true;
		}
		public void DisableButtonEvent(){
			GetComponent<BoxCollider>().enabled = false;
		}
		public void OnClicked(){
			// With no subscriber a click does nothing and the collider stays enabled. Otherwise
			// the collider is disabled first, so the handler runs at most once per enable.
			if(clickHandler != null){
				gameObject.GetComponent<BoxCollider>().enabled = false;
				clickHandler(this);
			}
		}

		public void ShowTouchSuggest(){
			GameObject go_align = (gameObject.transform.FindChild("TouchObject")).gameObject;
			go_align.SetActive(true);
		}

		public IEnumerator Open(){
			SoundManager.Instance.PlaySE("SE013");

			GameObject touch = (gameObject.transform.FindChild("TouchObject")).gameObject;
			touch.SetActive(false);

			GameObject open = (gameObject.transform.FindChild("TreasureBoxOpen")).gameObject;
			open.SetActive(true);

			GameObject close = (gameObject.transform.FindChild("TreasureBoxClose")).gameObject;
			close.SetActive(false);
			yield return null;
		}

		#region Animation
		public IEnumerator Appear(Transform transform){
			Vector3 basePos = transform.localPosition;
			UnitObject unit = transform.GetComponent<UnitObject>();
			
			float y = -(unit.MoveSetting.UnitHeight / 2f) + 20;
			// Uses the same half-height-plus-20 offset, but keeps the unit's own z.
			this.transform.localPosition = new Vector3(basePos.x, basePos.y + y, basePos.z);
			yield return null;
		}
		#endregion
	}
}
