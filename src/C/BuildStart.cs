/*
 * Drives a staged scene animation. startAnime shows the "img" child and plays a voice, and a
 * 0.3-second timer tween leads into EffectStart. Update then watches the "smoke01" animation,
 * swapping background and character objects partway through and hiding the smoke when it stops.
 * The checkSmokeAnimeEnd flag is the only state the tween callbacks share with Update.
 */
using UnityEngine;
using Models;
using Utility;

namespace C
{
	public class BuildStart : drataLorSceneBehaviour
	{
		public GameObject RilineMaster;

		public GameObject BgMaster;

		public GameObject EffectMaster;

		public bool checkSmokeAnimeEnd;

		/// <summary>
		/// CallBackSetting sets this together with CallbackObject, and hide sends nothing until an
		/// object is registered.
		/// </summary>
		private string CallbackFuncName = string.Empty;

		private GameObject CallbackObject;

		private int AnimeStep;

		public override void AfterInit()
		{
			this.checkSmokeAnimeEnd = false;
			this.AnimeStep = 0;
		}

		public void CallBackSetting(GameObject Callee, string funcName)
		{
			this.CallbackObject = Callee;
			this.CallbackFuncName = funcName;
		}

		public void startAnime()
		{
			base.gameObject.transform.FindChild("img").gameObject.SetActive(true);
			SoundManager.Instance.PlayStoryVoice("8919");
		}

		private void RilineAdmissionEnd()
		{
		}

		private void PlayFallSe()
		{
			SoundManager.Instance.PlaySE("SE071");
		}

		private void StageInstallationComplete()
		{
			// iTween is used only as a timer that counts 0 to 1 over 0.3 seconds; stopCountFunc
			// does nothing, and EffectStart runs on this object when the count ends.
			iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
			{
				"from",
				0f,
				"to",
				1f,
				"time",
				0.3f,
				"onupdate",
				"stopCountFunc",
				"onupdatetarget",
				base.gameObject,
				"oncomplete",
				"EffectStart",
				"oncompletetarget",
				base.gameObject
			}));
		}

		private void stopCountFunc(float val)
		{
		}

		public void EffectStart()
		{
			this.EffectMaster.SetActive(true);
			this.checkSmokeAnimeEnd = true;
		}

		public new virtual void Update()
		{
			if (this.checkSmokeAnimeEnd)
			{
				UISprite component = this.EffectMaster.transform.FindChild("smoke01").GetComponent<UISprite>();
				UISpriteAnimation smokeAnimation = this.EffectMaster.transform.FindChild("smoke01").GetComponent<UISpriteAnimation>();
				// This is checked on every frame while the flag is set, so DrawMessage may be
				// called on several frames that show this sprite; it acts only once because its
				// first run hides "parts".
				if (component.spriteName == "SmokePuf03")
				{
					this.DrawMessage();
				}
				// When the smoke animation stops, the flag is cleared so these per-frame lookups
				// end, and both smoke objects are hidden.
				if (!smokeAnimation.isPlaying)
				{
					this.checkSmokeAnimeEnd = false;
					this.EffectMaster.transform.FindChild("smoke01").gameObject.SetActive(false);
					this.EffectMaster.transform.FindChild("smoke02").gameObject.SetActive(false);
				}
			}
		}

		private void DrawMessage()
		{
			if (this.BgMaster.transform.FindChild("parts").gameObject.activeSelf)
			{
				this.BgMaster.transform.FindChild("parts").gameObject.SetActive(false);
				this.RilineMaster.transform.FindChild("riline01").gameObject.SetActive(false);
				this.RilineMaster.transform.FindChild("riline02").gameObject.SetActive(true);
				this.EffectMaster.transform.FindChild("backlight").gameObject.SetActive(true);
				SoundManager.Instance.PlaySE("SE061");
			}
		}

		private void endAnimeFade()
		{
			this.EffectMaster.transform.FindChild("backlight_flash").gameObject.SetActive(true);
			// The scale and alpha tweens start here while a 1-second timer runs; the end sound
			// plays when the timer ends.
			base.gameObject.GetComponent<TweenScale>().enabled = true;
			base.gameObject.GetComponent<TweenAlpha>().enabled = true;
			iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
			{
				"from",
				0f,
				"to",
				1f,
				"time",
				1f,
				"onupdate",
				"stopCountFunc",
				"onupdatetarget",
				base.gameObject,
				"oncomplete",
				"playEndSe",
				"oncompletetarget",
				base.gameObject
			}));
		}

		private void playEndSe()
		{
			SoundManager.Instance.PlaySE("SE017");
		}

		private void hide()
		{
			if (this.CallbackObject != null)
			{
				// SendMessage calls the method with this name on the components of the registered
				// object.
				this.CallbackObject.SendMessage(this.CallbackFuncName);
			}
		}
	}
}
