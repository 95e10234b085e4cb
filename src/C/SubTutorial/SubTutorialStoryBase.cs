/*
 * Base component for sub-tutorial stories, which the controller attaches by class name and wires
 * with UI references. A subclass sets its flags in StoryInit and overrides StartAnimation as the
 * main routine. That routine uses MoveSpot and EndSpot to drive the spotlight mask and ShowArrow
 * to place tappable arrows. Finishing goes through endSubTutorial, or through Skip and then
 * ForseEndSubTutorial. Both paths raise a storage flag and queue a reset action on the shared
 * Settings, which runs only after the completion update succeeds. The forced path can also change
 * scene.
 */
using UnityEngine;
using System.Collections;
using System;
using Utility;

namespace C.SubTutorial
{
    public class SubTutorialStoryBase : StoryBase
    {
        public GameObject SpotMask;
        public GameObject MaskedSpot;
        /// <summary>
        /// Set when skipping starts. It makes MoveSpot return at once and is cleared again by the
        /// forced-end action.
        /// </summary>
        private bool isSkip = false;
        /// <summary>
        /// Subclasses can set this to false so that a forced end resets the UI without changing
        /// scene.
        /// </summary>
        protected bool forceEndFlg = true;
        public SubTutorialController storyController;
        /// <summary>
        /// Filled from the controller on first use, so both hold the same Settings object and its
        /// queued actions.
        /// </summary>
        private Settings _SubTutorialSettings;

        #region Constructor
        public SubTutorialStoryBase() { }

        /// <summary>
        /// StoryInit runs before base.Init, so the subclass flags are set before the base setup and
        /// before the controller copies them.
        /// </summary>
        public override void Init()
        {
            StoryInit();
            base.Init();
            // Assigned after base.Init, so any values base.Init leaves in these lists are
            // replaced.
            AvailTypes = new System.Collections.Generic.List<string>() { "Left", "Center", "Right" };
            FrontAvailTypes = new System.Collections.Generic.List<string>() { "Left", "Center", "Right" };
        }

        public virtual void StoryInit() { }
        #endregion


        #region Setting
        public Settings SubTutorialSettings
        {
            get
            {
                if (_SubTutorialSettings == null)
                {
                    _SubTutorialSettings = storyController.SubTutorialSettings;
                }
                return _SubTutorialSettings;
            }
        }

        public Setting CurrentSetting
        {
            get
            {
                return SubTutorialSettings.CurrentSetting;
            }
        }

        /// <summary>
        /// サブチュートリアル終了
        /// </summary>
        public void endSubTutorial()
        {
            // Marks a finish as in progress; Settings clears the flag only when the completion
            // update succeeds.
            G.Instance.Storage.Set("SubTutorialBeginEndProcess", true);
            SubTutorialSettings.FinishSubTutorial(
                () =>
                {
                    NoNoTapShield = false;
                    NoMessageWin = false;
                    NoSkipBtn = false;
                    storyController.ResetLimitedFlags();
                }
            );
        }

        /// <summary>
        /// 強制終了(設定済のサブチュートリアルも行う) 現状はスキップ機能で使用
        /// </summary>
        public void ForseEndSubTutorial()
        {
            // The same steps as endSubTutorial, but the queued action also clears isSkip and, when
            // forceEndFlg is set, loads the scene from GetChangeSceneName.
            G.Instance.Storage.Set("SubTutorialBeginEndProcess", true);
            SubTutorialSettings.FinishSubTutorial(
                () =>
                {
                    NoNoTapShield = false;
                    NoMessageWin = false;
                    NoSkipBtn = false;
                    isSkip = false;
                    storyController.ResetLimitedFlags();
                    if (forceEndFlg)
                    {
                        // For example, the UItemIndex entry loads "Mypage" here, while entries
                        // without a custom scene reload their own scene.
                        StartCoroutine(
                            ChangeScene(
                                CurrentSetting.GetChangeSceneName(),
                                "default"
                            )
                        );
                    }
                }
            );
        }
        #endregion


