/*
 * Fills the top screen's app panel with the version and, when one is saved, the user id, and shows
 * the inquiry button. Other handlers move to the data takeover scene or open a mail draft
 * addressed to support.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utility;

namespace C {
  public class BaseSceneTopController: drataLorSceneBehaviour
  {
    public GameObject AppData;
    public GameObject UserData;
    public GameObject TakeOver;
    public GameObject InquiryBtn;

    public override void Start() {
      base.Start();
      RenderTopData();
    }

    public void RenderTopData() {
      UILabel versionLabel = this.AppData.transform.FindChild("Version").gameObject.GetComponent<UILabel>();
      versionLabel.text = string.Format("ver {0}", Constants.LATEST_VERSION);

      UILabel userIdLabel = this.AppData.transform.FindChild("UserId").gameObject.GetComponent<UILabel>();

      // With no saved id the label is left as it was.
      if(USER_ID != string.Empty) {
        userIdLabel.text = string.Format("id {0}", USER_ID);
      }

      this.InquiryBtn.SetActive(true);

    }

    public void RedirectToTakeOverScene() {
      StartCoroutine(SceneChangeManager.Instance.ChangeScene("InfoDataTakeover", "default"));
    }

    /// <summary>
    /// Reads PlayerPrefs under UserIdKey on every access; an empty string stands for no saved id,
    /// and both the label and the mail body then skip it.
    /// </summary>
    private string USER_ID {
      get {
        if(PlayerPrefs.HasKey("UserIdKey")) {
          return PlayerPrefs.GetString("UserIdKey");
        }
        return string.Empty;
      }
    }

    private void inquiryButton() {
      Dictionary<string, string> sysInfo = SystemInfoGenerator.GetSysInfo();

      string emailAddr = Constants.SupportEmailAddress;
      // Once the game is finished, inquiries go to the inquiry address in Constants instead of the
      // support address.
      if(Constants.IsGameFinished()) {
        emailAddr = Constants.InquiryMailAddress;
      }
      string subject = "[お問い合わせ]" + Constants.APPLICATION_NAME;
      string body = string.Empty;

      if(USER_ID != string.Empty) {
        body += string.Format("ID: {0}\n", USER_ID);
      }

      body += string.Format("アプリバージョン : {0}\n", Constants.LATEST_VERSION);

			// Each system info entry becomes one "key : value" line after the id and version
			// lines.
			foreach (string key in sysInfo.Keys) {
        body += string.Format("{0} : {1}\n", key, sysInfo[key]);
      }

      // Subject and body are percent-encoded so the line breaks, brackets and Japanese text stay
      // intact inside the mailto link.
      URLOpener.OpenURL("mailto:" + emailAddr + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
    }

  }
}
