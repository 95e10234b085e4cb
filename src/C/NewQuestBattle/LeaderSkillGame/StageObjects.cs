/*
 * Shared holder for the minigame's layout and speeds. GameMain, AnimationManager and
 * LeaderSkillGameModel all reuse one instance through GetInstance. GameMain.GameStart fills it
 * with Init before play.
 */
using System.Collections.Generic;
using UnityEngine;
namespace C.NewQuestBattle.LeaderSkillGame {
public class StageObjects
{
    public static StageObjects Instance;
        
    public Vector3 TargetPosition;
    public Vector3 TargetScale;

    public Vector3 EnemyPosition;
    public Vector3 EnemyScale;

    public double Stage1Speed;
    public double TargetSpeed;
    public double EnemySpeed;
    public StageObjects() {
    }
    public static StageObjects GetInstance()
    {
        if (Instance == null)
        {
            Instance = new StageObjects();
        }
        return Instance;
    }
    /// <summary>
    /// Needs all seven keys, or KeyNotFoundException is thrown. Each value must unbox to exactly
    /// Vector3 or double, or InvalidCastException is thrown.
    /// </summary>
    public void Init(Dictionary<string, System.Object> args) {
        this.TargetPosition = (Vector3)args["TargetPosition"];
        this.TargetScale = (Vector3)args["TargetScale"];
        this.EnemyPosition = (Vector3)args["EnemyPosition"];
        this.EnemyScale = (Vector3)args["EnemyScale"];
        this.Stage1Speed = (double)args["Stage1Speed"];
        this.TargetSpeed = (double)args["TargetSpeed"];
        this.EnemySpeed = (double)args["EnemySpeed"];
    }

}
}
