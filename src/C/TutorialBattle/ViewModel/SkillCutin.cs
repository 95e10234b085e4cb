/*
 * Plays a skill cut-in and then destroys its own GameObject. The cut-in is a masked character
 * banner with the skill name, a voice line and optional type effects, followed by a run of smaller
 * unit banners when more than one unit is queued on the tutorial controller. Init must run before
 * Appear, because Appear and the coroutines read the thumb and skill-name objects that Init finds.
 * Appear starts a chain in which each coroutine starts the next: name fade-in, butterfly, white
 * flash, main fade-out, then either the unit sequence or the single cut-in close. The
 * BackEffectActive option gates every type effect, the butterfly and the flash, and also the
 * lookups of the "Effect" children those type effects create.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.TutorialBattle.ViewModel
{
	public class SkillCutin : drataLorBehaviour
	{
		public GameObject go_MainCutin = null;
		public GameObject go_Background = null;
		private GameObject go_thumb = null;
		private GameObject go_skillName = null;
		public List<GameObject> go_CutinUnits = null;
		public GameObject go_ButterflyEffect = null;
		public GameObject go_ThunderEffectTop = null;
		public GameObject go_ThunderEffectBottom = null;
		public GameObject go_WhiteFlash = null;
		public NewQuestBattle.Model.UnitStatus Structure;
		public Models.UserCardSkillStructure USkill;
		public NewQuestBattle.Model.QuestBattle battle;
		public TutorialBattle.Util.QuestBattleResourceManager resourceManager;

		/// <summary>
		/// Height of the thumb panel's clip rectangle. showMainCutin grows it from 0.1 until it
		/// passes 80, and it is never reset, so it keeps its last value after the reveal.
		/// </summary>
		private float maskRange = 0.1f;
		/// <summary>
		/// Set once the multi-unit sequence has finished its initial wait; the single cut-in path
		/// never sets it.
		/// </summary>
		public bool IsSkillCutinDestroy = false;
		/// <summary>
		/// Set only on the single cut-in path, just before the background fades.
		/// </summary>
		public bool IsSingleCutin = false;

		public void Init(NewQuestBattle.Model.UnitStatus unitStatus, Models.UserCardSkillStructure uskill)
		{
			battle = NewQuestBattle.Model.QuestBattle.GetInstance();
			resourceManager = TutorialBattle.Util.QuestBattleResourceManager.GetInstance();
			Structure = unitStatus;
			USkill = uskill;
			// Both children must exist: if FindChild returns null, reading .gameObject throws
			// here.
			go_thumb = go_MainCutin.transform.FindChild("Thumb").gameObject;
			go_skillName = go_MainCutin.transform.FindChild("SkillName").gameObject;
		}

		public void Appear()
		{
			UpdateView();

			// The background fades from fully transparent to 0.9 alpha over 0.2 seconds. from is
			// set after Begin so the tween starts at 0 rather than at the current alpha.
			var panel = TweenAlpha.Begin(go_Background, 0.2f, 0.9f);
			panel.from = 0f;

			// The mask reveal and the thunder slide run side by side, and mainCutinStartMove
			// starts the chain that ends in destruction.
			StartCoroutine(showMainCutin());
			mainCutinStartMove();

			if (Models.EnviromentOption.GetInstance().BackEffectActive) {
				Models.CardTypeStructure type = Structure.ucard.Card.Type;
				showTypeEffect (GetEffectTypeName(type), go_thumb.transform);
			}

			GameObject go_TextSkillUnits = transform.FindChild("TextSkillUnits").gameObject;
			var text = go_TextSkillUnits.GetComponent<UILabel>();
			// ChangeTextSkillUnits rewrites this same label with a yellow-tinted message; the
			// bracketed hex is NGUI colour markup.
			text.text = "[ffffff]同時発動でヴォルトコンボ確率UP!!";
			go_TextSkillUnits.SetActive(true);
		}

		public void UpdateView()
		{
			UpdateCharaImage();
			// Writes to the SkillName child of the SkillName object; for example, a level 3 skill
			// shows its name followed by " Lv3".
			UpdateText(go_skillName.transform.FindChild("SkillName").gameObject, string.Format("{0} Lv{1}", USkill.Skill.Name, USkill.Level));
		}

		public void ChangeTextSkillUnits()
		{
			GameObject textUnits = transform.FindChild("TextSkillUnits").gameObject;
			UILabel text = textUnits.GetComponent<UILabel>();
			text.text = "[ffff99]スキル同時発動 入力期間延長中!!";
		}
		 
		private GameObject showTypeEffect(string typeName, Transform parent)
		{
			// Loads the prefab through the controller's resource manager, not this object's
			// resourceManager field. The child is named "Effect" so that hideMainCutin and the
			// unit sequence can find it and enable its NcChangeAlpha fade.
			var go_NewEffect = (GameObject)UnityEngine.Object.Instantiate(TutorialBattleController.Instance.resourceManager.GetPrefab("QuestMbCutinEffect/" + typeName));
			go_NewEffect.transform.parent = parent;
			go_NewEffect.name = "Effect";
			go_NewEffect.transform.localPosition = new Vector3(0, 0, 5);
			go_NewEffect.transform.localScale = new Vector3((float)2.4, (float)2.4, (float)2.4);
			return go_NewEffect;
		}

		public string GetEffectTypeName(Models.CardTypeStructure cardType)
		{
			string result = string.Empty;
			// Fire and any unrecognised key both map to the fire effect, so this never returns an
			// empty name.
			switch (cardType.KeyName) {
			case "fire":
			default:
				result = "MBFireEffect";
				break;
			case "water":
				result = "MBWaterEffect";
				break;
			case "earth":
				result = "MBEathEffect";
				break;
			case "thunder":
				result = "MBThunderEffect";
				break;
			case "ha":
				result = "MBHaEffect";
				break;
			case "ja":
				result = "MBJaEffect";
				break;
			}
			return result;
		}

		public void UpdateCharaImage()
		{
			// Without this image info, the thumb keeps whatever texture its prefab already had.
			var abInfo = Structure.ucard.Card.Image640x158AbInfo;
			if (abInfo != null) {
				GameObject go_image = go_thumb.transform.FindChild("Image").gameObject;
				SetUITexture (go_image, resourceManager.GetTexture (abInfo.Id));
				// The image stays under the thumb, so the thumb's clip mask and fade apply to it.
				go_image.transform.parent = go_thumb.transform;
				// 320 by 79 is half of the 640 by 158 size that the image field is named for.
				go_image.transform.localScale = new Vector3 (320f, 79f, 1f);
				go_image.transform.localPosition = new Vector3 (0f, 0f, 0f);
			}
		}

		public void UpdateSubCharaImage(GameObject thumb, NewQuestBattle.Model.UnitStatus unitStatus)
		{
			var abInfo = unitStatus.ucard.Card.Image640x158AbInfo;
			if (abInfo != null) {
				SetUITexture (thumb, resourceManager.GetTexture (abInfo.Id));
			}
		}

		IEnumerator showMainCutin()
		{				
			//メイン立ち絵のマスク
			while (maskRange <= 80.0f) {
				// Only the clip height grows, and the width stays 330. At 150 units per second
				// starting from 0.1, the height passes 80 after about 0.53 seconds, whatever the
				// frame rate.
				go_thumb.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, 330, maskRange); 
				maskRange += 150.0f * Time.deltaTime;
				yield return null;
			}	
			yield return null;
		}

		private void mainCutinStartMove()
		{		
			go_ThunderEffectTop.SetActive(true);
			go_ThunderEffectBottom.SetActive(true);
			float time = 0.5f;
			// The top and bottom thunder strips slide to local y 45 and -21 over 0.5 seconds.
			iTween.MoveTo(go_ThunderEffectTop, iTween.Hash("y", 45, "islocal", true, "time", time, "easetype", iTween.EaseType.easeOutQuad));
			iTween.MoveTo(go_ThunderEffectBottom, iTween.Hash("y", -21, "islocal", true, "time", time, "easetype", iTween.EaseType.easeOutQuad));

			StartCoroutine(showSkillName());
		}

		IEnumerator showSkillName()
		{
			startVoice ();
			UIPanel panel = go_skillName.GetComponent<UIPanel>();
			// Alpha is zeroed before activation so the name doesn't flash at full opacity before
			// its 0.2 second fade-in.
			panel.alpha = 0;
			go_skillName.SetActive(true);

			TweenAlpha.Begin(go_skillName, (float)0.2, 1);
			// The name stays visible for one second before the next stage starts.
			yield return new WaitForSeconds(1f);

			StartCoroutine(showButterflyEffect());
		}

		void startVoice()
		{
			// Units without a third voice entry play no voice.
			if(Structure.ucard.Card.Voice3AbInfo == null) return;
			
			AudioClip voice = resourceManager.GetAudio(Structure.ucard.Card.Voice3AbInfo.Id);
			SoundManager.Instance.PlayVoice(voice);
		}

		IEnumerator showButterflyEffect()
		{
			if (Models.EnviromentOption.GetInstance().BackEffectActive) {
				go_ButterflyEffect.SetActive (true);
			}
			yield return new WaitForSeconds(0.2f);

			StartCoroutine(showWhiteFlash());
		}

		IEnumerator showWhiteFlash()
		{
			if (Models.EnviromentOption.GetInstance().BackEffectActive) {
				go_WhiteFlash.SetActive (true);
			}
			// The fade-out starts in the same frame as the flash.
			StartCoroutine(hideMainCutin());
			yield return null;
		}

		IEnumerator hideMainCutin()
		{
			if (Models.EnviromentOption.GetInstance().BackEffectActive) {
				// Finds the effect that Appear attached to the thumb; both the creation and this
				// lookup sit behind the same option check.
				var mainCutinEffect = go_thumb.transform.FindChild ("Effect").gameObject;
				var fade = mainCutinEffect.GetComponent<NcChangeAlpha> ();
				fade.enabled = true;
			}

			var thunderTopFade = go_ThunderEffectTop.GetComponent<NcChangeAlpha>();
			thunderTopFade.enabled = true;

			var thunderBottomFade = go_ThunderEffectBottom.GetComponent<NcChangeAlpha>();
			thunderBottomFade.enabled = true;
			// Timeline from here: the strips fade now, the banner and name fade from 0.1 s, the
			// flash fades from 0.2 s, and at 0.4 s the next path is chosen.
			yield return new WaitForSeconds(0.1f);

			TweenAlpha.Begin(go_thumb, (float)0.2, 0);
			TweenAlpha.Begin(go_skillName, (float)0.2, 0);
			yield return new WaitForSeconds(0.1f);
			if (Models.EnviromentOption.GetInstance().BackEffectActive) {
				TweenAlpha.Begin(go_WhiteFlash, (float)0.2, 0);
			}
			yield return new WaitForSeconds(0.2f);
			// More than one queued unit means a combo, so the unit banners play. Otherwise the
			// text and background fade and the object is destroyed 0.2 seconds later.
			if (TutorialBattleController.Instance.SkillCutinUnitStatuses.Count > 1) {
				StartCoroutine(StartSkillCutinUnits ());
			} else {
				IsSingleCutin = true;
				GameObject textInfoUnits = this.transform.FindChild ("TextSkillUnits").gameObject;
				textInfoUnits.SetActive (false);
				TweenAlpha.Begin (go_Background, (float)0.2, 0);
				yield return new WaitForSeconds (0.2f);
				DestorySkillCutin ();
			}
		}
			
		private IEnumerator StartSkillCutinUnits()
		{	
			// Waits 0.2 seconds per queued unit before any banner shows; for example, three units
			// wait 0.6 seconds.
			for (int i = 0; i < TutorialBattleController.Instance.SkillCutinUnitStatuses.Count; i++) {
				yield return new WaitForSeconds (0.2f);
			}
			IsSkillCutinDestroy = true;
			// Counts one combo per multi-unit sequence in the battle's history.
			battle.userQuestHistory ["total_combo_count"] += 1;

			List<NewQuestBattle.Model.UnitStatus> unitStatuses = new List<NewQuestBattle.Model.UnitStatus>();
			// The queued list is copied so the loop works on a fixed snapshot of its entries and
			// count.
			for (int i = 0; i < TutorialBattleController.Instance.SkillCutinUnitStatuses.Count; i++) {
				unitStatuses.Add(TutorialBattleController.Instance.SkillCutinUnitStatuses[i]);
			}
			int unitCount = unitStatuses.Count;

			for (int i = 0; i < unitCount; i++) {

				SoundManager.Instance.PlaySE("SE025");

				// go_CutinUnits needs at least as many entries as there are queued units.
				GameObject cutin = go_CutinUnits [i];
				GameObject cutinImage = cutin.transform.FindChild ("Image").gameObject;
				UpdateSubCharaImage (cutinImage, unitStatuses [i]);
				// Each banner starts at local (320, 40) and slides in to x 0 over 0.05 seconds.
				cutin.transform.localPosition = new Vector3 (320, 40, 0);
				if (Models.EnviromentOption.GetInstance().BackEffectActive) {
					Models.CardTypeStructure cardType = unitStatuses [i].ucard.Card.Type;
					showTypeEffect (GetEffectTypeName (cardType), go_CutinUnits [i].transform);
				}
				iTween.MoveTo (cutin, iTween.Hash ("x", 0, "islocal", true, "time", 0.05f, "easetype", iTween.EaseType.linear));


				// Banners stack: the previous one drops to y -45 and the one two back is hidden,
				// so at most two show at once. With three units, unit 0 drops when unit 1 arrives
				// and is hidden when unit 2 arrives.
				if (i > 0) {
					GameObject beforeCutin = go_CutinUnits [i - 1];

					iTween.MoveTo (beforeCutin, iTween.Hash ("y", -45, "islocal", true, "time", 0.05f, "easetype", iTween.EaseType.linear));
				}

				if (i > 1) {
					GameObject oldCutin = go_CutinUnits [i - 2];
					oldCutin.SetActive (false);
				}
				yield return new WaitForSeconds (0.4f);

				// After the last banner's 0.4 second wait, the banner above it is hidden and the
				// last one moves from y 40 to 0, then fades and doubles in scale over 0.5 seconds.
				// Index i - 1 exists as long as at least two units are queued.
				if (i == unitCount - 1) {
					GameObject beforeCutin = go_CutinUnits [i - 1];
					beforeCutin.SetActive (false);

					iTween.MoveTo (cutin, iTween.Hash ("y", 0, "islocal", true, "time", 0.05f));

					yield return new WaitForSeconds (0.2f);

					if (Models.EnviromentOption.GetInstance().BackEffectActive) {
						var unitEffect = go_CutinUnits [i].transform.FindChild ("Effect").GetComponent<NcChangeAlpha> ();
						unitEffect.enabled = true;
					}

					TweenAlpha.Begin (cutin, 0.5f, 0f);
					iTween.ScaleTo (cutin, iTween.Hash ("x", 2f, "y", 2f, "islocal", true, "time", 0.5f));
					yield return new WaitForSeconds (0.4f);
				}
			}

			// Same close as the single path: hide the combo text, fade the background over 0.2
			// seconds, then destroy.
			GameObject textInfoUnits = this.transform.FindChild ("TextSkillUnits").gameObject;
			textInfoUnits.SetActive (false);
			TweenAlpha.Begin (go_Background, (float)0.2, 0);
			//フェードアウト終わり
			yield return new WaitForSeconds (0.2f);
			DestorySkillCutin ();
		}

		public void DestorySkillCutin()
		{
			Logger.Log("EndSkillCutin");
			// Destroying the GameObject also stops any coroutines still running on this component.
			Destroy(this.gameObject);
		}
	}
}
