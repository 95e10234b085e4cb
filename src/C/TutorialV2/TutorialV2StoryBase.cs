using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using C.NewQuestBattle.Model;
using C.TutorialBattle.SceneStateAction;

namespace C.TutorialV2
{
	/// <summary>
	/// Base for the story scripts that TutorialV2Controller runs over a tutorial scene. A script
	/// sets its flags in StoryInit and plays in StartAnimation; in the tutorial battle it drives
	/// the battle through the tutorial scene state.
	/// </summary>
	public class TutorialV2StoryBase : StoryBase
	{
		public TutorialV2Controller StoryController;
		/// <summary>
		/// The arrow last shown with ShowArrow; the controller destroys it when the step ends.
		/// </summary>
		public GameObject arrow;

		/// <summary>
		/// StoryInit runs before base.Init, so the flags it sets are read by the controller.
		/// </summary>
		public override void Init()
		{
			StoryInit();
			base.Init();
		}

		public virtual void StoryInit() { }

		/// <summary>
		/// A step that only sets its flags plays nothing: the scene itself leads the player.
		/// </summary>
		public override IEnumerator StartAnimation()
		{
			yield break;
		}

		#region Arrow
		public GameObject ShowArrow(Vector3 lPosition, Vector3 lRotate, float size, Vector3 colliderCenter, Vector3 colliderSize, string onClickFuncName, string triggerType = "OnClick", string tweenMenu = "")
		{
			arrow = showPointer(StoryController.Arrow, lPosition, lRotate, size, colliderCenter, colliderSize, onClickFuncName, triggerType, tweenMenu);
			return arrow;
		}

		public GameObject ShowFinger(Vector3 lPosition, Vector3 lRotate, float size, Vector3 colliderCenter, Vector3 colliderSize, string onClickFuncName, string triggerType = "OnClick", string tweenMenu = "")
		{
			return showPointer(StoryController.Finger, lPosition, lRotate, size, colliderCenter, colliderSize, onClickFuncName, triggerType, tweenMenu);
		}

		/// <summary>
		/// Places a copy of the prefab under UIParts; size multiplies its x and y scale. A tap on
		/// it calls onClickFuncName on this object with the copy. tweenMenu names a finger motion
		/// (FINGER_MENU_SKILL, FINGER_MENU_ITEM); empty keeps the prefab's own.
		/// </summary>
		private GameObject showPointer(GameObject prefab, Vector3 lPosition, Vector3 lRotate, float size, Vector3 colliderCenter, Vector3 colliderSize, string onClickFuncName, string triggerType, string tweenMenu)
		{
			var go = GetInstantiate(prefab);
			var beforeScale = go.transform.localScale;
			go.transform.parent = UIParts.transform;
			go.transform.localPosition = lPosition;
			go.transform.rotation = Quaternion.Euler(lRotate.x, lRotate.y, lRotate.z);
			go.transform.localScale = new Vector3(beforeScale.x * size, beforeScale.y * size, 1f);
			BoxCollider collider = go.GetComponent<BoxCollider>();
			collider.center = colliderCenter;
			collider.size = colliderSize;
			UIButtonMessage message = go.GetComponent<UIButtonMessage>();
			message.target = gameObject;
			message.functionName = onClickFuncName;
			UIButtonMessage.Trigger trigger;
			if (Enum.TryParse(triggerType, out trigger)) {
				message.trigger = trigger;
			}
			if (!string.IsNullOrEmpty(tweenMenu)) {
				AddTween(go, tweenMenu);
			}
			return go;
		}
		#endregion

		/// <summary>
		/// Shows or hides the footer ticker's background.
		/// </summary>
		public void ToggleMarquee(bool isShow)
		{
			GameObject.FindWithTag("MarqueeBg").transform.FindChild("Image").gameObject.SetActive(isShow);
		}

		#region Battle
		public TutorialBattleController QuestBattleMain {
			get { return StoryController.QuestBattleMain; }
		}

		public QuestBattle battle {
			get { return QuestBattleMain.battle; }
		}

		/// <summary>
		/// The running tutorial scene state, or null while the battle is in any other state.
		/// </summary>
		public TutorialDefaultSceneStateAction DefaultSceneStateAction {
			get { return QuestBattleMain.sceneStateAction as TutorialDefaultSceneStateAction; }
		}

		/// <summary>
		/// Damage of the next hits in the tutorial state, one rate of the target's max toughness
		/// per target.
		/// </summary>
		public List<double> NextDamageList {
			get { return DefaultSceneStateAction.NextDamages; }
			set { DefaultSceneStateAction.NextDamages = value; }
		}

		/// <summary>
		/// Waits until the battle runs the tutorial state and is not about to leave it. Each
		/// player turn of the tutorial battle becomes that state.
		/// </summary>
		public Coroutine ChangeTutorialSceneState()
		{
			return StartCoroutine(changeTutorialSceneState());
		}

		private IEnumerator changeTutorialSceneState()
		{
			while (DefaultSceneStateAction == null || DefaultSceneStateAction.IsEnd()) {
				yield return null;
			}
		}

