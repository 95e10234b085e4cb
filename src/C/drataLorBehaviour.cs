/*
 * Provides a base component with helpers shared by scene objects. Update works as a frame gate: it
 * runs AfterInit once, then OnUpdate on every later frame. The helpers cover iTween movement
 * presets, UI button, texture and sprite setup that reuses or adds components, capacity checks
 * that open a popup, and a prefab cache that loadPrefabs fills from names a subclass returns. A
 * subclass that overrides Update keeps this gating only by calling the base version. The
 * scene-change wrappers return enumerators that the caller must run as coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UIScripts;
using Models;
using Utility;

namespace C
{
	public abstract class drataLorBehaviour : MonoBehaviour
	{
		private const float _TapRunPressSecond = 0.4f;

		private const float _TapRunDragSecond = 0.1f;

		/// <summary>
		/// This stays false until the frame on which AfterInit runs, and IsEndAfterInit exposes it.
		/// </summary>
		private bool endAfterInit;

		public float TapRunPressSecond
		{
			get
			{
				return _TapRunPressSecond;
			}
		}

		public float TapRunDragSecond
		{
			get
			{
				return _TapRunDragSecond;
			}
		}

		public GameObject GetInstantiate(GameObject Obj)
		{
			return UnityEngine.Object.Instantiate(Obj) as GameObject;
		}

		public GameObject GetInstantiate(object Obj)
		{
			// The object must be a GameObject; any other type throws InvalidCastException at the
			// cast.
			return UnityEngine.Object.Instantiate((GameObject)Obj) as GameObject;
		}

		public void UpdateText(GameObject go, string text)
		{
			// go needs a UILabel component for the text to be set.
			UILabel component = go.GetComponent<UILabel>();
			component.text = text;
		}

		public void UpdateText(GameObject go, int num)
		{
			this.UpdateText(go, num.ToString());
		}

		public void UpdateText(UILabel uil, string text)
		{
			uil.text = text;
		}

		public void UpdateText(UILabel uil, int num)
		{
			uil.text = num.ToString();
		}

		public IEnumerator ClickWaitTime(GameObject go)
		{
			// The collider is off for one second so the object ignores taps, then it is enabled
			// again; go must have a BoxCollider.
			go.GetComponent<BoxCollider>().enabled = false;
			yield return new WaitForSeconds(1f);
			go.GetComponent<BoxCollider>().enabled = true;
			yield break;
		}

		public virtual IEnumerator ChangeSceneBefore(string blackoutType = "default")
		{
			// This only returns SceneChangeManager's enumerator, so nothing happens until the
			// caller passes it to StartCoroutine, as validateUcardCount does.
			return SceneChangeManager.Instance.ChangeSceneBefore(blackoutType);
		}

		public virtual IEnumerator ChangeScene(string stepSceneName, string blackoutType = "")
		{
			return SceneChangeManager.Instance.ChangeScene(stepSceneName, blackoutType);
		}

		/// <summary>
		/// The MoveTo helpers tween to a fixed local position: by default x -330 for left, 330 for
		/// right, y 120 for top and -120 for bottom, with the other axis also tweened, by default
		/// to 0.
		/// </summary>
		public void MoveToLeft(GameObject go, string callback = "", string param = "", int x = -330, int y = 0, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveToRight(GameObject go, string callback = "", string param = "", int x = 330, int y = 0, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveToTop(GameObject go, string callback = "", string param = "", int x = 0, int y = 120, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveToBottom(GameObject go, string callback = "", string param = "", int x = 0, int y = -120, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveFromLeft(GameObject go, string callback = "", string param = "", int x = 0, int y = 0, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			// The MoveFrom helpers first place the object off one edge, here at x -330 with y and
			// z kept, then tween it to (x, y), which is (0, 0) by default.
			go.transform.localPosition = new Vector3(-330f, go.transform.localPosition.y, go.transform.localPosition.z);
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveFromRight(GameObject go, string callback = "", string param = "", int x = 0, int y = 0, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			go.transform.localPosition = new Vector3(330f, go.transform.localPosition.y, go.transform.localPosition.z);
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveFromTop(GameObject go, string callback = "", string param = "", int x = 0, int y = 0, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			go.transform.localPosition = new Vector3(go.transform.localPosition.x, 120f, go.transform.localPosition.z);
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MoveFromBottom(GameObject go, string callback = "", string param = "", int x = 0, int y = 0, float delay = 0f, float time = 0.4f)
		{
			if (go == null)
			{
				return;
			}
			go.transform.localPosition = new Vector3(go.transform.localPosition.x, -120f, go.transform.localPosition.z);
			this.MovingObject(go, callback, param, x, y, delay, time);
		}

		public void MovingObject(GameObject go, string callback, string param, int x, int y, float delay, float time)
		{
			if (go == null)
			{
				return;
			}
			// Both coordinates are local and both are always sent, so a caller that only cares
			// about x still moves y to the given value; callback is sent to this behaviour's
			// object with param when the tween completes.
			iTween.MoveTo(go, iTween.Hash(new object[]
			{
				"x",
				x,
				"y",
				y,
				"islocal",
				true,
				"delay",
				delay,
				"time",
				time,
				"oncomplete",
				callback,
				"oncompletetarget",
				base.gameObject,
				"oncompleteparams",
				param
			}));
		}

		public void SetButtonEvent(GameObject addTarget, UIButtonMessage.Trigger trigger, GameObject target, string functionName, bool setButtonInteraction = true)
		{
			// Every call adds a new UIButtonMessage, so calling twice on one object adds two
			// handlers.
			UIButtonMessage uIButtonMessage = addTarget.AddComponent<UIButtonMessage>();
			uIButtonMessage.target = target;
			uIButtonMessage.functionName = functionName;
			uIButtonMessage.trigger = trigger;
			if (setButtonInteraction)
			{
				// UIButtonInteraction is added only when the object has none, so repeated calls
				// keep one.
				UIButtonInteraction uIButtonInteraction = addTarget.GetComponent<UIButtonInteraction>();
				if (uIButtonInteraction == null)
				{
					uIButtonInteraction = addTarget.AddComponent<UIButtonInteraction>();
				}
			}
		}

		public void SetButtonEvent(GameObject addTarget, string trigger, GameObject target, string functionName, bool setButtonInteraction = true)
		{
			UIButtonMessage uIButtonMessage = addTarget.AddComponent<UIButtonMessage>();
			uIButtonMessage.target = target;
			uIButtonMessage.functionName = functionName;
			// A trigger name other than these six leaves the component's own default trigger in
			// place.
			if (trigger == "OnClick")
			{
				uIButtonMessage.trigger = UIButtonMessage.Trigger.OnClick;
			}
			else if (trigger == "OnMouseOver")
			{
				uIButtonMessage.trigger = UIButtonMessage.Trigger.OnMouseOver;
			}
			else if (trigger == "OnMouseOut")
			{
				uIButtonMessage.trigger = UIButtonMessage.Trigger.OnMouseOut;
			}
			else if (trigger == "OnPress")
			{
				uIButtonMessage.trigger = UIButtonMessage.Trigger.OnPress;
			}
			else if (trigger == "OnRelease")
			{
				uIButtonMessage.trigger = UIButtonMessage.Trigger.OnRelease;
			}
			else if (trigger == "OnDoubleClick")
			{
				uIButtonMessage.trigger = UIButtonMessage.Trigger.OnDoubleClick;
			}
			if (setButtonInteraction)
			{
				UIButtonInteraction uIButtonInteraction = addTarget.GetComponent<UIButtonInteraction>();
				if (uIButtonInteraction == null)
				{
					uIButtonInteraction = addTarget.AddComponent<UIButtonInteraction>();
				}
			}
		}

		public void SetLongTapButtonEvent(GameObject addTarget, float tapWaitTime, GameObject target, string functionName, string functionName2 = null)
		{
			UILongTapButtonMessage uILongTapButtonMessage = addTarget.AddComponent<UILongTapButtonMessage>();
			uILongTapButtonMessage.target = target;
			uILongTapButtonMessage.functionName = functionName;
			// functionName2 becomes the cancel message name and may be left null.
			uILongTapButtonMessage.cancelFunctionName = functionName2;
			uILongTapButtonMessage.WaitTime = tapWaitTime;
		}

		public void SetFlickEvent(GameObject addTarget, float deltaX, GameObject target, string functionNameLeft, string functionNameRight)
		{
		}

		public bool IsEndAfterInit
		{
			get
			{
				return this.endAfterInit;
			}
		}

		public virtual void Update()
		{
			// AfterInit runs once, on the first frame when G no longer needs initialising and no
			// scene change is in progress; OnUpdate starts on the frame after.
			if (!this.endAfterInit)
			{
				if (!G.Instance.ShouldInit && !SceneChangeManager.Instance.OnSceneChange)
				{
					this.AfterInit();
					this.endAfterInit = true;
				}
			}
			else
			{
				this.OnUpdate();
			}
		}

		public virtual void AfterInit()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public void SetUITexture(GameObject target, Texture2D texture, Shader shader)
		{
			// An existing UITexture is reused or a new one is added; the second overload uses G's
			// transparent shader.
			UITexture uITexture = target.GetComponent<UITexture>();
			if (uITexture == null)
			{
				uITexture = target.AddComponent<UITexture>();
			}
			uITexture.shader = shader;
			uITexture.mainTexture = texture;
		}

		public void SetUITexture(GameObject target, Texture2D texture)
		{
			UITexture uITexture = target.GetComponent<UITexture>();
			if (uITexture == null)
			{
				uITexture = target.AddComponent<UITexture>();
			}
			uITexture.shader = G.Instance.transparentShader;
			uITexture.mainTexture = texture;
		}

		public void SetUISprite(GameObject target, Material material, AssetBundleInfoStructure abInfo, string spriteName)
		{
			// The atlas is attached to the target itself, and its sprite list comes from the asset
			// bundle info.
			UIAtlas uIAtlas = target.GetComponent<UIAtlas>();
			if (uIAtlas == null)
			{
				uIAtlas = target.AddComponent<UIAtlas>();
			}
			uIAtlas.spriteMaterial = material;
			uIAtlas.spriteList = abInfo.GetSprites();
			UISprite uISprite = target.GetComponent<UISprite>();
			if (uISprite == null)
			{
				uISprite = target.AddComponent<UISprite>();
			}
			uISprite.atlas = uIAtlas;
			uISprite.spriteName = spriteName;
		}

		public void SetUISpriteAnimation(GameObject target, Material material, AssetBundleInfoStructure abInfo, int framesPerSecond, string spriteNamePrefix = "wait")
		{
			// The first frame is the prefix plus "00", so "wait" gives "wait00"; an empty prefix
			// gives an empty sprite name.
			string spriteName = (spriteNamePrefix.Length <= 0) ? string.Empty : (spriteNamePrefix + "00");
			this.SetUISprite(target, material, abInfo, spriteName);
			UISpriteAnimation uISpriteAnimation = target.GetComponent<UISpriteAnimation>();
			if (uISpriteAnimation == null)
			{
				uISpriteAnimation = target.AddComponent<UISpriteAnimation>();
			}
			uISpriteAnimation.framesPerSecond = framesPerSecond;
			uISpriteAnimation.loop = true;
			uISpriteAnimation.namePrefix = string.Empty;
			uISpriteAnimation.namePrefix = spriteNamePrefix;
		}

		public string GetCurrentSceneName()
		{
			return SceneChangeManager.Instance.CurrentSceneName;
		}

		public bool validateUcardCount(User user)
		{
			// The limit is reached once the current count equals or passes the maximum, for
			// example 100 of 100; the method then shows a two-button popup and returns false,
			// otherwise it returns true.
			if (user.St.CurrentUcardCount >= user.St.MaxUcardCount)
			{
				PopupArea.Instance.Show2(FormatText.LIMIT_UCARD_NUM, FormatText.LIMIT_UCARD_BUTTON_UNION, delegate
				{
					base.StartCoroutine(this.ChangeScene("UcardIndex", string.Empty));
				}, FormatText.LIMIT_UCARD_BUTTON_EXTENSION, delegate
				{
					// This runs as a coroutine so the extension popup opens 0.3 seconds after the
					// button is pressed.
					base.StartCoroutine(this.unitExtensionPopup());
				});
				return false;
			}
			return true;
		}

		private IEnumerator unitExtensionPopup()
		{
			yield return new WaitForSeconds(0.3f);
			PopupArea.Instance.UnitExtension();
			yield return null;
			yield break;
		}

		public bool validateUitemCount(User user)
		{
			// The same check applies to items, and the popup's two buttons lead to the Mypage and
			// ShopIndex scenes.
			if (user.St.CurrentUitemCount >= user.St.MaxUitemCount)
			{
				PopupArea.Instance.Show2(FormatText.LIMIT_UITEM_NUM, FormatText.LIMIT_UITEM_BUTTON_UNION, delegate
				{
					base.StartCoroutine(this.ChangeScene("Mypage", string.Empty));
				}, FormatText.LIMIT_UITEM_BUTTON_EXTENSION, delegate
				{
					base.StartCoroutine(this.ChangeScene("ShopIndex", string.Empty));
				});
				return false;
			}
			return true;
		}

		public void SetCardDotAnimation(GameObject target, Material material, AssetBundleInfoStructure abInfo, CardStructure card)
		{
			this.SetUISpriteAnimation(target, material, abInfo, card.MoveSetting.AttackWaitFrame, "wait");
			// The center offsets are added to the parent's current local position, so a parent at
			// x 10 with CenterPositionX 5 moves to 15, and each call adds again; the parent's x
			// and y scale both become UnitMagnification.
			Vector3 localPosition = target.transform.parent.localPosition;
			localPosition.x += (float)card.MoveSetting.CenterPositionX;
			localPosition.y += (float)card.MoveSetting.CenterPositionY;
			target.transform.parent.localPosition = localPosition;
			target.transform.parent.localScale = new Vector3((float)card.MoveSetting.UnitMagnification, (float)card.MoveSetting.UnitMagnification, 1f);
		}

		/// <summary>
		/// This waits only when run with StartCoroutine, then calls callback once after waitTime
		/// seconds.
		/// </summary>
		public IEnumerator SetTimeout(Action callback, float waitTime)
		{
			yield return new WaitForSeconds(waitTime);
			callback();
			yield break;
		}

		public virtual List<string> prefabNames
		{
			get
			{
				// This base version returns null, and loadPrefabs reads Count on the list, so a
				// subclass must return a list before loadPrefabs is called.
				return null;
			}
		}

		private Dictionary<string, GameObject> cachedPrefabs { get; set; }

		public void loadPrefabs()
		{
			this.cachedPrefabs = new Dictionary<string, GameObject>();
			for (int i = 0; i < this.prefabNames.Count; i++)
			{
				string name = this.prefabNames[i];
				// Resources.Load gives null when no GameObject resource has this name, and that
				// null is cached under the name.
				this.cachedPrefabs[name] = (Resources.Load(name, typeof(GameObject)) as GameObject);
			}
		}

		public GameObject getPrefab(string prefabName)
		{
			// loadPrefabs must have run first; an unknown name returns null instead of throwing.
			if (!this.cachedPrefabs.ContainsKey(prefabName))
			{
				return null;
			}
			return this.cachedPrefabs[prefabName];
		}
	}
}
