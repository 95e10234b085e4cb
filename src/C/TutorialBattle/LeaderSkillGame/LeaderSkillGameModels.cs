/*
 * Holds the scoring math for the two-stage leader skill mini game. ScaleCalculating turns the
 * target's current scale into the stage 1 percentage against StageObjects.TargetScale.
 * AreaCalculating treats target and enemy as circles and scores how much of the enemy circle the
 * target covers, working through drawToto and ContactT. The result is capped by maxScore, which
 * Stage2 sets from the stage 1 score and GetMaxScore raises to at least 12.
 */
using System;
using UnityEngine;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class LeaderSkillGameModels
  {
    public int maxScore;
    private StageObjects stageObjects;

    public LeaderSkillGameModels( StageObjects stage )
    {
      stageObjects = stage;
    }

    public int GetMaxScore()
    {
      // Values at or below 12 are written back as 12: a stage 1 score of 8 yields a cap of 12,
      // while 57 stays 57.
      int defaultMaxScore = 12;
      if ( maxScore <= defaultMaxScore )
      {
        maxScore = defaultMaxScore;
      }
      return maxScore;
    }

    /// <summary>
    /// 細いSinカーブ
    /// </summary>
    public float SinWave( double d )
    {
      return (float) ( System.Math.Sin( d * System.Math.PI ) / 2 );
    }

    /// <summary>
    /// 細いCosカーブ
    /// </summary>
    public float CosWave( double d )
    {
      return (float) ( System.Math.Cos( d * System.Math.PI ) / 2 );
    }

    /// <summary>
    /// 一段階目の計算
    /// </summary>
    public int ScaleCalculating( GameObject target )
    {
      float targetScale = stageObjects.TargetScale.x;
      float localScale = target.transform.localScale.x - ( stageObjects.TargetScale.x / 2 );
      // The gauge is 0 when the x scale is half of TargetScale.x, 50 at full size and 100 at one
      // and a half times; with TargetScale.x 200 and a current 150, (150 - 100) / 200 * 100 = 25.
      // Below half size it goes negative.
      return ( int )System.Math.Round( ( localScale / targetScale ) * 100 );
    }

    /// <summary>
    /// 最終計算
    /// </summary>
    public int AreaCalculating( GameObject target, GameObject enemy )
    {
      GetMaxScore();
      double resultScore = 0;

      // Both objects are treated as circles whose diameters are shrunk from their x scale, the
      // target to 96 % and the enemy to 80 %; halfW1 and halfW2 are the radii.
      float targetWidth =  target.transform.localScale.x * 0.96f;
      float enemyWidth = enemy.transform.localScale.x * 0.8f; 

      /// 大きさ半分
      float halfW1 = targetWidth / 2;
      float halfW2 = enemyWidth / 2;

      /// 位置座標を求める
      Vector2 vec1 = new Vector2( target.transform.localPosition.x, target.transform.localPosition.y );
      Vector2 vec2 = new Vector2( enemy.transform.localPosition.x, enemy.transform.localPosition.y );

      double length = getLength( vec1.x , vec1.y , vec2.x, vec2.y );

      // Only the centre distance matters, so the target is placed at (length, 0) and the enemy at
      // the origin.
      vec1.x = ( float )length;
      vec1.y = 0;

      vec2.x = 0;
      vec2.y = 0;

      /// 同じ大きさ同じ位置なら
      if ( targetWidth == enemyWidth && vec1 == vec2 )
      {
        // Returned before the maxScore cap below, so this exact match scores 100 whatever the cap.
        return 100;
      }

      // drawToto gets the smaller or equal circle first. With a smaller target it returns the
      // overlap as a percent of the enemy area; otherwise the roles swap, the enemy sits at
      // (length, 0) and the merikomi value, again overlap over the enemy area, is used. Example:
      // target scale 100 (radius 48) and enemy scale 150 (radius 60) at one spot give 48² / 60² *
      // 100 = 64.
      if ( targetWidth < enemyWidth )
      {
        resultScore = drawToto( halfW1, vec1, halfW2, vec2 );
      }
      else
      {
        vec2.x = vec1.x;
        vec1.x = 0;
        resultScore = drawToto( halfW2, vec2, halfW1, vec1, true );
      }

      if ( resultScore > 100 )
      {
        resultScore = 100;
      }

      // Then capped at maxScore: the 64 above with a cap of 57 gives 57.
      if ( maxScore <= resultScore )
      {
        resultScore = maxScore;
      }
      int score = ( int )resultScore;

      return score;
    }

    /// <summary>
    /// とうとうかく
    /// </summary>
    /// <param name="isReturnMerikomi">If set to <c>true</c> is return merikomi.</param>
    private double drawToto( float myhalf, Vector2 my, float enmyhalfw, Vector2 enmy, bool isReturnMerikomi = false )
    {
      /*
       * 交点チェック
       */
      double Radian = System.Math.Atan2( enmy.y - my.y, enmy.x - my.x );

      /// 交点を求める
      double Exp1_x = my.x + myhalf * System.Math.Cos( Radian );
      // Exp1 is the point of the my circle nearest the enemy centre and Exp2 the point farthest
      // from it, both on the line through the two centres.
      double Exp1_y = my.y + myhalf * System.Math.Sin( Radian );
      double Exp2_x = my.x - myhalf * System.Math.Cos( Radian );
      double Exp2_y = my.y - myhalf * System.Math.Sin( Radian );

      // hitKouten is 1 when only the near point lies inside the enemy circle (partial overlap) and
      // 2 when the far point does too, meaning the my circle sits wholly inside; 0 leaves every
      // area at 0 and the score at 0.
      int hitKouten = 0;
      double tmp_length = 0;
      tmp_length = getLength( Exp1_x, Exp1_y, enmy.x, enmy.y );
      if ( tmp_length < enmyhalfw )
      {
        /// 交点が重なっている
        hitKouten = 1;
      }
      tmp_length = getLength( Exp2_x, Exp2_y, enmy.x, enmy.y );
      if ( tmp_length < enmyhalfw )
      {
        /// 交点が重なっている
        hitKouten = 2;
      }

      double area1 = 0;
      double area2 = 0;
      double area3 = 0;

      switch( hitKouten )
      {
        case 0:
          break;
        case 1:
          // The overlap lens is the sum of two circular segments, one cut from each circle by
          // their common chord.
          area1 = ContactT( myhalf, my, enmyhalfw, enmy );
          area2 = ContactT( enmyhalfw, enmy, myhalf, my );
          break;
        case 2:
          area3 = 1;
          break;
        default:
          break;
      }

      /// メインカードの面積
      double area4   = System.Math.Pow( myhalf, 2 ) * System.Math.PI;
      /// 敵の面積
      double enemy_area   = System.Math.Pow( enmyhalfw, 2 ) * System.Math.PI;

      double resultScore = 0;
      double resultMerikomi = 0;

      /// 包含の場合
      if ( area3 >= 1 )
      {
        // Contained case: after the 100 - step below the score is the plain area ratio, e.g. radii
        // 48 and 60 give 64, while merikomi is 100.
        resultScore = ( ( enemy_area - area4 ) / enemy_area ) * 100;
        resultMerikomi = 100;
      }
      else
      {
        double area12  = area1 + area2;
        // After the 100 - step this equals area12 / enemy_area * 100; merikomi is the same overlap
        // measured against the my circle's area.
        resultScore   = ( enemy_area - area12 ) / enemy_area * 100;
        resultMerikomi  = area12 / area4 * 100;
      }
      resultScore = 100 - resultScore;

      if ( isReturnMerikomi )
      {
        return System.Math.Round( resultMerikomi );
      }
      return System.Math.Round( resultScore );
    }

    /// <summary>
    /// ふたつの点から直線の長さを求める
    /// </summary>
    private double getLength( double x1, double y1, double x2, double y2 )
    {
      double x = x1 - x2;
      double y = y1 - y2;
      
      return System.Math.Sqrt( System.Math.Pow( x , 2 ) + System.Math.Pow( y, 2 ) );
    }

    /// <summary>
    /// ２つの橋を使って面積色を塗りつぶすことにより面積を求める
    /// </summary>
    private double ContactT( float mainhalf, Vector2 main, float targethalfw, Vector2 target )
    {
      double dx1 = main.x - target.x;
      double dx2 = main.x + target.x;

      double dy1 = main.y - target.y;
      double dy2 = main.y + target.y;

      double r1 = mainhalf - targethalfw;
      double r2 = mainhalf + targethalfw;

      /// 共通外接線じゃましてるので半径条件をいれてる
      double b = 0.5 * ( r1 * r2 - dx1 * dx2 - dy1 * dy2 );

      // b and c describe the radical line of the two circles, c being its value at the main
      // centre, so dd > 0 exactly when that line lies closer than mainhalf and the circles cross
      // at two points.
      double a1 = System.Math.Pow( dx1 , 2 ) + System.Math.Pow( dy1 , 2 );
      double c = ( dx1 * main.x + dy1 * main.y ) + b;

      double dd = a1 * mainhalf * mainhalf - c * c;
      double area = 0;

      if ( dd > 0 )
      {
        // The crossing points retu1 and retu2 lie at the foot of the perpendicular from the main
        // centre (nebafu, neybafv), shifted both ways along the line by hd / a1.
        double hd = System.Math.Sqrt(dd);
        double h1X = dx1 / a1;
        double h1Y = dy1 / a1;

        double nebafu = ( main.x - h1X * c );
        double neybafv = ( main.y - h1Y * c );

        double h1dX = h1Y * hd;
        double h1dY = h1X * hd;

        double retuX1 = nebafu - h1dX;
        double retuY1 = neybafv + h1dY;

        double retuX2 = nebafu + h1dX;
        double retuY2 = neybafv - h1dY;

        double oLength = getLength( retuX1, retuY1, retuX2, retuY2) ;
        double cLength = getLength( main.x, main.y, retuX1, retuY1 );
        double halfOlen  = oLength / 2;

        // cLength equals mainhalf, so heightCLen is the distance from the main centre to the chord
        // and triTop the area of the triangle from the centre to both chord ends.
        double heightCLen = System.Math.Sqrt( System.Math.Pow( cLength, 2 ) - System.Math.Pow( halfOlen, 2 ) );

        double SenhxDia2 = ( ( retuX1 + retuX2 ) / 2 );
        double SenhyDia2 = ( ( retuY1 + retuY2 ) / 2 );

        bool insideFlag = false;
        double myEnmyLength = getLength( main.x, main.y, target.x, target.y );
        double myContactLnegth = getLength( SenhxDia2, SenhyDia2, target.x, target.y );

        // insideFlag marks the main centre lying between the target and the chord, where the main
        // circle's share of the overlap is its larger segment.
        if ( target.x < main.x && main.x < SenhxDia2 && myEnmyLength < myContactLnegth )
        {
          heightCLen = heightCLen * -1;
          insideFlag = true;
        }

        double triTop = System.Math.Abs( ( oLength * heightCLen ) / 2 );
        // Dividing by π/180 turns radians into degrees, so beta is the central angle subtended by
        // the chord.
        double beta = System.Math.Asin( ( oLength / 2 ) / cLength ) / 0.017453292519943295;
        beta = System.Math.Abs( beta * 2 );

        double mainMenCircle = System.Math.Pow( mainhalf , 2 ) * System.Math.PI;
       
        if ( insideFlag )
        {
          double MaruWari = beta / 360;
          double mainMin   = mainMenCircle * MaruWari;
          area = mainMenCircle - ( ( mainMin ) - triTop );
        }
        else
        {
          beta = 360 - beta;
          double MaruWari = beta / 360;
          double mainMin   = mainMenCircle * MaruWari;
          // Smaller segment: circle minus the reflex sector and the triangle; e.g. beta 90 with
          // radius 10 gives 314.16 - (235.62 + 50) ≈ 28.5.
          area = mainMenCircle - ( ( mainMin ) + triTop );
        }
      }
      return area;
    }
  }
}
