/*
 * Frame-by-frame coroutines that move and scale GameMain's target and enemy objects for the
 * leader-skill minigame. Each method is an iterator that advances one frame per yield, so it must
 * be driven as a Unity coroutine. It loops while the shared ActiveAnimation flag stays true. Four
 * of the animations advance a phase by speed × Time.deltaTime and map it through SinWave or
 * CosWave. SphereAnimation instead steps positions linearly and bounces them at box edges. The
 * speeds and the base target scale come from the StageObjects singleton, which GameMain.GameStart
 * fills.
 */
using C.NewQuestBattle.LeaderSkillGame;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.NewQuestBattle.LeaderSkillGame {
public class AnimationManager
{
    /// <summary>
    /// Lazily created by GetInstance and then reused, so every caller that goes through GetInstance
    /// shares one ActiveAnimation flag.
    /// </summary>
    public static AnimationManager Instance;
    private StageObjects stageObjects;
    /// <summary>
    /// Shared loop condition for every coroutine here: clearing it ends each running animation
    /// after its current frame; it starts true.
    /// </summary>
    public bool ActiveAnimation = true;

    /// <summary>
    /// Caches the StageObjects singleton; because Init fills that same object in place, values set
    /// later by GameMain.GameStart are still seen here.
    /// </summary>
    public AnimationManager() {
        this.stageObjects = StageObjects.GetInstance();
    }

    public static AnimationManager GetInstance()
    {
        if (Instance == null)
        {
            Instance = new AnimationManager();
        }

        return Instance;
    }

    /// <summary>
    /// Resolved through GameMain.Instance on every access rather than cached.
    /// </summary>
    private GameMain gameMain
    {
       get {return GameMain.Instance;}
    }
    /// <summary>
    /// Sine of d·π halved: range -0.5 to 0.5 with period 2 in d, so d=0.5 gives 0.5 and d=1 gives
    /// 0.
    /// </summary>
    public float SinWave(double d) {
        return (float)(Math.Sin(d * Math.PI) / 2);
    }
    /// <summary>
    /// Cosine counterpart of SinWave with the same range and period; d=0 gives 0.5 and d=1 gives
    /// -0.5.
    /// </summary>
    public float CosWave(double d){
        return (float)(Math.Cos(d * Math.PI) / 2);
    }

    /// <summary>
    /// Pulses the target's x and y scale between 0.5 and 1.5 times StageObjects.TargetScale (factor
    /// 1 - SinWave) and keeps z. TargetScale is read once, while Stage1Speed is read every frame.
    /// With Stage1Speed 1 the phase gains 1 per second, so one full pulse lasts 2 seconds.
    /// </summary>
    public IEnumerator Stage1ScaleAnimation(object sender) {
        var stage = sender as Stages;
        var targetScale = this.stageObjects.TargetScale;
        var targetSpeed = 0d;
        while (ActiveAnimation) {
            gameMain.go_Target.transform.localScale = new Vector3(
                targetScale.x - SinWave(targetSpeed) * targetScale.x,
                targetScale.y - SinWave(targetSpeed) * targetScale.y,
                targetScale.z
            );
            targetSpeed += this.stageObjects.Stage1Speed * Time.deltaTime;
            yield return null;
        }
        // Once the flag is cleared the coroutine yields one more frame before finishing.
        yield return null;
    }
    /// <summary>
    /// Swings the target horizontally and the enemy vertically around the positions they had when
    /// the coroutine began. The target moves ±120 units (240 × 0.5) and the enemy ±200 (400 × 0.5),
    /// each with its own speed.
    /// </summary>
    public IEnumerator LineAnimation(object sender) {
        var stage = sender as Stages;
        // Start positions are captured once, so offsets are always measured from them and never
        // build up across frames.
        var targetPosition = gameMain.go_Target.transform.localPosition;
        var enemyPosition = gameMain.go_Enemy.transform.localPosition;
        var moveX = 240f;
        var moveY = 400f;
        var targetSpeed = 0d;
        var enemySpeed = 0d;
        while (ActiveAnimation) {
            gameMain.go_Target.transform.localPosition = new Vector3(
                targetPosition.x + SinWave(targetSpeed) * moveX,
                targetPosition.y,
                targetPosition.z
            );
            gameMain.go_Enemy.transform.localPosition = new Vector3(
                enemyPosition.x,
                enemyPosition.y + SinWave(enemySpeed) * moveY,
                enemyPosition.z
            );
            targetSpeed += this.stageObjects.TargetSpeed * Time.deltaTime;
            enemySpeed += this.stageObjects.EnemySpeed * Time.deltaTime;
            yield return null;
        }
        yield return null;
    }
    /// <summary>
    /// Moves both objects on ellipses centred on their starting positions, with semi-axes 100 by
    /// 150 (200 and 300 times 0.5). The target starts at the right edge (CosWave(0)=0.5 gives
    /// x+100) and runs counterclockwise. The enemy starts at the top (y+150) and runs clockwise.
    /// </summary>
    public IEnumerator CircleAnimation(object sender)
    {
        var stage = sender as Stages;
        var targetPosition = gameMain.go_Target.transform.localPosition;
        var enemyPosition = gameMain.go_Enemy.transform.localPosition;
        var radiusX = 200f;
        var radiusY = 300f;
        var targetSpeed = 0d;
        var enemySpeed = 0d;

        while (ActiveAnimation) {
            gameMain.go_Target.transform.localPosition = new Vector3(
                targetPosition.x + CosWave(targetSpeed) * radiusX,
                targetPosition.y + SinWave(targetSpeed) * radiusY,
                targetPosition.z
            );
            gameMain.go_Enemy.transform.localPosition = new Vector3(
                enemyPosition.x + SinWave(enemySpeed) * radiusX,
                enemyPosition.y + CosWave(enemySpeed) * radiusY,
                enemyPosition.z
            );
            targetSpeed += this.stageObjects.TargetSpeed * Time.deltaTime;
            enemySpeed += this.stageObjects.EnemySpeed * Time.deltaTime;
            yield return null;
        }
        yield return null;
    }
    /// <summary>
    /// Bounces both objects inside a 320 by 480 box centred on the parent origin, while the enemy's
    /// scale pulses as in Stage1ScaleAnimation. Positions are read back from the transforms each
    /// frame and moved in a straight line at speed × 100 units per second on each axis, so the path
    /// is a diagonal zigzag.
    /// </summary>
    public IEnumerator SphereAnimation(object sender){
        var stage = sender as Stages;
        // These starting scales set the bounce margins. With a 100-wide target the x limit is
        // ±(160 - 50) = ±110 and the y limit is ±(240 - 50) = ±190. The enemy limits use its
        // starting scale, not the pulsing one.
        var targetScale = gameMain.go_Target.transform.localScale;
        var enemyScale = gameMain.go_Enemy.transform.localScale;
        var enemyScaleSpeed = 0d;
        var moveX = 320f;
        var moveY = 480f;
        // Movement speeds are read once here, while the enemy's scale pulse below reads EnemySpeed
        // every frame.
        var targetSpeed = (float)this.stageObjects.TargetSpeed;
        var enemySpeed = (float)this.stageObjects.EnemySpeed;
        // The target starts heading up and right, the enemy down and left.
        bool targetXPlus = true;
        bool targetYPlus = true;
        bool enemyXPlus = false;
        bool enemyYPlus = false;

        while(ActiveAnimation)
        {
            var targetPosition = gameMain.go_Target.transform.localPosition;
            var enemyPosition = gameMain.go_Enemy.transform.localPosition;
            gameMain.go_Enemy.transform.localScale = new Vector3(
                enemyScale.x - SinWave(enemyScaleSpeed) * enemyScale.x,
                enemyScale.y - SinWave(enemyScaleSpeed) * enemyScale.y,
                enemyScale.z
            );
            enemyScaleSpeed += this.stageObjects.EnemySpeed * Time.deltaTime;
            // Each axis uses two separate ifs rather than if/else: on the frame a limit is hit the
            // flag flips, the opposite branch runs too, and the object steps straight back.
            if (targetXPlus)
            {
                targetPosition.x += targetSpeed * Time.deltaTime * 100;
                if(targetPosition.x >= moveX / 2 - targetScale.x / 2) {
                    targetXPlus = false;
                }
            }
            if (!targetXPlus)
            {
                targetPosition.x -= targetSpeed * Time.deltaTime * 100;
                if(targetPosition.x <= (-moveX / 2) + targetScale.x / 2){
                    targetXPlus = true;
                }
            }
            if (targetYPlus)
            {
                targetPosition.y += targetSpeed * Time.deltaTime * 100;
                if (targetPosition.y >= moveY / 2 - targetScale.y / 2){
                    targetYPlus = false;
                }
            }
            if (!targetYPlus)
            {
                targetPosition.y -= targetSpeed * Time.deltaTime * 100;
                if (targetPosition.y <= -moveY / 2 + targetScale.y / 2)
                {
                    targetYPlus = true;
                }
            }
            if (enemyXPlus)
            {
                enemyPosition.x += enemySpeed * Time.deltaTime * 100;
                if(enemyPosition.x >= moveX / 2 - enemyScale.x / 2) {
                    enemyXPlus = false;
                }
            }
            if (!enemyXPlus)
            {
                enemyPosition.x -= enemySpeed * Time.deltaTime * 100;
                if (enemyPosition.x <= -moveX / 2 + enemyScale.x / 2)
                {
                    enemyXPlus = true;
                }
            }
            if (enemyYPlus)
            {
                enemyPosition.y += enemySpeed * Time.deltaTime * 100;
                if (enemyPosition.y >= moveY / 2 - enemyScale.y / 2)
                {
                    enemyYPlus = false;
                }
            }
            if (!enemyYPlus)
            {
                enemyPosition.y -= enemySpeed * Time.deltaTime * 100;
                if (enemyPosition.y <= -moveY / 2 + enemyScale.y / 2)
                {
                    enemyYPlus = true;
                }
            }
            gameMain.go_Target.transform.localPosition = targetPosition;
            gameMain.go_Enemy.transform.localPosition = enemyPosition;
            yield return null;
        }
        yield return null;
    }
    /// <summary>
    /// Traces a figure eight made of two mirrored elliptical lobes meeting at x=0, each 160 wide
    /// and ±160 in y. Positions are absolute, with z fixed at -10 for the target and 0 for the
    /// enemy. One lobe takes 2 units of phase: on the left lobe, targetX = -80 + 160·CosWave gives
    /// 0 at phase 0, -160 at phase 1 and 0 again at phase 2.
    /// </summary>
    public IEnumerator EightAnimation(object sender) {
        var stage = sender as Stages;
        var radiusX = 160f;
        var radiusY = 320f;
        var targetX = 0f;
        var targetY = 0f;
        var enemyX = 0f;
        var enemyY = 0f;
        var centerCheck = 0;
        var targetSpeed = 0d;
        var enemySpeed = 0d;
        var isTurn = false;
        var isCenter = false;
        while (ActiveAnimation)
        {
            // Uses last frame's targetX, rounded, so values with |x| < 0.5 count as reaching the
            // crossing point.
            centerCheck = (int)Math.Round(targetX);
            // Switches lobe once per arrival at the centre; isCenter blocks repeated toggles while
            // x stays near 0. Because targetX starts at 0, the first frame already toggles, so the
            // target begins on the right lobe.
            if (centerCheck == 0 && !isCenter)
            {
                isTurn = !isTurn;
                isCenter = true;
            }
            if (centerCheck != 0)
            {
                isCenter = false;
            }
            // The enemy's x mirrors the target's across x=0 because CosWave is even. Its y uses
            // the negated enemy phase, so with equal speeds it moves opposite to the target
            // vertically.
            if (!isTurn)
            {
                targetX = -(radiusX / 2) + CosWave(targetSpeed) * radiusX;
                targetY = SinWave(targetSpeed) * radiusY;
                enemyX =  (radiusX / 2) - CosWave(-targetSpeed) * radiusX;
                enemyY = SinWave(-enemySpeed) * radiusY;
            }
            else {
                targetX = (radiusX / 2) - CosWave(targetSpeed) * radiusX;
                targetY = SinWave(targetSpeed) * radiusY;
                enemyX = -(radiusX / 2) + CosWave(- targetSpeed) * radiusX;
                enemyY = SinWave(-enemySpeed) * radiusY;
            }
            
            gameMain.go_Target.transform.localPosition = new Vector3(targetX, targetY, -10);
            gameMain.go_Enemy.transform.localPosition = new Vector3(enemyX, enemyY, 0);

            targetSpeed += this.stageObjects.TargetSpeed * Time.deltaTime;
            enemySpeed += this.stageObjects.EnemySpeed * Time.deltaTime;
            yield return null;
        }
        yield return null;
    }
}
}
