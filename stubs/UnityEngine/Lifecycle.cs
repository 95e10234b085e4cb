// Stand-in for the Unity engine: how components are made, filled, woken, messaged and destroyed
// (the engine's native side of GameObject/MonoBehaviour), including the generic rule for content
// that a scene or prefab would hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		const int MaxFillDepth = 6;
		// How many parts a prefab's list holds (the widest fixed row the code walks: a deck's slots).
		const int ListedParts = 8;

		static readonly Dictionary<(Type, string), MethodInfo> lifeMethods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<(Type, string), MethodInfo[]> messageMethods = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Module, HashSet<int>> madeFields = new Dictionary<Module, HashSet<int>>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		// ---- making components ----
		internal static Component Create(Type type, GameObject owner)
		{
			GameObject saved = Component.pendingOwner;
			Component.pendingOwner = owner;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { Component.pendingOwner = saved; }
			c.owner = owner;
			if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
			return c;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (go.destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type == typeof(Transform))
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && go.GetComponents(needed).Length == 0) AddComponent(go, needed);
			Component c = Create(type, go);
			go.components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Fill(mb, go);
				if (go.IsLiveActive)
				{
					mb.awoken = true;
					Call(mb, "Awake");
					if (mb.enabled && !mb.destroyed && go.IsLiveActive) Call(mb, "OnEnable");
				}
			}
			return c;
		}

		internal static Type FindComponentType(string className)
		{
			lock (componentTypes)
			{
				if (componentTypes.TryGetValue(className, out Type found)) return found;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
					found = types.FirstOrDefault(t => (t.Name == className || t.FullName == className) && typeof(Component).IsAssignableFrom(t));
					if (found != null) break;
				}
				if (found != null) componentTypes[className] = found;
				return found;
			}
		}

		// ---- the generic rule (1): fill null serialized fields the way the editor leaves a scene object ----
		// A script that the game's code adds to a real object at run time is no scene object: as in
		// Unity, its fields of engine objects stay empty (only plain serialized values are made).
		internal static void Fill(MonoBehaviour mb, GameObject go)
		{
			bool sceneObject = EngineHost.buildingScene || go.placeholder;
			foreach (FieldInfo f in SerializedFields(mb.GetType()))
			{
				object current = f.GetValue(mb);
				if (!sceneObject && (typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Object).IsAssignableFrom(f.FieldType.GetElementType() ?? typeof(void)))) continue;
				if (current is Array array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
				{
					// An array the code sized itself: the editor leaves each slot wired, one object a slot.
					for (int i = 0; i < array.Length; i++)
						if (array.GetValue(i) == null) array.SetValue(MakeBlank(f.FieldType.GetElementType(), f.Name + i, go, 0), i);
					continue;
				}
				if (current != null || MadeByCode(f)) continue;
				object value = Wired(f.FieldType, go, mb) ?? MakeBlank(f.FieldType, f.Name, go, 0);
				if (value is IList parts && !f.FieldType.IsArray && go.placeholder && !go.isAsset) FillParts(parts, f, go);
				if (value != null) f.SetValue(mb, value);
			}
		}

		// A field that the game's code sets from Instantiate (a cut-in, a popup made when needed),
		// or sets after finding it null (a holder made on first use), is one the scene leaves
		// empty: the code tells by null whether it has made one. Not when the copy is made from
		// that field itself (a prefab the scene wires).
		static bool MadeByCode(FieldInfo f)
		{
			if (f.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(f.FieldType)) return false;
			lock (madeFields)
			{
				if (!madeFields.TryGetValue(f.Module, out HashSet<int> made))
					madeFields[f.Module] = made = FieldsMadeByCode(f.Module);
				return made.Contains(f.MetadataToken);
			}
		}

		static HashSet<int> FieldsMadeByCode(Module module)
		{
			var made = new HashSet<int>();
			foreach (Type t in module.GetTypes())
				foreach (MethodBase m in t.GetMethods(Declared).Cast<MethodBase>().Concat(t.GetConstructors(Declared)))
				{
					byte[] il = m.GetMethodBody()?.GetILAsByteArray();
					if (il == null) continue;
					// Recent instructions: opcode and the member its operand names.
					var recent = new List<(OpCode op, MemberInfo member)>();
					for (int i = 0; i < il.Length;)
					{
						OpCode op = OpCodesByValue[il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i]];
						i += op.Size;
						MemberInfo member = null;
						if (op.OperandType == OperandType.InlineMethod || op.OperandType == OperandType.InlineField)
							try { member = m.Module.ResolveMember(BitConverter.ToInt32(il, i)); } catch (ArgumentException) { }
						i += OperandSize(op, il, i);
						recent.Add((op, member));
						if (op != OpCodes.Stfld || !(member is FieldInfo set) || set.Module != module) continue;
						Func<int, bool> reads = k => k >= 0 && recent[k].op == OpCodes.Ldfld && recent[k].member is FieldInfo read && read.MetadataToken == set.MetadataToken;
						int call = recent.FindLastIndex(r => r.member is MethodInfo mi && mi.Name == "Instantiate" && mi.DeclaringType == typeof(Object));
						bool instantiated = call >= 0 && call >= recent.Count - 3 && !Enumerable.Range(call - 6, 6).Any(reads);
						bool foundNull = Enumerable.Range(0, recent.Count - 3).Any(k => reads(k) && recent[k + 1].op == OpCodes.Ldnull
							&& recent[k + 2].member is MethodInfo eq && eq.Name == "op_Equality" && eq.DeclaringType == typeof(Object));
						if (instantiated || foundNull) made.Add(set.MetadataToken);
					}
				}
			return made;
		}

		static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
			.Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

		static int OperandSize(OpCode op, byte[] il, int at)
		{
			switch (op.OperandType)
			{
				case OperandType.InlineNone: return 0;
				case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: return 1;
				case OperandType.InlineVar: return 2;
				case OperandType.InlineI8: case OperandType.InlineR: return 8;
				case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
				default: return 4;
			}
		}

		// A list of a prefab's parts (scene objects) on a placeholder: the prefab lists its parts,
		// one child each, named after the list's item ("Units" -> Unit1, Unit2...), numbered from 1.
		static void FillParts(IList parts, FieldInfo f, GameObject go)
		{
			Type[] items = f.FieldType.GetGenericArguments();
			if (items.Length != 1) return;
			Type t = items[0];
			if (t != typeof(GameObject) && t != typeof(Transform) && !IsConcreteComponent(t)) return;
			string item = f.Name.EndsWith("s") ? f.Name.Substring(0, f.Name.Length - 1) : f.Name;
			for (int i = 1; i <= ListedParts; i++)
			{
				object part = MakeBlank(t, item + i, go, 0);
				if (part == null) return;
				parts.Add(part);
			}
		}

		// A script's field of another script of its own code that its own object already holds is
		// wired to that one (as the editor wires a script to its object's controller), not to a copy;
		// so is a field of the scene controller's script (a panel's field pointing back at its master).
		static Component Wired(Type t, GameObject go, MonoBehaviour self)
		{
			if (!IsConcreteComponent(t) || t.Assembly != self.GetType().Assembly) return null;
			foreach (Component c in go.components)
				if (c != self && t.IsInstanceOfType(c)) return c;
			return GameObject.SceneControllerOf(t);
		}

		static object MakeBlank(Type t, string name, GameObject go, int plainDepth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				{
					if (go == null || go.fillDepth >= MaxFillDepth) return null;
					if (t != typeof(GameObject) && t != typeof(Transform) && !IsConcreteComponent(t)) return null;
					Component above = t == typeof(GameObject) || t == typeof(Transform) ? null : Recurs(t, go);
					if (above != null) return above;
					var child = new GameObject(name, go.transform, true, go.isAsset, go.fillDepth + 1);
					if (t == typeof(GameObject)) return child;
					if (t == typeof(Transform)) return child.transform;
					return AddComponent(child, t);
				}
				return t.IsAbstract || t == typeof(Object) ? null : CreateAsset(t, name);
			}
			if (IsPlainSerializable(t) && plainDepth < MaxFillDepth)
			{
				object o = CreatePlain(t);
				if (o == null) return null;
				foreach (FieldInfo f in SerializedFields(t))
				{
					if (typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(o) != null) continue;
					object v = MakeBlank(f.FieldType, f.Name, null, plainDepth + 1);
					if (v != null) f.SetValue(o, v);
				}
				return o;
			}
			return null;
		}

		// A script whose filled parts would hold the same script again (directly or further down)
		// is made once on a line of filled objects: the nesting stops where a type comes back, and
		// the part's field is wired to that script above it (as a prefab's part points at its root).
		static Component Recurs(Type t, GameObject go)
		{
			for (Transform p = go.transform; p != null && p.owner.fillDepth > 0; p = p.parent)
				foreach (Component c in p.owner.components)
					if (c.GetType() == t) return c;
			return null;
		}

		internal static bool IsConcreteComponent(Type t)
		{
			return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
				&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform);
		}

		internal static bool IsPlainSerializable(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !t.IsGenericType;
		}

		internal static object CreatePlain(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return null; }
		}

		// A blank asset (texture, material, clip...) standing for one the scene or bundle would hold.
		internal static Object CreateAsset(Type t, string name)
		{
			Object asset;
			try { asset = (Object)Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return null; }
			asset.name = name;
			return asset;
		}

		// The fields Unity's serializer keeps: public or [SerializeField], not [NonSerialized], not readonly.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (serializedFields)
			{
				if (serializedFields.TryGetValue(type, out FieldInfo[] cached)) return cached;
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
					&& t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Declared))
					{
						if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
						if (!IsSerializableType(f.FieldType)) continue;
						list.Add(f);
					}
				}
				return serializedFields[type] = list.ToArray();
			}
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
			return IsSerializableElement(t);
		}

		static bool IsSerializableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType) return !t.IsGenericType;
			return IsPlainSerializable(t);
		}

		// ---- life calls ----
		static MethodInfo FindLifeMethod(Type type, string name)
		{
			lock (lifeMethods)
			{
				if (lifeMethods.TryGetValue((type, name), out MethodInfo m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
				return lifeMethods[(type, name)] = m;
			}
		}

		// Calls a parameterless method by name (life calls, Invoke); a returned IEnumerator runs as a coroutine.
		internal static bool Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindLifeMethod(mb.GetType(), name);
			if (m == null) return false;
			Run(mb, m, null);
			return true;
		}

		static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			object result;
			try { result = m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
			if (result is IEnumerator routine && mb.gameObject != null && mb.gameObject.IsLiveActive && !mb.destroyed)
				Scheduler.Start(mb, routine, null);
		}

		static MethodInfo[] FindMessageMethods(Type type, string name)
		{
			lock (messageMethods)
			{
				if (messageMethods.TryGetValue((type, name), out MethodInfo[] ms)) return ms;
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Declared))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
				return messageMethods[(type, name)] = list.ToArray();
			}
		}

		static MethodInfo ChooseMethod(MethodInfo[] candidates, object value, out object[] args)
		{
			args = null;
			if (value != null)
			{
				foreach (MethodInfo m in candidates)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) { args = new[] { value }; return m; }
				}
			}
			foreach (MethodInfo m in candidates)
				if (m.GetParameters().Length == 0) return m;
			if (value == null)
			{
				foreach (MethodInfo m in candidates)
				{
					Type p = m.GetParameters()[0].ParameterType;
					if (!p.IsValueType || Nullable.GetUnderlyingType(p) != null) { args = new object[] { null }; return m; }
				}
			}
			return null;
		}

		// SendMessage to one object: every MonoBehaviour on it (enabled or not) with a fitting method.
		internal static bool Deliver(GameObject go, string name, object value)
		{
			if (go == null || !go.IsLiveActive) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				MethodInfo m = ChooseMethod(FindMessageMethods(mb.GetType(), name), value, out object[] args);
				if (m == null) continue;
				received = true;
				Run(mb, m, args);
			}
			return received;
		}

		// StartCoroutine(string[, value]): the named method's IEnumerator.
		internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = ChooseMethod(FindMessageMethods(mb.GetType(), name), value, out object[] args);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			try { return (IEnumerator)m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		// ---- activation ----
		internal static void ActivationChanged(GameObject go, bool now) { Visit(go.transform, now, true); }

		static void Visit(Transform t, bool now, bool isRoot)
		{
			GameObject g = t.owner;
			if (!isRoot && !g.activeSelfFlag) return;
			foreach (Component c in g.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (now)
				{
					if (!g.IsLiveActive) return;
					if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
					if (mb.enabled && !mb.destroyed && g.IsLiveActive) Call(mb, "OnEnable");
				}
				else
				{
					if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
					Scheduler.Stop(mb, _ => true);
				}
			}
			foreach (Transform child in t.children.ToArray()) Visit(child, now, false);
		}

		// ---- destruction ----
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Component c) DestroyComponent(c);
			else obj.destroyed = true;
		}

		static IEnumerable<MonoBehaviour> Behaviours(GameObject g)
		{
			return g.components.OfType<MonoBehaviour>().Where(mb => !mb.destroyed).ToArray();
		}

		static void DestroyGameObject(GameObject go)
		{
			List<Transform> all = go.transform.SelfAndDescendants().ToList();
			foreach (Transform t in all)
				foreach (MonoBehaviour mb in Behaviours(t.owner))
					if (mb.awoken && mb.enabled && t.owner.IsLiveActive) Call(mb, "OnDisable");
			foreach (Transform t in all)
				foreach (MonoBehaviour mb in Behaviours(t.owner))
					if (mb.awoken) Call(mb, "OnDestroy");
			go.transform.SetParentRaw(null);
			foreach (Transform t in all)
			{
				foreach (Component c in t.owner.components) Kill(c);
				t.owner.destroyed = true;
				EngineHost.Unregister(t.owner);
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			if (c is MonoBehaviour mb && c.owner != null)
			{
				if (mb.awoken && mb.enabled && c.owner.IsLiveActive) Call(mb, "OnDisable");
				if (mb.awoken) Call(mb, "OnDestroy");
			}
			if (c.owner != null) c.owner.components.Remove(c);
			Kill(c);
		}

		static void Kill(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour mb)
			{
				Scheduler.Stop(mb, _ => true);
				Scheduler.CancelInvoke(mb, null);
			}
		}
	}
}
