/*
 * Opens the device mail client from a single inquiry button, with the address and an escaped
 * subject line both taken from constants.
 */
namespace C 
{
	using UnityEngine;
	using System;

	using Utility;

	public class RuinController : drataLorSceneBehaviour
	{
		public GameObject InquiryButton;


		private void Awake()
		{	
			SetButtonEvent (InquiryButton, UIButtonMessage.Trigger.OnClick, gameObject, "OnInquiry");
		}

		private void OnInquiry(object sender)
		{
			// メールクライアントが起動し、お問い合わせアドレスと件名がセットされた状態のメールが起動する
			Application.OpenURL(String.Format("mailto:{0}?subject={1}", 
			                                  Constants.InquiryMailAddress,
			                                  Uri.EscapeDataString(Constants.InquiryMailSubject)
			                                  ));
		}

	}
}
