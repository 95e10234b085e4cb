/*
 * Extension helpers for Unity `Transform`, `GameObject` and `Animation`. They read or set one
 * world-position axis, check for attached components, change the playback speed of the default
 * animation clip, and start or restart position, alpha, scale and rotation tweens. Each tween kind
 * has three shorter overloads that fill in defaults and forward to one full overload. The defaults
 * are zero duration, `Once` style, no event receiver and an empty callback name. The full overload
 * activates the object, then either reconfigures the tween component already on it or creates one
 * through that tween type's `Begin`.
 */
using UnityEngine;

public static class Extensions
{
	public static void SetPositionX(this Transform t, float newX)
	{
		// `position` returns a copy of the vector, so one axis can't be assigned in place; the
		// vector is rebuilt from the current values with only x replaced, in world space. The Y
		// and Z setters below follow the same pattern.
		t.position = new Vector3(newX, t.position.y, t.position.z);
	}

	public static void SetPositionY(this Transform t, float newY)
	{
		t.position = new Vector3(t.position.x, newY, t.position.z);
	}

	public static void SetPositionZ(this Transform t, float newZ)
	{
		t.position = new Vector3(t.position.x, t.position.y, newZ);
	}

	public static float GetPositionX(this Transform t)
	{
		return t.position.x;
	}

	public static float GetPositionY(this Transform t)
	{
		return t.position.y;
	}

	public static float GetPositionZ(this Transform t)
	{
		return t.position.z;
	}

	public static bool HasRigidbody(this GameObject gobj)
	{
		// True only when the `rigidbody` shortcut returns a component; `HasAnimation` uses the
		// `animation` shortcut the same way.
		return gobj.rigidbody != null;
	}

	/// <summary>
	/// Check if this object has Animation component
	/// </summary>
	public static bool HasAnimation(this GameObject gobj)
	{
		return gobj.animation != null;
	}

	public static void SetSpeed(this Animation anim, float newSpeed)
	{
		// Looks up the animation state by the default clip's name, so only that clip's speed
		// changes. A default clip must be assigned, otherwise reading its name fails.
		anim[anim.clip.name].speed = newSpeed;
	}