        #region ActionPrefabs
        /// <summary>
        /// 操作ロック画像 ON/OFF(storyTalkで解除可能)
        /// </summary>
        /// <param name="isOpen">画像の表示・非表示</param>
        public void ToggleNoActionOverray(bool isOpen)
        {
            // Returns early when the shield is already in the requested state, so the storage flag
            // is written only on a real change.
            if (storyController.NoTapShield.activeSelf == isOpen)
            {
                return;
            }
            storyController.NoTapShield.SetActive(isOpen);
            G.Instance.Storage.Set("SubTutorialNoActionOverray", isOpen);
        }

        /// <summary>
        /// 矢印プレハブ表示
        /// </summary>
        /// <param name="lPosition">表示ポジション</param>
        /// <param name="lRotate">回転（クォータニオン）</param>
        /// <param name="size">サイズ(元サイズからの倍率で)</param>
        /// <param name="colliderCenter">当たり判定のセンター</param>
        /// <param name="colliderSize">当たり判定のサイズ</param>
        /// <param name="onClickFuncName">Onclick時に実行するイベント名</param>
        public GameObject ShowArrow(
            Vector3 lPosition,
            Vector3 lRotate,
            float size,
            Vector3 colliderCenter,
            Vector3 colliderSize,
            string onClickFuncName,
            string triggerType = "OnClick"
        )
        {
            // Returns null when no arrow prefab is assigned, so callers must handle a null result.
            if (storyController.Arrow == null)
            {
                Logger.Log("【ERROR】ArrowPrefabがアタッチされていないです！");
                return null;
            }

            var go = GetInstantiate(storyController.Arrow);
            var beforeScale = go.transform.localScale;
            // The arrow is parented under UIParts, so lPosition is relative to it, while lRotate
            // is applied as a world rotation.
            go.transform.parent = storyController.UIParts.transform;
            go.transform.localPosition = lPosition;
            go.transform.rotation = Quaternion.Euler(lRotate.x, lRotate.y, lRotate.z);
            // x and y are multiplied by size and z is forced to 1. For example, a prefab scale of
            // (2,3,1) with size 1.5 gives (3,4.5,1).
            go.transform.localScale = new Vector3(beforeScale.x * size, beforeScale.y * size, 1f);
            BoxCollider collider = go.GetComponent<BoxCollider>();
            collider.center = colliderCenter;
            collider.size = colliderSize;
            // The prefab must carry a BoxCollider and a UIButtonMessage. Taps are routed to this
            // story object, so onClickFuncName must be a method on the story.
            UIButtonMessage message = go.GetComponent<UIButtonMessage>();
            message.target = gameObject;
            message.functionName = onClickFuncName;
            // Any other value, including the default "OnClick", leaves the prefab's own trigger
            // unchanged.
            if (triggerType == "OnRelease")
            {
                message.trigger = UIButtonMessage.Trigger.OnRelease;
            }
            else if (triggerType == "OnMouseOver")
            {
                message.trigger = UIButtonMessage.Trigger.OnMouseOver;
            }
            else if (triggerType == "OnMouseOut")
            {
                message.trigger = UIButtonMessage.Trigger.OnMouseOut;
            }
            else if (triggerType == "OnPress")
            {
                message.trigger = UIButtonMessage.Trigger.OnPress;
            }
            else if (triggerType == "OnDoubleClick")
            {
                message.trigger = UIButtonMessage.Trigger.OnDoubleClick;
            }

            return go;
        }
        #endregion

        #region Overrided
        /// <summary>
        /// メインルーチン
        /// </summary>
        public override IEnumerator StartAnimation()
        {
            Logger.Log("[error] please override");
            // Every concrete story must override this, because the controller starts it as the
            // main routine.
            throw new Exception("[nobjas error] please override");
        }
        #endregion

