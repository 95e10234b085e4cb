// Stand-in for the Unity engine: Component and Behaviour, the parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		// The object a component is being created for; read by the constructor so that field
		// initializers and constructors already see their gameObject, as in the engine.
		[ThreadStatic] internal static GameObject pendingOwner;

		internal GameObject owner;

		/// <summary>
		/// A component built with new takes whatever pendingOwner holds at that moment. Unity
		/// instead warns that MonoBehaviours must be added with AddComponent.
		/// </summary>
		public Component() { owner = pendingOwner; }

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner == null ? null : owner.transform; } }

		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set { if (owner != null) owner.name = value; else base.name = value; }
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		// Unity 4's shortcut to the object's renderer.
		public Renderer renderer { get { return gameObject.renderer; } }

		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type type) { return gameObject.GetComponentInParent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject.GetComponentsInChildren(type, includeInactive); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && !destroyed && mb.awoken && gameObject != null && gameObject.IsLiveActive)
					Lifecycle.Call(mb, value ? "OnEnable" : "OnDisable");
			}
		}

		internal bool enabledRaw { set { enabledFlag = value; } }

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
		}
	}
}
