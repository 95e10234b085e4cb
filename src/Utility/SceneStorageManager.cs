/*
 * Process-wide key-value store of arbitrary objects, reached through the lazily created instance
 * from GetInstance and kept until entries are removed or cleared. Set overwrites, Get reads, and
 * Pop reads and removes in one step; the typed overloads cast the stored object to T.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    public class SceneStorageManager
    {
        /// <summary>
        /// データを保持するオブジェクト
        /// </summary>
        protected Dictionary<string, object> storage;

        /// <summary>
        /// 自身のインスタンスを参照
        /// </summary>
        protected static SceneStorageManager scene;

        public SceneStorageManager()
        {
            if (storage == null) storage = new Dictionary<string, object>();
        }

        public static SceneStorageManager GetInstance()
        {
            if (scene == null) scene = new SceneStorageManager();
            return scene;
        }

        public T Get<T>(string key, T defaultValue)
        {
            // A missing key and a stored null look the same here, so both return defaultValue.
            var data = Get(key);
            if (data == null) return defaultValue;
            return (T)data;
        }

        public T Get<T>(string key)
        {
            var data = Get(key);
            if (data == null) return default(T);
            return (T)data;
        }

        public object Get(string Key)
        {
            try
            {
                object data = string.Empty;
                // TryGetValue resets data to null when the key is absent, so the string.Empty
                // start value never reaches the caller; a null key raises ArgumentNullException,
                // which is turned into null below.
                storage.TryGetValue(Key, out data);
                return data;
            }
            catch (ArgumentNullException)
            {
                return null;
            }
        }

        public void Set(string Key, object Value)
        {
            // Removing first lets Add act as an overwrite: Set("a", 1) followed by Set("a", 2)
            // leaves 2.
            if (IsDuplicateKey(Key)) Remove(Key);
            storage.Add(Key, Value);
        }

        public void Remove(string Key)
        {
            storage.Remove(Key);
        }

        public T Pop<T>(string key)
        {
            var data = Pop(key);
            if (data == null) return default(T);
            return (T)data;
        }

        public object Pop(string key)
        {
            var data = Get(key);
            Remove(key);
            return data;
        }

        public bool IsDuplicateKey(string Key) { return storage.ContainsKey(Key); }

        public void Clear() { storage.Clear(); }
    }
}