	/// <summary>
	/// Add TweenPosition to GameObjet, starting TweenPosition
	/// if it already got one.
	/// </summary>
	public static void StartOrReStartTweenPosition(this GameObject self, Vector3 _from, Vector3 _to)
	{
		// With the zero duration default, the tween has no time span to run over.
		StartOrReStartTweenPosition (self, _from, _to, 0f, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenPosition(this GameObject self, Vector3 _from, Vector3 _to, float _duration)
	{
		StartOrReStartTweenPosition (self, _from, _to, _duration, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenPosition(this GameObject self, Vector3 _from, Vector3 _to, float _duration, GameObject eventReceiver, string callWhenFinished)
	{
		StartOrReStartTweenPosition (self, _from, _to, _duration, UITweener.Style.Once, eventReceiver, callWhenFinished);
	}
	
	public static void StartOrReStartTweenPosition(this GameObject self, Vector3 _from, Vector3 _to, float _duration, UITweener.Style style, GameObject eventReceiver, string callWhenFinished)
	{
		// The object is activated first because the tween is a component on it and needs an active
		// object to run. As a result, calling this also makes a hidden object visible.
		if (!self.activeSelf)
		{
			self.SetActive(true);
		}
		
		TweenPosition tp = self.GetComponent<TweenPosition>();
		if (tp != null)
		{
			// The existing tween is disabled while its receiver, callback, from, to, style and
			// duration are replaced, then enabled again. `Reset` is called before the new
			// endpoints are assigned. This reuses one component per object instead of adding a
			// second tween of the same type.
			tp.enabled = false;
			tp.eventReceiver = eventReceiver;
			tp.callWhenFinished = callWhenFinished;
			tp.Reset();
			tp.from = _from;
			tp.to = _to;
			tp.style = style;
			tp.duration = _duration;
			tp.enabled = true;
		}
		else
		{
			// `Begin` takes only the target object, duration and end value. `from`, `style` and
			// the callback fields are set afterwards, so they override whatever `Begin`
			// configured.
			tp = TweenPosition.Begin(self, _duration, _to);
			tp.from = _from;
			tp.style = style;
			tp.eventReceiver = eventReceiver;
			tp.callWhenFinished = callWhenFinished;
		}
	}
	
	public static void StartOrReStartTweenAlpha(this GameObject self, float _from, float _to)
	{
		// Same defaults as the position overloads: zero duration, `Once`, no receiver and an empty
		// callback name.
		StartOrReStartTweenAlpha (self, _from, _to, 0f, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenAlpha(this GameObject self, float _from, float _to, float _duration)
	{
		StartOrReStartTweenAlpha (self, _from, _to, _duration, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenAlpha(this GameObject self, float _from, float _to, float _duration, GameObject eventReceiver, string callWhenFinished)
	{
		StartOrReStartTweenAlpha (self, _from, _to, _duration, UITweener.Style.Once, eventReceiver, callWhenFinished);
	}
	
	public static void StartOrReStartTweenAlpha(this GameObject self, float _from, float _to, float _duration, UITweener.Style style, GameObject eventReceiver, string callWhenFinished)
	{
		if (!self.activeSelf)
		{
			self.SetActive(true);
		}
		
		// Same reuse-or-create flow as the position tween, applied to a `TweenAlpha` with float
		// endpoints.
		TweenAlpha ta = self.GetComponent<TweenAlpha>();
		if (ta != null)
		{
			ta.enabled = false;
			ta.eventReceiver = eventReceiver;
			ta.callWhenFinished = callWhenFinished;
			ta.Reset();
			ta.from = _from;
			ta.to = _to;
			ta.style = style;
			ta.duration = _duration;
			ta.enabled = true;
		}
		else
		{
			ta = TweenAlpha.Begin(self, _duration, _to);
			ta.from = _from;
			ta.style = style;
			ta.eventReceiver = eventReceiver;
			ta.callWhenFinished = callWhenFinished;
		}
	}
	
	public static void StartOrReStartTweenScale(this GameObject self, Vector3 _from, Vector3 _to)
	{
		StartOrReStartTweenScale (self, _from, _to, 0f, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenScale(this GameObject self, Vector3 _from, Vector3 _to, float _duration)
	{
		StartOrReStartTweenScale (self, _from, _to, _duration, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenScale(this GameObject self, Vector3 _from, Vector3 _to, float _duration, GameObject eventReceiver, string callWhenFinished)
	{
		StartOrReStartTweenScale (self, _from, _to, _duration, UITweener.Style.Once, eventReceiver, callWhenFinished);
	}
	
	public static void StartOrReStartTweenScale(this GameObject self, Vector3 _from, Vector3 _to, float _duration, UITweener.Style style, GameObject eventReceiver, string callWhenFinished)
	{
		if (!self.activeSelf)
		{
			self.SetActive(true);
		}
		
		// Same reuse-or-create flow, applied to `TweenScale`.
		TweenScale ts = self.GetComponent<TweenScale>();
		if (ts != null)
		{
			ts.enabled = false;
			ts.eventReceiver = eventReceiver;
			ts.callWhenFinished = callWhenFinished;
			ts.Reset();
			ts.from = _from;
			ts.to = _to;
			ts.style = style;
			ts.duration = _duration;
			ts.enabled = true;
		}
		else
		{
			ts = TweenScale.Begin(self, _duration, _to);
			ts.from = _from;
			ts.style = style;
			ts.eventReceiver = eventReceiver;
			ts.callWhenFinished = callWhenFinished;
		}
	}
	
	public static void StartOrReStartTweenRotation(this GameObject self, Vector3 _from, Vector3 _to)
	{
		StartOrReStartTweenRotation (self, _from, _to, 0f, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenRotation(this GameObject self, Vector3 _from, Vector3 _to, float _duration)
	{
		StartOrReStartTweenRotation (self, _from, _to, _duration, UITweener.Style.Once, null, string.Empty);
	}
	
	public static void StartOrReStartTweenRotation(this GameObject self, Vector3 _from, Vector3 _to, float _duration, GameObject eventReceiver, string callWhenFinished)
	{
		StartOrReStartTweenRotation (self, _from, _to, _duration, UITweener.Style.Once, eventReceiver, callWhenFinished);
	}
	
	public static void StartOrReStartTweenRotation(this GameObject self, Vector3 _from, Vector3 _to, float _duration, UITweener.Style style, GameObject eventReceiver, string callWhenFinished)
	{
		if (!self.activeSelf)
		{
			self.SetActive(true);
		}
		
		// In the reuse branch, `from` and `to` are assigned directly as Euler-angle vectors.
		TweenRotation tr = self.GetComponent<TweenRotation>();
		if (tr != null)
		{
			tr.enabled = false;
			tr.eventReceiver = eventReceiver;
			tr.callWhenFinished = callWhenFinished;
			tr.Reset();
			tr.from = _from;
			tr.to = _to;
			tr.style = style;
			tr.duration = _duration;
			tr.enabled = true;
		}
		else
		{
			// `Begin` expects a quaternion target, so `_to` is converted from Euler angles. For
			// example, `_to` of (0, 90, 0) becomes a 90 degree turn about Y. `from` is still
			// assigned as the raw vector afterwards.
			tr = TweenRotation.Begin(self, _duration, Quaternion.Euler(_to.x, _to.y, _to.z));
			tr.from = _from;
			tr.style = style;
			tr.eventReceiver = eventReceiver;
			tr.callWhenFinished = callWhenFinished;
		}
	}
}
