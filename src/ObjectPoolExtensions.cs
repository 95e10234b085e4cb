/*
 * Extension methods that let a component prefab be pooled, spawned or recycled directly, each one
 * passing the call on to the static ObjectPool.
 */
using UnityEngine;

public static class ObjectPoolExtensions
{
    public static void CreatePool<T>(this T prefab) where T : Component
    {
        ObjectPool.CreatePool<T>(prefab);
    }

    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        return ObjectPool.Spawn<T>(prefab, position, rotation);
    }

    public static T Spawn<T>(this T prefab, Vector3 position) where T : Component
    {
        return ObjectPool.Spawn<T>(prefab, position, Quaternion.identity);
    }

    /// <summary>
    /// Spawns at the world origin with identity rotation; the position-only overload above also
    /// uses identity rotation.
    /// </summary>
    public static T Spawn<T>(this T prefab) where T : Component
    {
        return ObjectPool.Spawn<T>(prefab, Vector3.zero, Quaternion.identity);
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        ObjectPool.Recycle<T>(obj);
    }

    /// <summary>
    /// This method has no this modifier, so it must be called as
    /// ObjectPoolExtensions.Count(prefab), not as prefab.Count().
    /// </summary>
    public static int Count<T>(T prefab) where T : Component
    {
        return ObjectPool.Count<T>(prefab);
    }
}
