// Stand-in for the Unity engine: GameObject, with its components, activity, lookup and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool activeSelfFlag = true;
		internal bool dontDestroyOnLoad;
		// Placeholder: made by the generic rule, Resources.Load or an AssetBundle (or cloned from one);
		// asks for a missing component are answered by adding it.
		internal bool placeholder;
		// Asset: a loaded prefab, outside the scene; its behaviours get no life calls until cloned.
		internal bool isAsset;
		// How deep the generic rule has nested to make this object.
		internal int fillDepth;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, null, false, false, 0) { }

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, Transform parent, bool placeholder, bool isAsset, int fillDepth)
		{
			this.name = name;
			this.placeholder = placeholder;
			this.isAsset = isAsset;
			this.fillDepth = fillDepth;
			tr = (Transform)Lifecycle.Create(typeof(Transform), this);
			components.Add(tr);
			EngineHost.Register(this);
			if (parent != null) tr.SetParentRaw(parent);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return tagName; }
			// Any string is taken as a tag here, and null or empty becomes Untagged, where Unity
			// rejects a tag not defined in the project's tag list.
			set { tagName = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		/// <summary>
		/// Any number is stored here, where Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool CompareTag(string tag) { return tagName == tag; }

		// Unity 4's shortcuts to a component of the object.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		// ---- activity ----
		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTransform)
					if (!t.owner.activeSelfFlag) return false;
				return true;
			}
		}

		internal bool IsLiveActive { get { return !destroyed && !isAsset && activeInHierarchy; } }

		public void SetActive(bool value)
		{
			// A destroyed object is left as it is without a word, where Unity throws
			// MissingReferenceException.
			if (activeSelfFlag == value || destroyed) return;
			bool was = IsLiveActive;
			activeSelfFlag = value;
			bool now = IsLiveActive;
			if (was != now) Lifecycle.ActivationChanged(this, now);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.AddComponent(this, componentType);
		}

		public Component AddComponent(string className)
		{
			Type t = Lifecycle.FindComponentType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent asking for invalid class name '" + className + "'");
				return null;
			}
			return AddComponent(t);
		}

		Component FirstOf(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			Component c = FirstOf(type);
			if (c == null && placeholder && !destroyed && Lifecycle.IsConcreteComponent(type) && !WidgetAskedForScript(type)) c = SceneControllerOf(type) ?? AddComponent(type);
			return c;
		}

		// A placeholder that the code already uses as a widget (a label, a sprite) holds no script
		// of the game's own: asked for one (to tell a list's cards from its labels), it has none.
		bool WidgetAskedForScript(Type type)
		{
			if (StandIns.Contains(type.Assembly.GetName().Name)) return false;
			foreach (Component c in components)
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == "UIWidget") return true;
			return false;
		}

		static readonly string[] StandIns = { "UnityEngine", "NGUI", "Plugins" };

		// A placeholder asked for the script of the scene's own controller stands for the scene
		// controller object (a panel's field pointing back at its master): that one, not a second.
		internal static Component SceneControllerOf(Type type)
		{
			if (StandIns.Contains(type.Assembly.GetName().Name)) return null;
			foreach (GameObject g in FindGameObjectsWithTag("SceneController"))
				foreach (Component c in g.components)
					if (!c.destroyed && c is MonoBehaviour && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component found = GetComponentsInChildren(type, includeInactive).FirstOrDefault();
			// A placeholder that finds nothing in its subtree gets the component added to itself,
			// not to a child, where Unity returns null.
			if (found == null && placeholder && !destroyed && Lifecycle.IsConcreteComponent(type)) found = AddComponent(type);
			return found;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren(typeof(T), false).Cast<T>().ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			CollectInChildren(tr, type, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren(Transform t, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !t.owner.activeInHierarchy) return;
			foreach (Component c in t.owner.components)
				if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform child in t.children.ToList()) CollectInChildren(child, type, includeInactive, list);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = tr; t != null; t = t.parentTransform)
			{
				if (!t.owner.activeInHierarchy) continue;
				Component c = t.owner.FirstOf(type);
				if (c != null) return c;
			}
			return null;
		}

		// ---- messages ----
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Lifecycle.Deliver(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in tr.SelfAndDescendants().ToList())
				received |= Lifecycle.Deliver(t.owner, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		// ---- lookup ----
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
			IEnumerable<GameObject> firsts = fromRoot ? EngineHost.Roots.Where(g => g.activeSelfFlag) : EngineHost.LiveObjects();
			foreach (GameObject first in firsts)
			{
				if (first.name != parts[0]) continue;
				if (parts.Length == 1) return first;
				Transform t = first.tr.Find(parts[1]);
				if (t != null && t.owner.activeInHierarchy) return t.owner;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that no object uses just finds nothing here (null here, an empty array below),
			// where Unity throws for a tag that is not defined.
			return EngineHost.LiveObjects().FirstOrDefault(g => g.tagName == tag);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return EngineHost.LiveObjects().Where(g => g.tagName == tag).ToArray();
		}
	}
}
