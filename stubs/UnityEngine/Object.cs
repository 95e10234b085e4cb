// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object and asset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId;

		internal int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
		internal bool destroyed;
		internal bool destroyQueued;
		string objectName = "";

		/// <summary>
		/// A destroyed object still answers its name here, where Unity throws
		/// MissingReferenceException on reading it.
		/// </summary>
		public virtual string name
		{
			get { return objectName; }
			set { objectName = value ?? ""; }
		}


		internal Object CloneMemberwise()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
			copy.destroyQueued = false;
			return copy;
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override int GetHashCode() { return instanceId; }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		static bool IsDead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aDead = IsDead(a), bDead = IsDead(b);
			if (aDead || bDead) return aDead && bDead;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsDead(o); }

		// ---- Instantiate ----
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, position, rotation);
		}

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsDead(obj) || obj.destroyQueued) return;
			if (t > 0f) { EngineHost.ScheduleDestroy(obj, t); return; }
			obj.destroyQueued = true;
			EngineHost.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsDead(obj)) Lifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsDead(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		// ---- Find ----
		public static Object FindObjectOfType(Type type)
		{
			return EngineHost.FindObjectsOfType(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type) { return EngineHost.FindObjectsOfType(type).ToArray(); }
	}
}
