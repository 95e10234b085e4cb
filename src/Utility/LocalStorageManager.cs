/*
 * Typed wrapper over PlayerPrefs for string, int and float values. Instance returns a new,
 * stateless object on each access, so every instance reads and writes the same store.
 */
using UnityEngine;

namespace Utility
{
	public class LocalStorageManager
	{
		public LocalStorageManager ()
		{
		}
		
		public static LocalStorageManager Instance {
			get {
				return new LocalStorageManager ();
			}
		}
		
		public T Get<T> (string key)
		{
			object obj = null;
			// Picks the PlayerPrefs reader that matches T; a missing key yields PlayerPrefs'
			// defaults: an empty string, 0 or 0f.
			if (typeof(T) == typeof(string))
				obj = GetAsString (key);
			if (typeof(T) == typeof(int))
				obj = GetAsInt (key);
			if (typeof(T) == typeof(float))
				obj = GetAsFloat (key);
			return (T)obj;
		}
		
		public string GetAsString (string key)
		{
			return PlayerPrefs.GetString (key);
		}
		
		public int GetAsInt (string key)
		{
			return PlayerPrefs.GetInt (key);
		}
		
		public float GetAsFloat (string key)
		{
			return PlayerPrefs.GetFloat (key);
		}
		
		/// <summary>
		/// キーが存在するかをチェック
		/// </summary>
		public bool HasValue (string key)
		{
			return PlayerPrefs.HasKey (key);
		}
		
		/// <summary>
		/// 指定したキーに値をセット
		/// </summary>
		public void Set (string key, object values)
		{
			// Values of any other type, such as double or bool, are ignored and nothing is
			// written.
			if (values is string)
				PlayerPrefs.SetString (key, (string)values);
			if (values is int)
				PlayerPrefs.SetInt (key, (int)values);
			if (values is float)
				PlayerPrefs.SetFloat (key, (float)values);
		}
		
		/// <summary>
		/// 指定したキーの値を削除
		/// </summary>
		/// <param name="key">Key.</param>
		public void Delete (string key)
		{
			PlayerPrefs.DeleteKey (key);
		}
	}
}