		/// <summary>
		/// Ends the tutorial state into the normal player turn. With backToTutorial the tutorial
		/// state follows that turn instead of the enemy's.
		/// </summary>
		public Coroutine ChangeUserAttackState(bool backToTutorial, Action callback)
		{
			return StartCoroutine(changeSceneState(QuestBattleSceneState.UserAttack, backToTutorial, callback));
		}

		/// <summary>
		/// Ends the tutorial state into gathering the drops. With backToTutorial the tutorial state
		/// follows the gathering.
		/// </summary>
		public Coroutine ChangeGatheringDropItemState(bool backToTutorial, Action callback)
		{
			return StartCoroutine(changeSceneState(QuestBattleSceneState.GatheringDropItem, backToTutorial, callback));
		}

		private IEnumerator changeSceneState(QuestBattleSceneState state, bool backToTutorial, Action callback)
		{
			QuestBattleMain.TutorialNextChangeSceneState = state;
			if (DefaultSceneStateAction != null) {
				DefaultSceneStateAction.CanEnd = true;
			}
			while (QuestBattleMain.currentState != state) {
				yield return null;
			}
			if (backToTutorial) {
				QuestBattleMain.TutorialNextChangeSceneState = QuestBattleSceneState.TutorialDefault;
				// The state told to end above stays the running action until the next update, so
				// this waits for the one that follows it.
				while (DefaultSceneStateAction == null || DefaultSceneStateAction.CanEnd) {
					yield return null;
				}
			}
			if (callback != null) {
				callback();
			}
		}

		/// <summary>
		/// Lets the tutorial state end with no state after it, so the battle stands still while
		/// the scene changes.
		/// </summary>
		public IEnumerator ProcessBeforeGoNextFromTutorialDefault()
		{
			DefaultSceneStateAction.CanEnd = true;
			while (DefaultSceneStateAction != null) {
				yield return null;
			}
		}

		public UnitStatus GetUnitStatusByCardId(string cardId)
		{
			return battle.OwnUnitStatuses.Find(unitStatus => unitStatus.ucard.CardId == cardId);
		}

		public UnitStatus GetUnitStatusByPosition(int deckPosition)
		{
			return battle.OwnUnitStatuses.Find(unitStatus => unitStatus.deckPosition == deckPosition);
		}

		public void SetEnemyAttackedUnitHandler()
		{
			DefaultSceneStateAction.SetEnemyAttackedUnitHandler();
		}

		public void RemoveEnemyAttackedUnitHandler()
		{
			DefaultSceneStateAction.RemoveEnemyAttackedUnitHandler();
		}

		/// <summary>
		/// The next action's first target becomes this unit.
		/// </summary>
		public void SetNextTarget(UnitStatus target)
		{
			DefaultSceneStateAction.NextTarget = QuestBattleMain.GetUnitObject(target);
		}

		/// <summary>
		/// Does what a tap on the enemy at this index does.
		/// </summary>
		public void ChangeTargetEnemy(int index)
		{
			DefaultSceneStateAction.ToggleShowTargetEnemyIcon(battle.EnemyUnitStatuses[index]);
		}

		public void ChangeSpriteAnimationType(UnitStatus unitStatus, string type)
		{
			var moveManager = QuestBattleMain.GetUnitObject(unitStatus).moveManager;
			if (type == "attack") {
				moveManager.SetAttackMotion();
			} else if (type == "move") {
				moveManager.SetMoveMotion();
			} else {
				moveManager.SetWaitMotion();
			}
		}

		/// <summary>
		/// The player's unit attacks as if its button were tapped.
		/// </summary>
		public void AttackToEnemy(UnitStatus unitStatus)
		{
			DefaultSceneStateAction.StartNormalAttack(unitStatus);
		}

		/// <summary>
		/// The player's unit uses its first skill and pays its MP.
		/// </summary>
		public Coroutine UnitSkillToEnemy(UnitStatus unitStatus)
		{
			UserCardSkillStructure uskill = unitStatus.USkills[0];
			unitStatus.SetStartAction(true);
			unitStatus.UpdateMp(-25 * uskill.UseMp);
			return QuestBattleMain.StartCoroutine(DefaultSceneStateAction.PlayerAction(unitStatus, uskill, null));
		}

		/// <summary>
		/// The enemy makes a normal attack on the player's units.
		/// </summary>
		public Coroutine EnemyAttackToUnit(UnitStatus enemy)
		{
			return QuestBattleMain.StartCoroutine(DefaultSceneStateAction.ProcessAction(enemy, null, null));
		}

		/// <summary>
		/// The enemy uses its first skill on the player's units, shown as in the enemy turn.
		/// </summary>
		public Coroutine EnemySkillToUnit(UnitStatus enemy)
		{
			return StartCoroutine(enemySkillToUnit(enemy));
		}

		private IEnumerator enemySkillToUnit(UnitStatus enemy)
		{
			UserCardSkillStructure uskill = enemy.ucard.Uskills[0];
			QuestBattleMain.ShowEnemySkillWindow(uskill);
			yield return new WaitForSeconds(1.0f);
			QuestBattleMain.CloseEnemySkillWindow();
			yield return QuestBattleMain.StartCoroutine(DefaultSceneStateAction.ProcessAction(enemy, uskill, null));
			yield return QuestBattleMain.StartCoroutine(QuestBattleMain.HideUnitSpecialAction(enemy, false));
		}
		#endregion
	}
}
