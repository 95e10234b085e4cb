// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts (life calls, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (gameObject == null || !gameObject.IsLiveActive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Scheduler.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Lifecycle.CallForEnumerator(this, methodName, value);
			if (routine == null) return null;
			if (gameObject == null || !gameObject.IsLiveActive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Scheduler.Start(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { Scheduler.Stop(this, c => c.methodName == methodName); }
		public void StopCoroutine(IEnumerator routine) { Scheduler.Stop(this, c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { Scheduler.Stop(this, c => c == routine); }
		public void StopAllCoroutines() { Scheduler.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { Scheduler.AddInvoke(this, methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Scheduler.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke() { Scheduler.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
