/*
 * Shows an enemy's name, element icon, coloured mark and toughness gauge, and redraws them
 * whenever that enemy's toughness changes. Init fills the battle and resource-manager singletons
 * only when they are unset, and moves the toughness subscription to the new unit; OnDestroy
 * removes that subscription. The gauge value goes by SendMessage to whichever component on this
 * object handles SetValueF.
 */
using UnityEngine;
using C.NewQuestBattle.Model;

namespace C.TutorialBattle.ViewModel
{
	public class TargetEnemyGauge : drataLorSceneBehaviour
	{
		public UnitStatus Structure;
		public NewQuestBattle.Model.QuestBattle battle;
		public NewQuestBattle.Util.QuestBattleResourceManager resourceManager;
		public GameObject go_EnemyBtn = null;

		public void Awake()
		{
			go_EnemyBtn = transform.FindChild("ButtonGauge").gameObject;
		}

		public void Init(UnitStatus unitStatus)
		{
			if(battle == null) {
				battle = NewQuestBattle.Model.QuestBattle.GetInstance();
			}

			if(resourceManager == null) {
				resourceManager = NewQuestBattle.Util.QuestBattleResourceManager.GetInstance();
			}

			// Calling Init again with the same unit changes nothing, so the handler is never added
			// twice. Passing null drops the old subscription and leaves none.
			if (Structure != unitStatus) {
				if (Structure != null) {
					Structure.updateToughnessHandler -= OnUpdateToughness;
				}

				Structure = unitStatus;

				if (Structure != null) {
					Structure.updateToughnessHandler += OnUpdateToughness;
				}
			}
		}

		/// <summary>
		/// The event arguments are ignored, and the whole view is redrawn from Structure.
		/// </summary>
		public void OnUpdateToughness (UnitStatus unitStatus, int updated, int realUpdate, ActionLog actionLog)
		{
			UpdateView (false);
		}

		public void UpdateView(bool userSelect)
		{
			GameObject go_EnemyName = null;
			// If this component's object has already been destroyed, touching transform throws
			// MissingReferenceException and the redraw is skipped.
			try {
				go_EnemyName = transform.FindChild("EnemyName").gameObject;
			} catch (MissingReferenceException) {
				return;
			}

			GameObject go_IconElem = transform.FindChild("IconElem").gameObject;
			GameObject go_EnemyMark = transform.FindChild("EnemyMark").gameObject;
			// For example, toughness 300 of 1200 gives a gauge of 0.25. With no unit, the name
			// clears, the icon hides, the mark turns black and the gauge goes to 0.
			if (Structure != null) {
				
				UpdateText(go_EnemyName, Structure.ucard.Card.Name);
				go_IconElem.GetComponent<UISprite>().spriteName = Structure.ucard.Card.Type.IconSpriteName;
				go_EnemyMark.GetComponent<UISprite>().color = EnemyMarkColor;
				go_IconElem.SetActive(true);

				//ゲージ更新
				SendMessage("SetValueF", (float)Structure.Toughness / (float)Structure.MaxToughness);

			} else {

				UpdateText(go_EnemyName, string.Empty);
				go_IconElem.SetActive(false);
				go_EnemyMark.GetComponent<UISprite>().color = new Color(0f, 0f, 0f);
				//ゲージ更新
				SendMessage("SetValueF", 0f);

			}
		}

		public Color EnemyMarkColor {
			get {
				Color color = new Color (0.0f, 0.0f, 0.0f);
				// Reads Structure without a null check; UpdateView reads this only when Structure
				// is set. Unknown keys fall through to red, the same as fire.
				switch (Structure.ucard.Card.Type.KeyName) {
				case "fire":
				default:
					color = new Color (1f, 0f, 0f);
					break;
				case "water":
					color = new Color (0.22f, 0.44f, 1f);
					break;
				case "earth":
					color = new Color (0.11f, 0.57f, 0.1f);
					break;
				case "thunder":
					color = new Color (1f, 1f, 0f);
					break;
				case "ha":
					color = new Color (1f, 1f, 1f);
					break;
				case "ja":
					color = new Color (1f, 0.35f, 1f);
					break;
				}
				return color;
			}
		}

		public void OnDestroy ()
		{
			// Unsubscribing stops the unit's event from calling back into a destroyed component.
			if (Structure != null) {
				Structure.updateToughnessHandler -= OnUpdateToughness;
			}
		}
	}
}
