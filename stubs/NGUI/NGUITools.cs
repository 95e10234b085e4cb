// Stands in for the NGUI widget kit: NGUITools (files under the persistent data path, parent lookup)
// and NGUIMath (widget bounds, spring easing).
using System.IO;
using UnityEngine;

public static class NGUITools
{
	// Writes the bytes to a file under Application.persistentDataPath; null bytes delete it.
	public static bool Save(string fileName, byte[] bytes)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		if (bytes == null)
		{
			if (File.Exists(path)) File.Delete(path);
			return true;
		}
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
		}
		catch (System.Exception ex)
		{
			Debug.Log(ex.Message);
			return false;
		}
		return true;
	}

	// The bytes of a file under Application.persistentDataPath, or null when there is none.
	public static byte[] Load(string fileName)
	{
		string path = Application.persistentDataPath + "/" + fileName;
		if (File.Exists(path)) return File.ReadAllBytes(path);
		return null;
	}

	// The first T on the object or on one of its parents.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = FindComponent<T>(t.gameObject);
			if (comp != null) return comp;
		}
		return null;
	}

	// The object's T if it has one. Unlike GetComponent, this never adds one to a placeholder.
	internal static T FindComponent<T>(GameObject go) where T : Component
	{
		T[] comps = go.GetComponents<T>();
		return (comps.Length > 0) ? comps[0] : null;
	}

	// The first T on the object or its active children, without adding one to a placeholder.
	internal static T FindInChildren<T>(GameObject go) where T : Component
	{
		T[] comps = go.GetComponentsInChildren<T>();
		return (comps.Length > 0) ? comps[0] : null;
	}
}

public static class NGUIMath
{
	// Bounds, in root's local space, of every active widget under child, each widget spanning its
	// transform's scale from its pivot as in NGUI 2.
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);

		Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

		for (int i = 0; i < widgets.Length; ++i)
		{
			Vector2 offset = widgets[i].pivotOffset;
			float x = offset.x + 0.5f;
			float y = offset.y - 0.5f;
			for (int c = 0; c < 4; ++c)
			{
				Vector3 v = new Vector3(x + ((c & 1) == 0 ? -0.5f : 0.5f), y + ((c & 2) == 0 ? -0.5f : 0.5f), 0f);
				v = ToAncestor(widgets[i].transform, root, v);
				vMax = Vector3.Max(v, vMax);
				vMin = Vector3.Min(v, vMin);
			}
		}
		Bounds b = new Bounds(vMin, Vector3.zero);
		b.Encapsulate(vMax);
		return b;
	}

	// A point in t's local space carried up the hierarchy into the local space of its ancestor.
	static Vector3 ToAncestor(Transform t, Transform ancestor, Vector3 v)
	{
		for (; t != null && t != ancestor; t = t.parent)
			v = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, v);
		return v;
	}

	// Frame-rate independent easing towards a target, as NGUI's springs use it.
	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		for (int i = 0; i < ms; ++i) from = Vector3.Lerp(from, to, deltaTime);
		return from;
	}
}
