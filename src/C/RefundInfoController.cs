/*
 * Shows the current user's paid and free coin counts, ID, nickname and invite code on a
 * refund-information screen, and offers two actions. One copies the identifying fields to the
 * clipboard, and the other opens an inquiry web page with the same fields in its query string.
 * Awake reads the user once into a field that both click handlers then reuse. Notice texts are
 * replaced from the loaded data only when that data supplies them.
 */
namespace C 
{
	using UnityEngine;
	using System;

	using Utility;
	using Models;

	public class RefundInfoController : drataLorSceneBehaviour
	{
		public GameObject InquiryButton;
		
		public GameObject CopyButton;
		public GameObject Notice;
		public GameObject PaidCoinValue;
		public GameObject FreeCoinValue;
		public GameObject UserIdValue;
		public GameObject NicknameValue;
		public GameObject InviteCodeValue;
		public GameObject NoticeSecond;
		
		private Models.User user;
		

		private void Awake()
		{
			user = Singleton<G>.Instance.User;
			
			SetButtonEvent (CopyButton, UIButtonMessage.Trigger.OnClick, gameObject, "OnCopyInfo");
			// The inquiry button is shown and given a click handler only when the paid coin count
			// is above zero; otherwise it stays hidden and no handler is registered.
			if (user.St.PaidCoin > 0) {
				InquiryButton.SetActive (true);
				SetButtonEvent (InquiryButton, UIButtonMessage.Trigger.OnClick, gameObject, "OnInquiry");
			}
			else {
				InquiryButton.SetActive (false);
			}

			UpdateText (PaidCoinValue, user.St.PaidCoin.ToString ());
			UpdateText (FreeCoinValue, user.St.FreeCoin.ToString ());
			UpdateText (UserIdValue, user.St.Id);
			UpdateText (NicknameValue, user.St.Nickname);
			UpdateText (InviteCodeValue, user.St.InviteCode);
			// 動的ロード
			if (!string.IsNullOrEmpty(Singleton<G>.Instance.DataThird.St.RefundInfoNoticeFirst)) {
				UpdateText(Notice, Singleton<G>.Instance.DataThird.St.RefundInfoNoticeFirst);
			}
			if (!string.IsNullOrEmpty (Singleton<G>.Instance.DataThird.St.RefundInfoNoticeSecond)) {
				UpdateText (NoticeSecond, Singleton<G>.Instance.DataThird.St.RefundInfoNoticeSecond);
			}
		}

		private void OnCopyInfo(object sender)
		{
			var text = String.Format("ユーザID: {0}\nニックネーム: {1}\n招待コード: {2}", user.St.Id, user.St.Nickname, user.St.InviteCode);
			ClipboardHelper.SetText(text);
		}

		private void OnInquiry(object sender)
		{
			// The constant is only a fallback, and a non-empty URL from the loaded data replaces
			// it.
			String baseUrl = Constants.RefundInformationUrl;
			if (!string.IsNullOrEmpty (Singleton<G>.Instance.DataThird.St.RefundInformationUrl)) {
				baseUrl = Singleton<G>.Instance.DataThird.St.RefundInformationUrl;
			}
			// Each value is percent-escaped so that characters such as spaces or & cannot split
			// the query string; a nickname "A&B" is sent as "A%26B".
			Application.OpenURL(String.Format("{0}?play_id={1}&play_name={2}&invite_code={3}", 
			                                  baseUrl,
			                                  Uri.EscapeDataString(user.St.Id), 
			                                  Uri.EscapeDataString(user.St.Nickname), 
			                                  Uri.EscapeDataString(user.St.InviteCode)
			                                  ));
		}
	}
}
