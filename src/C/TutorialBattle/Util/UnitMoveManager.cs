/*
 * Plays one battle unit's on-screen sequences as Unity coroutines: entrance, death, revival, hit
 * reaction, exit to the next battle, a drop-in for treasure-box units, a special-move effect, and
 * the full attack. Movement depends on moveSetting.AttackMoveType: "move" slides with iTween,
 * "teleport" fades out with TweenAlpha, jumps and fades back in. AttackAnimation and
 * EffectAnimation report timing to other code by writing unitObject.AttackingState.
 * AttackAnimation raises IsBlockingCallback while the unit is held by
 * unitObject.IsBlockingBeforeStop, and BlockingBeforeAction consumes that flag. Each resting
 * position is derived from the unit's deck slot and side through PositionX/Y/Z and combined in
 * TruePosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UT = C.TutorialBattle.ViewModel;
using PM = Models;

namespace C.TutorialBattle.Util
{
// 1ユニットの戦闘行動を管理するクラス
//
public class UnitMoveManager
{
    // 移動設定
    //
    public PM.CardMoveSettingStructure moveSetting;



    // 設定値
    //

    // 初期表示位置関連
    //
    public float InitialPositionX = 65;     // X軸初期位置
    public float DefaultUnitHeight = 50;    // デッキ最大ユニット数時のユニットの高さ

    // 画面右端位置関連
    //
    public float RightPositionInitX = 240;     // X軸初期位置
    /// <summary>
    /// RightPositionInitX and this value are the entry X that InitialPosition uses in place of
    /// TruePosition.x, chosen by unitObject.IsRightPosition; y and z keep the resting values.
    /// </summary>
    public float LeftPositionInitX = -240;     // X軸初期位置

    /// <summary>
    /// Every position, deck and sprite query goes through this reference; only the constructor sets
    /// it.
    /// </summary>
    private UT.UnitObject unitObject;    // このマネージャーを取り付けているUnitObjectへの参照
    /// <summary>
    /// Set from moveSetting.SkillAttackMotion only when a skill or leader skill is passed, and put
    /// back to "normal" only after a "single" run, so any other value carries over into the next
    /// AttackAnimation call.
    /// </summary>
    public string SkillAttackMotion;     // スキル攻撃で残りの攻撃が1回のときのモーションの指定用

    /// <summary>
    /// Handshake flag: AttackAnimation sets it true once a block hold begins, and
    /// BlockingBeforeAction waits for it, runs its callback and clears it.
    /// </summary>
    public bool IsBlockingCallback;

    /// <summary>
    /// Replaces PositionX and PositionY for treasure-box enemies; their z still comes from the
    /// deck-slot formula in PositionZ.
    /// </summary>
    public Vector3 treasureBoxEnemyPosition;

    // コンストラクタ。最初に呼ばれる。他のスクリプトから値をセットするなら、ここでセットするといいかも。
    public UnitMoveManager(UT.UnitObject uo, PM.CardMoveSettingStructure moveSetting)
    {
        this.unitObject = uo;
        this.moveSetting = moveSetting;
    }

    // ブロック待受
    //
    public IEnumerator BlockingBeforeAction(Action callback = null)
    {
        // Polls once per frame, so the callback runs on the first frame after AttackAnimation
        // raises the flag; clearing it afterwards means a later call needs a fresh signal.
        while(IsBlockingCallback == false)
        {
            yield return null;
        }

        if(callback != null)
        {
            callback();
        }

        IsBlockingCallback = false;

        yield return null;
    }


    // ユニットの移動系メソッド
    //

    // 登場アニメーション用
    public IEnumerator AppearAnimation(Action callback = null)
    {
        // 移動タイプがmoveの場合
        if(moveSetting.AttackMoveType == "move")
        {
            // ユニットの移動モーションに変更
            SetMoveMotion();

            // 初期位置移動
            Vector3 pos = TruePosition;
            // Slides from wherever the object currently sits to its resting slot; only x and y are
            // tweened, so z keeps its current value.
            iTween.MoveTo(unitObject.gameObject, iTween.Hash(
                "x", pos.x,
                "y", pos.y,
                "islocal", true,
                "time", 1.2f,
                "easetype", iTween.EaseType.easeOutQuad
            ));

            // Same 1.2 s as the tween, so the wait motion starts on arrival.
            yield return new WaitForSeconds(1.2f);

            // ユニットの待機モーションに変更
            SetWaitMotion();
        }
        else // 上記以外
        {
            // ワープで登場
            unitObject.gameObject.transform.localPosition = TruePosition;

            // Units already marked dead are still placed but not faded in, so they stay at their
            // current alpha.
            if (unitObject.Structure.IsDead == false) {
                TweenAlpha.Begin(unitObject.gameObject,1.2f,1.0f).from = 0f;
            }

            yield return new WaitForSeconds(1.2f);
        }

        if (callback != null) {
            callback();
        }
        yield return null;
    }

    public IEnumerator DeadAnimation(Action callback = null)
    {
        // フェードアウト
        SoundManager.Instance.PlaySE("SE032");
        // The fade-out runs only while Structure.IsDead is still false; the sound and shake always
        // run.
        if (unitObject.Structure.IsDead == false) {
            TweenAlpha.Begin(unitObject.gameObject,0.6f,0.0f);
        }
        iTween.ShakeScale(unitObject.gameObject,iTween.Hash("y",0,"z",0,"islocal",true,"amount",Vector3.one * -0.3f,"time",0.6f));
        // 0.65 s outlasts the 0.6 s fade and shake, so the callback sees the finished state.
        yield return new WaitForSeconds(0.65f);
        if (callback != null)
        {
            callback();
        }
    }

    public IEnumerator RegenerateAnimation(Action callback = null) {
        // フェードイン
        if (unitObject.Structure.IsDead == false) {
            // Fades in from 0 over 1 s; the 1.0 s wait below covers it and the 0.5 s shake.
            TweenAlpha.Begin(unitObject.gameObject,1f,1.0f).from = 0f;
        }
        iTween.ShakeScale(unitObject.gameObject,iTween.Hash("y",0,"z",0,"islocal",true,"amount",Vector3.one * -0.3f,"time",0.5f));
        yield return new WaitForSeconds(1.0f);

        if (callback != null) {
            callback();
        }
    }


    // 攻撃時に攻撃を受けた方のユニットの攻撃アニメーション
    public IEnumerator AttackedAnimation()
    {
        // ぴょこっとする
        iTween.PunchPosition(unitObject.gameObject, iTween.Hash(
            "islocal", true,
            "amount", new Vector3(0, 0.1f, 0),
            "time", 0.2f
        ));

        // Returns after one frame without waiting for the 0.2 s punch, so a caller is not held for
        // the bounce.
        yield return null;
    }


    // 連戦用
    public IEnumerator NextBattleAnimation()
    {
        // 移動タイプがmoveの場合
        if(moveSetting.AttackMoveType == "move")
        {
            // ユニットの移動モーションに変更
            SetMoveMotion();

            // Slides 380 units left of the resting x over 0.5 s; y and z are not tweened.
            Vector3 pos = TruePosition;
            // 右から左へと移動する
            iTween.MoveTo(unitObject.gameObject, iTween.Hash(
                "x", pos.x - 380,
                "islocal", true,
                "time", 0.5f,
                "easetype", iTween.EaseType.linear
            ));

            yield return new WaitForSeconds(0.5f);

            // ユニットの待機モーションに変更
            SetWaitMotion();
        }
        else // 上記以外
        {
            // 元の位置に戻して
            unitObject.gameObject.transform.localPosition = TruePosition;

            // The unit is snapped back to its slot first, faded out over 0.5 s, then moved 380
            // left while invisible.
            if (unitObject.Structure.IsDead == false) {
                TweenAlpha.Begin(unitObject.gameObject,0.5f,0.0f).from = 1f;
            }

            yield return new WaitForSeconds(0.5f);

            // フェードアウトの途中でワープで右から左へ移動する
            unitObject.gameObject.transform.localPosition =
                new Vector3(TruePosition.x - 380, TruePosition.y, TruePosition.z);
        }

        yield return null;
    }

    // 宝箱デッキのユニット用
    public IEnumerator TreasureBoxEnemyAnimation()
    {
        // Starts 30 above the resting y and eases down over 0.8 s; the coroutine ends after one
        // frame, not when the drop ends.
        unitObject.gameObject.transform.localPosition =
            new Vector3(TruePosition.x, TruePosition.y + 30, TruePosition.z);
        // 移動する
        iTween.MoveTo(unitObject.gameObject, iTween.Hash(
            "y", TruePosition.y,
            "islocal", true,
            "time", 0.8f,
            "easetype", iTween.EaseType.easeOutQuad
        ));

        yield return null;
    }

    // 必殺技の演出
    public IEnumerator StartSpecialActionAnimation(GameObject go_unitEffectImage, GameObject go_dotEffect)
    {
        // エフェクトの最初の位置確保
        Vector3 basePosition = go_unitEffectImage.transform.localPosition;
        // Both starting values are read before any tween changes them; the targets are computed as
        // multiples of these.
        Vector3 baseScale = go_dotEffect.transform.localScale;

        // 倍率を指定
        float magni = 2.4f;

        // Position is scaled from the parent's origin: a base of (10, 20) with magni 2.4 targets
        // (24, 63), the +15 lifting it further.
        if (unitObject.Structure.IsDead == false) {
            TweenAlpha.Begin(go_dotEffect,0.6f,0.0f);
        }

        // エフェクトを拡大
        iTween.ScaleTo(go_dotEffect, iTween.Hash(
            "x", baseScale.x * magni,
            "y", baseScale.y * magni,
            "islocal", true,
            "time", 0.4f,
            "easetype", iTween.EaseType.easeOutQuad
        ));

        // エフェクトを移動
        iTween.MoveTo(go_unitEffectImage, iTween.Hash(
            "x", basePosition.x * magni,
            "y", (basePosition.y * magni) + 15,
            "islocal", true,
            "time", 0.4f,
            "easetype", iTween.EaseType.easeOutQuad
        ));

        // Waits 0.5 s, past both 0.4 s tweens, though the 0.6 s fade of go_dotEffect may still be
        // running.
        yield return new WaitForSeconds(0.5f);
    }


    // ユニットの攻撃系メソッド
    //

    // 攻撃アニメーション用
    //
    public IEnumerator AttackAnimation(List<UT.UnitObject> targetUnitObjects, PM.UserCardSkillStructure uskill, PM.LeaderCardSkillStructure leaderSkill)
    {
        // Read once; a type other than "move" or "teleport" skips every approach and return step
        // and only plays the attack timing.
        string moveType = moveSetting.AttackMoveType;

        // 移動タイプがmoveの場合
        if(moveType == "move")
        {
            // ユニットの移動モーションに変更
            SetMoveMotion();

            // 攻撃対象が1体かつリーダースキルじゃない時だけ、攻撃対象の位置へ移動する
            if(targetUnitObjects.Count == 1 && leaderSkill == null) {
                // 攻撃対象の位置へ移動
                moveToTarget(targetUnitObjects[0]);
            }
            else  // それ以外の場合
            {
                // 画面中央へ移動
                moveToMiddlePosition();
            }

            // AttackMoveTime is in milliseconds: 800 gives 0.8 s, the same duration moveToTarget
            // and moveToMiddlePosition give their tweens.
            yield return new WaitForSeconds((float)moveSetting.AttackMoveTime / 1000);
        }
        else if(moveType == "teleport")
        {
            // ユニットの移動モーションに変更
            SetMoveMotion(true);

            // 一旦フェードアウトする
            int frameNum = 7;
            // Fade length is 7 sprite frames at AttackMoveFrame fps: at 14 fps that is 0.5 s.
            // AttackMoveFrame must be nonzero, as a float division by 0 gives an infinite wait.
            float disappearTime = (float)frameNum / (float)moveSetting.AttackMoveFrame;

            if (unitObject.Structure.IsDead == false) {
                TweenAlpha.Begin(unitObject.gameObject,disappearTime,0.0f).from = 1f;
            }

            yield return new WaitForSeconds(disappearTime);


            // 攻撃対象が1体の時だけ、その対象の位置へ直ちに移動する
            if(targetUnitObjects.Count == 1 && leaderSkill == null) {
                // The jump happens while fully faded, so the unit reappears already at its attack
                // spot.
                teleportToTarget(targetUnitObjects[0]);
            }
            else  // それ以外の場合
            {
                // 画面中央へ移動
                teleportToMiddlePosition();
            }
        }

        // The fade-in back to full alpha is kept in its own block; for "teleport" it also restores
        // the wait motion before attacking.
        if (moveType == "teleport")
        {
            // フェードインして登場する
            int frameNum = 7;
            float disappearTime = (float)frameNum / (float)moveSetting.AttackMoveFrame;
            if (unitObject.Structure.IsDead == false) {
                TweenAlpha.Begin(unitObject.gameObject,disappearTime,1.0f).from = 0f;
            }
            yield return new WaitForSeconds(disappearTime);

            // ユニットの待機モーションに変更
            SetWaitMotion();
            
        }
    

        
        // ここでブロックされるか確認
        if (unitObject.IsBlockingBeforeStop)
        {
            // Raises IsBlockingCallback on the first held frame only, then polls until something
            // else clears unitObject.IsBlockingBeforeStop; the following wait is in seconds, not
            // milliseconds.
            bool isCallback = false;

            while (unitObject.IsBlockingBeforeStop)
            {
                if(isCallback == false)
                {
                    isCallback = true;
                    IsBlockingCallback = isCallback;
                }

                yield return null;
            }
        }

        // 攻撃するまでの待機
        yield return new WaitForSeconds((float)moveSetting.AttackingBeforeWait);        




        // Defaults to the card's loop count; the skill branches below replace it and the speed
        // factor.
        int animationLoopCount = moveSetting.AttackAnimationLoopCount;

        int speedupFactor = 1;
        
        // スキル用のアニメーションループ回数と速度調整係数をセット
        if (leaderSkill  != null) {
            animationLoopCount = leaderSkill.AttackCount;
            // speedupFactor is AttackCount / SkillSpeedUpFactor rounded up: 5 hits with a factor
            // of 2 gives 3, tripling the attack frame rate and dividing every wait by 3.
            speedupFactor = Mathf.CeilToInt((float)leaderSkill.AttackCount/(float)moveSetting.SkillSpeedUpFactor);
            SkillAttackMotion = moveSetting.SkillAttackMotion;
        }

        // Runs after the leader-skill branch, so when both are given the user skill's values win.
        if (uskill != null) {
            PM.CardSkillStructure uskillSkill = uskill.Skill;
            animationLoopCount = uskillSkill.AttackCount;
            speedupFactor = Mathf.CeilToInt((float)uskillSkill.AttackCount/(float)moveSetting.SkillSpeedUpFactor);
            SkillAttackMotion = moveSetting.SkillAttackMotion;
        }



        // "single" starts one attack motion for all loops; otherwise the motion restarts at the
        // faster rate on every loop.
        if(SkillAttackMotion == "single")
        {
            SetAttackMotion();
        }



        // アニメーションのループを回す
        for (int i = 0; i < animationLoopCount; i++)
        {
            if(SkillAttackMotion != "single")
            {
                SetAttackMotion(speedupFactor);
            }





            // One pass per hit; only hits 0 to 2 have configured waits, so hits from the fourth on
            // fire one frame apart.
            for(int j = 0; j < moveSetting.AttackCount; j++)
            {
                // 初回の攻撃時だけ、エフェクトが発生するまで攻撃モーションで待機する
                if (i == 0 && j == 0)
                {
                    // エフェクトが発生するまで待機
                    yield return new WaitForSeconds((float)moveSetting.EffectWait/(float)speedupFactor);

                    // 攻撃時の突進処理用のステートを「エフェクト表示開始」に設定
                    unitObject.AttackingState = "start";
                }

                if (j == 0)
                {
                    // On the first loop the EffectWait already spent is subtracted and floored at
                    // 0: AttackingWait0_1 1.0 and EffectWait 0.3 leave 0.7, which at speed 2 waits
                    // 0.35 s.
                    float firstWait = (float)moveSetting.AttackingWait0_1;

                    // 最初の1回目なら、エフェクトが出てくるまでの
                    // 時間を加味して待機することにする
                    if (i == 0)
                    {
                        firstWait -= (float)moveSetting.EffectWait;
                        if (firstWait < 0)
                        {
                            firstWait = 0;
                        }
                    }

                    yield return new WaitForSeconds(firstWait/(float)speedupFactor);
                }
                else if (j == 1)
                {
                    // After each wait AttackingState goes to "attack" for exactly one frame and
                    // then back to empty, so a reader sees one pulse per hit.
                    yield return new WaitForSeconds((float)moveSetting.AttackingWait1_2/(float)speedupFactor);
                }
                else if (j == 2)
                {
                    yield return new WaitForSeconds((float)moveSetting.AttackingWait2_3/(float)speedupFactor);
                }

                // 攻撃ダメージ表示のフラグ用ステートを「攻撃ダメージ表示」に設定
                unitObject.AttackingState = "attack";

                // 攻撃フラグを適切に戻せるようにyield returnすることで１フレーム待機
                yield return null;

                // 攻撃フラグを適切に戻すため空にする。
                unitObject.AttackingState = string.Empty;
            }


            // Between loops the coroutine waits for the restarted sprite motion, so motion length
            // also paces the hits.
            if(SkillAttackMotion != "single") {
                UISpriteAnimation spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();

                // スキルかリーダースキルのどちらかがない場合は一定時間で待機を終了する
                if (uskill == null || leaderSkill == null) {
                    // This capped wait applies unless both a skill and a leader skill are passed;
                    // it lasts at most SkillSpeedUpFactor / loop count seconds, for example 2 / 4
                    // = 0.5 s.
                    float time = (float)moveSetting.SkillSpeedUpFactor / (float)animationLoopCount;
                    float count = 0f;
                    while (spriteAnimation.mActive && time > count) {
                        count += Time.deltaTime;
                        yield return null;
                    }
                }
                else // それ以外は攻撃アニメーションが終わるまで待機する
                {
                    // With both skills present, waits for the motion to end however long it runs.
                    while (spriteAnimation.mActive)
                    {
                        yield return null;
                    }
                }
            }
        }

        // アニメーション再生が終わるまで待機
        if (SkillAttackMotion=="single")
        {
            // Holds until the one attack motion finishes, then restores "normal" so the next call
            // starts from that value.
            UISpriteAnimation spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
            while (spriteAnimation.mActive)
            {
                yield return null;
            }
            SkillAttackMotion="normal";
        }



        // 攻撃を与えた後の待機
        yield return new WaitForSeconds((float)moveSetting.WaitBeforeBack);



        // 移動タイプがmoveの場合
        if(moveType == "move")
        {
            // ユニットの移動モーションに変更
            SetMoveMotion();

            // 元の位置へ移動
            moveBack(targetUnitObjects[0]);

            // AttackBackTime is in seconds here, while moveBack tweens for 0.2 s less, so the unit
            // arrives before this wait ends. moveBack reads targetUnitObjects[0] even after a
            // middle approach, so the list must not be empty.
            yield return new WaitForSeconds((float)moveSetting.AttackBackTime);
        }
        else if(moveType == "teleport")
        {
            // ユニットの移動モーションに変更
            SetMoveMotion();

            // 一旦フェードアウトする
            int frameNum = 7;
            // The return mirrors the approach: fade out over the same 7-frame duration, jump home
            // while invisible, then fade back in.
            float disappearTime = (float)frameNum / (float)moveSetting.AttackMoveFrame;
            if (unitObject.Structure.IsDead == false) {
                TweenAlpha.Begin(unitObject.gameObject,disappearTime,0.0f).from = 1f;
            }

            yield return new WaitForSeconds(disappearTime);

            // ワープで直ちに元の位置に戻る
            teleportBack();
        }

        if(moveType == "teleport")
        {
            // フェードインして登場する
            int frameNum = 7;
            float disappearTime = (float)frameNum / (float)moveSetting.AttackMoveFrame;

            if (unitObject.Structure.IsDead == false) {
                TweenAlpha.Begin(unitObject.gameObject,disappearTime,1.0f).from = 0f;
            }
            yield return new WaitForSeconds(disappearTime);
        }

        // ユニットの待機モーションに変更
        SetWaitMotion();

        // 攻撃の状態を終了に設定
        unitObject.AttackingState = "end";

        // AttackingState "end" is held for at least one more frame before the coroutine finishes.
        yield return null;
    }

    // 攻撃アニメーション用
    //
    public IEnumerator EffectAnimation(List<UT.UnitObject> targetUnitObjects, PM.UserCardSkillStructure uskill, PM.LeaderCardSkillStructure leaderSkill)
    {
        // 移動時間分待機するだけ
        yield return new WaitForSeconds((float)moveSetting.AttackMoveTime / 1000);

        // ユニットの攻撃モーションに変更
        SetAttackMotion();

        // エフェクトが発生するまで待機
        yield return new WaitForSeconds((float)moveSetting.EffectWait);

        // 攻撃の状態を開始に設定
        unitObject.AttackingState = "start";

        // No movement happens; the AttackMoveTime wait keeps this unit in step with moving
        // attackers, and the state goes "start", then "effect", then "end".
        yield return new WaitForSeconds((float)moveSetting.AttackingWait0_1);

        // 攻撃の状態をエフェクトに設定
        unitObject.AttackingState = "effect";

        // 攻撃を与えた後の待機
        yield return new WaitForSeconds((float)moveSetting.WaitBeforeBack);

        // The post-damage wait comes from the skill's effect data, user skill first, leader skill
        // second, 1 s when neither is given.
        QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance();
        PM.BattleEffectStructure battleEffect = null;

        // 対象に与えたダメージ表示後の待機
        if (uskill != null)
        {
            battleEffect = effectManager.GetSkillEffect(uskill);
            yield return new WaitForSeconds((float)battleEffect.AfterWait);
        }
        else if(leaderSkill != null)
        {
            battleEffect = effectManager.GetLeaderCardSkillEffect(leaderSkill);
            yield return new WaitForSeconds((float)battleEffect.AfterWait);
        }
        else// 上記以外はとりあえず1秒待つ
        {
            yield return new WaitForSeconds(1);
        }

        // ユニットの待機モーションに変更
        SetWaitMotion();

        // 攻撃の状態を終了に設定
        unitObject.AttackingState = "end";

        yield return null;
    }


    // 各ユニットに対して移動or消滅、戦闘位置に位置変更する処理を実装
    // 攻撃のタイミング（攻撃位置に移動してきたとき）で攻撃演出
    // そのあと、元の位置に戻る処理を実装
    #region move
    private void moveToTarget(UT.UnitObject targetUnitObject)
    {
        
        // X軸で移動
        iTween.MoveTo(unitObject.gameObject, iTween.Hash(
            "x", getTargetPositionX(targetUnitObject),
            "y", getTargetPositionY(targetUnitObject) - (float)targetUnitObject.MoveSetting.UnitHeight / 2 + (float)moveSetting.UnitHeight / 2,
            "islocal", true,
            "movetopath", false,
            "time", (float)moveSetting.AttackMoveTime / 1000,
            "easetype", iTween.EaseType.linear
        ));


        // X軸で移動したが、Z軸は動かず画像だけのもの
        GameObject go_unitImage = unitObject.transform.FindChild("UnitImage").gameObject;        // 移動専用はカード画像
        // The root moves only in x and y; the child "UnitImage" follows a 5-point local-z path so
        // it can change draw depth against the target while the root's z stays put.
        Vector3 unitImageLocalPosition   = go_unitImage.transform.localPosition;
        Vector3[] unitImageCardPath = new Vector3[5];
        // Example: own z -5, target z -8 gives |-5 + 8 + 1| = 4; the first branch ends the image
        // at local -4, world -9, one past the target. Own -8 and target -5 give 2, ending at -6.
        // Either way it lands at target z - 1 with an unscaled parent, as teleportToTarget does.
        float moveZ = Math.Abs(TruePosition.z - getTargetPositionZ(targetUnitObject) + 1);

        if (TruePosition.z >= getTargetPositionZ(targetUnitObject))
        {
            moveZ = -moveZ;

            unitImageCardPath[0].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 0f);
            unitImageCardPath[1].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, -1);
            unitImageCardPath[2].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, -1);
            unitImageCardPath[3].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, -1);
            unitImageCardPath[4].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, moveZ);
        }
        else
        {
            unitImageCardPath[0].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 0f);
            unitImageCardPath[1].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 2f);     // 2の方が検知が良かった
            unitImageCardPath[2].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 2f);
            unitImageCardPath[3].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 2f);
            unitImageCardPath[4].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, moveZ);
        }

        // Same duration and linear ease as the root tween, so depth and position finish together.
        iTween.MoveTo(go_unitImage, iTween.Hash(
            "path", unitImageCardPath,
            "movetopath", false,
            "islocal", true,
            "time", (float)moveSetting.AttackMoveTime / 1000,
            "easetype", iTween.EaseType.linear
        ));

    }
    
    /// <summary>
    /// Same x and y as moveToTarget, the y aligning bottoms: target y 50, target height 60, own
    /// height 40 gives 50 - 30 + 20 = 40.
    /// </summary>
    private void teleportToTarget(UT.UnitObject targetUnitObject)
    {
        // 攻撃対象のポジションに移動
        unitObject.transform.localPosition = new Vector3(
            getTargetPositionX(targetUnitObject),
            getTargetPositionY(targetUnitObject) - (float)targetUnitObject.MoveSetting.UnitHeight / 2 + (float)moveSetting.UnitHeight / 2,
            // 1だけ前に出しとくと後ろにいるやつと前にいやつの判別が楽
            getTargetPositionZ(targetUnitObject) - 1
        );
    }

    /// <summary>
    /// x is +AttackDistance on the right side and -AttackDistance on the left, y is fixed at 100,
    /// and z is not tweened.
    /// </summary>
    private void moveToMiddlePosition()
    {
        iTween.MoveTo(unitObject.gameObject, iTween.Hash(
            "x", getMiddlePositionX(),
            "y", 100f,
            "islocal", true,
            "movetopath", false,
            "time", (float)moveSetting.AttackMoveTime / 1000,
            "easetype", iTween.EaseType.linear
        ));
    }

    /// <summary>
    /// Unlike moveToMiddlePosition, x here is 0 rather than the side-dependent offset.
    /// </summary>
    private void teleportToMiddlePosition()
    {
        Vector3 pos = unitObject.transform.localPosition;
        // 画面中央に移動
        unitObject.transform.localPosition = new Vector3(
            0f,
            // 画像の見た目的に100にズラす
            100f,
            // 上記ポジション移動よりも後方に描画されるようにする
            // こうすることで、バトル時のみ重なり順を固定することが実装の手間なくできる
            pos.z
        );
    }

    /// <summary>
    /// Stops short of the target on the attacker's own side: right side with target x -100,
    /// AttackDistance 20, target UnitDistance 30 gives -100 + 20 + 30 + 65 = 15; the left side
    /// subtracts the same terms.
    /// </summary>
    private float getTargetPositionX(UT.UnitObject targetUnitObject)
    {
        float targetPositionX = targetUnitObject.transform.localPosition.x;

        float padding = 65;

        // 自分が右側の場合
        if(unitObject.IsRightPosition) {
            return
                // 攻撃対象の位置から
                targetPositionX
                // 攻撃対象の位置から攻撃する位置までの距離と、
                + (float)moveSetting.AttackDistance
                // 攻撃対象のユニットのサイズの半分
                + (float)targetUnitObject.MoveSetting.UnitDistance
                // 攻撃対象との間隔。とりあえず適宜。
                + padding;
        }
        else  // 自分が左側の場合
        {
            return
                // 攻撃対象の位置から
                targetPositionX
                // 攻撃対象の位置から攻撃する位置までの距離と、
                - (float)moveSetting.AttackDistance
                // 攻撃対象のユニットのサイズの半分
                - (float)targetUnitObject.MoveSetting.UnitDistance
                // 攻撃対象との間隔。とりあえず適宜。
                - padding;
        }
    }

    private float getMiddlePositionX()
    {
        // 自分が右側の場合
        if(unitObject.IsRightPosition) {
            return
                // 攻撃対象の位置から攻撃する位置までの距離
                (float)moveSetting.AttackDistance;
        }
        else  // 自分が左側の場合
        {
            return
                // マイナスで。
                - (float)moveSetting.AttackDistance;
        }
    }

    private float getTargetPositionY(UT.UnitObject targetUnitObject)
    {
        return targetUnitObject.transform.localPosition.y;
    }

    private float getTargetPositionZ(UT.UnitObject targetUnitObject)
    {
        return targetUnitObject.transform.localPosition.z;
    }

    private float getTargetCenterPositionX(UT.UnitObject targetUnitObject)
    {
        return (float)moveSetting.CenterPositionX;
    }

    private float getTargetCenterPositionY(UT.UnitObject targetUnitObject)
    {
        return (float)moveSetting.CenterPositionY;
    }

    /// <summary>
    /// Returns to the slot via TruePosition; AttackBackTime should exceed 0.2 or the tween time is
    /// zero or negative. The image path starts from its current local z and ends at 0, passing
    /// through the same side it took on the way out.
    /// </summary>
    private void moveBack(UT.UnitObject targetUnitObject)
    {
        Vector3 pos = TruePosition;
        // 移動
        iTween.MoveTo(unitObject.gameObject, iTween.Hash(
            "x", pos.x,
            "y", pos.y,
            "islocal", true,
            "time", (float)moveSetting.AttackBackTime - 0.2f,
            "easetype", iTween.EaseType.linear
        ));

        // X軸で移動したが、Z軸は動かず画像だけのもの
        GameObject go_unitImage = unitObject.transform.FindChild("UnitImage").gameObject;        // 移動専用はカード画像
        Vector3 unitImageLocalPosition   = go_unitImage.transform.localPosition;
        Vector3[] unitImageCardPath = new Vector3[5];

        if (TruePosition.z >= getTargetPositionZ(targetUnitObject))
        {

            unitImageCardPath[0].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, unitImageLocalPosition.z);
            unitImageCardPath[1].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, -1);
            unitImageCardPath[2].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, -1);
            unitImageCardPath[3].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, -1);
            unitImageCardPath[4].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 0.0f);
        }
        else
        {
            unitImageCardPath[0].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, unitImageLocalPosition.z);
            unitImageCardPath[1].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 2);          // 2の方が検知が良かった
            unitImageCardPath[2].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 2);
            unitImageCardPath[3].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 2);
            unitImageCardPath[4].Set(unitImageLocalPosition.x, unitImageLocalPosition.y, 0.0f);
        }

        iTween.MoveTo(go_unitImage, iTween.Hash(
            "path", unitImageCardPath,
            "movetopath", false,
            "islocal", true,
            "time", (float)moveSetting.AttackBackTime - 0.2f,
            "easetype", iTween.EaseType.linear
        ));


    }

    // テレポートのみで戻る
    private void teleportBack()
    {
        // 元の位置に戻す
        unitObject.transform.localPosition = TruePosition;
    }
    #endregion


    // 画像アニメーション変更等の他所から使われるメソッド


    // 攻撃モーションのスプライトアニメーションセットメソッド
    public void SetAttackMotion ()
    {
        // Plays at the base AttackFrame rate.
        SetAttackMotion (1);
    }
    /// <summary>
    /// Plays once at AttackFrame times the speed factor; AttackAnimation polls the component's
    /// mActive to know when this motion has ended. Reset restarts it from the first frame.
    /// </summary>
    public void SetAttackMotion(int speedupFactor)
    {
        UISpriteAnimation spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();


        // アニメーション待機オンになるので、エフェクト等でイベント実行する側が
        // モーションのフレーム数が足りなかった時用にループされると困るので
        // オフにしておく。
        // モーションが終わり、何らかのメソッド経由で間違ったスプライトが
        // ロードされた時なども一緒。
        spriteAnimation.isAnimationWait = true;

        spriteAnimation.namePrefix = "attack";
        spriteAnimation.framesPerSecond = moveSetting.AttackFrame * speedupFactor;
        spriteAnimation.loopCount = 1;
        spriteAnimation.loop = false;

        spriteAnimation.Reset();
    }

    // 移動用モーションのスプライトアニメーションセットメソッド
    public void SetMoveMotion(bool isTeleport = false)
    {
        // The teleport variant plays once; the normal variant loops but leaves loopCount at
        // whatever it was last set to. AttackMoveFrame also sets the fade length used for
        // teleports.
        UISpriteAnimation spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();

        // アニメーション待機オンになるので、エフェクト等でイベント実行する側が
        // モーションのフレーム数が足りなかった時用にループされると困るので
        // オフにしておく。
        // モーションが終わり、何らかのメソッド経由で間違ったスプライトが
        // ロードされた時なども一緒。
        spriteAnimation.isAnimationWait = false;

        spriteAnimation.namePrefix = "move";
        spriteAnimation.framesPerSecond = moveSetting.AttackMoveFrame;

        if (isTeleport == true)
        {
            spriteAnimation.loopCount = 1;
            spriteAnimation.loop = false;
        }
        else
        {
            spriteAnimation.loop = true;
        }

        spriteAnimation.Reset();
    }

    // 待機モーションのスプライトアニメーションセットメソッド
    public void SetWaitMotion()
    {
        // Loops continuously at AttackWaitFrame fps until another motion is set.
        UISpriteAnimation spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();

        // アニメーション待機オンになるので、エフェクト等でイベント実行する側が
        // モーションのフレーム数が足りなかった時用にループされると困るので
        // オフにしておく。
        // モーションが終わり、何らかのメソッド経由で間違ったスプライトが
        // ロードされた時なども一緒。
        // こっちは間違わず、アニメーションが最後のフレームで停止する必要がある。
        spriteAnimation.isAnimationWait = false;

        spriteAnimation.namePrefix = "wait";
        spriteAnimation.framesPerSecond = moveSetting.AttackWaitFrame;
        spriteAnimation.loop = true;

        spriteAnimation.Reset();
    }













    // 初期ポジション等のセットメソッド
    //

    // デッキ全体
    public int DeckCount
    {
        // Right-side units count the own list and left-side units the enemy list; the value is
        // read fresh on each access.
        get {

            // 自分がどちらのデッキか。
            bool isRightDeck = unitObject.IsRightPosition;

            // 自分のデッキ
            if (isRightDeck)
            {
                return unitObject.battle.OwnUnitStatuses.Count;
            }
            // 相手のデッキ
            else
            {
                return unitObject.battle.EnemyUnitStatuses.Count;
            }
        }
    }

    // Y軸初期ポジション
    public float InitialPositionY
    {
        // 130 only for a left-side deck of exactly two units, otherwise 155.
        get
        {
            if (DeckCount == 2 && !unitObject.IsRightPosition)
            {
                return 130;
            }

            // 適当に定数。実際には、キャラ画像のサイズ分Y軸に移動させると
            // 自分が左デッキだとしたら、右デッキの時のY軸から見て半分画面から
            // はみ出るので、それの調整。
            return 155;
        }
    }

    // 最終的なX軸のセット
    public float PositionX
    {
        // deckPos is 1-based here; right side gives 65 for slots 1 to 3 and 125 for 4 to 6, left
        // side gives -65 and -125. Any other slot keeps 65.
        get
        {
            bool isRightDeck = unitObject.IsRightPosition;  // 自分がどちらのデッキか。
            int deckPos = unitObject.Structure.deckPosition + 1;

            // デフォルト倍率設定
            float returnX = InitialPositionX;

            if (unitObject.Structure.IsTreasureBoxEnemy)
            {
                return treasureBoxEnemyPosition.x;
            }

            // 自分のデッキ
            if (isRightDeck)
            {
                if (deckPos == 1) returnX = returnX;
                if (deckPos == 2) returnX = returnX;
                if (deckPos == 3) returnX = returnX;
                if (deckPos == 4) returnX = returnX + 60;
                if (deckPos == 5) returnX = returnX + 60;
                if (deckPos == 6) returnX = returnX + 60;
            }
            // 相手のデッキ
            else
            {
                if (deckPos == 1) returnX = returnX - 130;
                if (deckPos == 2) returnX = returnX - 130;
                if (deckPos == 3) returnX = returnX - 130;
                if (deckPos == 4) returnX = returnX - 190;
                if (deckPos == 5) returnX = returnX - 190;
                if (deckPos == 6) returnX = returnX - 190;
            }

            return returnX;
        }
    }

    // 最終的なY軸のセット
    public float PositionY
    {
        // deckPos is 0-based here. Slots 0 to 2 give 155, 110, 65; slots 3 to 5 restart 5 lower at
        // 150, 105, 60. A lone left-side unit sits at 110 whatever its slot.
        get
        {
            int deckPos = unitObject.Structure.deckPosition;
            float roughSpaceY = 45;
            float returnY = 0;

            if (unitObject.Structure.IsTreasureBoxEnemy)
            {
                return treasureBoxEnemyPosition.y;
            }

            // 敵が一体しかいない場合。
            if (DeckCount == 1 && !unitObject.IsRightPosition)
            {
                returnY = 110;
            }
            // 初期ポジションを左側にずらす
            else if (deckPos < 3)
            {
                returnY = InitialPositionY - roughSpaceY * (deckPos);
            }
            else
            {
                returnY = InitialPositionY - 5 - roughSpaceY * (deckPos-1-2);
            }

            return returnY;
        }
    }

    // 最終的なZ軸のセット
    public float PositionZ
    {
        // 1-based slots 1 to 3 give -5, -8, -11 and slots 4 to 6 give -6, -9, -12, so the two rows
        // interleave in depth. Left-side decks of one or two units use the fixed values above,
        // except for treasure-box enemies.
        get
        {
            float returnZ;
            // 一番後ろにするやつは0
            // 一番前にするやつは10
            // これはあとで加工して0~-10に変更する
            int deckPos = unitObject.Structure.deckPosition + 1;

            if (!unitObject.Structure.IsTreasureBoxEnemy)
            {
                // 敵が一体しかいない場合。
                if (DeckCount == 1 && !unitObject.IsRightPosition)
                {
                    return -8;
                }
                if (DeckCount == 2 && !unitObject.IsRightPosition)
                {
                    if (deckPos == 1) return -7;
                    if (deckPos == 2) return -9;
                }
            }

            if (deckPos < 4)
            {
                returnZ = -deckPos * 3 - 2;
            }
            else
            {
                returnZ = 6 - deckPos * 3;
            }

            return returnZ;
        }

    }

    // 最終的なポジションのセットメソッド
    public Vector3 TruePosition
    {
        // Rebuilt on every read, so it follows changes to deck slot, side, deck size or
        // treasureBoxEnemyPosition.
        get
        {
            return new Vector3(
                PositionX,
                PositionY,
                PositionZ
            );
        }
    }

    /// <summary>
    /// The resting y and z with an off-screen x, used as a starting point for entry.
    /// </summary>
    public UnityEngine.Vector3 InitialPosition
    {
        get
        {
            bool isRightDeck = unitObject.IsRightPosition;

            Vector3 project = TruePosition;

            // デッキの位置によって出現場所を左or右にずらす
            if (isRightDeck)
            {
                return new Vector3(RightPositionInitX, project.y, project.z);
            }
            else
            {
                return new Vector3(LeftPositionInitX, project.y, project.z);
            }
        }
    }
}

}
