/*
 * Scores the minigame from the live target and enemy transforms, using base sizes from the shared
 * StageObjects. ScaleCalculating turns the target's current width into a percentage of its base
 * scale. AreaCalculating treats both objects as circles and measures their overlap through
 * drawToto, which adds up two circular segments from ContactT when the circles partly overlap.
 * Area scores are capped at 100 and at maxScore, which GetMaxScore raises to at least 12.
 */
using System;
using Models;
using UnityEngine;

namespace C.NewQuestBattle.LeaderSkillGame {
public class LeaderSkillGameModel {
    public static LeaderSkillGameModel Instance;
    public int maxScore;
    public StageObjects StageObjects;
    public LeaderSkillGameModel() {
        this.StageObjects = StageObjects.GetInstance();
    }
    public static LeaderSkillGameModel GetInstance()
    {
        if (Instance == null)
        {
            Instance = new LeaderSkillGameModel();
        }
        return Instance;
    }
    /// <summary>
    /// Raises the stored cap to 12 when it is 12 or less, then returns it, so the result is never
    /// below 12.
    /// </summary>
    public int GetMaxScore() {
        int maxScore = 12;
        if (this.maxScore <= maxScore) {
            this.maxScore = maxScore;
        }
        return this.maxScore;
    }
    //target image get
    public string GetTargetSpriteName(Models.CardTypeStructure cardType)
    {
        // Keys other than the five named ones fall back to the fire sprite.
        string name = string.Empty;
        switch (cardType.KeyName)
        {
            case "fire":
            default:
                name = "Magiabreak_MagicFire"; break;
            case "water":
                name = "Magiabreak_MagicWater"; break;
            case "earth":
                name = "Magiabreak_MagicEarth"; break;
            case "thunder":
                name = "Magiabreak_MagicThunder"; break;
            case "ha":
                name = "Magiabreak_MagicHa"; break;
            case "ja":
                name = "Magiabreak_MagicJa"; break;
        }
        return name;
    }

    /// <summary>
    /// Percentage of the base width above half of it: (scale - base/2) / base × 100. With base 100,
    /// a scale of 75 gives 25, and the 0.5–1.5 range produced by Stage1ScaleAnimation maps to
    /// 0–100.
    /// </summary>
    public int ScaleCalculating(GameObject target) {
        var rate = StageObjects.TargetScale.x;
        var num = target.transform.localScale.x - StageObjects.TargetScale.x / 2;
        return (int)Math.Round(num / rate * 100);
    }


    public int AreaCalculating(GameObject target, GameObject enemy) {
        // Called first so the cap applied below is never under 12.
        this.GetMaxScore();
        double score = 0f;
        // Effective diameters are 96% of the target's x scale and 80% of the enemy's; the halves
        // below are the radii. With the default scales that is 96 and 140, giving radii 48 and 70.
        float mhw = (target.transform.localScale.x * 0.96f);
        float ehw = (enemy.transform.localScale.x * 0.8f);

        var mhf = mhw / 2.0f;
        var ehf = ehw / 2.0f;
        var mp = new Vector2(target.transform.localPosition.x, target.transform.localPosition.y);
        var ep = new Vector2(enemy.transform.localPosition.x, enemy.transform.localPosition.y);

        // Only the centre distance matters, so both circles are laid on the x axis: the target at
        // (distance, 0) and the enemy at the origin.
        var ang = getLength(mp.x, mp.y, ep.x, ep.y);
        mp.x = (float)ang;
        mp.y = 0;
        ep.x = 0;
        ep.y = 0;

        // Identical circles at the same spot score 100.
        if (mhw == ehw && mp == ep) { return 100; }

        // drawToto never receives the larger circle as its first circle. If the target is smaller,
        // the default result is the share of the enemy it covers. Otherwise the roles swap and the
        // isReturnMerikomi result is again the share of the enemy covered.
        if (mhw < ehw)
            score = this.drawToto(mhf, mp, ehf, ep);
        else
        {
            ep.x = mp.x;
            mp.x = 0;
            score = this.drawToto(ehf, ep, mhf, mp, true);
        }

        if (score > 100)
        {
            score = 100;
        }

        // With the default cap of 12, a target lying fully inside the enemy (48²/70², about 47%)
        // still returns 12.
        if (this.maxScore <= score)
        {
            score = this.maxScore;
        }

        return (int)score;
    }


