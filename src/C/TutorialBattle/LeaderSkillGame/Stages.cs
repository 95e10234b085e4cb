/*
 * Builds the settings for the leader skill mini-game and shares them: LoadStageData fills a
 * string-keyed dictionary with target and enemy positions, scales and speeds, and passes it to a
 * new StageObjects. It then gives that same instance to a new LeaderSkillGameModels and a new
 * AnimationManager, so all three read one set of values. LoadStageData must run before subclass
 * code reads stageObjects, which stays null until then.
 */
using UnityEngine;
using System.Collections.Generic;

namespace C.TutorialBattle.LeaderSkillGame
{
    public class Stages : drataLorSceneBehaviour
    {
        public GameMain GameMain;

        protected AnimationManager animationManager;
        protected StageObjects stageObjects;
        protected LeaderSkillGameModels leaderSkillGameModels;

        private Models.LeaderCardSkillStructure structure;

        public void LoadStageData()
        {
            structure = GameMain.unitStatus.ucard.LeaderSkill;

            var stageData = new Dictionary<string, object>();
            stageData.Add("TargetPosition", new Vector3(0f, 0f, -10f));
            stageData.Add("TargetScale", new Vector3(100, 100, 1f));
            stageData.Add("EnemyPosition", new Vector3(0, 0, 0f));
            stageData.Add("EnemyScale", new Vector3(175, 175, 1f));

            // In the TutorialDefault state all three speeds are a fixed 0.8, whatever the card's
            // skill says; otherwise all three take the leader skill's GameSpeed.
            if (TutorialBattleController.Instance.currentState == C.TutorialBattle.SceneStateAction.QuestBattleSceneState.TutorialDefault)
            {
                double tutorialGameSpeed = 0.8;
                stageData.Add("Stage1Speed", tutorialGameSpeed);
                stageData.Add("TargetSpeed", tutorialGameSpeed);
                stageData.Add("EnemySpeed", tutorialGameSpeed);
            }
            else
            {
                stageData.Add("Stage1Speed", structure.GameSpeed);
                stageData.Add("TargetSpeed", structure.GameSpeed);
                stageData.Add("EnemySpeed", structure.GameSpeed);
            }

            stageObjects = new StageObjects();
            stageObjects.Init(stageData);

            leaderSkillGameModels = new LeaderSkillGameModels(stageObjects);

            animationManager = new AnimationManager(stageObjects);
        }
    }
}
