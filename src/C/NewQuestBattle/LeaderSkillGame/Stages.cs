/*
 * Abstract base for the minigame stages. StageInit copies the GameMain, StageObjects, model and
 * AnimationManager singletons into protected fields, and each subclass calls it first in
 * StageStart before using them.
 */
using UnityEngine;

namespace C.NewQuestBattle.LeaderSkillGame
{
	public abstract class Stages : drataLorSceneBehaviour
	{	
		protected GameMain 				GameMain;	
		protected LeaderSkillGameModel 	leaderSkillGameModel;
		protected StageObjects 			stageObjects;
		protected AnimationManager 		animationManager;

		protected Stages()
		{	
		}

		protected void StageInit() {
			
			// The field has the same name as the GameMain type, so the type is named by its full
			// namespace here.
			GameMain 						= C.NewQuestBattle.LeaderSkillGame.GameMain.Instance;
			stageObjects 					= StageObjects.GetInstance();
			leaderSkillGameModel			= LeaderSkillGameModel.GetInstance();
			animationManager				= AnimationManager.GetInstance();

		}

		public virtual void StageStart() {
			Logger.Log ("Please override void StageStart");
		}

		public virtual void StageEnd () {
			Logger.Log ("Please override void StageEnd");
		}

	}
}
