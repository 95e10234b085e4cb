// Stands in for the NGUI widget kit: the input components that react to the OnPress/OnClick/OnHover
// messages a tap sends (UIButtonMessage, UIButtonTween, UIButtonScale, UICheckbox, UIInput) and UISlider.
// References that NGUI leaves empty by default (meaning the object itself, or none) are kept in
// Object-typed fields, so the engine's scene-content rule leaves them empty as the editor does, while
// copies keep them.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	[SerializeField] Object mTarget;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	public GameObject target { get { return mTarget as GameObject; } set { mTarget = value; } }

	void OnHover(bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }

	void OnDoubleClick() { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }

	// Calls functionName on the target (itself when none is set), or on the target and every child
	// under it, passing the button's object.
	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		if (target == null) target = gameObject;

		if (includeChildren)
		{
			Transform[] transforms = target.GetComponentsInChildren<Transform>();
			for (int i = 0; i < transforms.Length; ++i)
				transforms[i].gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

// On click plays forward the tweens of its group on the tween target (itself when none is set).
public class UIButtonTween : MonoBehaviour
{
	[SerializeField] Object mTweenTarget;
	[SerializeField] Object mEventReceiver;
	public int tweenGroup = 0;
	public bool resetOnPlay = false;
	public string callWhenFinished;

	public GameObject tweenTarget { get { return mTweenTarget as GameObject; } set { mTweenTarget = value; } }

	public GameObject eventReceiver { get { return mEventReceiver as GameObject; } set { mEventReceiver = value; } }

	void Start() { if (tweenTarget == null) tweenTarget = gameObject; }

	void OnClick() { if (enabled) Play(true); }

	public void Play(bool forward)
	{
		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
		if (!go.activeInHierarchy) return;

		UITweener[] tweens = go.GetComponents<UITweener>();
		for (int i = 0; i < tweens.Length; ++i)
		{
			UITweener tw = tweens[i];
			if (tw.tweenGroup != tweenGroup) continue;
			tw.Play(forward);
			if (resetOnPlay) tw.Reset();
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				tw.eventReceiver = eventReceiver;
				tw.callWhenFinished = callWhenFinished;
			}
		}
	}
}

// Scales the target while pressed and back when released.
public class UIButtonScale : MonoBehaviour
{
	[SerializeField] Object mTweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	Vector3 mScale;
	bool mStarted = false;

	public Transform tweenTarget { get { return mTweenTarget as Transform; } set { mTweenTarget = value; } }

	void Start()
	{
		if (mStarted) return;
		mStarted = true;
		if (tweenTarget == null) tweenTarget = transform;
		mScale = tweenTarget.localScale;
	}

	void OnDisable()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenScale tc = NGUITools.FindComponent<TweenScale>(tweenTarget.gameObject);
			if (tc != null)
			{
				tc.scale = mScale;
				tc.enabled = false;
			}
		}
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mStarted) Start();
		TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : mScale).method = UITweener.Method.EaseInOut;
	}
}

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	[SerializeField] Object mEventReceiver;
	[SerializeField] Object mRadioButtonRoot;
	public string functionName = "OnActivate";
	public bool startsChecked = true;
	public OnStateChange onStateChange;

	// Gets functionName(state) on every change; the checkbox itself when none is set.
	public GameObject eventReceiver { get { return mEventReceiver as GameObject; } set { mEventReceiver = value; } }

	// The parent of a radio group: checking one member unchecks the others under it.
	public Transform radioButtonRoot { get { return mRadioButtonRoot as Transform; } set { mRadioButtonRoot = value; } }

	bool mChecked = true;
	bool mStarted = false;

	// In a radio group only checking is taken once started; unchecking happens when another
	// member of the group is checked.
	public bool isChecked
	{
		get { return mChecked; }
		set { if (radioButtonRoot == null || value || !mStarted) Set(value); }
	}

	void Start()
	{
		if (eventReceiver == null) eventReceiver = gameObject;
		mChecked = !startsChecked;
		mStarted = true;
		Set(startsChecked);
	}

	void OnClick() { if (enabled) isChecked = !isChecked; }

	void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = state;
			startsChecked = state;
		}
		else if (mChecked != state)
		{
			if (radioButtonRoot != null && state)
			{
				UICheckbox[] cbs = radioButtonRoot.GetComponentsInChildren<UICheckbox>(true);
				for (int i = 0; i < cbs.Length; ++i)
				{
					UICheckbox cb = cbs[i];
					if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
				}
			}
			mChecked = state;
			if (onStateChange != null) onStateChange(mChecked);
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UISlider : MonoBehaviour
{
	[SerializeField] Object mEventReceiver;
	public string functionName = "OnSliderChange";
	public int numberOfSteps = 0;

	public GameObject eventReceiver { get { return mEventReceiver as GameObject; } set { mEventReceiver = value; } }

	[SerializeField] float rawValue = 1f;

	// The value snapped to one of numberOfSteps steps when there are more than one.
	public float sliderValue
	{
		get
		{
			float val = rawValue;
			if (numberOfSteps > 1) val = System.MathF.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return val;
		}
		set { Set(value, false); }
	}

	void Start() { Set(rawValue, true); }

	public void ForceUpdate() { Set(rawValue, true); }

	void Set(float input, bool force)
	{
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		float prevStep = sliderValue;
		rawValue = val;
		float nextStep = sliderValue;

		if ((force || prevStep != nextStep) && eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, nextStep, SendMessageOptions.DontRequireReceiver);
	}
}

// A text field: its text shows on its label (the label's own text while empty). There is no
// keyboard; a tap selects it.
public class UIInput : MonoBehaviour
{
	public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	static GameObject mSelected;

	[SerializeField] Object mLabel;
	public KeyboardType type = KeyboardType.Default;

	string mText = "";
	string mDefaultText = "";
	bool mDoInit = true;

	// The label showing the text; the first label under the input when none is set.
	public UILabel label { get { return mLabel as UILabel; } set { mLabel = value; } }

	public string text
	{
		get
		{
			if (mDoInit) Init();
			return mText;
		}
		set
		{
			if (mDoInit) Init();
			mText = value;
			if (label != null) label.text = string.IsNullOrEmpty(value) ? mDefaultText : value;
		}
	}

	public bool selected
	{
		get { return mSelected == gameObject; }
		set
		{
			if (!value && mSelected == gameObject) mSelected = null;
			else if (value) mSelected = gameObject;
		}
	}

	void Init()
	{
		mDoInit = false;
		if (label == null) label = NGUITools.FindInChildren<UILabel>(gameObject);
		// A scene's input holds its label; one made on demand is asked for it (the engine adds it).
		if (label == null) label = gameObject.GetComponent<UILabel>();
		if (label != null) mDefaultText = label.text;
		else enabled = false;
	}

	void Start() { if (mDoInit) Init(); }

	void OnClick() { if (enabled) selected = true; }
}
