/*
 * Holds the per-stage layout and speed values, filled by Init from a dictionary; TargetScale.x is
 * the base that LeaderSkillGameModels and Stage1 measure the target against.
 */
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class StageObjects  : drataLorBehaviour
  {
    public Vector3 TargetPosition;
    public Vector3 TargetScale;
    public Vector3 EnemyPosition;
    public Vector3 EnemyScale;
    public double Stage1Speed;
    public double TargetSpeed;
    public double EnemySpeed;

    public void Init( Dictionary<string, object> args )
    {
      // Every key must be present and boxed as exactly Vector3 or double; a missing key throws
      // KeyNotFoundException, and a boxed float under Stage1Speed, for example, throws
      // InvalidCastException on unboxing.
      TargetPosition = (Vector3)args[ "TargetPosition" ];
      TargetScale = (Vector3)args[ "TargetScale" ];
      EnemyPosition = (Vector3)args[ "EnemyPosition" ];
      EnemyScale = (Vector3)args[ "EnemyScale" ];
      Stage1Speed = (double)args[ "Stage1Speed" ];
      TargetSpeed = (double)args[ "TargetSpeed" ];
      EnemySpeed = (double)args[ "EnemySpeed" ];
    }
  }
}
