/*
 * Shows the leader-skill gauge and a button that starts the leader skill. Awake wires the button's
 * click to startLeaderSkill with its collider off; Init must then bind the battle, subscribe to
 * its gauge-change event, and set the icon, fill and effects. OnDestroy removes that subscription.
 * enableButton and disableButton slide the button in and out with iTween and switch its collider,
 * and disableButton hides the button after the slide unless it was enabled again meanwhile.
 */
using UnityEngine;
using System.Collections;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using Models;

namespace C.NewQuestBattle.ViewModel
{
    public class MagiaBreakGauge : drataLorSceneBehaviour
    {
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;
        private GameObject go_magi;

        public void Awake()
        {
            go_magi = transform.FindChild("Magi").gameObject;
            SetButtonEvent(go_magi, "OnClick", this.gameObject, "startLeaderSkill", false);
            go_magi.GetComponent<BoxCollider>().enabled = false;
        }

        public void Init()
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();
            // Paired with the removal in OnDestroy so the battle stops calling into this component
            // once it is destroyed.
            battle.updateLeaderSkillGaugeHandler += new QuestBattle.UpdateLeaderSkillGaugeHandler(OnUpdateLeaderSkillGauge);
            UpdateLeaderSkillIcon();
            UpdateView();
            switchMagiEffect();
        }

        public IEnumerator startLeaderSkill()
        {
            if (!battle.CanUseLeaderSkill) yield break;
            NewQuestBattleMain.Instance.StartLeaderSkill();
            yield return null;
        }

        public void OnUpdateLeaderSkillGauge(int updated)
        {
            UpdateView();
        }

        public void UpdateView()
        {
            if (battle == null) return;
            var effect = gameObject.transform.FindChild("MagiaBreakGaugeEffect").gameObject;
            // The glow shows only when the gauge is full, at least one unit has a leader skill,
            // and background effects are on.
            if (battle.leaderSkillGauge >= battle.maxLeaderSkillGauge && battle.GetHaveLeaderSkillUnits().Count > 0 && EnviromentOption.GetInstance().BackEffectActive)
            {
                effect.SetActive(true);
            }
            else
            {
                effect.SetActive(false);
            }
            // The fill is a ratio sent to a SetValueF receiver on this object, e.g. gauge 50 of
            // max 100 sends 0.5.
            SendMessage("SetValueF", (float)battle.leaderSkillGauge / (float)battle.maxLeaderSkillGauge);
        }

        public void OnDestroy()
        {
            if (battle != null)
            {
                battle.updateLeaderSkillGaugeHandler -= new QuestBattle.UpdateLeaderSkillGaugeHandler(OnUpdateLeaderSkillGauge);
            }
        }

        public void UpdateLeaderSkillIcon()
        {
            var units = battle.GetHaveLeaderSkillUnits();
            if (units.Count == 0) return;

            // The icon comes from the first unit with a leader skill; with none, the icon is left
            // unchanged.
            var leaderSkillStructure = units[0].ucard.LeaderSkill;

            var icon = gameObject.transform.FindChild("Magi/Inner/Icon").gameObject;
            icon.GetComponent<UISprite>().spriteName = leaderSkillStructure.IconSpriteName;
        }

        public IEnumerator enableButton()
        {
            var tween = go_magi.GetComponent<iTween>();
            // A running iTween is removed first so the new slide does not fight an old one; this
            // slide goes to local x 0, while disableButton goes to x 80.
            if (tween != null) Destroy(tween);
            go_magi.SetActive(true);
            go_magi.GetComponent<BoxCollider>().enabled = true;
            iTween.MoveTo(go_magi, iTween.Hash(
                "x", 0,
                "islocal", true,
                "time", 1.5f
                ));
            yield return null;
        }

        public IEnumerator disableButton()
        {
            var tween = go_magi.GetComponent<iTween>();
            if (tween != null) Destroy(tween);
            go_magi.GetComponent<BoxCollider>().enabled = false;
            iTween.MoveTo(go_magi, iTween.Hash(
                "x", 80,
                "islocal", true,
                "time", 1.5f
                ));
            // Waits out the tween, then hides the button unless enableButton re-enabled its collider.
            yield return new WaitForSeconds(1.5f);
            if (!go_magi.GetComponent<BoxCollider>().enabled) go_magi.SetActive(false);
            yield return null;
        }

        public void switchMagiEffect()
        {
            var option = EnviromentOption.GetInstance();
            var beam = go_magi.transform.FindChild("Inner/MpMaxMoveEffect").gameObject;
            beam.SetActive(option.BackEffectActive);
        }
    }
}
