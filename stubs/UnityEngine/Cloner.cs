// Stand-in for the Unity engine: Object.Instantiate's copy of a GameObject with its children and
// components, references inside the copy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		const int MaxPlainDepth = 7;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object asset = original.CloneMemberwise();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, null, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (copy.IsLiveActive) Lifecycle.ActivationChanged(copy, true);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, parent, source.placeholder, false, source.fillDepth);
			go.activeSelfFlag = source.activeSelfFlag;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			Transform st = source.transform, tt = go.transform;
			map[st] = tt;
			tt.localPosition = st.localPosition;
			tt.localRotation = st.localRotation;
			tt.localScale = st.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = Lifecycle.Create(c.GetType(), go);
				go.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.children) CopyTree(child.owner, tt, map);
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour fb) ((Behaviour)to).enabledRaw = fb.enabled;
			if (from is MonoBehaviour)
			{
				// A script keeps what Unity's serializer keeps.
				foreach (FieldInfo f in Lifecycle.SerializedFields(from.GetType()))
					f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				return;
			}
			// An engine component keeps all its state.
			for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = value.GetType();
			if (t.IsValueType || value is string || value is Delegate) return value;
			if (value is Array array)
			{
				Array result = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return result;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList result = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) result.Add(CopyValue(item, map, depth + 1));
				return result;
			}
			if (Lifecycle.IsPlainSerializable(t) && depth < MaxPlainDepth)
			{
				object result = Lifecycle.CreatePlain(t);
				if (result == null) return value;
				foreach (FieldInfo f in Lifecycle.SerializedFields(t))
					f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
				return result;
			}
			return value;
		}
	}
}
