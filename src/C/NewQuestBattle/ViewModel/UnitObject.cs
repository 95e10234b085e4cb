/*
 * Drives the on-screen object for one battle unit and keeps it in step with its UnitStatus model.
 * Init fills the singletons and Structure, then subscribes handlers to the model's events; those
 * handlers play hit, heal, death, jump, transformation and status-effect visuals, mostly as
 * coroutines. Movement and motion clips go through a UnitMoveManager, and MoveSetting, moveManager
 * and UseHierarchyName all switch to a second set while a Metamorphose state is present. Visual
 * changes that arrive while the unit is attacking are stored in fields and applied when
 * AttackingState is set back to "end". OnUpdate cycles the status icon on a timer. Init must run
 * before anything else, because almost every member reads Structure, battle or resourceManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using C.NewQuestBattle.Util;
using Models;
using C.NewQuestBattle.Model;

namespace C.NewQuestBattle.ViewModel
{
    /// <summary>
    /// Members used here without a definition, such as GetInstantiate, SetUISpriteAnimation,
    /// SetUISprite, SetButtonEvent, UpdateText and the overridden OnUpdate, are inherited, because
    /// the class is not partial.
    /// </summary>
    public class UnitObject : drataLorBehaviour
    {
        /// <summary>
        /// Raised by OnClicked with this unit's Structure. Only enemy units get the click wiring,
        /// in Init.
        /// </summary>
        public event ClickUnitHandler clickHandler;

        /// <summary>
        /// Both are fetched from their singletons in Init, so they are null on an object that Init
        /// has not run on.
        /// </summary>
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        /// <summary>
        /// The model this object displays. Its events feed the handlers below, and OnDestroy uses a
        /// null check on it to tell whether Init ever ran.
        /// </summary>
        public UnitStatus Structure;
        public NewQuestBattleMain Quest;

        public GameObject go_UnitImage;
        public GameObject go_TargetIcon;
        public GameObject go_DropsParent;
        public GameObject go_BlockShild;
        public GameObject go_MpMaxEffect;
        public GameObject go_Critical;
        public GameObject go_Confusion;
        public GameObject go_ChangeUnitImage;

        private AssetBundleInfoStructure ChangeCardAbInfo;
        /// <summary>
        /// ChangeDotSprite compares against this value. When it starts with the requested card id,
        /// the already built sprite is only shown again instead of being reloaded.
        /// </summary>
        private string lastChangeCardId = string.Empty;
        /// <summary>
        /// Card id of a pending transformation, written by AddStatusUnitView from the Metamorphose
        /// state. A non-empty value means the change still has to be applied. ChangeMetamorphose
        /// clears it after use.
        /// </summary>
        private string tmpChangeCardId = string.Empty;

        /// <summary>
        /// Set when AutoCounter is added in the middle of an attack. ChangeUnitView only resets it
        /// once the attack ends.
        /// </summary>
        private bool changeCounter = false;
        /// <summary>
        /// The expiredTurn of a CountdownDie state whose display has not been built yet. A value
        /// above zero makes ChangeUnitView start SetCountdownDie. SetCountdownDie zeroes it again
        /// so that the display is built only once.
        /// </summary>
        private int StigmaOfDeath = 0;

        /// <summary>
        /// When false, the unit sits on the left. The sprite is mirrored and its X offset negated,
        /// the damage-text arc runs leftward, and the status icon moves to x = -18.
        /// </summary>
        public bool IsRightPosition = true;
        /// <summary>
        /// IsActive becomes true only when an appear or regenerate animation finishes. IsMoving
        /// covers that animation and is polled by IsAnyOwnUnitMoving.
        /// </summary>
        public bool IsActive = false;
        public bool IsMoving = false;
        /// <summary>
        /// Makes StartDead start only once per death. EndDead clears it, so a regenerated unit can
        /// die again.
        /// </summary>
        public bool IsDeading = false;

        /// <summary>
        /// When true, playAttackSE skips the type-specific sound but still plays SE018.
        /// </summary>
        public bool IsDammyAction = false;

        public GameObject go_TotalDamage;
        /// <summary>
        /// Created lazily by showUpdateTotalToughnessText and then reused for later totals.
        /// </summary>
        public TotalDamageText TotalDamageText;

        protected UserCardSkillStructure ExecUSkill;

        public UserCardSkillStructure uskill1;
        public UserCardSkillStructure uskill2;

        public bool IsPromisedSpark = false;
        public bool IsBlockingBeforeStop = false;

        /// <summary>
        /// A string-coded state. Any assignment of "end", including a repeated one, runs
        /// ChangeUnitView to apply the transformation and death-countdown visuals deferred during
        /// the attack.
        /// </summary>
        private string _AttackingState = "end";
        public string AttackingState
        {
            get { return _AttackingState; }
            set
            {
                _AttackingState = value;
                if (_AttackingState == "end")
                {
                    ChangeUnitView();
                }
            }
        }

        /// <summary>
        /// Order matters here. Structure must be set before InitPosition, because InitPosition
        /// reads moveManager and MoveSetting, which both depend on Structure.
        /// </summary>
        public void Init(UnitStatus unitStatus, Transform parent)
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();

            Structure = unitStatus;
            this.Quest = NewQuestBattleMain.Instance;

            InitPosition(parent);

            UpdateView();

            //Structureのイベントハンドラ
            Structure.addBattleStateHandler += OnAddBattleState;
            Structure.delBattleStateHandler += OnDelBattleState;
            Structure.updateToughnessHandler += OnUpdateToughness;
            Structure.updateMpHandler += OnUpdateMp;
            Structure.regenerateHandler += Regeneration;
            Structure.missAttackHandler += MissAttack;
            Structure.counterAttackHandler += CounterAttackAnimation;
            Structure.dieCountdownHandler += PlayDieCountdown;
            Structure.debilityContinueHandler += PlayDebilityContinue;

            // Only the first two user skills are kept. With fewer skills the matching field is
            // left unset, and that value is what OnUpdateMp passes to CanUseSkill.
            if (Structure.USkills.Count >= 1)
            {
                uskill1 = Structure.USkills[0];
            }

            if (Structure.USkills.Count >= 2)
            {
                uskill2 = Structure.USkills[1];
            }

            // Only enemy units become clickable. The collider is enabled, the collider centre and
            // the target icon move to z = -1, and the object's OnClick is routed to OnClicked.
            if (!unitStatus.IsPlayerUnit)
            {
                var collider = GetComponent<BoxCollider>();
                var icon = transform.FindChild("TargetIcon");
                collider.enabled = true;

                collider.center = new Vector3(0, 0, -1);
                icon.localPosition = new Vector3(0, 0, -1);

                SetButtonEvent(gameObject, "OnClick", gameObject, "OnClicked", false);
            }
        }

        /// <summary>
        /// Two lazily built managers, one for normal form and one for transformed form. The getter
        /// picks one each time it is read, based on whether a Metamorphose state is present at that
        /// moment.
        /// </summary>
        UnitMoveManager _moveManager;
        UnitMoveManager _moveManagerChangeMode;

        public UnitMoveManager moveManager
        {
            get
            {
                if (Structure != null && Structure.GetState(typeof(Model.Metamorphose), false) != null)
                {
                    if (_moveManagerChangeMode == null)
                    {
                        _moveManagerChangeMode = new UnitMoveManager(this, MoveSetting);
                    }
                    return _moveManagerChangeMode;
                }
                else
                {
                    if (_moveManager == null)
                    {
                        _moveManager = new UnitMoveManager(this, MoveSetting);
                    }
                    return _moveManager;
                }
            }
            // The setter replaces only the normal-form manager. The transformed-form manager is
            // set only through initChangeUnitMoveManager or lazy creation.
            set
            {
                _moveManager = value;
            }
        }

        /// <summary>
        /// 待機モーションの再設定
        /// </summary>
        void RestMotion()
        {
            // Reads the _moveManager field directly instead of the property, so it resets the
            // normal-form manager even while a Metamorphose state is still present.
            _moveManager.SetWaitMotion(false);
        }

        /// <summary>
        /// 変身用のUnitMoveManagerを初期化する
        /// </summary>
        void initChangeUnitMoveManager(CardMoveSettingStructure cardMve)
        {
            // Presets the transformed-form setting and manager, and marks the manager with
            // changeMode. The moveManager and MoveSetting getters then return these instead of
            // building their own.
            _changeMoveSetting = cardMve;
            _moveManagerChangeMode = new UnitMoveManager(this, _changeMoveSetting);
            _moveManagerChangeMode.changeMode = true;
        }

        /// <summary>
        /// The local scale is saved and restored because assigning transform.parent keeps the world
        /// scale, which would otherwise change the local scale under the new parent.
        /// </summary>
        public void InitPosition(Transform parent)
        {
            //scaleを保存
            Vector3 scale = this.transform.localScale;

            //親を下属する
            transform.parent = parent;
            //scaleを再設定
            transform.localScale = scale;

            //最初の表示位置に移動
            transform.localPosition = moveManager.InitialPosition;

            // Resolves to "UnitImage", or to "ChangeUnitImage" when the unit is transformed and
            // that child already exists.
            var unitImageTransform = transform.FindChild(UseHierarchyName(""));

            //Scaleの調整
            unitImageTransform.localScale = new Vector3((float)MoveSetting.UnitMagnification, (float)MoveSetting.UnitMagnification, 1.0f);

            // A left-side unit gets a 180 degree rotation about Y to mirror the sprite, with the X
            // offset negated to match. Both sides drop 10 on Y. Example: with CenterPositionX 12
            // and CenterPositionY 40, the image sits at (-12, 30, 0) on the left and at (12, 30,
            // 0) on the right.
            if (!IsRightPosition)
            {
                unitImageTransform.localRotation = new Quaternion(0, 180, 0, 0);
                unitImageTransform.localPosition = new Vector3(-(float)MoveSetting.CenterPositionX,
                                                               (float)MoveSetting.CenterPositionY - 10, 0);
            }
            else
            {
                unitImageTransform.localPosition = new Vector3((float)MoveSetting.CenterPositionX,
                                                               (float)MoveSetting.CenterPositionY - 10, 0);
            }

            if (!Structure.IsPlayerUnit)
            {
                InitMiniHpGauge();
            }
        }

        public void UpdateView()
        {
            ShowDotAnimation();
        }

        /// <summary>
        /// Does nothing when the card has no dot asset bundle. Otherwise it binds the material to
        /// the "dot" child with the "wait" prefix and AttackWaitFrame, then puts the manager into
        /// its wait motion.
        /// </summary>
        public virtual void ShowDotAnimation()
        {
            var dotAbInfo = Structure.ucard.Card.DotImagesAssetBundleInfo;

            if (dotAbInfo != null)
            {
                go_UnitImage = transform.FindChild(UseHierarchyName("/dot")).gameObject;
                SetUISpriteAnimation(go_UnitImage, resourceManager.GetMaterial(dotAbInfo.Id), dotAbInfo, MoveSetting.AttackWaitFrame, "wait");
                moveManager.SetWaitMotion(false);
            }
        }

        CardMoveSettingStructure _MoveSetting;
        CardMoveSettingStructure _changeMoveSetting;

        /// <summary>
        /// Follows the same form switch as moveManager. Each cache is filled from
        /// Structure.ucard.Card.MoveSetting on its first read, as that value stands then, unless
        /// initChangeUnitMoveManager already set the transformed one. The setter changes only the
        /// normal-form value.
        /// </summary>
        public CardMoveSettingStructure MoveSetting
        {
            get
            {
                if (Structure != null && Structure.GetState(typeof(Model.Metamorphose), false) != null)
                {
                    if (_changeMoveSetting == null)
                    {
                        _changeMoveSetting = Structure.ucard.Card.MoveSetting;
                    }
                    return _changeMoveSetting;
                }
                else
                {
                    if (_MoveSetting == null)
                    {
                        _MoveSetting = Structure.ucard.Card.MoveSetting;
                    }
                    return _MoveSetting;
                }
            }
            set
            {
                _MoveSetting = value;
            }
        }

        public void OnClicked()
        {
            if (clickHandler != null)
            {
                clickHandler(Structure);
            }
        }

        /// <summary>
        /// IsMoving stays true until the manager's appear animation calls back, and then the unit
        /// becomes active.
        /// </summary>
        public void Appear()
        {
            IsMoving = true;
            StartCoroutine(moveManager.AppearAnimation(() =>
                {
                    IsActive = true;
                    IsMoving = false;
                }));
        }

        /// <summary>
        /// Refreshes the MP-ready effect first, so it matches the unit's skill state when it comes
        /// back.
        /// </summary>
        public void Regenerate()
        {
            IsMoving = true;
            UpdateBackEffectActive();
            StartCoroutine(moveManager.RegenerateAnimation(() =>
                {
                    IsActive = true;
                    IsMoving = false;
                }));
        }

        public void NextBattle()
        {
            StartCoroutine(moveManager.NextBattleAnimation());
        }

        public void AppearTreasureBoxEnemy()
        {
            StartCoroutine(moveManager.TreasureBoxEnemyAnimation());
        }

        /// <summary>
        /// Builds a copy of the current dot sprite on "UnitEffectImage" for the special-action
        /// animation. The copy uses the transformed card's sprite during Metamorphose, takes the
        /// container's rotation and the dot's scale, and sits at z = -20 with a tint. The main dot
        /// animation is set not to loop.
        /// </summary>
        public void StartSpecialAction()
        {
            var go = transform.FindChild(UseHierarchyName("")).gameObject;                      //Container
            var go_dot = go.transform.FindChild("dot").gameObject;                              //Sprite

            var dotAnimation = go_dot.GetComponent<UISpriteAnimation>();
            dotAnimation.loop = false;

            //画像の場所を保存
            Vector3 pos = go.transform.localPosition;
            Vector3 soptScale = go_dot.transform.localScale;
            Quaternion rot = go.transform.localRotation;

            var ef = transform.FindChild("UnitEffectImage").gameObject;
            var ef_dot = ef.transform.FindChild("dotEffect").gameObject;

            AssetBundleInfoStructure dotAbInfo;
            if (Structure.GetState(typeof(Metamorphose), false) != null)
            {
                var ms = (Metamorphose)Structure.GetState(typeof(Metamorphose), false);
                dotAbInfo = ms.GetChangeCard().DotImagesAssetBundleInfo;
            }
            else
            {
                dotAbInfo = Structure.ucard.Card.DotImagesAssetBundleInfo;
            }
            // Shows the single frame "wait00" instead of an animation.
            SetUISprite(ef_dot, resourceManager.GetMaterial(dotAbInfo.Id), dotAbInfo, "wait00");

            //Scaleの調整
            ef.transform.localScale = new Vector3((float)MoveSetting.UnitMagnification, (float)MoveSetting.UnitMagnification, 1.0f);
            ef.transform.localRotation = rot;

            //位置調整
            ef.transform.localPosition = new Vector3(pos.x, pos.y, -20f);

            //効果調整
            ef_dot.transform.localScale = soptScale;
            ef_dot.GetComponent<UISprite>().color = new Color(0.79f, 0.98f, 1f, 1f);

            //アニメーションを処理
            StartCoroutine(moveManager.StartSpecialActionAnimation(ef, ef_dot));
        }

        public void EffectAnimation(List<UnitObject> targets, UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill)
        {
            StartCoroutine(moveManager.EffectAnimation(targets, uskill, leaderSkill));
        }

        /// <summary>
        /// A unit that has finished its jump uses the jumping super attack. In that case the skill
        /// and leader-skill arguments are not passed on.
        /// </summary>
        public void AttackAnimation(List<UnitObject> enemies, UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill, int animationLoopCount)
        {
            if (Structure.IsJumpEnd())
            {
                StartCoroutine(moveManager.JumpingSuperAttack(enemies, animationLoopCount));
            }
            else
            {
                StartCoroutine(moveManager.AttackAnimation(enemies, uskill, leaderSkill, animationLoopCount));
            }
        }

        /// <summary>
        /// Only card type keys "1" to "6" select a type sound. SE018 plays on every call, whether
        /// the action is a dummy or not.
        /// </summary>
        public void playAttackSE()
        {
            if (!IsDammyAction)
            {
                string typeKey = Structure.ucard.Card.TypeKey;
                string seKey = string.Empty;

                if (typeKey == "1")
                {
                    seKey = "SE019";
                }
                if (typeKey == "2")
                {
                    seKey = "SE020";
                }
                if (typeKey == "3")
                {
                    seKey = "SE021";
                }
                if (typeKey == "4")
                {
                    seKey = "SE022";
                }
                if (typeKey == "5")
                {
                    seKey = "SE023";
                }
                if (typeKey == "6")
                {
                    seKey = "SE024";
                }

                SoundManager.Instance.PlaySE(seKey);
            }

            SoundManager.Instance.PlaySE("SE018");
        }

        /// <summary>
        /// Returns without sound when the card has no Voice4 bundle. Otherwise it loads the clip
        /// through the resource manager and plays it as a voice.
        /// </summary>
        public void playAttackVoice()
        {
            if (Structure.ucard.Card.Voice4AbInfo == null)
            {
                return;
            }
            var auidoClip = resourceManager.GetAudio(Structure.ucard.Card.Voice4AbInfo.Id);
            SoundManager.Instance.PlayVoice(auidoClip);
        }

        /// <summary>
        /// showSparkText picks one of these at random. Random.Range with int arguments excludes the
        /// upper bound, so the index runs from 0 to Count - 1.
        /// </summary>
        List<string> sparkPrefabNames = new List<string>
            {
                "QuestTxtEffect/TextF03_doka",
                "QuestTxtEffect/TextF04_baki",
                "QuestTxtEffect/TextF17_bishi",
            };

        /// <summary>
        /// The three SE018 calls happen in the same frame, and they play even when battle effects
        /// are off. The text lands at a random offset above the unit's middle. Example: with
        /// UnitHeight 100, y falls between 20 and 70 and x between -70 and 70. The text is
        /// destroyed after 1.5 s.
        /// </summary>
        public IEnumerator showSparkText()
        {
            for (int i = 0; i < 3; i++)
            {
                SoundManager.Instance.PlaySE("SE018");
            }

            if (!EnviromentOption.GetInstance().BattleEffectActive)
            {
                yield break;
            }

			int rnd = UnityEngine.Random.Range(0, sparkPrefabNames.Count);
			GameObject spark = GetInstantiate(resourceManager.GetPrefab(sparkPrefabNames[rnd]));
            spark.name = "SparkText";
            float height = (float)MoveSetting.UnitHeight;
            float x = UnityEngine.Random.Range(-70f, 70f);
            float y = UnityEngine.Random.Range(-30f, 20f);
            spark.transform.parent = transform;
            spark.transform.localScale = new Vector3(2f, 2f, 1f);
            spark.transform.localPosition = new Vector3(x, height / 2 + y, -100f);
            yield return new WaitForSeconds(1.5f);
            Destroy(spark);
            yield return null;
        }

        public IEnumerator showCriticalText()
        {
            for (int i = 0; i < 3; i++)
            {
                SoundManager.Instance.PlaySE("SE018");
            }

            if (!EnviromentOption.GetInstance().BattleEffectActive)
            {
                yield break;
            }

            // go_Critical also serves as a busy flag. While one critical text exists, new requests
            // leave. After Destroy, Unity's null comparison reports the field as null, so the next
            // call creates a fresh one.
            if (go_Critical != null)
            {
                yield break;
            }

            go_Critical = GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/Critical"));
            float height = (float)MoveSetting.UnitHeight;
            go_Critical.transform.parent = transform;
            go_Critical.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            go_Critical.transform.localPosition = new Vector3(0f, height / 2 + 20f, -460f);
            yield return new WaitForSeconds(1.5f);
            Destroy(go_Critical);
            yield return null;
        }

        /// <summary>
        /// Here update is the toughness change, negative for damage. An InstantDeath special attack
        /// suppresses the damage numbers. An inactive object skips all visuals, including the start
        /// of death. Example: an attack log with update -120 plays AttackedAnimation and shows
        /// "-120", plus the total text when the hit is a skill.
        /// </summary>
        public void OnUpdateToughness(UnitStatus unitStatus, int update, int realUpdate, ActionLog actionLog)
        {
            bool beSplitDamage = false;
            if (actionLog != null && actionLog.SpecialAttack == "InstantDeath")
            {
                beSplitDamage = true;
            }

            if (gameObject.activeSelf)
            {
                if (!Structure.IsPlayerUnit)
                {
                    //小さいゲージの変動.
                    UpdateMiniHpGauge();
                }

                // A non-positive change with no log matches neither branch, so it shows nothing.
                // An attack with update 0 still shows "0" but skips the hit animation.
                if (update <= 0 && actionLog != null)
                {
                    //mqsr系
                    if (actionLog.LogType == "attack")
                    {

                        if (update < 0)
                        {
                            StartCoroutine(moveManager.AttackedAnimation());
                        }

                        if (!beSplitDamage)
                        {
                            StartCoroutine(showUpdateToughnessText(update, actionLog));
                        }

                        if (actionLog.IsSkill || actionLog.IsLeaderSkill)
                        {
                            if (!beSplitDamage)
                            {
                                StartCoroutine(showUpdateTotalToughnessText(update, actionLog));
                            }
                        }
                    }
                    else if (actionLog.LogType == "poison")
                    {
                        SoundManager.Instance.PlaySE("SE018");

                        if (update < 0)
                        {
                            StartCoroutine(moveManager.AttackedAnimation());
                        }

                        StartCoroutine(showUpdateToughnessText(update, actionLog));
                    }
                    else if (actionLog.LogType == "CountdownDie")
                    {
                        SoundManager.Instance.PlaySE("SE018");
                        StartCoroutine(showUpdateToughnessText(update, actionLog));
                    }
                    else
                    {
                        //burn系
                        StartCoroutine(createHealText(update, null));
                    }
                }
                else if (update > 0 || actionLog != null)
                {
                    // A Drain adds the running total before the green number.
                    if (actionLog != null && actionLog.SpecialAttack == "Drain")
                    {
                        StartCoroutine(showUpdateTotalToughnessText(update, actionLog));
                    }
                    StartCoroutine(createHealText(update, null));
                }

                // Death is triggered from here once the model reports IsWillDead. IsDeading stops
                // repeated damage events from starting StartDead again.
                if (Structure.IsWillDead && !IsDeading)
                {
                    IsDeading = true;
                    StartCoroutine(StartDead());
                }
            }
        }

        /// <summary>
        /// Instantiates the total-damage text only once and initialises it with this unit's
        /// transform. Every call passes the new update to Appear.
        /// </summary>
        IEnumerator showUpdateTotalToughnessText(int update, ActionLog actionLog)
        {
            if (go_TotalDamage == null)
            {
                go_TotalDamage = GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/TotalDamageText"));
                go_TotalDamage.SetActive(true);

                TotalDamageText = go_TotalDamage.GetComponent<TotalDamageText>();
                TotalDamageText.Init(this.transform);
            }

            if (TotalDamageText != null)
            {
                TotalDamageText.Appear(update, 0f);
            }

            yield return null;
        }

        /// <summary>
        /// A missed attack shows nothing here, because createMissText covers misses through
        /// MissAttack. A critical or sparked hit takes the critical text, and the coroutine ends
        /// there.
        /// </summary>
        IEnumerator showUpdateToughnessText(int update, ActionLog actionLog)
        {
            if (!actionLog.IsMissAttack)
            {
                if (actionLog.IsCritical || actionLog.IsSparked)
                {
                    StartCoroutine(createCriticalDamageText(update, actionLog));
                    yield break;
                }

                StartCoroutine(createNormalDamageText(update, actionLog));
            }
        }

        /// <summary>
        /// Calls CreatePool on the prefab component before each Spawn. The spawned text is parented
        /// to this unit's parent, so it does not follow the unit's motion or scale. It is placed at
        /// the unit's local x and y, at z = -500, with its number in the child "Label".
        /// </summary>
        public IEnumerator createCriticalDamageText(int update, ActionLog actionLog)
        {
            if (!actionLog.IsMissAttack)
            {
                var prefab = resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/CriticalDamageText");

                //damageTextクラスのプールを作成する
                prefab.GetComponent<CriticalDamageText>().CreatePool();

                //初期プールからdamageTextクラスのオブジェクトを1個作る
                CriticalDamageText damageText = prefab.GetComponent<CriticalDamageText>().Spawn();

                GameObject damageTextGo = damageText.gameObject;
                damageTextGo.transform.parent = this.transform.parent;
                damageTextGo.transform.FindChild("Label").GetComponent<UILabel>().text = update.ToString();
                damageTextGo.transform.localScale = new Vector3(20f, 20f, 1f);
                damageTextGo.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -500f);
                damageTextGo.SetActive(true);

                StartCoroutine(DamageTextAnimation(damageTextGo, true));
            }

            yield return null;
        }
        /// <summary>
        /// Same placement as the critical text, but larger and with the number on the root label.
        /// </summary>
        public IEnumerator createNormalDamageText(int update, ActionLog actionLog)
        {
            if (!actionLog.IsMissAttack)
            {
                var prefab = resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/DamageText");

                //damageTextクラスのプールを作成する
                prefab.GetComponent<DamageText>().CreatePool();

                //初期プールからdamageTextクラスのオブジェクトを1個作る
                DamageText damageText = prefab.GetComponent<DamageText>().Spawn();

                GameObject damageTextGo = damageText.gameObject;
                damageTextGo.GetComponent<UILabel>().text = update.ToString();
                damageTextGo.transform.parent = this.transform.parent;
                damageTextGo.transform.localScale = new Vector3(26f, 26f, 1f);
                damageTextGo.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -500f);
                damageTextGo.SetActive(true);

                //属性有利不利時のテキストカラー変更
                if (actionLog.IsWeakType)
                {
                    damageTextGo.GetComponent<UILabel>().color = new Color(1f, 0.89f, 0f, 1f);
                }

                if (actionLog.IsStrongType)
                {
                    damageTextGo.GetComponent<UILabel>().color = new Color(0.17f, 0.32f, 0.53f, 1f);
                }

                // This colour is set last, so a right-side unit's numbers are always red. Example:
                // a weak-type hit on a right-side unit turns yellow first and then red.
                if (IsRightPosition)
                {
                    damageTextGo.GetComponent<UILabel>().color = new Color(1f, 0f, 0f, 1f);
                }

                StartCoroutine(DamageTextAnimation(damageTextGo, false));
            }

            yield return null;
        }

        /// <summary>
        /// The actionLog argument is not read. The text starts at scale 40 with a random jitter of
        /// up to ±10 in x and 0 to 10 in y, turns green, enables the second TweenAlpha on the
        /// prefab, and shrinks to scale 1 over 1 s.
        /// </summary>
        public IEnumerator createHealText(int update, ActionLog actionLog)
        {
            var prefab = resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/DamageText");

            //damageTextクラスのプールを作成する
            prefab.GetComponent<DamageText>().CreatePool();

            //初期プールからdamageTextクラスのオブジェクトを1個作る
            DamageText damageText = prefab.GetComponent<DamageText>().Spawn();

            GameObject damageTextGo = damageText.gameObject;
            damageTextGo.transform.parent = this.transform.parent;
            damageTextGo.GetComponent<UILabel>().text = update.ToString();
            damageTextGo.transform.localScale = new Vector3(40f, 40f, 1f);

            float x = UnityEngine.Random.Range(-10f, 10f);
            float y = UnityEngine.Random.Range(0f, 10f);

            damageTextGo.transform.localPosition = new Vector3(this.transform.localPosition.x + x, this.transform.localPosition.y + y, -500f);
            var tweens = damageTextGo.GetComponents<TweenAlpha>();
            damageTextGo.SetActive(true);

            SoundManager.Instance.PlaySE("SE026");
            damageTextGo.GetComponent<UILabel>().color = new Color(0f, 0.8f, 0f, 1f);

            tweens[1].enabled = true;
            iTween.ScaleTo(damageTextGo, iTween.Hash(
                "x", 1, "y", 1, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeOutQuad));

            yield return null;
        }

        /// <summary>
        /// Builds a 10-point arc starting from the text's position. On the right side, x offsets
        /// are 0, 3, ..., 27 and y offsets are 0, 15, 30, 45, 60, 75, 60, 45, 30, 15, with the peak
        /// at index 5. The left side mirrors the x offsets.
        /// </summary>
        public IEnumerator DamageTextAnimation(GameObject damageText, bool isCritical)
        {
            var basePosition = damageText.transform.localPosition;
            var movepath = new Vector3[10];

            float x = 0;
            float y = 0;

            if (IsRightPosition)
            {
                for (int i = 0; i < 10; i++)
                {
                    movepath[i].Set(basePosition.x + x, basePosition.y + y, basePosition.z);

                    x += 3;
                    if (i < 5)
                    {
                        y += 15;
                    }
                    else
                    {
                        y -= 15;
                    }
                }
            }
            else
            {
                for (int i = 0; i < 10; i++)
                {
                    movepath[i].Set(basePosition.x + x, basePosition.y + y, basePosition.z);

                    x -= 3;
                    if (i < 5)
                    {
                        y += 15;
                    }
                    else
                    {
                        y -= 15;
                    }
                }
            }
            // Only normal text starts its first TweenAlpha fade. Critical text keeps full opacity
            // while it moves. Both then shrink toward scale 10 over 1 s.
            if (!isCritical)
            {
                var tweens = damageText.GetComponents<TweenAlpha>();
                tweens[0].enabled = true;  //set alpha 0
            }
            iTween.MoveTo(damageText, iTween.Hash(
                "path", movepath, "movetopath", false, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeOutExpo));
            iTween.ScaleTo(damageText, iTween.Hash(
                "x", 10, "y", 10, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeOutExpo));

            yield return null;
        }

        /// <summary>
        /// The text is created inactive and appears only after 1 s, then rises 30 units over 2.6 s
        /// while its TweenAlpha runs.
        /// </summary>
        public IEnumerator createMissText()
        {
            GameObject missText = GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/MissText"));
            missText.SetActive(false);
            missText.transform.parent = this.transform.parent;
            missText.transform.localScale = new Vector3(20f, 20f, 1f);
            missText.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, -500f);
            TweenAlpha tween = missText.GetComponent<TweenAlpha>();

            yield return new WaitForSeconds(1f);

            missText.SetActive(true);
            tween.enabled = true;

            iTween.MoveTo(missText, iTween.Hash(
                "y", this.transform.localPosition.y + 30f, "islocal", true, "time", 2.6f, "easetype", iTween.EaseType.linear));

            yield return null;
        }

        /// <summary>
        /// Reuses OnUpdateMp with dummy arguments, because that method reads only Structure. A
        /// TweenAlpha also calls this method by name once the Evocation fade-in ends.
        /// </summary>
        public void UpdateBackEffectActive()
        {
            OnUpdateMp(null, 0, 0);
        }

        /// <summary>
        /// While the unit has an Evocation or Evoked state, the MP effect is left as it is. In PvP
        /// quests, enemy units never show it. Otherwise the effect is shown when either stored
        /// skill is usable and hidden when neither is.
        /// </summary>
        public void OnUpdateMp(UnitStatus unitStatus, int updated, int realUpdate)
        {
            if (Structure.HaveState<Evocation>() || Structure.HaveState<Evoked>())
            {
            }
            else
            {
                if (battle.quest.QuestType == "pvp" && !Structure.IsPlayerUnit)
                {
                    return;
                }

                if (Structure.CanUseSkill(uskill1) || Structure.CanUseSkill(uskill2))
                {
                    StartCoroutine(showMpChargeEffect());
                }
                else
                {
                    if (go_MpMaxEffect != null && go_MpMaxEffect.activeSelf)
                    {
                        go_MpMaxEffect.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// The jump check runs before the view change for the new state. The icon refresh runs even
        /// when battleState is null.
        /// </summary>
        public void OnAddBattleState(UnitStatus unitStatus, BattleStateBase battleState)
        {
            if (battleState != null)
            {
                JumpStartAction(battleState);
                AddStatusUnitView(battleState);
            }

            //状態異常アイコン再設定用
            UpdateStatusIconView();
        }

        /// <summary>
        /// The icon refresh comes first here. When an Evoked state is removed, the evocation is
        /// cleared from every player, and the unit passed in, which may differ from Structure, is
        /// reserved for removal.
        /// </summary>
        public void OnDelBattleState(UnitStatus unitStatus, BattleStateBase battleState)
        {
            //状態異常アイコン再設定用
            UpdateStatusIconView();

            if (battleState != null)
            {
                JumpEndAction(battleState);
                ClearStatusUnitView(battleState);

                var debugS = battleState.GetType();

                if (typeof(Evoked) == battleState.GetType()) //被召還効果を持っていた場合
                {
                    //召還した味方の被召還エフェクトを消す
                    this.Quest.battle.RemoveEvocationFromAllPlayer();
                    DisappearEvokedObject(unitStatus);
                }
            }
        }

        private void DisappearEvokedObject(UnitStatus unitStatus)
        {
            unitStatus.ReserveToRemove();
        }

        #region target enemy icon
        /// <summary>
        /// The icon shows only on the unit whose deckPosition matches the selected unit. Every
        /// other unit, and every unit when the selection is null, hides it.
        /// </summary>
        public void OnChangeTargetEnemy(UnitStatus unitStatus, bool showTargetSelect)
        {
            if (unitStatus != null && unitStatus.deckPosition == Structure.deckPosition)
            {
                showTargetEnemyIcon(showTargetSelect);
            }
            else
            {
                showTargetEnemyIcon(false);
            }
        }

        public void showTargetEnemyIcon(bool flg)
        {
            if (go_TargetIcon == null)
            {
                go_TargetIcon = transform.FindChild("TargetIcon").gameObject;
            }

            go_TargetIcon.SetActive(flg);
        }
        #endregion

        #region block
        /// <summary>
        /// SE029 plays even with battle effects off. The shield sits 32 units plus UnitDistance to
        /// the left. Example: with UnitDistance 40, it sits at x = -72. It is destroyed after 1.5
        /// s, so the next call creates a new one.
        /// </summary>
        public IEnumerator showBlockShild()
        {
            SoundManager.Instance.PlaySE("SE029");

            if (!EnviromentOption.GetInstance().BattleEffectActive)
            {
                yield break;
            }

            if (go_BlockShild == null)
            {
                go_BlockShild = GetInstantiate(resourceManager.GetPrefab("QuestAttackEffect/AttackEffect_Blocking"));
            }

            go_BlockShild.transform.parent = transform;
            go_BlockShild.transform.localPosition = new Vector3(-32f - (float)MoveSetting.UnitDistance, 24, -1);
            go_BlockShild.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);

            yield return new WaitForSeconds(1.5f);
            Destroy(go_BlockShild);
            yield return null;
        }

        /// <summary>
        /// Placed above the unit's top at z = -550. This coroutine does not destroy it.
        /// </summary>
        public IEnumerator showBlockPerfectText()
        {
            GameObject go = GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BlockPerfectText"));
            float height = (float)MoveSetting.UnitHeight;
            go.transform.parent = transform;
            go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            go.transform.localPosition = new Vector3(0f, height / 2 + 20f, -550f);

            yield return null;
        }

        public IEnumerator showBlockSuccessText()
        {
            GameObject go = GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BlockSuccessText"));
            float height = (float)MoveSetting.UnitHeight;
            go.transform.parent = transform;
            go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            go.transform.localPosition = new Vector3(0f, height / 2 + 20f, -550f);

            yield return null;
        }
        #endregion

        /// <summary>
        /// mpMax時のエフェクト.
        /// </summary>
        public IEnumerator showMpChargeEffect()
        {
            if (!Structure.IsAlive)
            {
                yield break;
            }

            if (go_MpMaxEffect == null)
            {
                var tf = transform.FindChild("MpMaxUnitEffect");
                if (tf != null)
                {
                    go_MpMaxEffect = tf.gameObject;
                }
                else
                {
                    go_MpMaxEffect.SetActive(false);
                    yield break;
                }
            }

            if (!EnviromentOption.GetInstance().BackEffectActive)
            {
                go_MpMaxEffect.SetActive(false);
                yield break;
            }

            //既に表示ずみだった場合はここで処理を止める.
            if (go_MpMaxEffect.activeSelf)
            {
                yield break;
            }

            // Puts the effect near the unit's feet. Example: with UnitHeight 100, it sits at y =
            // -30.
            var positionY = - ((float)MoveSetting.UnitHeight / 2f) + 20f;
            go_MpMaxEffect.transform.localPosition = new Vector3(0f, positionY, -10f);
            go_MpMaxEffect.SetActive(true);

            yield return new WaitForSeconds(0.6f);

            SoundManager.Instance.PlaySE("SE014");
        }

        /// <summary>
        /// Skipped entirely when battle effects are off. Otherwise it is placed near the feet at z
        /// = 50 and removed after 2.5 s.
        /// </summary>
        public IEnumerator showRegenerateEffect()
        {
            if (!EnviromentOption.GetInstance().BattleEffectActive)
            {
                yield break;
            }

            GameObject go = GetInstantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/ReGenerateEffect"));
            var positionY = -((float)MoveSetting.UnitHeight / 2f) + 20f;
            go.transform.parent = this.gameObject.transform;
            go.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
            go.transform.localPosition = new Vector3(0f, positionY, 50f);

            yield return new WaitForSeconds(2.5f);

            Destroy(go);

            yield return null;
        }

        /// <summary>
        /// Unlike the block and spark sounds, SE017 is skipped together with the visual when battle
        /// effects are off.
        /// </summary>
        public IEnumerator showUseSkillEffect()
        {
            if (!EnviromentOption.GetInstance().BattleEffectActive)
            {
                yield break;
            }

            SoundManager.Instance.PlaySE("SE017");

            GameObject go = GetInstantiate(resourceManager.GetPrefab("QuestSkillEffect/SkillEffect_SkillStart"));
            var positionY = -((float)MoveSetting.UnitHeight / 2f) + 20f;
            go.transform.parent = this.gameObject.transform;
            go.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
            go.transform.localPosition = new Vector3(0f, positionY, 40f);

            yield return new WaitForSeconds(2.5f);

            Destroy(go);

            yield return null;
        }

        /// <summary>
        /// Waits frame by frame until targettingCount drops to zero, so the death animation does
        /// not start while other units still target this one. The escape or normal death animation
        /// then calls EndDead.
        /// </summary>
        public IEnumerator StartDead()
        {
            while (Structure.targettingCount > 0)
            {
                yield return null;
            }

            if (!Structure.IsPlayerUnit)
            {
                ToggleMiniHpGauge(false);
            }

            if (Structure.isEscapeType)
            {
                StartCoroutine(moveManager.DeadEscapeAnimation(EndDead));
            }
            else
            {
                StartCoroutine(moveManager.DeadAnimation(EndDead));
            }
        }

        /// <summary>
        /// The model is marked dead only after the animation has finished.
        /// </summary>
        public void EndDead()
        {
            Structure.SetAsDead();
            IsDeading = false;
            if (go_MpMaxEffect != null)
            {
                go_MpMaxEffect.SetActive(false);
            }
        }

        /// <summary>
        /// Turns off the next-turn button if it is clickable, and sets the enemy's mini gauge to
        /// follow the help-image setting before the regenerate animation starts.
        /// </summary>
        public void Regeneration(UnitStatus unitStatus)
        {
            if (Quest.go_NextTurnButton.GetComponent<BoxCollider>().enabled == true)
            {
                StartCoroutine(Quest.disableNextTurnBtn());
            }

            if (!Structure.IsPlayerUnit)
            {
                //小さいゲージの非表示.
                ToggleMiniHpGauge(battle.isShowHelpImage);
            }

            Regenerate();
        }

        public void MissAttack(UnitStatus unitStatus)
        {
            StartCoroutine(createMissText());
        }

        /// <summary>
        /// Starts the skill-start effect and the counter motion together, without waiting for
        /// either one.
        /// </summary>
        public void CounterAttackAnimation()
        {
            StartCoroutine(showUseSkillEffect());
            StartCoroutine(moveManager.CounterAnimation());
        }

        /// <summary>
        /// Guarded because Init might never have run, which would leave Structure null.
        /// </summary>
        public void OnDestroy()
        {
            if (Structure != null)
            {
                Structure.addBattleStateHandler -= OnAddBattleState;
                Structure.delBattleStateHandler -= OnDelBattleState;
                Structure.updateToughnessHandler -= OnUpdateToughness;
                Structure.updateMpHandler -= OnUpdateMp;
                Structure.regenerateHandler -= Regeneration;
                Structure.missAttackHandler -= MissAttack;
                Structure.counterAttackHandler -= CounterAttackAnimation;
            }
        }

        /// <summary>
        /// An index of -1 makes the next cycle show the first viewable state. The icon advances
        /// when the accumulated delta passes the 2 s interval.
        /// </summary>
        public int statusIconViewIndex = -1;
        public float statusIconViewUpdateInterval = 2.0f;
        public float statusIconViewUpdateDelta = 0.0f;

        /// <summary>
        /// Restarts the icon rotation from the first state and resets the timer. For a dead unit,
        /// it instead hides the icon, stops the colour tween and sets the sprite back to white.
        /// </summary>
        public void UpdateStatusIconView()
        {
            statusIconViewIndex = -1;
            statusIconViewUpdateDelta = 0;

            if (Structure.IsAlive)
            {
                StartCoroutine(changeStatusIconView());
            }
            else
            {
                GameObject statusIconViewGo = transform.FindChild("Status").gameObject;
                statusIconViewGo.SetActive(false);

                GameObject dot = gameObject.transform.FindChild(UseHierarchyName("/dot")).gameObject;                      //Sprite
                var sprite = dot.GetComponent<UISprite>();

                var tc = dot.GetComponent<TweenColor>();

                if (tc != null)
                {
                    tc.enabled = false;
                }

                if (sprite != null)
                {
                    sprite.color = new Color(1f, 1f, 1f, 1f);
                }
            }
        }

        /// <summary>
        /// Leaves out states with nothing to draw, meaning a white colour and no icon, and states
        /// whose showEffect is off. An empty state list gives a new, empty list.
        /// </summary>
        public List<BattleStateBase> GetViewableStates()
        {
            var states = Structure.GetAllState();
            var unitStates = new List<BattleStateBase>();

            if (states.Count == 0)
            {
                return unitStates;
            }

            var defaultColor = Color.white;

            for (int i = 0; i < states.Count; i++)
            {
                var color = states[i].unitColor;
                var icon = states[i].iconSpriteName;

                if (color == defaultColor && string.IsNullOrEmpty(icon))
                {
                    continue;
                }

                if (!states[i].showEffect)
                {
                    continue;
                }

                unitStates.Add(states[i]);
            }

            return unitStates;
        }

        /// <summary>
        /// Set on entry and cleared on each exit path, before the coroutine's first yield, so an
        /// overlapping start leaves at once.
        /// </summary>
        public bool startChangeIconView = false;

        public IEnumerator changeStatusIconView()
        {
            if (startChangeIconView)
            {
                yield break;
            }
            startChangeIconView = true;

            var stateList = GetViewableStates();

            GameObject statusIconViewGo = transform.FindChild("Status").gameObject;
            GameObject spriteGo = statusIconViewGo.transform.FindChild("Image").gameObject;
            var statusIconView = spriteGo.GetComponent<UISprite>();

            GameObject dot = gameObject.transform.FindChild(UseHierarchyName("/dot")).gameObject;                      //Sprite

            var dotSprite = dot.GetComponent<UISprite>();
            var tc = dot.GetComponent<TweenColor>();


            if (stateList.Count <= 0)
            {
                statusIconViewGo.SetActive(false);
                if (tc != null)
                {
                    tc.enabled = false;
                }

                if (dotSprite != null)
                {
                    dotSprite.color = new Color(1f, 1f, 1f, 1f);
                }

                startChangeIconView = false;
                yield break;

            }

            // Wraps the index. Example: with 3 states, index 2 or a stale index 4 goes to 0, and
            // -1 goes to 0.
            if (statusIconViewIndex + 1 >= stateList.Count)
            {
                statusIconViewIndex = 0;
            }
            else
            {
                statusIconViewIndex++;
            }


            if (string.IsNullOrEmpty(stateList[statusIconViewIndex].iconSpriteName))
            {
                statusIconView.enabled = false;
            }
            else
            {
                statusIconView.spriteName = stateList[statusIconViewIndex].iconSpriteName;
                statusIconView.enabled = true;
            }

            // An Inhiding state overrides the tint of whichever state the icon currently shows.
            var hideStatus = Structure.GetState<Inhiding>();

            if (hideStatus != null)
            {
                if (tc != null)
                {
                    tc.enabled = false;
                }

                if (dotSprite != null)
                {
                    dotSprite.color = hideStatus.unitColor;
                }
            }
            else if (stateList[statusIconViewIndex].EfficacyType == BattleStateBase.BattleStateEfficacyType.UpType)
            {
                if (dotSprite != null)
                {
                    dotSprite.color = new Color(1, 1, 1);
                }

                if (tc != null)
                {
                    tc.enabled = false;
                    tc.from = new Color(1, 1, 1);
                    tc.to = stateList[statusIconViewIndex].unitColor;
                    tc.Reset();
                    tc.enabled = true;
                }
                else
                {
                    tc = TweenColor.Begin(dot, 0.5f, stateList[statusIconViewIndex].unitColor);
                    tc.from = new Color(1, 1, 1);
                    tc.style = UITweener.Style.PingPong;
                }
            }
            else
            {
                if (tc != null)
                {
                    tc.enabled = false;
                }

                if (dotSprite != null)
                {
                    dotSprite.color = stateList[statusIconViewIndex].unitColor;
                }
            }

            // The icon sits at the unit's top edge, 18 units to the outer side. Example: with
            // UnitHeight 100 on the left side, it sits at (-18, 50, -1).
            float x = 18;
            if (!IsRightPosition)
            {
                x = -18;
            }

            float y = (float)MoveSetting.UnitHeight / 2f;
            statusIconViewGo.transform.localPosition = new Vector3(x, y, -1f);

            statusIconViewGo.SetActive(true);

            startChangeIconView = false;

            yield return null;
        }

        /// <summary>
        /// Applies the visual for each kind of added state. Transformation and countdown are
        /// deferred until AttackingState returns to "end". Coroutines are started on Quest rather
        /// than on this object, so they keep running even if this unit's object is deactivated.
        /// </summary>
        public void AddStatusUnitView(BattleStateBase battleState)
        {
            var effect_type = battleState.GetType();

            if (typeof(Palsy) == effect_type) //痺れ状態
            {
                this.moveManager.SetStopMotion();
            }
            else if (typeof(Minimum) == effect_type) //ミニマム状態
            {
                var tweenScale = this.gameObject.GetComponent<TweenScale>();
                if (tweenScale == null)
                {
                    // Shrinks the whole unit to 0.6 over 0.5 s. ClearStatusUnitView tweens it back
                    // to 1.
                    TweenScale.Begin(gameObject, 0.5f, new Vector3(0.6f, 0.6f, 0.6f));
                }
                else
                {
                    tweenScale.enabled = false;
                    tweenScale.to = new Vector3(0.6f, 0.6f, 0.6f);
                    tweenScale.Reset();
                    tweenScale.enabled = true;
                }
            }
            else if (typeof(Metamorphose) == effect_type) //変身状態
            {
                // Only the card id is stored here. ChangeMetamorphose builds the transformed
                // sprite from it.
                tmpChangeCardId = battleState.getTypeValue(0);
                if (AttackingState == "end")
                {
                    ChangeMetamorphose();
                }
            }
            else if (typeof(Confusion) == effect_type) //混乱状態
            {
                if (go_Confusion == null)
                {
                    go_Confusion = transform.FindChild("ConfusionEffect").gameObject;
                }
                // Shown above the unit's head only when it is not already visible and battle
                // effects are on.
                if (!go_Confusion.activeSelf && EnviromentOption.GetInstance().BattleEffectActive)
                {
                    var y = (float)MoveSetting.UnitHeight / 2f + 20f;
                    go_Confusion.transform.localPosition = new Vector3(0f, y, -2f);
                    go_Confusion.SetActive(true);
                }
            }
            else if (typeof(AutoCounter) == effect_type) //自動カウンター状態
            {
                if (AttackingState == "end")
                {
                    moveManager.CounterPosture();
                }
                else
                {
                    changeCounter = true;
                }
            }
            else if (typeof(CountdownDie) == effect_type) //死の宣告状態
            {
                StigmaOfDeath = battleState.expiredTurn;

                if (AttackingState == "end")
                {
                    Quest.StartCoroutine(SetCountdownDie());
                }
            }
            else if (typeof(Evocation) == effect_type) //召還者
            {
                Quest.StartCoroutine(VanishEvocationPlayer());
            }
        }

        /// <summary>
        /// Copies the Jumping state's effectFactor into jumpAttackRate, then starts the leap.
        /// </summary>
        private void JumpStartAction(BattleStateBase battleState)
        {
            var effect_type = battleState.GetType();

            if (effect_type == typeof(Jumping))
            {
                Structure.jumpAttackRate = Structure.GetState<Jumping>().effectFactor;

                Quest.StartCoroutine(HighJump());
            }
        }

        /// <summary>
        /// Sets jumpAttackRate back to 1. When the state reports that its attack has not finished,
        /// the unit is moved back down.
        /// </summary>
        private void JumpEndAction(BattleStateBase battleState)
        {
            var effect_type = battleState.GetType();
            if (effect_type == typeof(Jumping))
            {
                Structure.jumpAttackRate = 1;

                if (!Structure.GetState<Jumping>().AttackEnd)
                {
                    //マイナス効果だった場合
                    //アビリティが解除されたのでジャンプを終了する
                    JumpingEnd();
                }
            }
        }

        public void moveBackJump()
        {
            Quest.StartCoroutine(HighJump());
        }

        /// <summary>
        /// inTheSky is set before the first yield. addX is +1 for player units and -1 for enemies.
        /// Example: a player at (100, 0) steps back to x = 93.5 in 0.1 s, then after 0.35 s leaps
        /// to (55, 256) in 0.25 s.
        /// </summary>
        private IEnumerator HighJump()
        {
            Structure.inTheSky = true;

            yield return null;

            //位置を決める
            float addX = 1;
            if (!Structure.IsPlayerUnit)
            {
                addX = -1;
            }

            float xPos = transform.localPosition.x;
            float yPos = transform.localPosition.y;

            iTween.MoveTo(gameObject, iTween.Hash("x", xPos - 6.5f * addX,
                                   "islocal", true,
                                   "time", 0.1F));
            yield return new WaitForSeconds(0.35f);


            SoundManager.Instance.PlaySE("SE070");

            iTween.MoveTo(gameObject, iTween.Hash("y", yPos + 256f,
                                                  "x", xPos - 45f * addX,
                                                  "islocal", true,
                                                  "time", 0.25F));
            yield return null;
        }

        /// <summary>
        /// Reverses HighJump's leap from the current position: 256 down and 45 forward, with a
        /// bounce. From (55, 256) this lands at (100, 0).
        /// </summary>
        private void JumpingEnd()
        {
            SoundManager.Instance.PlaySE("SE042");

            float addX = 1;

            if (!Structure.IsPlayerUnit)
            {
                addX = -1;
            }

            iTween.MoveTo(gameObject, iTween.Hash("y", transform.localPosition.y - 256f,
                                                 "x", transform.localPosition.x + 45 * addX,
                                                 "islocal", true,
                                                 "easetype", iTween.EaseType.easeOutBounce,
                                    "time", 0.25F));
        }

        /// <summary>
        /// Snaps 200 forward, then tweens 200 down and 150 back. Example: a player at (55, 256)
        /// jumps to x = 255 and ends at (105, 56).
        /// </summary>
        private void JumpingAttack()
        {
            SoundManager.Instance.PlaySE("SE042");
            float addX = 1;

            if (!Structure.IsPlayerUnit)
            {
                addX = -1;
            }

            Vector3 pos = transform.localPosition;
            pos.x += 200 * addX;
            transform.localPosition = pos;

            iTween.MoveTo(gameObject, iTween.Hash("y", transform.localPosition.y - 200,
                                   "x", transform.localPosition.x - 150f * addX,
                                   "islocal", true,
                                   "easetype", iTween.EaseType.easeOutBounce,
                                   "time", 0.25F));
        }

        /// <summary>
        /// Reads IsMoving from the UnitObject that Quest returns for each own unit.
        /// </summary>
        private bool IsAnyOwnUnitMoving()
        {
            for (int i = 0; i < this.Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitObject unit = this.Quest.GetUnitObject(this.Quest.battle.OwnUnitStatuses[i]);
                if (unit.IsMoving)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// オーバーキルスキルの再生中
        /// </summary>
        private bool IsAnyOwnUnitSpecial()
        {
            for (int i = 0; i < this.Quest.battle.OwnUnitStatuses.Count; i++)
            {
                if (this.Quest.battle.OwnUnitStatuses[i].IsSpecialAction)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits until no own unit is moving or performing a special action, then fades this unit
        /// out over 0.5 s. The tween calls DisableEvokePlayer by name when it finishes.
        /// </summary>
        private IEnumerator VanishEvocationPlayer()
        {
            while (IsAnyOwnUnitMoving() || IsAnyOwnUnitSpecial())
            {
                yield return null;
            }
            TweenAlpha.Begin(this.gameObject, 0.5f, 0f);
            var ta = this.gameObject.GetComponent<TweenAlpha>();
            ta.eventReceiver = this.gameObject;
            ta.callWhenFinished = "DisableEvokePlayer";
            yield return null;
        }

        public void DisableEvokePlayer()
        {
            if (go_MpMaxEffect != null)
            {
                go_MpMaxEffect.SetActive(false);
            }
        }

        /// <summary>
        /// Undoes each state's visual when the state is removed. Palsy forces the wait motion back,
        /// Minimum tweens back to scale 1, and a unit that is still alive fades back in when its
        /// Evocation ends.
        /// </summary>
        public void ClearStatusUnitView(BattleStateBase battleState)
        {
            var effect_type = battleState.GetType();

            if (typeof(Palsy) == effect_type) //痺れ状態
            {
                var IsForceDirect = true;
                this.moveManager.SetWaitMotion(IsForceDirect);
            }
            else if (typeof(Minimum) == effect_type) //ミニマム状態
            {
                var tweenScale = this.gameObject.GetComponent<TweenScale>();
                if (tweenScale == null)
                {
                    TweenScale.Begin(gameObject, 0.5f, new Vector3(1.0f, 1.0f, 1.0f));
                }
                else
                {
                    tweenScale.enabled = false;
                    tweenScale.to = new Vector3(1.0f, 1.0f, 1.0f);
                    tweenScale.Reset();
                    tweenScale.enabled = true;
                }
            }
            else if (typeof(Confusion) == effect_type) //混乱状態
            {
                if (go_Confusion == null)
                {
                    go_Confusion = transform.FindChild("ConfusionEffect").gameObject;
                }
                if (go_Confusion.activeSelf)
                {
                    go_Confusion.SetActive(false);
                }
            }
            else if (typeof(Metamorphose) == effect_type)//変身状態
            {
                // Hides the transformed sprite, points go_UnitImage back to the original dot, and
                // restores the normal motion. A Palsy stop motion that is still present is then
                // applied again.
                var changeImage = gameObject.transform.FindChild("ChangeUnitImage");

                if (changeImage != null)
                {
                    changeImage.gameObject.SetActive(false);
                }

                go_UnitImage = transform.FindChild("UnitImage/dot").gameObject;
                gameObject.transform.FindChild("UnitImage").gameObject.SetActive(true);

                RestMotion();

                SetAbnormalStateView();

            }
            else if (typeof(AutoCounter) == effect_type) //自動カウンター状態
            {
                this.moveManager.SetWaitMotion(true);
            }
            else if (typeof(Evocation) == effect_type) //召還者
            {
                if (Structure.IsAlive)
                {
                    TweenAlpha.Begin(this.gameObject, 0.5f, 1f);
                    var ta = this.gameObject.GetComponent<TweenAlpha>();
                    ta.eventReceiver = this.gameObject;
                    ta.callWhenFinished = "UpdateBackEffectActive";
                }
            }
            else if (typeof(CountdownDie) == effect_type) //死の宣告状態
            {
                Transform BlackMagi = transform.FindChild("BlackMagi");
                if (BlackMagi != null)
                {
                    BlackMagi.FindChild("remainder").gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// StigmaOfDeath is copied and cleared before the one-frame yield, so ChangeUnitView cannot
        /// start a second build. An existing BlackMagi is reused. Otherwise a new one is built with
        /// a copy of UnitImage under its CharaSoul child.
        /// </summary>
        IEnumerator SetCountdownDie()
        {
            var expiredTurn = this.StigmaOfDeath;
            StigmaOfDeath = 0;

            yield return null;
            Transform BlackMagi_tf = transform.FindChild("BlackMagi");
            GameObject BlackMagi;
            GameObject UnitImage;
            if (BlackMagi_tf != null)
            {
                BlackMagi = BlackMagi_tf.gameObject;
                UnitImage = BlackMagi_tf.FindChild("CharaSoul/UnitImage").gameObject;
            }
            else
            {
                BlackMagi = Quest.GetInstantiate(Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BlackMagi"));
                BlackMagi.name = "BlackMagi";
                BlackMagi_tf = BlackMagi.transform;
                UnitImage = Quest.GetInstantiate(gameObject.transform.FindChild("UnitImage").gameObject);
                UnitImage.transform.parent = BlackMagi.transform.FindChild("CharaSoul");
            }
            BlackMagi.transform.parent = transform;
            BlackMagi.transform.localPosition = Vector3.zero;
            BlackMagi.transform.localScale = Vector3.one;

            BlackMagi.transform.FindChild("CharaSoul").localPosition = UnitImage.transform.localPosition;
            UnitImage.name = "UnitImage";
            UnitImage.transform.localPosition = Vector3.zero;
            UnitImage.transform.localScale = gameObject.transform.FindChild("UnitImage").localScale;
            UnitImage.transform.localRotation = gameObject.transform.FindChild("UnitImage").localRotation;

            // Shows the turns left, counting the current turn. Example: expiredTurn 5 on turn 3
            // shows "3".
            UpdateText(BlackMagi.transform.FindChild("remainder/num").gameObject, (expiredTurn - Quest.battle.currentTurn + 1).ToString());

            BlackMagi_tf.FindChild("remainder").gameObject.SetActive(true);

            UnitImage.transform.GetChild(0).GetComponent<UISprite>().color = new Color(1, 1, 1, 0.5f);
            var spriteAnimation = UnitImage.transform.GetChild(0).GetComponent<UISpriteAnimation>();
            spriteAnimation.loop = true;
            spriteAnimation.namePrefix = "wait";
            spriteAnimation.framesPerSecond = 6;
            spriteAnimation.Reset();

            // Prepares a rise of 100 units without enabling the tween. DeadEnd enables it.
            var tp = BlackMagi.GetComponent<TweenPosition>();
            tp.from = BlackMagi.transform.localPosition;
            tp.to = BlackMagi.transform.localPosition + new Vector3(0f, 100f, 0f);

            BlackMagi.SetActive(true);
        }

        /// <summary>
        /// A positive count updates the countdown. Zero or less registers this unit in
        /// Quest.ShowDeadEndUnit and starts DeadEnd on Quest.
        /// </summary>
        private void PlayDieCountdown(int count)
        {
            if (count > 0)
            {
                DieCount(count);
            }
            else
            {
                Quest.ShowDeadEndUnit.Add(this);
                Quest.StartCoroutine(DeadEnd());
            }
        }

        /// <summary>
        /// Does nothing before SetCountdownDie has built BlackMagi. Each call rewinds and restarts
        /// the CountDown label's position and colour tweens, shows the count and plays SE062. A
        /// count of 0 also hides the remaining-turns number.
        /// </summary>
        private void DieCount(int count)
        {
            Transform BlackMagi = transform.FindChild("BlackMagi");
            if (BlackMagi != null)
            {
                if (count > 0)
                {
                    UpdateText(BlackMagi.transform.FindChild("remainder/num").gameObject, count.ToString());
                }
                else
                {
                    BlackMagi.transform.FindChild("remainder").gameObject.SetActive(false);
                }
                Transform CountDown = BlackMagi.transform.FindChild("CountDown");
                CountDown.gameObject.SetActive(false);
                CountDown.localPosition = CountDown.GetComponent<TweenPosition>().from;
                CountDown.GetComponent<TweenPosition>().Reset();
                CountDown.GetComponent<TweenPosition>().enabled = true;
                CountDown.GetComponent<TweenColor>().Reset();
                CountDown.GetComponent<TweenColor>().enabled = true;
                CountDown.gameObject.SetActive(true);
                UILabel l_text = CountDown.GetComponent<UILabel>();
                l_text.color = CountDown.GetComponent<TweenColor>().from;
                l_text.text = count.ToString();

                SoundManager.Instance.PlaySE("SE062");
            }
        }

        /// <summary>
        /// When this is the last wave and every enemy is already dead, the unit is only
        /// unregistered. Otherwise the sequence runs for about 2.6 s. The unit's toughness is set
        /// to zero with a "CountdownDie" log, which then goes through OnUpdateToughness and
        /// StartDead.
        /// </summary>
        private IEnumerator DeadEnd()
        {
            if (Quest.battle.IsLastEnemy && Quest.battle.AllEnemyDead())
            {
                Quest.ShowDeadEndUnit.Remove(this);
                yield break;
            }

            DieCount(0);

            yield return new WaitForSeconds(1f);

            Transform BlackMagi = transform.FindChild("BlackMagi");
            BlackMagi.GetComponent<TweenPosition>().enabled = true;
            BlackMagi.GetComponent<TweenAlpha>().enabled = true;
            BlackMagi.transform.FindChild("CharaSoul").gameObject.SetActive(true);
            BlackMagi.transform.FindChild("magi").gameObject.SetActive(true);
            SoundManager.Instance.PlaySE("SE121");

            yield return new WaitForSeconds(1f);

            ActionLog actionLog = new ActionLog();
            actionLog.LogType = "CountdownDie";
            double damage = -99999;
            Structure.ZeroToughness((int)damage, actionLog);

            yield return new WaitForSeconds(0.6f);

            Destroy(BlackMagi.gameObject);

            Quest.ShowDeadEndUnit.Remove(this);
            yield return null;
        }

        /// <summary>
        /// Each call lowers WaneRate by 0.05, with a floor of 0.01. Example: 0.03 drops to -0.02
        /// and is set to 0.01. The maximum toughness is then recalculated.
        /// </summary>
        private void PlayDebilityContinue()
        {
            Structure.WaneRate -= 0.05;
            if (Structure.WaneRate < 0.01)
            {
                Structure.WaneRate = 0.01;
            }

            Structure.UpdateMaxToughness();

            if (!Structure.IsPlayerUnit)
            {
                //小さいゲージの更新
                UpdateMiniHpGauge();
            }
        }

        /// <summary>
        /// Only Palsy is applied again, because a transformation sprite swap resets the motion.
        /// </summary>
        private void SetAbnormalStateView()
        {
            //各バトルステータスからエフェクトを取得する
            var states = GetViewableStates();
            for (int i = 0; i < states.Count; i++)
            {
                var battleState = states[i];

                var effect_type = battleState.GetType();

                if (typeof(Palsy) == effect_type) //痺れ状態
                {
                    moveManager.SetStopMotion();
                }
            }
        }

        private void ChangeUnitView()
        {
            if (tmpChangeCardId.Length > 0)
            {
                ChangeMetamorphose();
            }
            if (changeCounter)
            {
                changeCounter = false;
            }
            if (StigmaOfDeath > 0)
            {
                Quest.StartCoroutine(SetCountdownDie());
            }
        }

        /// <summary>
        /// Adds the Adversity state's effectFactor, truncated to an int. Example: 10 with a factor
        /// of 2.7 gives 12.
        /// </summary>
        public int RaiseGaugeValue(int value)
        {
            var state = Structure.GetState<Adversity>();
            if (state != null)
            {
                value += (int)state.effectFactor;
            }
            return value;
        }

        /// <summary>
        /// Adds the frame time until it passes the interval. On the frame that fires, the icon
        /// cycle starts, the timer resets and no time is added.
        /// </summary>
        public override void OnUpdate()
        {
            if (Structure == null) return;

            if (this.statusIconViewUpdateDelta > this.statusIconViewUpdateInterval)
            {
                this.statusIconViewUpdateDelta = 0;
                StartCoroutine(changeStatusIconView());
                return;
            }

            this.statusIconViewUpdateDelta += Time.deltaTime;
        }

        /// <summary>
        /// Creates the ChangeUnitImage/dot pair at zero scale when it is missing. ChangeDotSprite
        /// sets its scale later. Only ids whose length isn't one trigger the sprite swap. The
        /// pending id is always cleared.
        /// </summary>
        private void ChangeMetamorphose()
        {
            GameObject changeImageGO;
            var changeImage = gameObject.transform.FindChild("ChangeUnitImage");
            if (changeImage == null)
            {
                GameObject go = new GameObject("ChangeUnitImage");
                go.transform.parent = gameObject.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.zero;
                changeImageGO = new GameObject("dot");
                changeImageGO.transform.parent = go.transform;
                changeImageGO.transform.localPosition = Vector3.zero;
                changeImageGO.transform.localScale = Vector3.zero;
            }
            else
            {
                changeImageGO = changeImage.GetChild(0).gameObject;
            }

            if (tmpChangeCardId.Length != 1)
            {
                StartCoroutine(ChangeDotSprite(changeImageGO, tmpChangeCardId));
            }

            tmpChangeCardId = string.Empty;


            // Resolved again after the pending id is cleared, so go_UnitImage points at the
            // transformed dot once that child exists.
            go_UnitImage = transform.FindChild(UseHierarchyName("/dot")).gameObject;
        }

        /// <summary>
        /// Example: with a Metamorphose state and an existing ChangeUnitImage child, "/dot" becomes
        /// "ChangeUnitImage/dot". Otherwise it becomes "UnitImage/dot".
        /// </summary>
        private string UseHierarchyName(string addName)
        {
            var targetHierarchyName = "UnitImage";

            if (Structure != null && Structure.GetState(typeof(Metamorphose), false) != null)
            {
                targetHierarchyName = "ChangeUnitImage";

                var changeTransform = this.gameObject.transform.FindChild(targetHierarchyName);

                if (changeTransform == null)
                {
                    targetHierarchyName = "UnitImage";
                }
            }

            return targetHierarchyName + addName;
        }

        /// <summary>
        /// When the card is not already built, it loads the card and its material. If either is
        /// missing, nothing changes. The position and scale come from the new card's MoveSetting,
        /// without InitPosition's -10 Y shift, and the rotation is copied from the original image
        /// so the unit keeps its facing.
        /// </summary>
        private IEnumerator ChangeDotSprite(GameObject go, string CardId)
        {
            if (lastChangeCardId.IndexOf(CardId) == 0)
            {
                go_UnitImage = transform.FindChild(UseHierarchyName("/dot")).gameObject;
                gameObject.transform.FindChild("UnitImage").gameObject.SetActive(false);
                go.transform.parent.gameObject.SetActive(true);

                //それぞれの状態効果時のエフェクトに切り替える
                SetAbnormalStateView();
            }
            else
            {
                CardStructure changeCard = CardStructure.Get(CardId);
                if (changeCard != null)
                {

                    AssetBundleInfoStructure abInfo = changeCard.DotImagesAssetBundleInfo;
                    var material = resourceManager.GetMaterial(abInfo.Id);

                    if (material != null)
                    {
                        SetUISpriteAnimation(go, material, abInfo, 5, "wait");

                        var pos = go.transform.parent.localPosition;
                        pos.x = (float)changeCard.MoveSetting.CenterPositionX;
                        pos.y = (float)changeCard.MoveSetting.CenterPositionY;
                        go.transform.parent.localPosition = pos;

                        go.transform.parent.localScale = new Vector3((float)changeCard.MoveSetting.UnitMagnification, (float)changeCard.MoveSetting.UnitMagnification, 1.0f);

                        var UnitImage = gameObject.transform.FindChild("UnitImage");
                        go.transform.parent.localRotation = UnitImage.localRotation;
                        UnitImage.gameObject.SetActive(false);
                        go.transform.parent.gameObject.SetActive(true);

                        //それぞれの状態効果時のエフェクトに切り替える
                        SetAbnormalStateView();
                    }
                }
            }

            yield return null;
        }

        /// <summary>
        /// Places the enemy gauge just below the feet. Example: with UnitHeight 100, it sits at y =
        /// -55. The gauge is then shown or hidden and filled.
        /// </summary>
        public void InitMiniHpGauge()
        {
            var go = transform.FindChild("GaugeHp").gameObject;

            float y = -((float)MoveSetting.UnitHeight / 2f) - 5;
            go.transform.localPosition = new Vector3(0, y, -2);

            ToggleMiniHpGauge(battle.isShowHelpImage);
            UpdateMiniHpGauge();
        }

        public void ToggleMiniHpGauge(bool flg)
        {
            var go = transform.FindChild("GaugeHp").gameObject;
            go.SetActive(flg);
        }

        /// <summary>
        /// A hidden gauge is not updated. The fill ratio is capped at 1. Example: 30/120 gives
        /// 0.25, and 150/120 gives 1. The ratio goes to components on the gauge object through
        /// SendMessage "SetValueF".
        /// </summary>
        public void UpdateMiniHpGauge()
        {
            var go = transform.FindChild("GaugeHp").gameObject;

            if (!go.activeSelf)
            {
                return;
            }

            var f = (float)Structure.Toughness / (float)Structure.MaxToughness;
            if (f > 1)
            {
                f = 1;
            }

            go.SendMessage("SetValueF", f);
        }

        /// <summary>
        /// The product is truncated. Example: 3 loops times 1.5 gives 4.
        /// </summary>
        public int AttackAnimationLoopCount
        {
            get { return (int)(this.MoveSetting.AttackAnimationLoopCount * Structure.IncrementAttackAnimationLoopCount); }
        }

        public int AttackCount
        {
            get { return (int)(this.MoveSetting.AttackCount * Structure.IncrementAttackCount); }
        }
        public void showChivalryAbility()
        {
            this.Quest.StartCoroutine(ChivalryAbilityCutIn());
        }
        /// <summary>
        /// A single cut-in named "ChivalryCutIn" under the battle area is shared. It is built and
        /// labelled the first time, and later calls only reposition it and rewind its tweens. The
        /// player side uses x = 16 and the enemy side x = -242. If instantiation returns null, the
        /// coroutine leaves.
        /// </summary>
        public IEnumerator ChivalryAbilityCutIn()
        {
            Transform ChivalryCutIn = this.Quest.go_BattleArea.transform.FindChild("ChivalryCutIn");
            Transform tf = null;
            if (ChivalryCutIn == null)
            {
                GameObject obj = this.Quest.GetInstantiate(this.Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Skill/AbilityCutIn"));
                if (obj != null)
                {
                    ChivalryCutIn = obj.transform;
                    ChivalryCutIn.name = "ChivalryCutIn";
                    ChivalryCutIn.parent = this.Quest.go_BattleArea.transform;
                    ChivalryCutIn.localScale = new Vector3(1f, 1f, 1f);
                    if (Structure.IsPlayerUnit)
                    {
                        ChivalryCutIn.localPosition = new Vector3(16, 198, -100);
                    }
                    else
                    {
                        ChivalryCutIn.localPosition = new Vector3(-242, 198, -100);
                    }
                    ChivalryCutIn.FindChild("title").gameObject.SetActive(false);
                    tf = ChivalryCutIn.FindChild("1");
                    tf.FindChild("AbilityCutinCommon/face").gameObject.SetActive(false);
                    tf.FindChild("AbilityCutinCommon/img").gameObject.SetActive(false);
                    tf.FindChild("AbilityCutinCommon/text").GetComponent<UILabel>().text = "かばう発動!!";
                }
                else
                {
                    yield break;
                }
            }
            else
            {
                if (Structure.IsPlayerUnit)
                {
                    ChivalryCutIn.localPosition = new Vector3(16, 198, -100);
                }
                else
                {
                    ChivalryCutIn.localPosition = new Vector3(-242, 198, -100);
                }
                tf = ChivalryCutIn.FindChild("1");
                tf.gameObject.SetActive(false);
                var tp = tf.GetComponent<TweenPosition>();
                tf.localPosition = tp.from;
                tp.enabled = false;
                tp.Play(true);
                tp.Reset();
                tp.enabled = true;

                tf = ChivalryCutIn.FindChild("1");
                var ta = tf.FindChild("AbilityCutinCommon/text").GetComponent<TweenAlpha>();
                ta.enabled = false;
                ta.Play(true);
                ta.Reset();
            }
            this.Quest.StartCoroutine(showUseSkillEffect());
            SoundManager.Instance.PlaySE("SE025");
            // The panel appears first, and its text fade starts 0.2 s later.
            if (tf != null)
            {
                tf.gameObject.SetActive(true);
                yield return new WaitForSeconds(0.2f);
                tf.FindChild("AbilityCutinCommon/text").GetComponent<TweenAlpha>().enabled = true;
            }
            yield return null;
        }

    }
}
