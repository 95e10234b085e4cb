/*
 * Shows the targeted unit's name, type icon, type-colored mark and toughness ratio on a gauge.
 * Init binds a UnitStatus and keeps one subscription to its toughness event, so each toughness
 * change redraws the gauge through UpdateView; OnDestroy removes that subscription.
 */
using System;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using UnityEngine;

namespace C.NewQuestBattle.ViewModel
{
	public class TargetEnemyGauge : drataLorSceneBehaviour
	{
		public UnitStatus Structure;
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;
        public GameObject go_EnemyBtn = null;

		public void Awake()
		{
            this.go_EnemyBtn = this.transform.FindChild("ButtonGauge").gameObject;
		}

		/// <summary>
		/// Switching to a different unit unsubscribes from the old one before subscribing to the
		/// new one. Passing the same unit again changes nothing, so the handler is not added twice,
		/// and passing null leaves the gauge unbound.
		/// </summary>
		public void Init(UnitStatus unitStatus)
		{
			if(battle == null)
			{
				battle = QuestBattle.GetInstance();
			}
			if(resourceManager == null)
			{
				resourceManager = QuestBattleResourceManager.GetInstance();
			}
            if(this.Structure != unitStatus)
            {
                if( this.Structure != null )
                {
                    this.Structure.updateToughnessHandler -= this.OnUpdateToughness;
                }
                this.Structure = unitStatus;
                if( this.Structure != null )
                {
                    this.Structure.updateToughnessHandler += this.OnUpdateToughness;
                }
            }
		}

        public void OnUpdateToughness(UnitStatus unitStatus, int updated, int realUpdate, ActionLog actionLog)
        {
            UpdateView(false);
        }

		/// <summary>
		/// A MissingReferenceException from the first lookup, which happens when this object is
		/// already destroyed, ends the update quietly.
		/// </summary>
		public void UpdateView(bool userSelect)
		{
            GameObject go_Name;
            try
            {
                go_Name = this.transform.FindChild("EnemyName").gameObject;
            }
            catch(MissingReferenceException)
            {
                return;
            }
			GameObject go_Icon   = this.transform.FindChild("IconElem").gameObject;
			GameObject go_enemyMark = this.transform.FindChild("EnemyMark").gameObject;

			if(Structure != null)
			{
				UpdateText( go_Name, Structure.ucard.Card.Name);
				go_Icon.GetComponent<UISprite>().spriteName = Structure.ucard.Card.Type.IconSpriteName;
                go_enemyMark.GetComponent<UISprite>().color = this.EnemyMarkColor;
				go_Icon.SetActive(true);
				// Toughness divided by max toughness and clamped at 1: 30 of 120 gives 0.25, and
				// 150 of 100 gives 1. The ratio goes by SendMessage to a SetValueF method on this
				// object's components.
				float offset = (float)this.Structure.Toughness / (float)this.Structure.MaxToughness;
				if(offset > 1)
				{
					offset = 1;
				}
				this.SendMessage("SetValueF", offset);
			}
			else
			{
				// An unbound gauge is blanked: empty name, hidden icon, black mark and a bar at 0.
				UpdateText(go_Name, "");
				go_Icon.SetActive(false);
				go_enemyMark.GetComponent<UISprite>().color = new Color(0, 0, 0);
				this.SendMessage("SetValueF", 0f);
			}
		}
		
		/// <summary>
		/// Reads Structure without a null check, so it needs a bound unit; UpdateView only calls it
		/// in the bound branch. Unlisted type keys get red, the same as fire.
		/// </summary>
		public Color EnemyMarkColor 
		{
			get
			{
                Color enemyColor = new Color(0, 0, 0);
                switch (this.Structure.ucard.Card.Type.KeyName)
                {
                    case "fire":
                    default:
                        enemyColor = new Color(1, 0, 0);
                        break;
                    case "water":
                        enemyColor = new Color(0.22f, 0.44f, 1);
                        break;
                    case "earth":
                        enemyColor = new Color(0.11f, 0.57f, 0.1f);
                        break;
                    case "thunder":
                        enemyColor = new Color(1, 1, 0);
                        break;
                    case "ha":
                        enemyColor = new Color(1, 1, 1);
                        break;
                    case "ja":
                        enemyColor = new Color(1, 0.35f, 1);
                        break;
                }

                return enemyColor;
			}
		}
		
		/// <summary>
		/// Unsubscribing here stops the unit's event from calling into a destroyed gauge.
		/// </summary>
		public void OnDestroy()
		{
            if( this.Structure != null )
            {
                this.Structure.updateToughnessHandler -= this.OnUpdateToughness;
            }
		}
	}
}
