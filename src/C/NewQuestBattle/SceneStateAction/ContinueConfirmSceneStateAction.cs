/*
 * Deals with the player's side losing. Raid and pvp battles give up at once with no continue
 * offered. Otherwise the lose animation plays and the continue menu is shown, and the state waits
 * for that menu to report it is finished. OnEnd resets the menu and either ends the scene flow or
 * resumes the player's turn.
 */
using System.Collections;

namespace C.NewQuestBattle.SceneStateAction
{
	public class ContinueConfirmSceneStateAction : QuestBattleSceneStateActionBase
	{
		public C.NewQuestBattle.ViewModel.ContinueMenu continueMenu;
		private bool isEnd = false;

		public ContinueConfirmSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		// virtual
		public override IEnumerator Start ()
		{
			Logger.Log ("start : ContinueConfirmSceneStateAction");

			// The menu is fetched for every battle type because IsEnd and OnEnd read it even when
			// the battle gives up.
			continueMenu = this.Quest.go_ContinuMenuArea.GetComponent<C.NewQuestBattle.ViewModel.ContinueMenu> ();

			// レイドバトルならコンティニュー無し
			if (this.Quest.battle.IsRaidBb) {
				this.Quest.processGiveup ();
				this.isEnd = true;
			// PVPならコンティニュー無し
			} else if (this.Quest.battle.quest.QuestType == "pvp") {
				this.Quest.processGiveup ();
				this.isEnd = true;
			} else {
				// The continue menu is shown only after the lose animation coroutine has finished.
				yield return Quest.StartCoroutine (Quest.ShowLoseAnimation (2.4f));
				Quest.ShowContinueMenue ();
			}

			yield return null;
		}
		// virtual
		public override bool IsEnd ()
		{
			// Either the menu reporting that it is done or a give-up ends the state.
			if (continueMenu.IsEnd == false && this.isEnd == false) {
				return false;
			}
			return true;
		}
		// virtual
		public override void OnEnd ()
		{
			Logger.Log ("end : ContinueConfirmSceneStateAction");

			// Clearing the menu's IsEnd flag lets the next lose be waited on again.
			continueMenu.IsEnd = false;
			continueMenu = null;

			// If all own units are still dead, which is the case after a give-up, the flow stops
			// with None. Otherwise the battle resumes through the same berserker, jump, auto and
			// manual chain used elsewhere.
			if (this.Quest.battle.AllOwnDead ()) {
				this.nextState = QuestBattleSceneState.None;
			}
			else if (this.Quest.battle.NeedToUseBerserkerUserAttack ()) {
				nextState = QuestBattleSceneState.BerserkerUserAttack;
			}
			else if (this.Quest.battle.NeedToUseJumpUnitAttack ()) {
				nextState = QuestBattleSceneState.JumpUnitAttack;
			} else if (this.Quest.battle.isAutoBattle) {
				nextState = QuestBattleSceneState.AutoUserAttack;
			} else {
				nextState = QuestBattleSceneState.UserAttack;
			}
		}
	}
}
