/*
 * Shows own units' card abilities as a cut-in on turn 1 only; later turns pass straight through.
 * ShowUnits collects units that have abilities, sets checkOK and starts showUnitAbility. That
 * coroutine fills one prefab child per ability with the unit's portrait, then reveals the children
 * one by one with a skill effect, sound and ability name. It then enables fades and sets cutinOK.
 * IsEnd waits for checkOK and for either no ability units or cutinOK. OnEnd then picks the first
 * attack state.
 */
using C.NewQuestBattle.ViewModel;
using C.NewQuestBattle.Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
    public class ShowAbilityEffectSceneStateAction : QuestBattleSceneStateActionBase
    {
        /// <summary>
        /// checkOK marks that the ability scan ran or was skipped, and cutinOK marks that the
        /// cut-in finished.
        /// </summary>
        bool checkOK = false;
        bool cutinOK = false;

        public ShowAbilityEffectSceneStateAction(NewQuestBattleMain context) : base(context){}

        /// <summary>
        /// ステートを実行する前にやりたいこと書く
        /// </summary>
        public override IEnumerator Start()
        {
            // On any turn other than 1, checkOK is set at once and AbilityCutInCards stays empty,
            // so IsEnd passes straight away.
            if (Quest.battle.currentTurn == 1)
            {
                ShowUnits();
            } else {
                checkOK = true;
            }
            yield return null;
        }

        /// <summary>
        /// Units that have at least one card ability, in deck order. It is filled only by
        /// ShowUnits.
        /// </summary>
        List<UnitStatus> AbilityCutInCards = new List<UnitStatus>{};
        public void ShowUnits()
        {
            for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++) {
                var status = Quest.battle.OwnUnitStatuses[i];
                if (status == null) continue;

                if (status.ucard.CardAbilities.Count > 0)
                {
                    AbilityCutInCards.Add(status);
                }
            }

            // checkOK is raised before the coroutine starts. With a non-empty list, IsEnd
            // therefore waits for cutinOK.
            checkOK = true;
            if (AbilityCutInCards.Count > 0)
            {
                G.Instance.StartCoroutine(showUnitAbility());
            }
        }

        public IEnumerator showUnitAbility()
        {
            // If instantiation yields null, the reveal is skipped but cutinOK is still set below.
            GameObject AbilityCutIn = Quest.GetInstantiate((GameObject)Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Skill/AbilityCutIn"));

            if (AbilityCutIn != null)
            {
                AbilityCutIn.transform.parent = Quest.go_BattleArea.transform;
                AbilityCutIn.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                AbilityCutIn.transform.localPosition = new Vector3(16,198,-100);

                yield return new WaitForSeconds(0.1f);

                // The child index runs over every ability of every unit. For example, unit A with
                // 2 abilities and unit B with 1 gives children 0 and 1 A's portrait and child 2
                // B's, with UnitStatusAbilitys = [A, A, B].
                int abilityAddCount = 0;
                List<UnitStatus> UnitStatusAbilitys = new List<UnitStatus>();

                for (int i=0; i < AbilityCutInCards.Count; i++)
                {
                    Utility.Interfaces.ModelsUnitInterface ucard = AbilityCutInCards[i].ucard;

                    for (int a=0; a < ucard.CardAbilities.Count;a++ )
                    {
                        List<BattleActionBase> actions = ucard.CardAbilities[a].GetActions();
                        
                        UnitStatusAbilitys.Add(AbilityCutInCards[i]);

                        // The prefab needs at least as many children as there are abilities in
                        // total, because GetChild is indexed by the running count.
                        GameObject go = AbilityCutIn.transform.GetChild(abilityAddCount).gameObject;
                        UITexture CharaImage = go.transform.FindChild("AbilityCutinCommon/face/CharaImage").GetComponent<UITexture>();
                        // The portrait texture is copied from the main button at the unit's deck
                        // position.
                        CharaImage.mainTexture = Quest.go_MainButtons[AbilityCutInCards[i].deckPosition].transform.FindChild("CharaImage").GetComponent<UITexture>().mainTexture;

                        abilityAddCount++;
                    }
                }

                if (AbilityCutIn.transform.childCount > 0)
                {
                    string beforeUcardId = string.Empty;

                    // The loop is bounded by both the entry list and the child count.
                    for (int i=0; (i < UnitStatusAbilitys.Count) && (i < AbilityCutIn.transform.childCount);i++)
                    {
                        Utility.Interfaces.ModelsUnitInterface ucard = UnitStatusAbilitys[i].ucard;
                        List<BattleActionBase> actions = new List<BattleActionBase>();

                        // A unit's first entry shows ability 0 and an immediately repeated entry
                        // for the same card Id shows ability 1. For [A, A, B] that gives A→0, A→1,
                        // B→0.
                        if (beforeUcardId != ucard.Id)
                        {
                            actions = ucard.CardAbilities[0].GetActions();
                        }
                        else
                        {
                            actions = ucard.CardAbilities[1].GetActions();
                        }

                        beforeUcardId = ucard.Id;

                        // Each reveal is spaced 0.2 seconds after the previous one.
                        yield return new WaitForSeconds(0.2f);
                        UnitObject unit = Quest.GetUnitObject(UnitStatusAbilitys[i]);

                        Quest.StartCoroutine(unit.showUseSkillEffect());
                        SoundManager.Instance.PlaySE("SE025");
                        GameObject go = AbilityCutIn.transform.GetChild(i).gameObject;
                        // The label shows the ability name of the first action, after a leading
                        // newline.
                        go.transform.FindChild("AbilityCutinCommon/text").GetComponent<UILabel>().text = string.Format("\n{0}",actions[0].Ability.Name); 

                        go.SetActive(true);
                    }

                    int childIndex = 0;

                    // Children are looked up by name as "1", "2" and so on. Only the active ones
                    // have fades enabled on their first three grandchildren.
                    while ( childIndex < AbilityCutIn.transform.childCount)
                    {
                        Transform tf = AbilityCutIn.transform.FindChild((childIndex+1).ToString());
                        if (tf != null)
                        {
                            if (tf.gameObject.activeSelf)
                            {
                                tf.transform.GetChild(0).GetChild(0).GetComponent<TweenAlpha>().enabled = true;
                                tf.transform.GetChild(0).GetChild(1).GetComponent<TweenAlpha>().enabled = true;
                                tf.transform.GetChild(0).GetChild(2).GetComponent<TweenAlpha>().enabled = true;                            
                            }
                        }
                        childIndex++;
                    }

                    // The title fades too, and a 1 second wait follows before the cut-in is marked
                    // done.
                    AbilityCutIn.transform.FindChild("title").GetComponent<TweenAlpha>().enabled = true;
                    yield return new WaitForSeconds(1.0f);
                }
            }

            cutinOK = true;
            yield return null;
        }

        /// <summary>
        /// 自動遷移ステートだけど次のステートへの遷移条件を書いている
        /// </summary>
        /// <returns><c>true</c>, if end was ised, <c>false</c> otherwise.</returns>
        public override bool IsEnd()
        {
            // The state ends when the scan is done and either there is nothing to show or the
            // cut-in has finished.
            if (
                (checkOK == true)
                && (
                ((AbilityCutInCards.Count == 0)) 
                || (cutinOK == true)
                )
            )
                {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// ステートの遷移が行われた時にステートが行うアクション
        /// </summary>
        public override void OnEnd()
        {
            // In pvp the enemy may attack first. Otherwise the chain is the same as for other
            // quests: berserker, jump, then auto or manual user attack.
            if (Quest.battle.quest.QuestType == "pvp")
            {
                if (Quest.EnemiesAttackFirst)
                {
                    nextState = QuestBattleSceneState.EnemyAttack;
                }
                else if (Quest.battle.NeedToUseBerserkerUserAttack())
                {
                    nextState = QuestBattleSceneState.BerserkerUserAttack;
                }
                else if (Quest.battle.NeedToUseJumpUnitAttack())
                {
                    nextState = QuestBattleSceneState.JumpUnitAttack;
                }
                else if (Quest.battle.isAutoBattle)
                {
                    nextState = QuestBattleSceneState.AutoUserAttack;
                }
                else
                {
                    nextState = QuestBattleSceneState.UserAttack;
                }
            }
            else if (Quest.battle.NeedToUseBerserkerUserAttack())
            {
                nextState = QuestBattleSceneState.BerserkerUserAttack;
            }
            else if (Quest.battle.NeedToUseJumpUnitAttack())
            {
                nextState = QuestBattleSceneState.JumpUnitAttack;
            }
            else if (Quest.battle.isAutoBattle)
            {
                nextState = QuestBattleSceneState.AutoUserAttack;
            }
            else
            {
                nextState = QuestBattleSceneState.UserAttack;
            }
        }
    }
}
