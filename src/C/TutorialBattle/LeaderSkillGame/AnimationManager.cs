/*
 * Drives the moving target and enemy objects of the tutorial mini-game as per-frame coroutines,
 * one per stage pattern. Each routine reads the two objects from the Stages passed as sender. It
 * then loops until ActiveAnimation turns false, setting scale or position each frame and advancing
 * a phase or offset by a speed from StageObjects times Time.deltaTime. Wave-based routines compute
 * positions from the values LeaderSkillGameModels returns for the current phase. SphereAnimation
 * instead moves the objects in straight steps that reverse at box edges. All routines share the
 * ActiveAnimation flag, so clearing it stops every running routine on its next frame.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialBattle.LeaderSkillGame
{
	public class AnimationManager
	{
		StageObjects stageObjects;
		LeaderSkillGameModels leaderSkillGameModels;
		/// <summary>
		/// Shared stop flag: every loop checks it once per frame. Setting it to false ends all
		/// running routines after their current frame.
		/// </summary>
		public bool ActiveAnimation = true;

		public AnimationManager(StageObjects stage)
		{
			stageObjects = stage;
			leaderSkillGameModels = new LeaderSkillGameModels(stageObjects);
		}

		/// <summary>
		/// sender must be a Stages instance; otherwise the as-cast yields null and the first member
		/// access throws.
		/// </summary>
		public IEnumerator Stage1ScaleAnimation(object sender)
		{
			Stages stage = sender as Stages;
            Vector3 targetScale = stageObjects.TargetScale;

            double targetSpeed = 0;

            while (ActiveAnimation == true)
            {
                // Scale is base times (1 - wave). For example, a base x of 100 with a wave value
                // of 0.5 gives 50, and z is kept fixed.
                stage.GameMain.go_Target.transform.localScale = new Vector3 (
                    targetScale.x - leaderSkillGameModels.SinWave(targetSpeed) * targetScale.x,
                    targetScale.y - leaderSkillGameModels.SinWave(targetSpeed) * targetScale.y,
                    targetScale.z
                );

				// Stage1Speed is read each frame, so changes take effect at once. Phase grows with
				// frame time, making the rate independent of frame rate.
				targetSpeed += stageObjects.Stage1Speed * Time.deltaTime;

				yield return null;
            }
            
			// After the loop ends, the routine waits one more frame before finishing.
			yield return null;
		}

		public IEnumerator LineAnimation(object sender)
		{
			Stages stage = sender as Stages;
            // Start positions are captured once, and every frame offsets from them, so the motion
            // centres on where the objects began.
            Vector3 targetPosition = stage.GameMain.go_Target.transform.localPosition;
            Vector3 enemyPosition = stage.GameMain.go_Enemy.transform.localPosition;
            // Amplitudes in local units: the target swings along x by wave times 240, and the
            // enemy along y by wave times 400.
            float moveX = 240;
            float moveY = 400;

            double targetSpeed = 0;
            double enemySpeed = 0;

            while (ActiveAnimation == true)
            {
                stage.GameMain.go_Target.transform.localPosition = new Vector3(
                    targetPosition.x + leaderSkillGameModels.SinWave(targetSpeed) * moveX,
                    targetPosition.y,
                    targetPosition.z
                    );
                stage.GameMain.go_Enemy.transform.localPosition = new Vector3(
                    enemyPosition.x,
                    enemyPosition.y + leaderSkillGameModels.SinWave(enemySpeed) * moveY,
                    enemyPosition.z
                    );

                // Target and enemy keep separate phases, so their speeds can differ.
                targetSpeed += stageObjects.TargetSpeed * Time.deltaTime;
                enemySpeed += stageObjects.EnemySpeed * Time.deltaTime;

                yield return null;
            }

			yield return null;
		}

		public IEnumerator CircleAnimation(object sender)
		{
			Stages stage = sender as Stages;
            Vector3 targetPosition = stage.GameMain.go_Target.transform.localPosition;
            Vector3 enemyPosition = stage.GameMain.go_Enemy.transform.localPosition;
            // Target x uses CosWave and y uses SinWave with radii 200 and 300. The enemy swaps the
            // two functions, so its path runs in a different direction from the target's.
            float radiusX = 200;
            float radiusY = 300;

            double targetSpeed = 0;
            double enemySpeed = 0;

            while (ActiveAnimation == true)
            {
                stage.GameMain.go_Target.transform.localPosition = new Vector3(
                    targetPosition.x + leaderSkillGameModels.CosWave(targetSpeed) * radiusX,
                    targetPosition.y + leaderSkillGameModels.SinWave(targetSpeed) * radiusY,
                    targetPosition.z
                    );
                stage.GameMain.go_Enemy.transform.localPosition = new Vector3(
                    enemyPosition.x + leaderSkillGameModels.SinWave(enemySpeed) * radiusX,
                    enemyPosition.y + leaderSkillGameModels.CosWave(enemySpeed) * radiusY,
                    enemyPosition.z
                    );


                targetSpeed += stageObjects.TargetSpeed * Time.deltaTime;
                enemySpeed += stageObjects.EnemySpeed * Time.deltaTime;

                yield return null;
            }

			yield return null;
		}

        public IEnumerator SphereAnimation(object sender)
        {
            Stages stage = sender as Stages;
            // Scales are captured once and used below as the objects' sizes for the bounce bounds,
            // even though the enemy's scale pulses each frame.
            Vector3 targetScale = stage.GameMain.go_Target.transform.localScale;
            Vector3 enemyScale = stage.GameMain.go_Enemy.transform.localScale;

            double enemyScaleSpeed = 0;

            float moveX = 320;
            float moveY = 480;

			// Speeds are read once here, unlike the other routines, so changes during play have no
			// effect until the routine restarts.
			float targetSpeed = (float)stageObjects.TargetSpeed;
			float enemySpeed = (float)stageObjects.EnemySpeed;

            bool targetXPlus = true;
            bool targetYPlus = true;
            // The enemy starts moving toward negative x and y while the target starts toward
            // positive, so the two begin in opposite directions.
            bool enemyXPlus = false;
            bool enemyYPlus = false;

            while (ActiveAnimation == true)
            {
                Vector3 targetPosition = stage.GameMain.go_Target.transform.localPosition;
                Vector3 enemyPosition = stage.GameMain.go_Enemy.transform.localPosition;

                // The enemy pulses in size the same way Stage1ScaleAnimation does for the target,
                // driven by EnemySpeed.
                stage.GameMain.go_Enemy.transform.localScale = new Vector3(
                    enemyScale.x - leaderSkillGameModels.SinWave(enemyScaleSpeed) * enemyScale.x,
                    enemyScale.y - leaderSkillGameModels.SinWave(enemyScaleSpeed) * enemyScale.y,
                    enemyScale.z
                    );

                enemyScaleSpeed += stageObjects.EnemySpeed * Time.deltaTime;

                if (targetXPlus == true)
                {
                    // Each frame moves speed × deltaTime × 100 units. For example, speed 2 at
                    // 0.016 s per frame gives 3.2 units.
                    targetPosition.x += targetSpeed * Time.deltaTime * 100;

                    // Bounds keep the object inside a 320 × 480 box. A width of 40 gives x limits
                    // of ±140 (160 - 20).
                    if(targetPosition.x >= moveX / 2 - targetScale.x / 2)
                    {
                        targetXPlus = false;
                    }
                }
                // This separate if runs in the same frame as the branch above, so the frame that
                // flips direction adds and then subtracts the same step.
                if(targetXPlus == false)
                {
                    targetPosition.x -= targetSpeed * Time.deltaTime * 100;

                    if (targetPosition.x <= -moveX / 2 + targetScale.x / 2)
                    {
                        targetXPlus = true;
                    }
                }
                if(targetYPlus == true)
                {
                    targetPosition.y += targetSpeed * Time.deltaTime * 100;

                    if(targetPosition.y >= moveY / 2 - targetScale.y / 2)
                    {
                        targetYPlus = false;
                    }
                }
                if(targetYPlus == false)
                {
                    targetPosition.y -= targetSpeed * Time.deltaTime * 100;

                    if (targetPosition.y <= -moveY / 2 + targetScale.y / 2)
                    {
                        targetYPlus = true;
                    }
                }

                if(enemyXPlus == true)
                {
                    enemyPosition.x += enemySpeed * Time.deltaTime * 100;

                    if(enemyPosition.x >= moveX / 2 - enemyScale.x / 2)
                    {
                        enemyXPlus = false;
                    }
                }
                if(enemyXPlus == false)
                {
                    enemyPosition.x -= enemySpeed * Time.deltaTime * 100;

                    if(enemyPosition.x <= -moveX / 2 + enemyScale.x / 2)
                    {
                        enemyXPlus = true;
                    }
                }
                if(enemyYPlus == true)
                {
                    enemyPosition.y += enemySpeed * Time.deltaTime * 100;

                    if (enemyPosition.y >= moveY / 2 - enemyScale.y / 2)
                    {
                        enemyYPlus = false;
                    }
                }
                if(enemyYPlus == false)
                {
                    enemyPosition.y -= enemySpeed * Time.deltaTime * 100;

                    if(enemyPosition.y <= -moveY / 2 + enemyScale.y / 2)
                    {
                        enemyYPlus = true;
                    }
                }

                // Positions are written back only after both axes of both objects are updated.
                stage.GameMain.go_Target.transform.localPosition = targetPosition;
                stage.GameMain.go_Enemy.transform.localPosition = enemyPosition;

                yield return null;
            }

            yield return null;
        }

        public IEnumerator EightAnimation(object sender)
        {
            Stages stage = sender as Stages;
            float radiusX = 160;
            float radiusY = 320;

            // Unlike the other routines, positions here are absolute around the origin, not
            // offsets from the start positions.
            float targetX = 0;
            float targetY = 0;
            float enemyX = 0;
            float enemyY = 0;

            int centerCheck = 0;

            double targetSpeed = 0;
            double enemySpeed = 0;

            bool isTurn = false;
            bool isCenter = false;

            while (ActiveAnimation == true)
            {
                // The target's x, rounded to an integer, tells when the path crosses the centre
                // line.
                centerCheck = (int)System.Math.Round(targetX);

                if (centerCheck == 0)
                {
                    // isCenter makes the toggle happen once per crossing, even if x stays rounded
                    // to 0 for several frames. On the first frame x is 0, so isTurn becomes true
                    // immediately.
                    if (isCenter == false)
                    {
                        isTurn = !isTurn;
                    }

                    isCenter = true;
                }

                if (centerCheck != 0)
                {
                    isCenter = false;
                }

                // Flipping isTurn moves the loop centre between -80 and +80 and mirrors it, so
                // alternate passes trace the two lobes of a figure eight.
                if (isTurn == false)
                {
                    targetX = -(radiusX / 2) + leaderSkillGameModels.CosWave(targetSpeed) * radiusX;
                    targetY = leaderSkillGameModels.SinWave(targetSpeed) * radiusY;
                    // The enemy's x follows the negated target phase, while its y uses its own
                    // phase, so the two objects mirror each other horizontally.
                    enemyX = radiusX / 2 - leaderSkillGameModels.CosWave(-targetSpeed) * radiusX;
                    enemyY = leaderSkillGameModels.SinWave(-enemySpeed) * radiusY;
                }
                else
                {
                    targetX = radiusX / 2 - leaderSkillGameModels.CosWave(targetSpeed) * radiusX;
                    targetY = leaderSkillGameModels.SinWave(targetSpeed) * radiusY;
                    enemyX = -(radiusX / 2) + leaderSkillGameModels.CosWave(-targetSpeed) * radiusX;
                    enemyY = leaderSkillGameModels.SinWave(-enemySpeed) * radiusY;
                }

                // The target is placed at z = -10 and the enemy at z = 0.
                stage.GameMain.go_Target.transform.localPosition = new Vector3(targetX, targetY, -10);
                stage.GameMain.go_Enemy.transform.localPosition = new Vector3(enemyX, enemyY, 0);

                targetSpeed += stageObjects.TargetSpeed * Time.deltaTime;
                enemySpeed += stageObjects.EnemySpeed * Time.deltaTime;

                yield return null;
            }

			yield return null;
		}
	}
}
