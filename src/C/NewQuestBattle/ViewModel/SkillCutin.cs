/*
 * Plays a skill cut-in over the battle screen. Init stores the acting unit and skill and caches
 * two child objects. Appear then halves the BGM, fills the portrait and skill name, and starts a
 * chain of coroutines in which each step starts the next after a fixed wait: name fade-in, voice,
 * butterfly effect, white flash, then fade-out. At the end, the shared
 * NewQuestBattleMain.Instance.SkillCutinUnitStatuses list picks the path: with more than one unit
 * a stack of small unit cut-ins plays and the combo count is raised, otherwise the background
 * fades at once. Both paths end in DestorySkillCutin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel
{
    public class SkillCutin : drataLorBehaviour
    {
        public GameObject go_MainCutin;

        public GameObject go_Background;
        private GameObject go_thumb;
        private GameObject go_skillName;

        public List<GameObject> go_CutinUnits;

        public GameObject go_ButterflyEffect;
        public GameObject go_ThunderEffectTop;
        public GameObject go_ThunderEffectBottom;
        public GameObject go_WhiteFlash;

        public UnitStatus Structure;
        public UserCardSkillStructure USkill;
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public bool IsSkillCutinDestroy;
        public bool IsSingleCutin;

        /// <summary>
        /// Height of the portrait's clip rectangle. showMainCutin grows it from 0.1 to just over 80
        /// so the portrait opens from a thin strip; it is never reset, so the reveal runs once per
        /// instance.
        /// </summary>
        float maskRange = 0.1f;

        /// <summary>
        /// Must run before Appear, because Appear, UpdateView and every coroutine read Structure,
        /// USkill, go_thumb and go_skillName, which are set here; FindChild only matches direct
        /// children of go_MainCutin by name.
        /// </summary>
        public void Init(UnitStatus unitStatus, UserCardSkillStructure uskill)
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();

            Structure = unitStatus;
            USkill = uskill;

            go_thumb = go_MainCutin.transform.FindChild("Thumb").gameObject;
            go_skillName = go_MainCutin.transform.FindChild("SkillName").gameObject;
        }

        public void Appear()
        {
            // A muted BGM (0) stays muted; otherwise it drops to half the configured volume, for
            // example 0.8 becomes 0.4, and DestorySkillCutin later restores the full configured
            // value.
            if (SoundManager.Instance.volume.BGM != 0)
            {
                SoundManager.Instance.volume.BGM = EnviromentOption.GetInstance().BGMVolume/2.0f;
            }

            UpdateView();
            // The background fades from alpha 0 to 0.9 over 0.2 seconds; the start value is set
            // through from after Begin returns.
            TweenAlpha.Begin(go_Background, 0.2f, 0.9f).from = 0;


            // The clip reveal and the thunder slide run at the same time, and mainCutinStartMove
            // also starts the coroutine chain that ends by destroying this object.
            StartCoroutine(showMainCutin());
            mainCutinStartMove();

            // The type effect is created only when back effects are on; it is named Effect under
            // go_thumb, and hideMainCutin looks it up only under the same flag.
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                CardTypeStructure type = Structure.ucard.Card.Type;
                showTypeEffect(GetEffectTypeName(type), go_thumb.transform);
            }

            // The message is shown with a white color tag here; ChangeTextSkillUnits can later
            // replace it, and both ending paths hide the label again.
            GameObject goSkillCutinUnits = transform.FindChild("TextSkillUnits").gameObject;
            var cutinLabel = goSkillCutinUnits.GetComponent<UILabel>();
            cutinLabel.text = "[ffffff]同時発動でヴォルトコンボ確率UP!!";
            goSkillCutinUnits.SetActive(true);
        }

        public void UpdateView()
        {

            UpdateCharaImage();
            // The label inside go_skillName's own SkillName child gets the skill name and level,
            // so a level 5 skill shows its name followed by " Lv5".
            UpdateText(go_skillName.transform.FindChild("SkillName").gameObject, string.Format("{0} Lv{1}", USkill.Skill.Name, USkill.Level));
        }

        /// <summary>
        /// Replaces the message set in Appear with a second one in a pale yellow NGUI color tag,
        /// without changing whether the label is visible.
        /// </summary>
        public void ChangeTextSkillUnits()
        {
            var tentativeLabel = transform.FindChild("TextSkillUnits").GetComponent<UILabel>();
            tentativeLabel.text = "[ffff99]スキル同時発動 入力期間延長中!!";
        }

        /// <summary>
        /// Loads the prefab by type name from the QuestMbCutinEffect folder through
        /// NewQuestBattleMain's resource manager, parents it under the given transform at local z 5
        /// and scales it 2.4 times. The name Effect is what hideMainCutin and StartSkillCutinUnits
        /// search for when fading it.
        /// </summary>
        GameObject showTypeEffect(string typeName, Transform parent)
        {
            GameObject go = (GameObject)Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("QuestMbCutinEffect/" + typeName));
            go.transform.parent = parent;
            go.name = "Effect";

            go.transform.localPosition = new Vector3(0, 0, 5);
            go.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
            return go;
        }

        /// <summary>
        /// Maps the card type key to an effect prefab name. Any unlisted key falls into the default
        /// branch together with fire, so an unknown key such as "wind" gives "MBFireEffect".
        /// TargetEnemyGauge.EnemyMarkColor switches on the same keys.
        /// </summary>
        public string GetEffectTypeName(CardTypeStructure cardType)
        {
            string EffectTypeName = string.Empty;
            switch (cardType.KeyName)
            {
                case "fire":
                default:
                    EffectTypeName = "MBFireEffect";
                    break;
                case "water":
                    EffectTypeName = "MBWaterEffect";
                    break;

                case "earth":
                    EffectTypeName = "MBEathEffect";
                    break;

                case "thunder":
                    EffectTypeName = "MBThunderEffect";
                    break;

                case "ha":
                    EffectTypeName = "MBHaEffect";
                    break;
                case "ja":
                    EffectTypeName = "MBJaEffect";
                    break;
            }
            return EffectTypeName;
        }

        public void UpdateCharaImage()
        {
            // If the card has no bundle info for this image, the portrait child keeps whatever
            // texture it already had.
            AssetBundleInfoStructure image640x158AbInfo = Structure.ucard.Card.Image640x158AbInfo;
            if (image640x158AbInfo != null)
            {
                GameObject go = go_thumb.transform.FindChild("Image").gameObject;
                SetUITexture(go, resourceManager.GetTexture(image640x158AbInfo.Id));
                // The image stays under go_thumb, so go_thumb's clip mask and alpha fade apply to it.
                go.transform.parent = go_thumb.transform;
                // Fixed size, centered in go_thumb, which fits inside the 330-wide clip rectangle
                // that showMainCutin opens around the origin.
                go.transform.localScale = new Vector3(320, 79, 1);
                go.transform.localPosition = new Vector3(0f, 0, 0);
            }
        }

        /// <summary>
        /// Does the same texture lookup as UpdateCharaImage, but for any unit and target object,
        /// and leaves the transform alone; it fills each slot of the multi-unit stack.
        /// </summary>
        public void UpdateSubCharaImage(GameObject thumb, UnitStatus unitStatus)
        {
            AssetBundleInfoStructure image640x158AbInfo = unitStatus.ucard.Card.Image640x158AbInfo;
            if (image640x158AbInfo != null)
            {
                SetUITexture(thumb, resourceManager.GetTexture(image640x158AbInfo.Id));
            }
        }

        IEnumerator showMainCutin()
        {
            // Grows the clip height by 150 per second of frame time. At 60 fps that is about 2.5
            // per frame, so passing 80 from 0.1 takes roughly 32 frames, about half a second.
            while (maskRange <= 80)
            {
                go_thumb.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, 330, maskRange); ;
                maskRange += 150 * Time.deltaTime;
                yield return null;
            }

            yield return null;
        }


        /// <summary>
        /// Both thunder bars ease out to local y 45 and -21 over 0.5 seconds; the skill name chain
        /// starts at once, not after the slide ends.
        /// </summary>
        void mainCutinStartMove()
        {
            go_ThunderEffectTop.SetActive(true);
            go_ThunderEffectBottom.SetActive(true);

            float time = 0.5f;

            iTween.MoveTo(go_ThunderEffectTop, iTween.Hash(
                "y", 45,
                "islocal", true,
                "time", time,
                "easetype", iTween.EaseType.easeOutQuad
            ));

            iTween.MoveTo(go_ThunderEffectBottom, iTween.Hash(
                "y", -21,
                "islocal", true,
                "time", time,
                "easetype", iTween.EaseType.easeOutQuad
            ));

            StartCoroutine(showSkillName());
        }

        /// <summary>
        /// The voice starts together with the name fade-in, and the 1 second wait holds the full
        /// cut-in on screen before the butterfly effect and the fade-out.
        /// </summary>
        IEnumerator showSkillName()
        {
            startVoice();

            go_skillName.GetComponent<UIPanel>().alpha = 0;
            go_skillName.SetActive(true);
            TweenAlpha.Begin(go_skillName, 0.2f, 1f);
            yield return new WaitForSeconds(1f);
            StartCoroutine(showButterflyEffect());
        }

        /// <summary>
        /// Cards without bundle info for this voice play nothing; no later step depends on the
        /// voice.
        /// </summary>
        void startVoice()
        {
            if (Structure.ucard.Card.Voice3AbInfo == null)
            {
                return;
            }
            AudioClip clip = resourceManager.GetAudio(Structure.ucard.Card.Voice3AbInfo.Id);

            SoundManager.Instance.PlayVoice(clip);
        }

        IEnumerator showButterflyEffect()
        {
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                go_ButterflyEffect.SetActive(true);
            }
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(showWhiteFlash());
        }

        /// <summary>
        /// Starts hideMainCutin immediately, so the flash and the start of the fade-out share a
        /// frame.
        /// </summary>
        IEnumerator showWhiteFlash()
        {
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                go_WhiteFlash.SetActive(true);
            }
            StartCoroutine(hideMainCutin());
            yield return null;
        }

        /// <summary>
        /// The NcChangeAlpha components on the effects are enabled first. After 0.1 s the portrait
        /// and name fade over 0.2 s, after another 0.1 s the white flash fades, and 0.2 s later the
        /// unit count picks the ending. The Effect lookup is guarded by BackEffectActive because
        /// showTypeEffect only created it under that flag.
        /// </summary>
        IEnumerator hideMainCutin()
        {
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                go_thumb.transform.FindChild("Effect").gameObject.GetComponent<NcChangeAlpha>().enabled = true; ;
            }
            go_ThunderEffectTop.GetComponent<NcChangeAlpha>().enabled = true;
            go_ThunderEffectBottom.GetComponent<NcChangeAlpha>().enabled = true;

            yield return new WaitForSeconds(0.1f);

            TweenAlpha.Begin(go_thumb, 0.2f, 0f);
            TweenAlpha.Begin(go_skillName, 0.2f, 0f);

            yield return new WaitForSeconds(0.1f);
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                TweenAlpha.Begin(go_WhiteFlash, 0.2f, 0f);
            }
            yield return new WaitForSeconds(0.2f);

            // More than one unit in the shared list plays the stacked cut-ins; with one or zero
            // units, the single path sets IsSingleCutin and fades out here.
            if (NewQuestBattleMain.Instance.SkillCutinUnitStatuses.Count > 1)
            {
                StartCoroutine(StartSkillCutinUnits());
            }
            else
            {
                IsSingleCutin = true;
                GameObject textInfoUnits = transform.FindChild("TextSkillUnits").gameObject;
                textInfoUnits.SetActive(false);
                TweenAlpha.Begin(go_Background, 0.2f, 0f);
                yield return new WaitForSeconds(0.2f);
                DestorySkillCutin();
            }
        }

        /// <summary>
        /// Waits 0.2 s per unit first, so 3 units wait 0.6 s, then uses one slot of go_CutinUnits
        /// per unit, so that list needs at least as many entries as there are units. Each slot
        /// slides from local x 320 to 0 in 0.05 s, the previous slot drops to y -45 and the one two
        /// back is hidden, so at most two are visible.
        /// </summary>
        IEnumerator StartSkillCutinUnits()
        {
            for (int i = 0; i < NewQuestBattleMain.Instance.SkillCutinUnitStatuses.Count; i++)
            {
                yield return new WaitForSeconds(0.2f);
            }

            IsSkillCutinDestroy = true;
            // The quest history's total_combo_count rises by one per stacked sequence, before any
            // slot is shown.
            battle.userQuestHistory["total_combo_count"] = battle.userQuestHistory["total_combo_count"] + 1;
            // Copies the list so the loop runs over a fixed set of units even if the shared list
            // changes during the yields below.
            List<UnitStatus> unitStatuses = new List<UnitStatus>();
            for (int i = 0; i < NewQuestBattleMain.Instance.SkillCutinUnitStatuses.Count; i++)
            {
                unitStatuses.Add(NewQuestBattleMain.Instance.SkillCutinUnitStatuses[i]);
            }
            int unitCount = unitStatuses.Count;
            for (int i = 0; i < unitCount; i++)
            {
                SoundManager.Instance.PlaySE("SE025");
                GameObject cutin = go_CutinUnits[i];
                GameObject cutinImage = cutin.transform.FindChild("Image").gameObject;
                UpdateSubCharaImage(cutinImage, unitStatuses[i]);

                // Every slot is reset to local (320, 40) first, so each slide starts off to the
                // right at y 40.
                cutin.transform.localPosition = new Vector3(320, 40, 0);

                if (EnviromentOption.GetInstance().BackEffectActive)
                {
                    CardTypeStructure cardType = unitStatuses[i].ucard.Card.Type;
                    showTypeEffect(GetEffectTypeName(cardType), go_CutinUnits[i].transform);
                }

                iTween.MoveTo(cutin, iTween.Hash(
                    "x", 0,
                    "islocal", true,
                    "time", 0.05f,
                    "easetype", iTween.EaseType.linear
                ));

                // 一枚前の枚を45下げる
                if (i > 0)
                {
                    GameObject beforeCutin = go_CutinUnits[i - 1];
                    iTween.MoveTo(beforeCutin, iTween.Hash(
                        "y", -45,
                        "islocal", true,
                        "time", 0.05f,
                        "easetype", iTween.EaseType.linear
                    ));
                }
                // 枚昔の枚をすぐ消す
                if (i > 1)
                {
                    GameObject oldCutin = go_CutinUnits[i - 2];
                    oldCutin.SetActive(false);
                }

                yield return new WaitForSeconds(0.4f);

                // Finale for the last unit: its predecessor is hidden, it moves to y 0, and after
                // 0.2 s it fades out over 0.5 s while scaling to twice its size.
                if (i == unitCount - 1)
                {
                    GameObject oldCutin = go_CutinUnits[i - 1];
                    oldCutin.SetActive(false);

                    iTween.MoveTo(cutin, iTween.Hash("y", 0, "islocal", true, "time", 0.05f));

                    yield return new WaitForSeconds(0.2f);

                    if (EnviromentOption.GetInstance().BackEffectActive)
                    {
                        go_CutinUnits[i].transform.FindChild("Effect").GetComponent<NcChangeAlpha>().enabled = true;
                    }

                    TweenAlpha.Begin(cutin, 0.5f, 0);

                    iTween.ScaleTo(cutin, iTween.Hash("x", 2f, "y", 2f, "islocal", true, "time", 0.5f));

                    yield return new WaitForSeconds(0.4f);
                }
            }
            // Same ending as the single path in hideMainCutin: hide the message, fade the
            // background over 0.2 s, then destroy.
            GameObject textInfoUnits = transform.FindChild("TextSkillUnits").gameObject;
            textInfoUnits.SetActive(false);
            TweenAlpha.Begin(go_Background, 0.2f, 0f);
            yield return new WaitForSeconds(0.2f);
            DestorySkillCutin();
        }

        /// <summary>
        /// Restores the full configured BGM volume unless it is muted, then destroys the whole
        /// cut-in object, which also stops its running coroutines.
        /// </summary>
        public void DestorySkillCutin()
        {
            if (SoundManager.Instance.volume.BGM != 0)
            {
                SoundManager.Instance.volume.BGM = EnviromentOption.GetInstance().BGMVolume;
            }
            Logger.Log("EndSkillCutin");
            Destroy(this.gameObject);
        }
    }
}
