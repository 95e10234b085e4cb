using UnityEngine;

namespace Utility
{
	/// <summary>
	/// One live component of type T, with the behaviour of the game's screens (G overrides their
	/// Update and uses their SetTimeout). Instance finds it among the loaded objects, or makes it
	/// on a new object that is kept across scene loads.
	/// </summary>
	public class Singleton<T> : C.drataLorBehaviour where T : MonoBehaviour
	{
		static T instance;

		public static T Instance
		{
			get
			{
				// A destroyed instance compares equal to null, so it is looked up again.
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						GameObject go = new GameObject(typeof(T).Name);
						instance = go.AddComponent<T>();
						DontDestroyOnLoad(go);
					}
				}
				return instance;
			}
		}
	}
}