        #region Spot
        /// <summary>
        /// スポット用マスク開閉
        /// </summary>
        /// <param name="isOpen">表示or非表示</param>
        private IEnumerator _ToggleSpotMask(bool isOpen)
        {
            // Does nothing, not even the wait, when the mask is already in the requested state.
            if (SpotMask.activeSelf == isOpen) yield break;

            // When opening, the mask is activated before the fade starts so that the fade is
            // visible. When closing, it is deactivated right after the fade starts.
            if (isOpen)
            {
                SpotMask.SetActive(isOpen);
            }
            float time = 0.6f;
            float alpha = 1f;
            if (isOpen)
            {
                alpha = 0f;
            }
            iTween.FadeTo(
                SpotMask.transform.FindChild("BlackBg").gameObject,
                iTween.Hash(
                    "alpha", alpha,
                    "time", time
                )
            );
            if (!isOpen)
            {
                SpotMask.SetActive(isOpen);
            }
            // Both directions wait the full 0.6 s, so callers that yield on this resume after the
            // fade time.
            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// スポット用マスクを動かす！
        /// </summary>
        /// <param name="localScale">スケール</param>
        /// <param name="localPosition">表示ポジション</param>
        private IEnumerator _MoveSpot(Vector3 localScale, Vector3 localPosition)
        {
            // After Skip, later spot moves in the still-running main routine return at once.
            if (isSkip)
            {
                yield break;
            }
            // Opens the mask first if it is hidden, so a story can call MoveSpot without a
            // separate open step.
            while (!SpotMask.activeSelf)
            {
                yield return StartCoroutine(_ToggleSpotMask(true));
            }
            const float time = 1.0f;
            // Takes 1.0 s in total: 0.5 s to shrink the spot to zero, an instant jump to the new
            // position, then 0.5 s to grow to the target scale.
            iTween.ScaleTo(
                MaskedSpot,
                new Vector3(0f, 0f, 20f),
                time / 2
            );
            yield return new WaitForSeconds(time / 2);
            MaskedSpot.transform.localPosition = localPosition;
            // z is forced to 20, so the z value passed by callers is ignored.
            localScale = new Vector3(localScale.x, localScale.y, 20f);
            iTween.ScaleTo(
                MaskedSpot,
                localScale,
                time / 2
            );
            yield return new WaitForSeconds(time / 2);
        }

        /// <summary>
        /// スポット用マスクを動かす！(メインルーチンに書く用)
        /// </summary>
        /// <param name="localScale">スケール</param>
        /// <param name="localPosition">表示ポジション</param>
        /// 【例】
        /// yield return MoveSpot(
        ///     new Vector3(10.5f, 9.5f, 20f),
        ///     new Vector3(0f, -1.5f, 0f)
        /// );
        public Coroutine MoveSpot(Vector3 localScale, Vector3 localPosition)
        {
            // Returns the Coroutine so that the main routine can write yield return MoveSpot(...)
            // and wait for the full move.
            return StartCoroutine(_MoveSpot(localScale, localPosition));
        }

        /// <summary>
        /// スポット用マスクを閉じる (メインルーチンに書く用)
        /// </summary>
        public Coroutine EndSpot()
        {
            return StartCoroutine(_ToggleSpotMask(false));
        }
        #endregion

        /// <summary>
        /// スキップする
        /// </summary>
        public void Skip()
        {
            // Hides the skip button before closing, so that it cannot be pressed twice.
            SkipBtnOff();
            StartCoroutine(closeSubtutorial());
        }

        /// <summary>
        /// サブチュートリアルを強制終了する
        /// </summary>
        private IEnumerator closeSubtutorial()
        {
            // Setting isSkip first makes pending MoveSpot calls from the main routine return at
            // once while the close sequence runs.
            isSkip = true;
            yield return MiniRineScript.CloseFukidashi();
            yield return MiniRineScript.MoveOutLeft();
            DestroyMiniRineMessageWindow();
            yield return EndSpot();
            // Runs the forced end, which by default changes scene, then records an end event with
            // the story class name.
            ForseEndSubTutorial();
            FiveRocksUnity.FiveRocks.TrackEvent(
                "サブチュートリアル", "終了", CurrentSetting.StoryClassName
            );
        }
    }
}
