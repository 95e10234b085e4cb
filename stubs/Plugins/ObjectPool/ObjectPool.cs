// Stand-in for the ObjectPool script (the pool behind the game's ObjectPoolExtensions): recycled
// copies of a pooled prefab are kept inactive under the pool object and handed out again by Spawn.
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
	static ObjectPool instance;
	readonly Dictionary<Component, List<Component>> pooled = new Dictionary<Component, List<Component>>();
	readonly Dictionary<Component, Component> prefabOf = new Dictionary<Component, Component>();

	static ObjectPool Instance
	{
		get
		{
			if (instance == null) instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
			return instance;
		}
	}

	public static void CreatePool<T>(T prefab) where T : Component
	{
		if (!Instance.pooled.ContainsKey(prefab)) Instance.pooled.Add(prefab, new List<Component>());
	}

	/// <summary>A recycled copy if the prefab is pooled and one is free, else a new copy.</summary>
	public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		List<Component> free;
		if (!Instance.pooled.TryGetValue(prefab, out free)) return (T)Instantiate(prefab, position, rotation);
		T obj = null;
		while (obj == null && free.Count > 0)
		{
			obj = free[0] as T;
			free.RemoveAt(0);
		}
		if (obj != null)
		{
			obj.transform.parent = null;
			obj.transform.localPosition = position;
			obj.transform.localRotation = rotation;
			obj.gameObject.SetActive(true);
		}
		else
		{
			obj = (T)Instantiate(prefab, position, rotation);
		}
		Instance.prefabOf[obj] = prefab;
		return obj;
	}

	/// <summary>Puts a spawned copy back in its pool; anything else is destroyed.</summary>
	public static void Recycle<T>(T obj) where T : Component
	{
		Component prefab;
		if (!Instance.prefabOf.TryGetValue(obj, out prefab))
		{
			Destroy(obj.gameObject);
			return;
		}
		Instance.prefabOf.Remove(obj);
		Instance.pooled[prefab].Add(obj);
		obj.transform.parent = Instance.transform;
		obj.gameObject.SetActive(false);
	}

	public static int Count<T>(T prefab) where T : Component
	{
		List<Component> free;
		return Instance.pooled.TryGetValue(prefab, out free) ? free.Count : 0;
	}
}
