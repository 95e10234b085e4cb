/*
 * Fixed start positions and scales for the target and enemy that GameMain.LoadStageData passes to
 * StageObjects.
 */
using UnityEngine;

namespace C.NewQuestBattle.LeaderSkillGame {
public class Constants {
    public static Vector3 TARGET_POSITION = new Vector3(0, 0, -10);
    public static Vector3 TARGET_SCALE = new Vector3(100, 100, 1);

    public static Vector3 ENEMY_POSITION = new Vector3(0, 0, 0);
    public static Vector3 ENEMY_SCALE = new Vector3(175, 175, 1);
}
}