    /// <summary>
    /// Returns the overlap of two circles as a percentage, where my is not the larger circle. It
    /// tests the points of my nearest to and farthest from the other centre. If the nearest point
    /// is inside, the circles partly overlap and the lens is ContactT from each side; if the
    /// farthest point is inside, my lies wholly within the other circle. The default result is lens
    /// area over the other circle's area. With isReturnMerikomi it is lens area over my area, or
    /// 100 when my is fully inside. No overlap gives 0.
    /// </summary>
    private double drawToto(float myhalf, Vector2 my, float enmyhalfw, Vector2 enmy, bool isReturnMerikomi = false)
    {
        double ang = Math.Atan2(enmy.y - my.y, enmy.x - my.x);
        double x = my.x + myhalf * Math.Cos(ang);
        double y = my.y + myhalf * Math.Sin(ang);
        double x2 = my.x - myhalf * Math.Cos(ang);
        double y2 = my.y - myhalf * Math.Sin(ang);
        int ap = 0;
        double check = this.getLength(x, y, enmy.x, enmy.y);
        if (check < enmyhalfw)
        {
            ap = 1;
        }
        // This check runs second so that full containment overrides the partial case.
        check = this.getLength(x2, y2, enmy.x, enmy.y);
        if (check < enmyhalfw)
        {
            ap = 2;
        }

        double ti = 0, te = 0, te2 = 0;
        switch (ap)
        {
            case 0:
                break;
            case 1:
                ti = this.ContactT(myhalf, my, enmyhalfw, enmy);
                te = this.ContactT(enmyhalfw, enmy, myhalf, my);
                break;
            case 2:
                te2 = 1;
                break;
        }

        var my_hankei = (Math.Pow(myhalf, 2) * Math.PI); // 自分の完全円
        var enmy_hankei = Math.Pow(enmyhalfw, 2) * Math.PI; // 相手の完全円

        double val = 0f;
        double znk = 0f;
        if (te2 >= 1)
        {
            val = (enmy_hankei - my_hankei) / enmy_hankei * 100f;
            znk = 100f;
        }
        else
        {
            var kohy = ti + te;
            val = (enmy_hankei - kohy) / enmy_hankei * 100f;
            znk = kohy / my_hankei * 100f;
        }
        // val held the uncovered share of the other circle; this turns it into the covered share.
        val = 100f - val;
        if (isReturnMerikomi) return Math.Round(znk);
        return Math.Round(val);
    }

    /// <summary>
    /// Euclidean distance between two points.
    /// </summary>
    private double getLength(double x1, double y1, double x2, double y2)
    {
        var ak = x1 - x2;
        var ty = y1 - y2;
        return Math.Sqrt(Math.Pow(ak, 2) + Math.Pow(ty, 2));
    }
    /// <summary>
    /// Gives the area of main's circle on target's side of their common chord, which is main's half
    /// of the overlap lens. It returns 0 unless the circles cross at two points (e &gt; 0). The
    /// crossing points come from the radical line. sp is the chord length, ang is main's radius and
    /// ao is the distance from main's centre to the chord.
    /// </summary>
    private double ContactT(float mainhalf, Vector2 main, float targethalfw, Vector2 target) {
        double x = main.x - target.x;
        double p = main.x + target.x;

        double y = main.y - target.y;
        double q = main.y + target.y;
        double a = mainhalf - targethalfw;
        double b = mainhalf + targethalfw;
        double c = 0.5 * (a * b - x * p - y * q);

        double z = Math.Pow(x, 2) + Math.Pow(y, 2);
        double d = x * main.x + y * main.y + c;
        double e = z * mainhalf * mainhalf - d * d;
        double S = 0f;
        if (e > 0f)
        {
            // 交点の座標
            double f = Math.Sqrt(e);
            double nx = x / z;
            double ny = y / z;
            double mx = main.x - nx * d;
            double my = main.y - ny * d;

            // 交点
            double x1 = ny * f;
            double y1 = nx * f;
            double x11 = mx - x1;
            double y11 = my + y1;
            double x12 = mx + x1;
            double y12 = my - y1;

            // 座標の距離
            double sp = this.getLength(x11, y11, x12, y12);
            // 見直し
            var ang = this.getLength(main.x, main.y, x11, y11);
            var aao = sp / 2;

            var ao = Math.Sqrt(Math.Pow(ang, 2) - Math.Pow(aao, 2));

            // 外角の中心座標を求める
            var halfsp = (x11 + x12) / 2;
            var ylsp = (y11 + y12) / 2;

            var m_f = false;
            // check
            var mm = this.getLength(main.x, main.y, target.x, target.y);

            var bm = this.getLength(halfsp, ylsp, target.x, target.y);

            // Marks the case where the chord midpoint lies beyond main's centre, seen from target,
            // so main's part of the lens is its larger segment.
            if (target.x < main.x && main.x < halfsp && mm < bm)
            {
                // 自分が判定内の時はマイナス
                ao *= -1.0f;
                m_f = true;
            }

            var area2 = Math.Abs(sp * ao / 2);

            // 中心座標から交点A～Bへの角度を求める
            var kaku = Math.Asin(sp / 2 / ang) / 2 / Math.PI * 360;
            kaku = Math.Abs(kaku) * 2.0f;

            var my_hankei = Math.Pow(mainhalf, 2) * Math.PI; // 自分の完全円
            // Larger segment: circle minus (sector of the central angle minus the triangle).
            // Smaller segment: circle minus (sector of the remaining angle plus the triangle).
            if (m_f)
            {
                // 角度を外部角度（未計算部分）へ表記変更する
                var kakubun = kaku / 360f;

                // 外部角度へ未計算ブロック分を反映
                var tkakubun = my_hankei * kakubun;

                // 最終的な座標
                S = my_hankei - (tkakubun - area2);
            }
            else
            {

                // 360度に対するパーセンテージの計算
                kaku = 360f - kaku;
                var kakubun = kaku / 360f;

                // 360度に対するパーセンテージを円周に反映
                var tkakubun = my_hankei * kakubun;

                // 最終的な座標
                S = my_hankei - (tkakubun + area2);
            }

        }
        return S;
    }
}
}
