// Shared by the SDK stand-ins in this project: a native SDK answers the game on a later frame, so
// the stand-ins post their answers here and this hidden object delivers them on the next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class PluginCallbacks : MonoBehaviour
{
	static PluginCallbacks instance;
	readonly Queue<Action> pending = new Queue<Action>();

	public static void Post(Action answer)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("PluginCallbacks");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<PluginCallbacks>();
		}
		instance.pending.Enqueue(answer);
	}

	void Update()
	{
		// Answers posted while these run wait for the next frame.
		for (int n = pending.Count; n > 0; n--) pending.Dequeue()();
	}
}
