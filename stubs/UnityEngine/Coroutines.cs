// Stand-in for the Unity engine: coroutines (YieldInstruction, WaitForSeconds, WaitForEndOfFrame, Coroutine)
// and Invoke timers, run by the player loop on the stand-in clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Until }

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Wait wait;
		internal double resumeAt;
		internal int yieldFrame;
		internal Func<bool> until;
		internal Coroutine waitingOn;

		internal Coroutine() { }
	}

	internal static class Scheduler
	{
		sealed class Timer
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float repeat;
			public bool cancelled;
		}

		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Timer> timers = new List<Timer>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			c.stack.Push(routine);
			running.Add(c);
			Step(c);
			return c;
		}

		// Runs the coroutine until it yields something to wait on, or ends.
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0) { Finish(c); ResumeWaiters(c); return; }
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Finish(c); Debug.LogException(e); return; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				c.yieldFrame = EngineHost.frameIndex;
				c.until = null;
				c.waitingOn = null;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				if (y is WaitForSeconds w) { c.wait = Coroutine.Wait.Seconds; c.resumeAt = EngineHost.clock + w.seconds; return; }
				if (y is WaitForEndOfFrame) { c.wait = Coroutine.Wait.EndOfFrame; return; }
				c.wait = Coroutine.Wait.Until;
				if (y is Coroutine other) { c.until = () => other.done; c.waitingOn = other; }
				else if (y is WWW www) c.until = () => www.isDone;
				else if (y is AsyncOperation op) c.until = () => op.isDone;
				else c.wait = Coroutine.Wait.NextFrame;
				return;
			}
		}

		// As in Unity, a coroutine that waits on another one goes on in the frame that one ends.
		static void ResumeWaiters(Coroutine ended)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.waitingOn == ended && !c.done && OwnerAlive(c.owner) && EngineHost.frameIndex > c.yieldFrame) Step(c);
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
		}

		internal static bool OwnerAlive(MonoBehaviour mb) { return !mb.destroyed && mb.gameObject != null && !mb.gameObject.destroyed; }

		// The coroutine pass after Update (endOfFrame false) or at the end of the frame (true).
		internal static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done) continue;
				if (!OwnerAlive(c.owner)) { Finish(c); continue; }
				bool ready;
				if (endOfFrame) ready = c.wait == Coroutine.Wait.EndOfFrame;
				else if (c.wait == Coroutine.Wait.EndOfFrame) ready = false;
				else if (EngineHost.frameIndex <= c.yieldFrame) ready = false;
				else if (c.wait == Coroutine.Wait.Seconds) ready = EngineHost.clock >= c.resumeAt;
				else if (c.wait == Coroutine.Wait.Until) ready = c.until();
				else ready = true;
				if (ready) Step(c);
			}
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner == (object)owner && match(c)) Finish(c);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			timers.Add(new Timer { owner = owner, method = method, due = EngineHost.clock + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (Timer t in timers)
				if (t.owner == (object)owner && (method == null || t.method == method)) t.cancelled = true;
			timers.RemoveAll(t => t.cancelled);
		}

		internal static void RunInvokes()
		{
			foreach (Timer t in timers.ToArray())
			{
				if (t.cancelled) continue;
				if (!OwnerAlive(t.owner)) { t.cancelled = true; continue; }
				if (EngineHost.clock < t.due) continue;
				if (t.repeat > 0f) t.due += t.repeat;
				else t.cancelled = true;
				if (!Lifecycle.Call(t.owner, t.method))
					Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
			}
			timers.RemoveAll(t => t.cancelled);
		}

		internal static void Clear()
		{
			running.Clear();
			timers.Clear();
		}
	}
}
