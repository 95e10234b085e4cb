using UnityEngine;

/// <summary>
/// 処理時間を計測するクラス
/// 
/// ■使用方法
/// ・SsTimer.StartTimer();
/// ・SsTimer.EndTimer("カウントラベル");
/// </summary>
public class SsTimer
{
  /// <summary>
  /// One start time shared by every caller; a second StartTimer before EndTimer overwrites the
  /// first.
  /// </summary>
  private static float _startTime;

  /// <summary>
  /// 計測開始
  /// </summary>
  public static void StartTimer()
  {
    _startTime = Time.realtimeSinceStartup;
  }

  /// <summary>
  /// 計測終了してLogに出力する
  /// </summary>
  public static void EndTimer(string label)
  {
    // realtimeSinceStartup is in seconds, so 0.0125 s elapsed logs "12.5000msec".
    float time = (Time.realtimeSinceStartup - _startTime) * 1000;
    Debug.Log(label+ ": " + time.ToString("F4") + "msec");
  }

   /// <summary>
  /// 経過時間(msec)を返す
  /// </summary>
  public static float ElapsedTime()
  {
    float time = (Time.realtimeSinceStartup - _startTime) * 1000;
    return time;
  }
}
