using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;

namespace C
{
	/// <summary>
	/// Tutorial scene where the player names the new army: the name is checked, confirmed and sent
	/// with the tutorial step "TutorialSetNickname", then the tutorial moves on to its next step.
	/// </summary>
	public class TutorialSetNicknameController : drataLorSceneBehaviour
	{
		/// <summary>魔王名の入力欄</summary>
		public UIInput NicknameInput;
		/// <summary>決定ボタン</summary>
		public GameObject BtnEnter;

		public override void AfterInit()
		{
			// The field starts with one of the master data's default names.
			List<string> defaultNames = ConstantsStructure.Get().DEFAULT_NAMES;
			if (defaultNames != null && defaultNames.Count > 0) {
				NicknameInput.text = defaultNames[Random.Range(0, defaultNames.Count)];
			}
			SetButtonEvent(BtnEnter, "OnClick", gameObject, "onClickBtnEnter", true);
		}

		private void onClickBtnEnter(GameObject go)
		{
			string nickname = NicknameInput.text;
			int maxLength = ConstantsStructure.Get().MAX_NICKNAME_LENGTH;
			if (string.IsNullOrEmpty(nickname)) {
				PopupArea.Instance.Show(FormatText.NICKNAME_NO_INPUT);
				return;
			}
			if (nickname.Length > maxLength) {
				PopupArea.Instance.Show(string.Format(FormatText.OVER_NICKNAME_LENGTH, maxLength));
				return;
			}
			PopupArea.Instance.Show2(string.Format(FormatText.CONFIRM_SET_NICKNAME, nickname), "OK", () => {
				StartCoroutine(setNickname(nickname));
			}, "キャンセル");
		}

		// The answer carries the user; on success the scene change steps the tutorial on.
		private IEnumerator setNickname(string nickname)
		{
			UpdateTutorial tutorial = new UpdateTutorial();
			tutorial.Init();
			tutorial.St.TutorialStep = "TutorialSetNickname";
			tutorial.St.Nickname = nickname;
			yield return StartCoroutine(tutorial.Process((bool result) => {
				if (result) {
					StartCoroutine(ChangeScene("TutorialQuestIndex", "default"));
				}
			}));
		}
	}
}
