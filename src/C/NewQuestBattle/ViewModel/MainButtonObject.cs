/*
 * Drives one party member's main battle button. Init binds it to a UnitStatus and subscribes to
 * that status's toughness, MP, state and regeneration events, and the handlers redraw the HP/MP
 * gauges, state icon and skill icons. Touch input comes through a UICustomFlickMessage added in
 * SkillInit, which calls back by method name into OnClicked, OnLongTapStart/End and
 * OnFlickRight/Left. A long press opens the skill box, and each OnUpdate call then turns the pin
 * toward the skill matching the drag direction. Right-hand icons and the right flick belong to the
 * first skill, left-hand ones to the second. Most members read Structure, so Init must run first;
 * OnDestroy removes the handlers Init added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.SceneStateAction;

namespace C.NewQuestBattle.ViewModel
{
    public class MainButtonObject : drataLorBehaviour
    {

        // スキルの画面遷移状態
        private enum SkillDisplayState
        {
            /// <summary>
            /// No skill detail is shown; the default label is visible and the pin should rest at
            /// zero rotation.
            /// </summary>
            None,
            Skill1,
            Skill2,
        }
        // ピンの状態
        private enum SkillPinState
        {
            /// <summary>
            /// Still means a pin rotation was requested but its tween has not reported starting;
            /// Moved is set by OnStartPinRotate so OnUpdateSkill stops starting new rotations
            /// toward the same side.
            /// </summary>
            Still,
            Moved,
        }

        /** ブランク表示 */
        public GameObject go_BlankImage;
        /** スキル表示ウィンドウ */ 
        public GameObject go_WindowSkill;

        // 内部的な構造体 
        public UnitStatus Structure;
        // スキル
        public UserCardSkillStructure uskill1;
        /// <summary>
        /// SkillInit copies USkills[0] into uskill1 (right side, right flick) and USkills[1] into
        /// uskill2 (left side, left flick); either stays null when the unit has fewer skills, and
        /// the null checks throughout the class hide or skip that side.
        /// </summary>
        public UserCardSkillStructure uskill2;

        // Battle Instance
        public QuestBattle battle;
        // Resource(Xml,Image,Sound)利用する為のInstance
        public QuestBattleResourceManager resourceManager;

        // イベント
        public ClickMainButtonHandler clickHandler;
        /// <summary>
        /// Each handler is invoked only when assigned, and only after DisableBtnFirstClick has
        /// locked the menus; OnFlickRight/Left also require the matching skill to be usable.
        /// </summary>
        public FlickRightMainButtonHandler flickRightHandler;
        public FlickLeftMainButtonHandler flickLeftHandler;

        /// <summary>
        /// Handshake between the long-tap coroutines: OnLongTapStart sets it after its 0.3 second
        /// wait, and OnLongTapEnd waits for it before closing the skill box and clearing it again.
        /// </summary>
        public bool IsLongTapOnEnd = false;

        // フリック時のタッチ座標
        private Vector3 touchPosition;
        // フリック距離
        private float flickDistance = 0.18f;
        // 現在のスキル表示状態
        private SkillDisplayState skillDisplayState = SkillDisplayState.None;
        // 現在のピンの状態
        private SkillPinState skillPinState = SkillPinState.Still;

        // 状態アイコンの更新時処理のディレイ用変数
        public float statusIconViewUpdateDelta = 0;
        // 状態アイコンの表示インデックス
        public int statusIconViewIndex = -1;
        // 状態アイコン更新の間隔
        public float statusIconViewUpdateInterval = 1.5f;
        // 状態アイコンの最新表示内容の更新フラグ
        public bool startChangeIconView = false;

        // 状態アイコンを表示するかどうかのフラグ
        public bool IsShowState = true;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        public void Init( UnitStatus unitStatus )
        {
            // Order matters here: battle and resourceManager are read by SkillInit and the view
            // methods, and Structure must be assigned before the handlers are attached and before
            // SkillInit reads its USkills.
            this.battle = QuestBattle.GetInstance();

            // InstanceからXml,Image(AssetBundle) Load用
            this.resourceManager = QuestBattleResourceManager.GetInstance();
            // UserCardStructure登録
            this.Structure = unitStatus;

            // Event登録
            this.Structure.updateToughnessHandler += new UpdateToughnessHandler( OnUpdateToughness );
            // Every handler attached here is detached in OnDestroy; the removal uses new delegate
            // instances, which still match because delegate equality compares target and method.
            this.Structure.updateMaxToughnessHandler += new UpdateMaxToughnessHandler( OnUpdateMaxToughness );
            this.Structure.updateMpHandler += new UpdateMpHandler( OnUpdateMp );
            this.Structure.updateEndActionHandler += new UpdateEndActionHandler( OnUpdateEndAction );
            this.Structure.addBattleStateHandler += new AddBattleStateHandler( OnAddBattleState );
            this.Structure.delBattleStateHandler += new DelBattleStateHandler( OnDelBattleState );
            this.Structure.regenerateHandler += new RegenerateHandler (this.Regeneration);

            // スキルの初期化
            this.SkillInit();

            // The helper mark is shown only when the child exists and carries a UISprite; its
            // sprite is switched to "Friend" only for a friend helper, otherwise the prefab's own
            // sprite name is kept.
            UnityEngine.Transform helperMarkTransform = this.transform.FindChild("HelperMark");
            if (  helperMarkTransform != null && helperMarkTransform.GetComponent<UISprite>() != null )
            {
                helperMarkTransform.gameObject.SetActive( true );

                if( this.battle.helper != null && this.battle.helper.IsFriend )
                {
                    helperMarkTransform.GetComponent<UISprite>().spriteName = "Friend";
                }
            }
        }
        /// <summary>
        /// スキルボックスの初期化
        /// </summary>
        public void SkillInit()
        {
            // Adds a new flick component on every call; the callback names below are resolved on
            // this GameObject, so renaming OnLongTapStart, OnLongTapEnd or OnClicked breaks input
            // silently.
            UICustomFlickMessage flickMessage = this.gameObject.AddComponent<UICustomFlickMessage>();
            flickMessage.target = this.gameObject;
            flickMessage.startFunctionName = "OnLongTapStart";
            flickMessage.cancelFunctionName = "OnLongTapEnd";
            flickMessage.clickFunctionName = "OnClicked";

            // Check vectors and function names are added in matching order, so the rightward
            // vector pairs with OnFlickRight and the leftward one with OnFlickLeft; flickDistance
            // is the same threshold OnUpdateSkill uses for turning the pin.
            flickMessage.CheckVectors.Add( new Vector2( flickDistance, 0.0f ) );
            flickMessage.functionNames.Add( "OnFlickRight" );

            flickMessage.CheckVectors.Add( new Vector2( -flickDistance, 0.0f ) );
            flickMessage.functionNames.Add( "OnFlickLeft" );

            if (this.Structure.USkills.Count >= 1) {
                this.uskill1 = this.Structure.USkills [0];
            }
            if (this.Structure.USkills.Count >= 2) {
                this.uskill2 = this.Structure.USkills [1];
            }
            // Must come after both skill fields are filled, because it greys or lights the icons
            // from uskill1 and uskill2.
            this.ToggleUseSkillImages ();

            // スキル使用制限の変更
            ToggleSkillRestriction (false);
        }
        /// <summary>
        /// Returns early until Init has supplied Structure. State icon cycling runs only while
        /// IsShowState is true, which showTargetSpeciality turns off while a type arrow is
        /// displayed.
        /// </summary>
        public override void OnUpdate()
        {
            if( this.Structure == null )
            {
                return;
            }
            this.OnUpdateSkill();
            if (IsShowState)
            {
                this.OnUpdateState();
            }
        }

        /// <summary>
        /// ボタン表示更新
        /// </summary>
        public void UpdateView()
        {
            // Full refresh of the button: name, element icon, gauges, character image, skill icons
            // and skill box; Structure.ucard.Card must be present.
            GameObject go_Name = this.transform.FindChild("Name").gameObject;
            this.UpdateText( go_Name, this.Structure.ucard.Card.Name );

            GameObject go_IconElem = this.transform.FindChild("IconElem").gameObject;
            UISprite uiSprite = go_IconElem.GetComponent<UISprite>();
            uiSprite.spriteName = this.Structure.ucard.Card.Type.IconSpriteName;

            // HP , MP
            this.UpdateParamView();

            // CharaImage
            this.UpdateCharaImage();

            // Skill
            this.UpdateSkillIcon();
            // Skillボックス
            this.UpdateSkillBox();
        }

        /// <summary>
        /// HP,MPゲージViewの更新
        /// </summary>
        public void UpdateParamView()
        {
            GameObject go_HpNum = this.transform.FindChild("GaugeHp/Num").gameObject;
            // Shows raw numbers, e.g. "350/500", unclamped, while the gauges below are clamped to
            // 1.
            this.UpdateText( go_HpNum, string.Format( "{0}/{1}", this.Structure.Toughness, this.Structure.MaxToughness ) );

            GameObject go_GaugeHp = this.transform.FindChild("GaugeHp").gameObject;
            GameObject go_DamageBar = this.transform.FindChild("GaugeHp/DamageBar").gameObject;

            // Ratio of current to maximum toughness, capped at 1 so a value above the maximum
            // still draws a full bar; e.g. 350/500 gives 0.7.
            float hpRange = (float)this.Structure.Toughness / (float)this.Structure.MaxToughness;
            if( hpRange > 1.0f )
            {
                hpRange = 1.0f;
            }
            go_GaugeHp.SendMessage( "SetValueF", hpRange );

            // The damage bar receives the same clamped ratio as the main HP gauge.
            float damageHpRange = (float)this.Structure.Toughness / (float)this.Structure.MaxToughness;
            if( damageHpRange > 1.0f )
            {
                damageHpRange = 1.0f;
            }
            go_DamageBar.SendMessage( "SetValueF", damageHpRange );

            // MPゲージ
            float mpRange = (float)this.Structure.Mp / (float)this.Structure.MaxMp;
            if( mpRange > 1.0f )
            {
                mpRange = 1.0f;
            }
            GameObject go_GaugeMp = this.transform.FindChild("GaugeMp").gameObject;
            GameObject go_GaugeMpFull = this.transform.FindChild("GaugeMp/Full").gameObject;
            go_GaugeMp.SendMessage( "SetValueF", mpRange );

            // MPが最大に達している
            if( mpRange == 1.0f )
            {
                // The Full overlay snaps to quarter steps rather than following the gauge: e.g. Mp
                // 30 of 40 gives 0.75 and sends 0.75, Mp 29 of 40 gives 0.725 and sends 0.5, and
                // only an exact 1.0 sends 1.0.
                go_GaugeMpFull.SendMessage( "SetValueF", 1.0f );
            }
            // 75-99
            else if( mpRange >= 0.75f )
            {
                go_GaugeMpFull.SendMessage( "SetValueF", 0.75f );
            }
            // 50-74
            else if( mpRange >= 0.5f )
            {
                go_GaugeMpFull.SendMessage( "SetValueF", 0.5f );
            }
            // 25-49
            else if( mpRange >= 0.25f )
            {
                go_GaugeMpFull.SendMessage( "SetValueF", 0.25f );
            }
            // 0-24
            else
            {
               go_GaugeMpFull.SendMessage( "SetValueF", 0.0f );
            }
        }
        /// <summary>
        /// Image(640x158)表示更新
        /// </summary>
        public void UpdateCharaImage()
        {
            // Intance生成
            AssetBundleInfoStructure charaInfo = this.Structure.ucard.Card.Image640x158AbInfo;
            GameObject go_CharaImage = this.transform.FindChild("CharaImage").gameObject;

            // The texture is applied only when the card has 640x158 image info; the transform is
            // reset either way.
            if( charaInfo != null )
            {
                SetUITexture( go_CharaImage, resourceManager.GetTexture( charaInfo.Id ) );
            }
            
            // Re-parents the child to this button and fixes its scale and position, so the image
            // is placed the same way whether or not a texture was set.
            go_CharaImage.transform.parent = this.transform;
            go_CharaImage.transform.localScale = new Vector3( 150, 37, 1 );
            go_CharaImage.transform.localPosition = new Vector3( 0f, 2f, 1f );
        }

        /// <summary>
        /// Spawns a green number over this unit's slot in the item menu overlay, indexed by
        /// deckPosition, at a random offset of up to 20 units on each axis, and shrinks it from
        /// scale 60 toward 1 over one second; it needs at least two TweenAlpha components on the
        /// prefab because the second one is enabled.
        /// </summary>
        public IEnumerator createHealText(int update)
        {
        	UnityEngine.GameObject damageText = GetInstantiate(
                             this.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/DamageText")
                         );
			UnityEngine.GameObject itemMenu =  NewQuestBattleMain.Instance.go_ItemMenuArea;
			damageText.transform.parent = itemMenu.GetComponent<ItemMenu>().go_DeckOverlayBtns [this.Structure.deckPosition].transform;
			damageText.GetComponent<UILabel> ().text = update.ToString ();
			damageText.transform.localScale = new UnityEngine.Vector3 (60f, 60f, 1f);
			var randomX = UnityEngine.Random.Range (-20f, 20f);
			var randomY = UnityEngine.Random.Range (-20f, 20f);
			damageText.transform.localPosition = new UnityEngine.Vector3 (randomX, randomY, -100f);
			TweenAlpha[] tweens = damageText.GetComponents<TweenAlpha> ();
			damageText.SetActive (true);
			SoundManager.Instance.PlaySE ("SE026");
			damageText.GetComponent<UILabel> ().color = new Color (0f, 0.8f, 0f, 1f);
			tweens [1].enabled = true;
			iTween.ScaleTo (damageText, iTween.Hash ("x", 1, "y", 1, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeOutQuad));
			yield return null;
        }

        public void OnUpdateToughness( UnitStatus unitStatus, int updated, int realUpdate, ActionLog actionLog )
        {
            this.UpdateParamView();
            // Values of zero or above count as healing here and get a floating number, but only
            // while the item menu area is active.
            if (NewQuestBattleMain.Instance.go_ItemMenuArea.activeSelf && updated >= 0) {
            	StartCoroutine (createHealText (updated));
            }

            // アタックしている場合
            if( updated < 0 )
            {
                // Negative values are damage and only shake the button.
                StartCoroutine( this.AttackedAnimation() );
            }

            GameObject go_down = this.transform.FindChild( "DownMark" ).gameObject;
            // 死んでいるか
            if( this.Structure.IsDead || this.Structure.IsWillDead )
            {
                // DownMark is already active once DeadAnimation has run, so this return keeps
                // repeated toughness updates on a dead unit from replaying the death animation.
                if( go_down.activeSelf ) return;

                StartCoroutine( this.DeadAnimation() );
            }
            else
            {
                // Any other update on a living unit hides the down mark, so a unit that is neither
                // dead nor about to die always loses it.
                go_down.SetActive( false ); 
            }
        }
        /// <summary>
        /// 最大体力変更時の更新処理
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        public void OnUpdateMaxToughness( UnitStatus unitStatus )
        {
            // The status is updated first so that UpdateParamView reads the values recomputed for
            // the new maximum.
            unitStatus.UpdateToughness( 0, null );
            this.UpdateParamView();
        }
        /// <summary>
        /// MP更新時の更新処理
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        public void OnUpdateMp( UnitStatus unitStatus, int updated, int realUpdate )
        {
            this.UpdateParamView();
            // MP changes can make a skill affordable or unaffordable, so icon brightness and the
            // MP-full glow are recomputed.
            this.ToggleUseSkillImages ();
        }
        /// <summary>
        /// 行動終了更新時の更新処理
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        /// <param name="flg">If set to <c>true</c> flg.</param>
        public void OnUpdateEndAction( UnitStatus unitStatus, bool flg )
        {
        }

        /// <summary>
        /// 状態追加時の更新処理
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        /// <param name="battleState">Battle state.</param>
        public void OnAddBattleState( UnitStatus unitStatus, BattleStateBase battleState )
        {
            // Exact type comparison: only a state whose runtime type is Curse forces both
            // restriction markers on, subclasses do not.
            if( typeof( Curse ) == battleState.GetType() )
            {
                bool isRestriction = true;
                this.ToggleSkillRestriction( isRestriction );
            }

            // Runs after the restriction change so icon brightness reflects the new state.
            this.ToggleUseSkillImages ();

            if (this.IsShowState)
            {
                // Restarts state icon cycling from the first viewable state, unless a target type
                // arrow is currently replacing it.
                this.UpdateStatusIconView();
            }
            if( typeof( ToughnessUp ) == battleState.GetType() )
            {
                // effectFactor is truncated to int, e.g. 50.7 adds 50; OnDelBattleState subtracts
                // the same truncated value, so add and remove balance.
                this.updateMaxToughness( unitStatus, (int)battleState.effectFactor );
            }
        }
        /// <summary>
        /// 状態削除時の更新処理
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        /// <param name="battleState">Battle state.</param>
        public void OnDelBattleState( UnitStatus unitStatus, BattleStateBase battleState )
        {
            // Stays true unless a Curse is the state being removed; then false is passed on to
            // CanUseSkill so this refresh is told not to consider curse.
            bool checkForCurse = true;
            if( typeof( Curse ) == battleState.GetType() )
            {
                bool isRestriction = false;
                // Clears the forced markers; markers for skills the battle condition restricts
                // remain.
                this.ToggleSkillRestriction( isRestriction );
                checkForCurse = false;
            }

            this.ToggleUseSkillImages (checkForCurse);

            if (this.IsShowState)
            {
                this.UpdateStatusIconView();
            }
            if( typeof( ToughnessUp ) == battleState.GetType() )
            {
                this.updateMaxToughness( unitStatus, -(int)battleState.effectFactor );
            }
        }

        /// <summary>
        /// 最大体力の増減
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        /// <param name="addHp">Add hp.</param>
        public void updateMaxToughness( UnitStatus unitStatus, int addHp )
        {
            // BoostHpValue accumulates every ToughnessUp boost; the status is then updated with a
            // change of zero and the gauges redrawn.
            unitStatus.BoostHpValue = unitStatus.BoostHpValue + addHp;
            unitStatus.UpdateToughness( 0, null );
            this.UpdateParamView();
        }

        /// <summary>
        /// 再行動時の更新処理
        /// </summary>
        /// <param name="unitStatus">Unit status.</param>
        public void Regeneration( UnitStatus unitStatus )
        {
            // Only during the user's attack phase are this unit's button events re-registered; the
            // cast assumes that state's action is a UserAttackSceneStateAction.
            if( NewQuestBattleMain.Instance.currentState == QuestBattleSceneState.UserAttack )
            {
                UserAttackSceneStateAction sceneStateAction = ( UserAttackSceneStateAction )NewQuestBattleMain.Instance.sceneStateAction;
                sceneStateAction.SetMainButtonEvents( unitStatus );
            }
        }
        public void OnChangeTargetEnemy(UnitStatus unitStatus, bool showTargetUser){
            // A null target or a false flag clears the type arrows and resumes state icon cycling.
            if (unitStatus == null || !showTargetUser) {
                this.clearShowTargetSpeciality ();
            } else {
                this.showTargetSpeciality (unitStatus);
            }
        }
        public void showTargetSpeciality(UnitStatus unitStatus)
        {
            GameObject go_Arrows = this.gameObject.transform.FindChild("StatusIcon").gameObject;
            // Compares the target's card type with this unit's; a weak match shows the up arrow, a
            // strong match the down arrow, and either one hides the state icon and stops its
            // cycling via IsShowState.
            if( this.battle.battleCond.IsWeakType( unitStatus.ucard.Card.Type, this.Structure.ucard.Card.Type ) )
            {
                go_Arrows.transform.FindChild("StatusDown").gameObject.SetActive( false );
                go_Arrows.transform.FindChild("StatusUp").gameObject.SetActive( true );
                this.IsShowState = false;
                this.HideStateIcon();
            }
            else if( this.battle.battleCond.IsStrongType( unitStatus.ucard.Card.Type, this.Structure.ucard.Card.Type ) )
            {
                go_Arrows.transform.FindChild("StatusDown").gameObject.SetActive( true );
                go_Arrows.transform.FindChild("StatusUp").gameObject.SetActive( false );
                this.IsShowState = false;
                this.HideStateIcon();
            }
            else
            {
                // Neither weak nor strong: both arrows are hidden and state icons come back.
                this.clearShowTargetSpeciality();
            }
        }
        public void clearShowTargetSpeciality()
        {
            // Re-enables cycling and restarts it before hiding both arrows. When reached from
            // changeStatusIconView, startChangeIconView is still true, so the nested call returns
            // at once instead of recursing.
            this.IsShowState = true;
            this.UpdateStatusIconView();
            GameObject go_Arrows = this.gameObject.transform.FindChild("StatusIcon").gameObject;
            go_Arrows.transform.FindChild("StatusDown").gameObject.SetActive( false );
            go_Arrows.transform.FindChild("StatusUp").gameObject.SetActive( false );
        }


        /// <summary>
        /// アタックを受けた時のエフェクト
        /// </summary>
        public IEnumerator AttackedAnimation()
        {
            // A 0.2 second local punch of 0.05 on x and y; the coroutine finishes after one frame
            // while iTween runs the motion.
            iTween.PunchPosition( this.gameObject, iTween.Hash( "islocal", true, "amount", new Vector3( 0.05f, 0.05f, 0f), "time", 0.2f ) );

            yield return null;
        }
        /// <summary>
        /// 死んだときのアニメーション
        /// </summary>
        public IEnumerator DeadAnimation()
        {
            // The button stops taking touches before the down mark appears.
            this.DisableButton();

            GameObject go_down = this.transform.FindChild( "DownMark" ).gameObject;
            UIPanel down = go_down.GetComponent<UIPanel>();
            // The down mark is activated invisible, waits 1.2 seconds, then appears at double size
            // and shrinks to normal in 0.1 seconds.
            down.alpha = 0f;

            go_down.SetActive( true );

            yield return new WaitForSeconds( 1.2f );
            down.alpha = 1f;

            go_down.transform.localScale = new Vector3( 2f, 2f, 1f );
            iTween.ScaleTo( go_down, iTween.Hash(
                            "x", 1,
                            "y", 1,
                            "islocal", true,
                            "time", 0.1f,
                            "easetype", iTween.EaseType.easeInQuad
                ) );

            yield return null;
        }
        /// <summary>
        /// UI状態の初期化
        /// </summary>
        public void Hide()
        {
            // Darkens the button to 0.8 overlay alpha, heavier than the 0.4 used by DisableButton;
            // the collider is left enabled.
            this.SetOverlayAlpha( 0.8f );
        }

        /// <summary>
        /// Overlay alpha codeページ.
        /// </summary>
        /// <param name="alpha">Alpha.</param>
        public void SetOverlayAlpha( float alpha )
        {
            GameObject go_overlay = this.transform.FindChild("OverLay").gameObject;
            Color overlayColor = go_overlay.renderer.material.color;
            // Only alpha is replaced; the existing RGB of the overlay material is kept.
            go_overlay.renderer.material.color = new Color( overlayColor.r, overlayColor.g, overlayColor.b, alpha );
        }

        public void OnClicked( GameObject go )
        {
        	// Nothing happens without a click handler. The click sound is skipped during the
        	// enemy's attack, and menus are locked before the handler runs.
        	if (this.clickHandler != null) {
                if (NewQuestBattleMain.Instance.currentState != QuestBattleSceneState.EnemyAttack)
                {
                    SoundManager.Instance.PlaySE( "SE010" );
                }
                this.DisableBtnFirstClick();
                this.clickHandler( Structure );
			}
		}
        /// <summary>
        /// Disable Button
        /// </summary>
        public void DisableButton()
        {
            // BlockOverlay is hidden if it was showing, then the collider is disabled so the
            // button no longer receives touches and the overlay set to 0.4.
            GameObject blockOverlay = gameObject.transform.FindChild("BlockOverlay").gameObject;
            if (blockOverlay.activeSelf) {
                blockOverlay.SetActive (false);
            }
            this.gameObject.GetComponent<BoxCollider>().enabled = false;
            this.SetOverlayAlpha( 0.4f );
        }
        /// <summary>
        /// Enable Button
        /// </summary>
        public void EnableButton()
        {
            // Restores touches and makes the overlay fully transparent; BlockOverlay is not
            // re-shown.
            this.gameObject.GetComponent<BoxCollider>().enabled = true;
            this.SetOverlayAlpha( 0.0f );
        }

        /// <summary>
        /// Disable brick and click
        /// </summary>
        public void DisableClickButton()
        {
            UICustomFlickMessage message = this.gameObject.GetComponent<UICustomFlickMessage>();
            // Clears only the click callback name; the long-tap and flick callbacks set in
            // SkillInit stay in place, and EnableClickButton restores the same name.
            message.clickFunctionName = string.Empty;
        }
        /// <summary>
        /// Enable brick and click
        /// </summary>
        public void EnableClickButton()
        {
            UICustomFlickMessage message = this.gameObject.GetComponent<UICustomFlickMessage>();
            message.clickFunctionName = "OnClicked";
        }

        /// <summary>
        /// スキル発動しているかどうかをチェックする
        /// </summary>
        public void ToggleUseSkillImages()
        {
            // Defaults to letting CanUseSkill take curse into account; only OnDelBattleState
            // passes false.
            this.ToggleUseSkillImages (true);
        }

        public void ToggleUseSkillImages(bool checkForCurse)
        {
            GameObject go_MpFullEffect = this.gameObject.transform.FindChild("MpFullEffect").gameObject;
            bool useSkillRight = this.Structure.CanUseSkill( this.uskill1, checkForCurse );
            bool useSkillLeft = this.Structure.CanUseSkill( this.uskill2, checkForCurse );

            // The MP-full glow needs at least one usable skill and the back-effect option enabled;
            // otherwise it is turned off.
            if( ( useSkillRight  || useSkillLeft ) && Models.EnviromentOption.GetInstance().BackEffectActive )
            {
                go_MpFullEffect.SetActive( true );
            }
            else
            {
                go_MpFullEffect.SetActive( false );
            }

            // Usable skills get a white icon and pale yellow arrow, unusable ones a half-grey
            // pair; a side with no skill is left untouched.
            if( this.uskill1 != null )
            {
                UISprite skillImageSpriteRight = this.transform.FindChild("SkillIcons/IconRight/Image").GetComponent<UISprite>();
                UILabel skillArrowRight = this.transform.FindChild("SkillIcons/ArrowRight").GetComponent<UILabel>();
                if( useSkillRight )
                {
                    skillImageSpriteRight.color = new Color( 1, 1, 1 );
                    skillArrowRight.color = new Color( 1, 1, 0.6f );
                }
                else
                {
                    skillImageSpriteRight.color = new Color( 0.5f, 0.5f, 0.5f );
                    skillArrowRight.color = new Color( 0.5f, 0.5f, 0.5f );
                }
            }
            if( this.uskill2 != null )
            {
                UISprite skillImageSpriteLeft = this.transform.FindChild("SkillIcons/IconLeft/Image").GetComponent<UISprite>();
                UILabel skillArrowLeft  = this.transform.FindChild("SkillIcons/ArrowLeft").GetComponent<UILabel>();
                if( useSkillLeft )
                {
                    skillImageSpriteLeft.color = new Color( 1, 1, 1 );
                    skillArrowLeft.color = new Color( 1, 1, 0.6f );
                }
                else
                {
                    skillImageSpriteLeft.color = new Color( 0.5f, 0.5f, 0.5f );
                    skillArrowLeft.color = new Color( 0.5f, 0.5f, 0.5f );
                }
            }
        }

        /// <summary>
        /// スキル使用制限
        /// </summary>
        public void ToggleSkillRestriction( bool isRestriction )
        {
            GameObject skillRestrictionRight = this.transform.FindChild( "SkillIcons/IconRight/Restriction" ).gameObject;
            GameObject skillRestrictionLeft = this.transform.FindChild( "SkillIcons/IconLeft/Restriction" ).gameObject;

            bool rightFlg = false;
            bool leftFlg = false;
            // A side is marked when the battle condition restricts that skill or when
            // isRestriction forces both; e.g. false with only uskill2 restricted marks just the
            // left icon.
            if( this.battle.battleCond.IsSkillRestriction ( uskill1 ) || isRestriction )
            {
                rightFlg = true;
            }
            if( this.battle.battleCond.IsSkillRestriction ( uskill2 ) || isRestriction )
            {
                leftFlg = true;
            }

            skillRestrictionRight.SetActive( rightFlg );
            skillRestrictionLeft.SetActive( leftFlg );
        }
        /// <summary>
        /// Skillのアイコン更新
        /// </summary>
        public void UpdateSkillIcon()
        {
            // Each skill's icon name is written to both the button icon and the matching icon
            // inside SkillBox; a null icon name leaves both sprites as they were.
            if( this.uskill1 != null )
            {
                GameObject skillRightImage = this.transform.FindChild("SkillIcons/IconRight/Image").gameObject;
                GameObject skillRightImageSkillBox = this.transform.FindChild("SkillBox/SkillIcons/IconRight/Image").gameObject;
                CardSkillStructure skill1 = this.uskill1.Skill;
                if( skill1.SkillIcon != null )
                {
                    string skillRightImageName = skill1.SkillIcon;
                    skillRightImage.GetComponent<UISprite>().spriteName = skillRightImageName;
                    skillRightImageSkillBox.GetComponent<UISprite>().spriteName = skillRightImageName;
                }
            }
            if( this.uskill2 != null )
            {
                GameObject skillLeftImage = this.transform.FindChild("SkillIcons/IconLeft/Image").gameObject;
                GameObject skillLeftImageSkillBox = this.transform.FindChild("SkillBox/SkillIcons/IconLeft/Image").gameObject;
                CardSkillStructure skill2 = this.uskill2.Skill;
                if( skill2.SkillIcon != null )
                {
                    string skillLeftImageName = skill2.SkillIcon;
                    skillLeftImage.GetComponent<UISprite>().spriteName = skillLeftImageName;
                    skillLeftImageSkillBox.GetComponent<UISprite>().spriteName = skillLeftImageName;
                }
            }
        }
        /// <summary>
        /// スキルボックスの表示更新
        /// </summary>
        public void UpdateSkillBox()
        {
            // Resets the skill box to its idle look: stops any pin tween, zeroes the pin, hides
            // skill details and shows the default label.
            GameObject go_SkillBox = this.transform.FindChild("SkillBox").gameObject;
            GameObject go_Arrows = go_SkillBox.transform.FindChild("Arrows").gameObject;
            GameObject go_SkillIcons = go_SkillBox.transform.FindChild("SkillIcons").gameObject;
            GameObject go_pin = this.transform.FindChild("SkillBox/ClockHands/Pin").gameObject;
            GameObject go_StandardMessage = this.go_WindowSkill.transform.FindChild("DefaultLabel").gameObject;
            GameObject go_skillData = this.go_WindowSkill.transform.FindChild("SkillData").gameObject;

            // ピンのTweenアニメーションを止める
            iTween tween = go_pin.GetComponent<iTween>();
            // A pin tween left running from the previous box would keep rotating the pin after the
            // reset below.
            if (tween != null) {
                GameObject.Destroy (tween);
            }

            go_pin.transform.localRotation = Quaternion.Euler(0, 0, 0);
            go_skillData.SetActive( false );
            // 保持しているスキルがある場合
            if( this.Structure.HaveSkill ) {
                // The label text uses colour tags; its message depends on whether the unit has any
                // skill.
                UpdateText( go_StandardMessage, "[ffff99]左右フリックでスキル発動!!" );
            } else {
                UpdateText( go_StandardMessage, "[ff2424]スキルを所持していません" );
            }
            go_StandardMessage.SetActive( true );

            // 右のスキルをAnimation付きで配置する
            this.UpdateSkillRight( go_Arrows, go_SkillIcons );
            // 左のスキルをAnimation付きで配置する
            this.UpdateSkillLeft( go_Arrows, go_SkillIcons );
        }

        /// <summary>
        /// Restores the right icon to its idle layout: resting panel position, 45 scale matching
        /// PinRotateDefault, effect off. The arrow is shown and reset only when uskill1 exists.
        /// </summary>
        public void UpdateSkillRight( GameObject go_Arrows, GameObject go_skillIcons )
        {
            GameObject go_panel = go_skillIcons.transform.FindChild( "IconRight" ).gameObject;
            GameObject go_image = go_skillIcons.transform.FindChild( "IconRight/Image" ).gameObject;
            GameObject go_Arrow = go_Arrows.transform.FindChild( "ArrowRight" ).gameObject;

            // Tweenをそれぞれ停止しておく
            iTween tweenPanel = go_panel.GetComponent<iTween>();
            iTween tweenImage = go_image.GetComponent<iTween>();

            if (tweenPanel != null) {
                GameObject.Destroy (tweenPanel);
            }
            if (tweenImage != null) {
                GameObject.Destroy (tweenImage);
            }

            // These values must match what the tweens in PinRotateRight and PinRotateDefault
            // animate from and to, since they are the starting point for the next open.
            go_panel.transform.localPosition = new Vector3( 56f, 55f, 0f );
            go_image.transform.localScale = new Vector3( 45f, 45f, 1f );
            go_skillIcons.transform.FindChild( "IconRight/QuestSkillIconEffect" ).gameObject.SetActive( false );


            if ( this.uskill1 != null )
            {
                GameObject go_panelImage = go_panel.transform.FindChild( "Image" ).gameObject;
                TweenPosition tparow = go_Arrow.GetComponent<TweenPosition>();
                // The arrow's position tween is reset and the arrow put back at its rest offset of
                // 24 so a reopened box starts from the same spot.
                tparow.Reset();
                // 座標を元に戻す
                go_Arrow.transform.localPosition = new Vector3( 24f, 0f, 0f );

                if( ! this.Structure.CanUseSkill( this.uskill1 ) ) {
                    go_panelImage.GetComponent<UISprite>().color = new Color( 0.5f, 0.5f, 0.5f, 1.0f );
                } else {
                    go_panelImage.GetComponent<UISprite>().color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
                }
                go_panel.SetActive( true );
                go_Arrow.SetActive( true );
            }
            else
            {
                // なかったらスキルを非表示
                go_panel.SetActive( false );
                go_Arrow.SetActive( false );
            }
        }
        /// <summary>
        /// Mirror of UpdateSkillRight for uskill2, with negated x offsets for the panel and arrow.
        /// </summary>
        public void UpdateSkillLeft( GameObject go_Arrows, GameObject go_skillIcons )
        {
            GameObject go_panel = go_skillIcons.transform.FindChild( "IconLeft" ).gameObject;
            GameObject go_image = go_skillIcons.transform.FindChild( "IconLeft/Image" ).gameObject;
            GameObject go_Arrow = go_Arrows.transform.FindChild( "ArrowLeft" ).gameObject;

            // Tweenをそれぞれ停止しておく
            iTween tweenPanel = go_panel.GetComponent<iTween>();
            iTween tweenImage = go_image.GetComponent<iTween>();

            if (tweenPanel != null) {
                GameObject.Destroy (tweenPanel);
            }
            if (tweenImage != null) {
                GameObject.Destroy (tweenImage);
            }

            go_panel.transform.localPosition = new Vector3( -56f, 55f, 0f );
            go_image.transform.localScale = new Vector3( 45f, 45f, 1f );
            go_skillIcons.transform.FindChild( "IconLeft/QuestSkillIconEffect" ).gameObject.SetActive( false );

            if( this.uskill2 != null )
            {
                GameObject go_panelImage = go_panel.transform.FindChild( "Image" ).gameObject;
                TweenPosition tparow = go_Arrow.GetComponent<TweenPosition>();
                tparow.Reset();
                // 座標を元に戻す
                go_Arrow.transform.localPosition = new Vector3( -24f, 0f, 0f );

                if( ! this.Structure.CanUseSkill( this.uskill2 ) ) {
                    go_panelImage.GetComponent<UISprite>().color = new Color( 0.5f, 0.5f, 0.5f, 1.0f );
                } else {
                    go_panelImage.GetComponent<UISprite>().color = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
                }

                go_panel.SetActive( true );
                go_Arrow.SetActive( true );
            }
            else
            {
                // なかったらスキルを非表示
                go_panel.SetActive( false );
                go_Arrow.SetActive( false );
            }
        }

        /// <summary>
        /// Flickのメッセージコンポーネントの取得
        /// </summary>
        /// <value>The get flick message.</value>
        public UICustomFlickMessage GetFlickMessage
        {
            // Looks the component up on every access rather than caching it; it is null until
            // SkillInit has run.
            get {
                return this.gameObject.GetComponent<UICustomFlickMessage>();
            }
        }
        public void FlickDisable()
        {
            UICustomFlickMessage flickMessage = this.GetFlickMessage;
            // Does nothing before SkillInit has added the component.
            if( flickMessage == null ) return;

            flickMessage.enable = false;
        }
        public void FlickEnable()
        {
            UICustomFlickMessage flickMessage = this.GetFlickMessage;
            if( flickMessage == null ) return;

            flickMessage.enable = true;
        }
        /// <summary>
        /// スキルボックスのシーケンスコントロール
        /// </summary>
        public void OnUpdateSkill()
        {
            // Skips until SkillInit has added the flick component.
            if( GetFlickMessage == null ) return;

            // フリック中
            if( GetFlickMessage.IsFlick )
            {
                Vector3 mouse = UnityEngine.Input.mousePosition;
                Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint( mouse );

                GameObject go_pin = this.transform.FindChild("SkillBox/ClockHands/Pin").gameObject;
                GameObject go_skillIcons = this.transform.FindChild("SkillBox/SkillIcons").gameObject;

                GameObject go_StandardMessage = this.go_WindowSkill.transform.FindChild("DefaultLabel").gameObject;
                GameObject go_skillData = this.go_WindowSkill.transform.FindChild("SkillData").gameObject;


                // Positive when the pointer has moved left of the touch start, negative when it
                // has moved right; touchPosition is captured in OnLongTapStart.
                float dist = touchPosition.x - mouseWorldPos.x; // 距離を計算
                // Past the threshold to the right selects uskill1: e.g. touch x 0.0 and pointer x
                // 0.25 give dist -0.25 < -0.18. Entering a new side resets the pin state so a
                // rotation is requested.
                if( dist < -flickDistance && this.uskill1 != null )
                {
                    // 左から右にフリックしている
                    if( this.skillDisplayState != SkillDisplayState.Skill1 )
                    {
                        this.skillDisplayState = SkillDisplayState.Skill1;
                        this.skillPinState = SkillPinState.Still;
                        this.SetSkillData( go_skillData, this.uskill1 );
                        go_StandardMessage.SetActive( false );
                        go_skillData.SetActive( true );
                    }
                    // Repeats the rotation request on each call until the tween's onstart callback
                    // has marked the pin as Moved.
                    if( this.skillPinState != SkillPinState.Moved )
                    {
                        StartCoroutine( this.PinRotateRight( go_pin, go_skillIcons ) );
                    }
                }
                else if( dist > flickDistance && this.uskill2 != null )
                {
                    // 右から左にフリックしている
                    if( this.skillDisplayState != SkillDisplayState.Skill2 )
                    {
                        this.skillDisplayState = SkillDisplayState.Skill2;
                        this.skillPinState = SkillPinState.Still;
                        this.SetSkillData( go_skillData, this.uskill2 );
                        go_StandardMessage.SetActive( false );
                        go_skillData.SetActive( true );
                    }
                    if( this.skillPinState != SkillPinState.Moved )
                    {
                        StartCoroutine( this.PinRotateLeft( go_pin, go_skillIcons ) );
                    }
                }
                // ピンが動いている かつ デフォルトでない
                else if( go_pin.transform.localRotation.z != 0 )
                {
                    if( this.skillDisplayState != SkillDisplayState.None )
                    {
                        this.skillDisplayState = SkillDisplayState.None;
                        this.skillPinState = SkillPinState.Still;
                        go_skillData.SetActive( false );
                        go_StandardMessage.SetActive( true );
                    }
                    if( this.skillPinState != SkillPinState.Moved )
                    {
                        StartCoroutine( this.PinRotateDefault( go_pin, go_skillIcons ) );
                    }
                }
            }
            else
            {
                // フリックしていない且つ、ピンが初期化されていない
                if( this.skillDisplayState != SkillDisplayState.None )
                {
                    // Once the finger is no longer flicking, the pin snaps back to zero without
                    // animation and both states reset.
                    GameObject go_pin = this.transform.FindChild("SkillBox/ClockHands/Pin").gameObject;
                    if( go_pin != null ) 
                    {
                        go_pin.transform.localRotation = Quaternion.identity;
                    }
                    this.skillDisplayState = SkillDisplayState.None;
                    this.skillPinState = SkillPinState.Still;
                }
            }
        }
        /// <summary>
        /// ピンの回転アニメーション開始時の処理
        /// </summary>
        public void OnStartPinRotate()
        {
            // Called by iTween through the onstart option of the three rotation tweens below.
            this.skillPinState = SkillPinState.Moved;
        }
        public IEnumerator PinRotateRight( GameObject go_pin, GameObject go_skillIcons )
        {
            // Turns the pin to -90 degrees over 0.7 seconds; the right icon grows to 60 only when
            // uskill1 is usable, and its effect appears only if the back-effect option is on.
            iTween.RotateTo( go_pin, iTween.Hash(
                "z", -90,
                "time", 0.7f,
                "easetype", iTween.EaseType.easeOutBack,
                "onstart", "OnStartPinRotate",
                "onstarttarget", gameObject
            ) );

            GameObject go_iconImage = go_skillIcons.transform.FindChild("IconRight/Image").gameObject;
            if( this.Structure.CanUseSkill( this.uskill1 ) )
            {
                iTween.ScaleTo( go_iconImage, iTween.Hash( "x", 60, "y", 60, "time", 0.4f ) );
                if (Models.EnviromentOption.GetInstance().BackEffectActive)
                {
                    go_skillIcons.transform.FindChild( "IconRight/QuestSkillIconEffect" ).gameObject.SetActive( true );
                }
            }

            yield return null;
        }
        public IEnumerator PinRotateLeft( GameObject go_pin, GameObject go_skillIcons )
        {
            // Mirror of PinRotateRight, turning to +90 degrees and enlarging the left icon when
            // uskill2 is usable.
            iTween.RotateTo( go_pin, iTween.Hash(
                "z", 90,
                "time", 0.7f,
                "easetype", iTween.EaseType.easeOutBack,
                "onstart", "OnStartPinRotate",
                "onstarttarget", gameObject
            ) );

            GameObject go_iconImage = go_skillIcons.transform.FindChild("IconLeft/Image").gameObject;
            if( this.Structure.CanUseSkill( this.uskill2 ) )
            {
                iTween.ScaleTo( go_iconImage, iTween.Hash( "x", 60, "y", 60, "time", 0.4f ) );
                if (Models.EnviromentOption.GetInstance().BackEffectActive)
                {
                    go_skillIcons.transform.FindChild( "IconLeft/QuestSkillIconEffect" ).gameObject.SetActive( true );
                }
            }

            yield return null;
        }
        public IEnumerator PinRotateDefault( GameObject go_pin, GameObject go_skillIcons )
        {
            // Returns the pin to zero and both icons to the idle size of 45, and turns off both
            // icon effects regardless of which side was selected.
            iTween.RotateTo( go_pin, iTween.Hash(
                "z", 0,
                "time", 0.7f,
                "easetype", iTween.EaseType.easeOutBack,
                "onstart", "OnStartPinRotate",
                "onstarttarget", gameObject
                ) );

			go_skillIcons.transform.FindChild( "IconRight/QuestSkillIconEffect" ).gameObject.SetActive( false );
			go_skillIcons.transform.FindChild( "IconLeft/QuestSkillIconEffect" ).gameObject.SetActive( false );

            GameObject go_iconRightImage = go_skillIcons.transform.FindChild("IconRight/Image").gameObject;
            GameObject go_iconLeftImage = go_skillIcons.transform.FindChild("IconLeft/Image").gameObject;

            iTween.ScaleTo( go_iconRightImage, iTween.Hash( "x", 45, "y", 45, "time", 0.4f ) );
            iTween.ScaleTo( go_iconLeftImage, iTween.Hash( "x", 45, "y", 45, "time", 0.4f ) );

            yield return null;
        }

        /// <summary>
        /// スキルデータのセット
        /// </summary>
        public void SetSkillData( GameObject go_skillData, UserCardSkillStructure uSkill )
        {
            GameObject go_skillName = go_skillData.transform.FindChild("SkillName").gameObject;
            GameObject go_skillInfo = go_skillData.transform.FindChild("SkillInfo").gameObject;
            CardSkillStructure skill = uSkill.Skill;


            // With an MpReduce state the displayed cost drops by one, but never below 1: a cost of
            // 3 shows 2, a cost of 1 stays 1.
            int baseMpCost = skill.UseMp;
            if (Structure.HaveState<MpReduce>() && baseMpCost > 1)
            {
                baseMpCost--;
            }

            // The first matching case picks the label: usable shows current MP and MP after use,
            // e.g. "MP20→17" for cost 3; otherwise curse, then restriction, and finally a lack of
            // MP.
            if( this.Structure.CanUseSkill( uSkill ) )
            {
                this.UpdateText( go_skillName, string.Format( "{0} Lv{1} [33ccff]MP{2}→[ff2424]{3}", skill.Name, uSkill.Level, this.Structure.UseSkillCurrentMp, this.Structure.UseSkillCurrentMp - baseMpCost ) );
            }
            else if( this.Structure.HaveState<Curse>() )
            {
                this.UpdateText( go_skillName, string.Format( "{0} Lv{1} [ff2424]消費MP{2}[呪い]", skill.Name, uSkill.Level, baseMpCost ) );
            }
            else if( this.battle.battleCond.IsSkillRestriction( uSkill ) )
            {
            	this.UpdateText( go_skillName, string.Format( "{0} Lv{1} [ff2424]消費MP{2}[制限中]", skill.Name, uSkill.Level, baseMpCost ) );
            }
            else
            {
                this.UpdateText( go_skillName, string.Format( "{0} Lv{1} [33ccff]消費MP{2} [ff2424]MP不足", skill.Name, uSkill.Level, baseMpCost ) );
            }
            this.UpdateText( go_skillInfo, uSkill.Desc );
            // Descriptions longer than 30 characters are drawn at scale 9 instead of 11 so they
            // fit.
            if (uSkill.Desc.Length > 30)
            {
                go_skillInfo.transform.localScale = new Vector3( 9, 9, 1 );
            }
            else
            {
                go_skillInfo.transform.localScale = new Vector3( 11, 11, 1 );
            }
        }
        /// <summary>
        /// Longタップのスタートの処理
        /// </summary>
        /// <returns>The long tap start.</returns>
        /// <param name="go">Go.</param>
        public IEnumerator OnLongTapStart( GameObject go )
        {
            // The touch count is read before the wait, so a second finger added during the 0.3
            // seconds does not block the skill box.
            int touchCount = UnityEngine.Input.touchCount;
            UICustomFlickMessage flickMessage = this.GetFlickMessage;

            this.touchPosition = flickMessage.touchPosition;

            // 押している時間が0.3秒以下だと反応しない
            yield return new WaitForSeconds( 0.3f );

            // After the wait the press stops counting as a click.
            flickMessage.IsClick = false;

            // 1タッチしか反応しないように
            if( flickMessage.IsFlick && touchCount < 2 )
            {
                // スキルボックスを表示させる
                this.ToggleSkillBox( true );
            }

            // Set even when the box was not opened, so a waiting OnLongTapEnd can always finish.
            this.IsLongTapOnEnd = true;
            Logger.Log("OnLongTapStart");

            yield return null;
        }
        /// <summary>
        /// Longタップ離したときの処理
        /// </summary>
        /// <returns>The long tap end.</returns>
        /// <param name="go">Go.</param>
        public IEnumerator OnLongTapEnd( GameObject go )
        {
            UICustomFlickMessage flickMessage = this.GetFlickMessage;
            // スキルが選択されるまで待機
            while( !this.IsLongTapOnEnd || flickMessage.IsFlick )
            {
                yield return null;
            }
            // スキルボックスの非表示
            this.ToggleSkillBox( false );
            this.IsLongTapOnEnd = false;
            Logger.Log("OnLongTapEnd");
            yield return null;
        }
        /// <summary>
        /// スキルボックスのActive操作
        /// </summary>
        /// <param name="flg">If set to <c>true</c> flg.</param>
        public void ToggleSkillBox( bool flg )
        {
            // 更新処理
            if( flg )
            {
                // Only the opening path refreshes the box content, so it always starts from its
                // idle layout.
                this.UpdateSkillBox();
            }
            GameObject go_SkillBox = this.transform.FindChild("SkillBox").gameObject;
            go_SkillBox.SetActive( flg );
            this.go_WindowSkill.SetActive( flg );
        }

        /// <summary>
        /// 右フリックが有効か判定
        /// </summary>
        /// <value><c>true</c> if this instance is flick right active; otherwise, <c>false</c>.</value>
        public bool IsFlickRightActive
        {
            // True only when CanUseSkill accepts uskill1 for this unit.
            get {
                if( this.Structure.CanUseSkill( this.uskill1 ) ) {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 左フリックが有効か判定
        /// </summary>
        /// <value><c>true</c> if this instance is flick left active; otherwise, <c>false</c>.</value>
        public bool IsFlickLeftActive
        {
            get {
                if( this.Structure.CanUseSkill( this.uskill2 ) ) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 右フリックした時の処理
        /// </summary>
        /// <param name="go">Go.</param>
        public void OnFlickRight( GameObject go )
        {
            // The skill box is scheduled to close on every right flick, even when the skill cannot
            // be used.
            StartCoroutine( this.OnLongTapEnd( this.gameObject ) );
            // スキルの発動が無かったら処理を終了
            if( !this.IsFlickRightActive ) {
                return;
            }

            Logger.Log("flick right");
            if( flickRightHandler != null )
            {
                this.DisableBtnFirstClick();
                flickRightHandler( Structure );
            }
        }
        /// <summary>
        /// 左フリックした時の処理
        /// </summary>
        /// <param name="go">Go.</param>
        public void OnFlickLeft( GameObject go )
        {
            // Same flow as OnFlickRight, using uskill2 and flickLeftHandler.
            StartCoroutine( this.OnLongTapEnd( this.gameObject ) );
            // スキルの発動が無かったら処理を終了
            if( !this.IsFlickLeftActive ) {
                return;
            }

            Logger.Log("flick left");
            if( flickLeftHandler != null )
            {
                this.DisableBtnFirstClick();
                flickLeftHandler( Structure );
            }
        }

        /// <summary>
        /// 盾 ブロック時のモーション
        /// </summary>
        /// <returns>The blocking animation.</returns>
        public IEnumerator ShowBlockingAnimation()
        {
            // Shows the block animation child for 0.6 seconds while a separate moving effect is
            // spawned.
            GameObject blockAnimation = this.gameObject.transform.FindChild( "QuestBattle_Block_SS_ssa" ).gameObject;
            blockAnimation.SetActive( true );

            StartCoroutine( CreateBlockingMoveEffect() );

            yield return new WaitForSeconds( 0.6f );

            blockAnimation.SetActive( false );

            yield return null;
        }

        /// <summary>
        /// 生成
        /// </summary>
        public IEnumerator CreateBlockingMoveEffect()
        {
            // The effect is a sibling of this button, starts at its world position, moves to local
            // (136, 23) over 0.4 seconds and is destroyed after 3 seconds.
            GameObject go = (GameObject)Instantiate( this.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BlockingMoveEffect") );
            go.transform.parent = this.gameObject.transform.parent;
            go.transform.position = this.gameObject.transform.position;
            go.transform.localScale = new Vector3( 2.4f, 2.4f, 2.4f );

            iTween.MoveTo( go, iTween.Hash(
                "x", 136,
                "y", 23,
                "islocal", true,
                "time", 0.4f,
                "easetype", iTween.EaseType.linear
            ) );

            yield return new WaitForSeconds( 3f );

            Destroy( go );
        }

        public void OnDestroy()
        {
            // Guarded because Init may never have run, leaving Structure null.
            if( this.Structure != null )
            {
                this.Structure.updateToughnessHandler -= new UpdateToughnessHandler( OnUpdateToughness );
                this.Structure.updateMaxToughnessHandler -= new UpdateMaxToughnessHandler( OnUpdateMaxToughness );
                this.Structure.updateMpHandler -= new UpdateMpHandler( OnUpdateMp );
                this.Structure.updateEndActionHandler -= new UpdateEndActionHandler( OnUpdateEndAction );
                this.Structure.addBattleStateHandler -= new AddBattleStateHandler( OnAddBattleState );
                this.Structure.delBattleStateHandler -= new DelBattleStateHandler( OnDelBattleState );
                this.Structure.regenerateHandler -= new RegenerateHandler (this.Regeneration);
            }
        }

        public void DisableBtnFirstClick()
        {
            // メニューの処理を禁止する
            this.StartCoroutine(NewQuestBattleMain.Instance.disableGlobalMenuBtn (false));
            this.StartCoroutine(NewQuestBattleMain.Instance.disableItemMenuBtn (false));

            // バトル開始時にLeaderSkillの使用制限が満たされていなかったら、マギアゲージをタップ不可にしておく
            if (this.battle.leaderSkillGauge >= battle.maxLeaderSkillGauge && this.battle.CanUseLeaderSkill) {
                GameObject magicGaugeObject = NewQuestBattleMain.Instance.go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
                MagiaBreakGauge magicGauge = magicGaugeObject.GetComponent<MagiaBreakGauge> ();
                this.StartCoroutine (magicGauge.disableButton()); 
            }
        }

        public void UpdateStatusIconView()
        {
            // Resetting to -1 makes the next cycle show the first viewable state, and zeroing the
            // timer gives it a full interval on screen.
            this.statusIconViewIndex = -1;
            this.statusIconViewUpdateDelta = 0;
            if (Structure.IsAlive)
            {
                StartCoroutine(this.changeStatusIconView());
            }
            else
            {
                // Dead units show no state icon.
                this.HideStateIcon();
            }
        }

        public List<BattleStateBase> GetViewableStates()
        {
            // Keeps only states with an icon sprite name and showEffect enabled; an empty state
            // list returns an empty list.
            List<BattleStateBase> states = this.Structure.GetAllState();
            List<BattleStateBase> viewableStates = new List<BattleStateBase>();
            if (states.Count == 0)
            {
                return viewableStates;
            }

            for (int i = 0; i < states.Count; i++)
            {
                if (string.IsNullOrEmpty(states[i].iconSpriteName))
                {
                    continue;
                }
                if (!states[i].showEffect)
                {
                    continue;
                }

                viewableStates.Add(states[i]);
            }

            return viewableStates;
        }

        public IEnumerator changeStatusIconView()
        {
            // Guard against re-entry: the body runs to completion when started, because its only
            // yields are at the exits, and clearShowTargetSpeciality calls back into this method
            // while the flag is still set.
            if (this.startChangeIconView)
            {
                yield break;
            }
            this.startChangeIconView = true;

            List<BattleStateBase> stateList = this.GetViewableStates();
            GameObject go_state = this.transform.FindChild("StatusIcon/Status").gameObject;
            UISprite sprite = go_state.transform.FindChild("Image").gameObject.GetComponent<UISprite>();
            // With no viewable states the icon is hidden and the type arrows for the current
            // target enemy are shown or cleared instead.
            if (stateList.Count <= 0)
            {
                bool showTargetEnemyIcon = this.battle.showTargetEnemyIcon;
                UnitStatus unitStatus = this.battle.GetTargetEnemy();
                go_state.SetActive(false);
                if (unitStatus == null
                    || !showTargetEnemyIcon)
                {
                    this.clearShowTargetSpeciality();
                }
                else
                {
                    this.showTargetSpeciality(unitStatus);
                }
                // Cleared here as well as below, since this early exit would otherwise leave
                // cycling blocked.
                this.startChangeIconView = false;

                yield break;
            }

            // Advances cyclically: with three states the index goes 0, 1, 2, 0; an index left over
            // from a longer list also wraps to 0.
            if (this.statusIconViewIndex + 1 >= stateList.Count)
            {
                this.statusIconViewIndex = 0;
            }
            else
            {
                this.statusIconViewIndex++;
            }
            
            sprite.spriteName = stateList[this.statusIconViewIndex].iconSpriteName;
            go_state.SetActive(true);
            this.startChangeIconView = false;

            yield return null;
        }

        public void HideStateIcon()
        {
            GameObject go_state = this.transform.FindChild("StatusIcon/Status").gameObject;
            go_state.SetActive(false);
        }

        public void OnUpdateState()
        {
            // The timer grows by frame time until it exceeds the 1.5 second interval, then resets
            // and advances to the next icon, so each state stays up for slightly over 1.5 seconds.
            if (this.statusIconViewUpdateDelta > this.statusIconViewUpdateInterval)
            {
                this.statusIconViewUpdateDelta = 0;
                StartCoroutine(this.changeStatusIconView());
            }
            else
            {
                this.statusIconViewUpdateDelta += Time.deltaTime;
            }
        }
    }
}
