// Stand-in for iTween, the tweening library: each call adds an iTween component to its target that
// runs on the engine clock (Time.deltaTime in Update) and sends onstart/onupdate/oncomplete to the
// callback target (default: the tweened object) by SendMessage, as the library does.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only some of iTween's ease types are listed, so an "easetype" string naming any other makes
	/// Enum.Parse in ParseEnum throw, where iTween accepts it.
	/// </summary>
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeOutCubic, easeOutQuint, easeOutExpo, easeOutCirc, easeInOutCirc,
		easeInOutSine, easeInBack, easeOutBack, easeInOutBack, easeOutBounce, easeOutElastic, linear, spring
	}

	public enum LoopType { none, loop, pingPong }

	public bool isRunning;

	string type, method, tweenName;
	Hashtable args;
	float time, delay, waited, runningTime, percentage;
	bool started, reverse, isLocal;
	EaseType easeType;
	LoopType loopType;
	Vector3[] v = new Vector3[4];
	Vector3[] path;
	float fromValue, toValue;
	Renderer[] renderers;
	Color[] fromColors;
	Color[] toColors;

	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2) hash.Add(args[i], args[i + 1]);
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void MoveAdd(GameObject target, Hashtable args) { Launch(target, args, "move", "add"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, args, "rotate", "add"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }
	public static void ShakeScale(GameObject target, Hashtable args) { Launch(target, args, "shake", "scale"); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, args, "punch", "position"); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale"); }

	/// <summary>Puts the object at the given position at once and tweens it back to where it was.</summary>
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		bool local = args.Contains("islocal") && (bool)args["islocal"];
		Transform t = target.transform;
		Vector3 original = local ? t.localPosition : t.position;
		Vector3 from = ReadVector(args, "position", original);
		if (local) t.localPosition = from; else t.position = from;
		args["position"] = original;
		Launch(target, args, "move", "to");
	}

	/// <summary>Gives the object the given scale at once and tweens it back to its own.</summary>
	public static void ScaleFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		Vector3 original = target.transform.localScale;
		target.transform.localScale = ReadVector(args, "scale", original);
		args["scale"] = original;
		Launch(target, args, "scale", "to");
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
		{
			Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
			return;
		}
		Launch(target, args, "value", "float");
	}

	public static void FadeTo(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		if (args.Contains("amount")) args["a"] = args["amount"];
		else if (args.Contains("alpha")) args["a"] = args["alpha"];
		ColorTo(target, args);
	}

	/// <summary>Gives the object's renderer materials the given alpha at once and fades them back to their own.</summary>
	public static void FadeFrom(GameObject target, Hashtable args)
	{
		args = CleanArgs(args);
		if (args.Contains("amount")) args["a"] = args["amount"];
		else if (args.Contains("alpha")) args["a"] = args["alpha"];
		ColorTween(target, args, "from");
	}

	/// <summary>Tweens the colour of the object's renderer materials; children get their own tween, without callbacks.</summary>
	public static void ColorTo(GameObject target, Hashtable args) { ColorTween(target, args, "to"); }

	static void ColorTween(GameObject target, Hashtable args, string method)
	{
		args = CleanArgs(args);
		if (!args.Contains("includechildren") || (bool)args["includechildren"])
		{
			foreach (Transform child in target.transform)
			{
				Hashtable copy = (Hashtable)args.Clone();
				copy["ischild"] = true;
				ColorTween(child.gameObject, copy, method);
			}
		}
		if (!args.Contains("easetype")) args["easetype"] = EaseType.linear;
		Launch(target, args, "color", method);
	}

	public static void Stop(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>()) item.Dispose();
	}

	/// <summary>Stops the object's tweens of the given type, such as "move".</summary>
	public static void Stop(GameObject target, string type)
	{
		foreach (iTween item in target.GetComponents<iTween>())
		{
			// This stub needs an exact, case-sensitive match of the type alone, such as "move".
			// iTween also accepts the type and method together, such as "moveto", in any letter
			// case.
			if (item.type == type) item.Dispose();
		}
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween item in target.GetComponents<iTween>())
		{
			if (item.tweenName == name) item.Dispose();
		}
	}

	static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		args = CleanArgs(args);
		iTween tween = target.AddComponent<iTween>();
		tween.enabled = true;
		tween.type = type;
		tween.method = method;
		tween.args = args;
		tween.tweenName = args["name"] as string;
		tween.time = args.Contains("time") ? (float)args["time"] : 1f;
		tween.delay = args.Contains("delay") ? (float)args["delay"] : 0f;
		tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
		tween.easeType = args.Contains("easetype") ? ParseEnum<EaseType>(args["easetype"]) : EaseType.easeOutExpo;
		tween.loopType = args.Contains("looptype") ? ParseEnum<LoopType>(args["looptype"]) : LoopType.none;
	}

	/// <summary>
	/// Keys are matched in lower case, and whole or double numbers are read as floats, except the
	/// callback parameters, which reach the callback as the caller gave them (an int for an int).
	/// </summary>
	static Hashtable CleanArgs(Hashtable args)
	{
		Hashtable clean = new Hashtable(args.Count);
		foreach (DictionaryEntry item in args)
		{
			string key = item.Key.ToString().ToLowerInvariant();
			object value = item.Value;
			if (!key.EndsWith("params") && (value is int || value is long || value is double || value is short || value is decimal))
				value = Convert.ToSingle(value);
			clean[key] = value;
		}
		return clean;
	}

	static T ParseEnum<T>(object value) where T : struct
	{
		return value is string ? (T)Enum.Parse(typeof(T), (string)value, true) : (T)value;
	}

	/// <summary>The named Vector3 argument if given, else the base value with any x, y, z arguments put in.</summary>
	static Vector3 ReadVector(Hashtable args, string key, Vector3 baseValue)
	{
		if (args.Contains(key)) return (Vector3)args[key];
		if (args.Contains("x")) baseValue.x = (float)args["x"];
		if (args.Contains("y")) baseValue.y = (float)args["y"];
		if (args.Contains("z")) baseValue.z = (float)args["z"];
		return baseValue;
	}

	// One that no call launched (added on demand to a placeholder) has nothing to run: it stays
	// disabled, as code that waits on a running tween checks.
	void Awake() { enabled = false; }

	void Update()
	{
		if (!started)
		{
			// This stub always counts time with Time.deltaTime and never reads an
			// "ignoretimescale" argument. iTween runs such a tween on real time instead.
			waited += Time.deltaTime;
			if (waited < delay) return;
			started = true;
			TweenStart(false);
		}
		if (!isRunning) return;
		if (reverse ? percentage > 0f : percentage < 1f)
		{
			Apply();
			CallBack("onupdate");
			runningTime += Time.deltaTime;
			float done = time > 0f ? runningTime / time : 1f;
			percentage = reverse ? 1f - done : done;
		}
		else
		{
			TweenComplete();
		}
	}

	void TweenStart(bool loop)
	{
		CallBack("onstart");
		if (!loop)
		{
			if (!ConflictCheck()) return;
			GenerateTargets();
		}
		isRunning = true;
	}

	/// <summary>
	/// A running tween of the same kind on the object gives way to this one, unless both have the
	/// same arguments, in which case this one is dropped. Value tweens never conflict.
	/// </summary>
	bool ConflictCheck()
	{
		foreach (iTween item in GetComponents<iTween>())
		{
			if (item.type == "value") return true;
			if (item == this || !item.isRunning || item.type != type) continue;
			if (item.method != method) return true;
			if (SameArgs(item.args, args))
			{
				Dispose();
				return false;
			}
			item.Dispose();
			return true;
		}
		return true;
	}

	static bool SameArgs(Hashtable a, Hashtable b)
	{
		if (a.Count != b.Count) return false;
		foreach (DictionaryEntry entry in b)
		{
			if (!a.Contains(entry.Key) || !Equals(a[entry.Key], entry.Value)) return false;
		}
		return true;
	}

	void GenerateTargets()
	{
		Transform t = transform;
		switch (type + "." + method)
		{
			case "move.to":
				v[0] = isLocal ? t.localPosition : t.position;
				if (args.Contains("path"))
				{
					GeneratePath(v[0]);
					if (args.Contains("speed")) time = PathLength() / (float)args["speed"];
					return;
				}
				v[1] = ReadVector(args, "position", v[0]);
				if (args.Contains("speed")) time = Vector3.Distance(v[0], v[1]) / (float)args["speed"];
				break;
			case "move.add":
				v[0] = v[3] = t.position;
				v[1] = v[0] + ReadVector(args, "amount", Vector3.zero);
				break;
			case "scale.to":
				v[0] = t.localScale;
				v[1] = ReadVector(args, "scale", v[0]);
				if (args.Contains("speed")) time = Vector3.Distance(v[0], v[1]) / (float)args["speed"];
				break;
			case "rotate.to":
				v[0] = isLocal ? t.localEulerAngles : t.eulerAngles;
				v[1] = ReadVector(args, "rotation", v[0]);
				v[1] = new Vector3(Clerp(v[0].x, v[1].x, 1f), Clerp(v[0].y, v[1].y, 1f), Clerp(v[0].z, v[1].z, 1f));
				break;
			case "rotate.add":
				v[0] = v[3] = t.eulerAngles;
				v[1] = v[0] + ReadVector(args, "amount", Vector3.zero);
				break;
			case "shake.position":
				v[0] = isLocal ? t.localPosition : t.position;
				v[1] = ReadVector(args, "amount", Vector3.zero);
				break;
			case "shake.scale":
				v[0] = t.localScale;
				v[1] = ReadVector(args, "amount", Vector3.zero);
				break;
			case "punch.position":
				v[3] = Vector3.zero;
				v[1] = ReadVector(args, "amount", Vector3.zero);
				break;
			case "punch.scale":
				v[0] = t.localScale;
				v[1] = ReadVector(args, "amount", Vector3.zero);
				break;
			case "value.float":
				// This stub reads only float from and to values. iTween also tweens Vector2,
				// Vector3, Color and Rect values, which give an invalid cast here.
				fromValue = (float)args["from"];
				toValue = (float)args["to"];
				break;
			case "color.to":
			case "color.from":
				// This stub tints only the renderer's first material and leaves lights and GUI
				// elements alone. iTween tweens every material of the renderer and also GUIText,
				// GUITexture and Light colours.
				Renderer r = GetComponent<Renderer>();
				renderers = r == null ? new Renderer[0] : new[] { r };
				fromColors = new Color[renderers.Length];
				toColors = new Color[renderers.Length];
				for (int i = 0; i < renderers.Length; i++)
				{
					Color c = fromColors[i] = renderers[i].material.color;
					if (args.Contains("color")) c = (Color)args["color"];
					if (args.Contains("r")) c.r = (float)args["r"];
					if (args.Contains("g")) c.g = (float)args["g"];
					if (args.Contains("b")) c.b = (float)args["b"];
					if (args.Contains("a")) c.a = (float)args["a"];
					toColors[i] = c;
				}
				if (method == "from")
				{
					Color[] own = fromColors;
					fromColors = toColors;
					toColors = own;
				}
				break;
		}
	}

	/// <summary>
	/// The path runs through the given points (after the current position too unless movetopath is
	/// false), with one mirrored control point added at each end for the Catmull-Rom curve.
	/// </summary>
	void GeneratePath(Vector3 current)
	{
		Vector3[] points = (Vector3[])args["path"];
		bool lead = points[0] != current && (!args.Contains("movetopath") || (bool)args["movetopath"]);
		int offset = lead ? 2 : 1;
		path = new Vector3[points.Length + offset + 1];
		if (lead) path[1] = current;
		Array.Copy(points, 0, path, offset, points.Length);
		int last = path.Length - 1;
		path[0] = path[1] + (path[1] - path[2]);
		path[last] = path[last - 1] + (path[last - 1] - path[last - 2]);
	}

	float PathLength()
	{
		float length = 0f;
		Vector3 previous = Interp(0f);
		for (int i = 1; i <= 20 * (path.Length - 3); i++)
		{
			Vector3 point = Interp(i / (20f * (path.Length - 3)));
			length += Vector3.Distance(previous, point);
			previous = point;
		}
		return length;
	}

	Vector3 Interp(float t)
	{
		int sections = path.Length - 3;
		int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		float u = t * sections - current;
		Vector3 a = path[current], b = path[current + 1], c = path[current + 2], d = path[current + 3];
		return .5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	void Apply()
	{
		Transform t = transform;
		switch (type + "." + method)
		{
			case "move.to":
				// This stub ignores the "orienttopath" and "looktarget" arguments, so the object
				// moves but never turns, unlike in iTween.
				Vector3 position = path != null ? Interp(Mathf.Clamp01(Ease(0f, 1f, percentage))) : Ease(v[0], v[1]);
				if (isLocal) t.localPosition = position; else t.position = position;
				break;
			case "move.add":
				v[2] = Ease(v[0], v[1]);
				// This stub always moves in the object's own space and ignores a "space" argument,
				// which iTween honours; iTween's default is also Space.Self. The same holds for
				// punch.position below.
				t.position += t.rotation * (v[2] - v[3]);
				v[3] = v[2];
				break;
			case "scale.to":
				t.localScale = Ease(v[0], v[1]);
				break;
			case "rotate.to":
				if (isLocal) t.localRotation = Quaternion.Euler(Ease(v[0], v[1]));
				else t.rotation = Quaternion.Euler(Ease(v[0], v[1]));
				break;
			case "rotate.add":
				v[2] = Ease(v[0], v[1]);
				// This stub always rotates in local space and ignores a "space" argument, which
				// iTween honours.
				t.localRotation = t.localRotation * Quaternion.Euler(v[2] - v[3]);
				v[3] = v[2];
				break;
			case "shake.position":
				Vector3 shaken = v[0] + Shake(v[1]);
				if (isLocal) t.localPosition = shaken; else t.position = shaken;
				break;
			case "shake.scale":
				t.localScale = v[0] + Shake(v[1]);
				break;
			case "punch.position":
				v[2] = Punch(v[1]);
				t.position += t.rotation * (v[2] - v[3]);
				v[3] = v[2];
				break;
			case "punch.scale":
				t.localScale = v[0] + Punch(v[1]);
				break;
			case "value.float":
				args["onupdateparams"] = percentage == 1f ? toValue : Ease(fromValue, toValue, percentage);
				break;
			case "color.to":
			case "color.from":
				for (int i = 0; i < renderers.Length; i++)
				{
					Color from = fromColors[i], to = toColors[i];
					renderers[i].material.color = new Color(Ease(from.r, to.r, percentage), Ease(from.g, to.g, percentage),
						Ease(from.b, to.b, percentage), Ease(from.a, to.a, percentage));
				}
				break;
		}
	}

	/// <summary>A random offset within the amount, shrinking to nothing as the tween ends.</summary>
	Vector3 Shake(Vector3 amount)
	{
		float left = 1f - percentage;
		return new Vector3(UnityEngine.Random.Range(-1f, 1f) * amount.x * left, UnityEngine.Random.Range(-1f, 1f) * amount.y * left,
			UnityEngine.Random.Range(-1f, 1f) * amount.z * left);
	}

	Vector3 Punch(Vector3 amount)
	{
		return new Vector3(Punch(amount.x, percentage), Punch(amount.y, percentage), Punch(amount.z, percentage));
	}

	static float Punch(float amplitude, float value)
	{
		if (value == 0f || value == 1f) return 0f;
		const float period = 0.3f;
		return amplitude * Pow(2f, -10f * value) * Mathf.Sin(value * (2f * Mathf.PI) / period);
	}

	void TweenComplete()
	{
		isRunning = false;
		percentage = percentage > .5f ? 1f : 0f;
		Apply();
		if (type == "value") CallBack("onupdate");
		if (loopType == LoopType.none)
		{
			Dispose();
		}
		else
		{
			if (loopType == LoopType.loop)
			{
				percentage = 0f;
				Apply();
			}
			else
			{
				reverse = !reverse;
			}
			runningTime = 0f;
			StartCoroutine(TweenRestart());
		}
		CallBack("oncomplete");
	}

	IEnumerator TweenRestart()
	{
		if (delay > 0f) yield return new WaitForSeconds(delay);
		TweenStart(true);
	}

	void CallBack(string callbackType)
	{
		if (!args.Contains(callbackType) || args.Contains("ischild")) return;
		GameObject target = args.Contains(callbackType + "target") ? (GameObject)args[callbackType + "target"] : gameObject;
		target.SendMessage((string)args[callbackType], args[callbackType + "params"], SendMessageOptions.DontRequireReceiver);
	}

	void Dispose()
	{
		isRunning = false;
		Destroy(this);
	}

	Vector3 Ease(Vector3 from, Vector3 to)
	{
		return new Vector3(Ease(from.x, to.x, percentage), Ease(from.y, to.y, percentage), Ease(from.z, to.z, percentage));
	}

	/// <summary>Penner's easing equations, as iTween uses them.</summary>
	float Ease(float start, float end, float value)
	{
		float s = 1.70158f;
		switch (easeType)
		{
			case EaseType.linear:
				return Mathf.Lerp(start, end, value);
			case EaseType.spring:
				value = Mathf.Clamp01(value);
				value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Pow(1f - value, 2.2f) + value) * (1f + (1.2f * (1f - value)));
				return start + (end - start) * value;
		}
		end -= start;
		switch (easeType)
		{
			case EaseType.easeInQuad:
				return end * value * value + start;
			case EaseType.easeOutQuad:
				return -end * value * (value - 2f) + start;
			case EaseType.easeOutCubic:
				value--;
				return end * (value * value * value + 1f) + start;
			case EaseType.easeOutQuint:
				value--;
				return end * (value * value * value * value * value + 1f) + start;
			case EaseType.easeOutExpo:
				return end * (-Pow(2f, -10f * value) + 1f) + start;
			case EaseType.easeOutCirc:
				value--;
				return end * Mathf.Sqrt(1f - value * value) + start;
			case EaseType.easeInOutCirc:
				value /= .5f;
				if (value < 1f) return -end * 0.5f * (Mathf.Sqrt(1f - value * value) - 1f) + start;
				value -= 2f;
				return end * 0.5f * (Mathf.Sqrt(1f - value * value) + 1f) + start;
			case EaseType.easeInOutSine:
				return -end * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1f) + start;
			case EaseType.easeInBack:
				return end * value * value * ((s + 1f) * value - s) + start;
			case EaseType.easeOutBack:
				value -= 1f;
				return end * (value * value * ((s + 1f) * value + s) + 1f) + start;
			case EaseType.easeInOutBack:
				s *= 1.525f;
				value /= .5f;
				if (value < 1f) return end * 0.5f * (value * value * ((s + 1f) * value - s)) + start;
				value -= 2f;
				return end * 0.5f * (value * value * ((s + 1f) * value + s) + 2f) + start;
			case EaseType.easeOutBounce:
				if (value < (1f / 2.75f)) return end * (7.5625f * value * value) + start;
				if (value < (2f / 2.75f)) { value -= (1.5f / 2.75f); return end * (7.5625f * value * value + .75f) + start; }
				if (value < (2.5f / 2.75f)) { value -= (2.25f / 2.75f); return end * (7.5625f * value * value + .9375f) + start; }
				value -= (2.625f / 2.75f);
				return end * (7.5625f * value * value + .984375f) + start;
			default: // easeOutElastic
				if (value == 0f) return start;
				if (value == 1f) return start + end;
				const float p = .3f;
				return end * Pow(2f, -10f * value) * Mathf.Sin((value - p * 0.25f) * (2f * Mathf.PI) / p) + end + start;
		}
	}

	static float Pow(float x, float y) { return (float)Math.Pow(x, y); }

	/// <summary>The end angle moved by whole turns so the rotation takes the short way round.</summary>
	static float Clerp(float start, float end, float value)
	{
		if (end - start < -180f) return start + (360f - start + end) * value;
		if (end - start > 180f) return start - (360f - end + start) * value;
		return start + (end - start) * value;
	}
}
