// Stand-in for the Unity engine: Debug logging (to standard output) and LogType.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		[ThreadStatic] static bool inCallback;

		public static bool isDebugBuild { get { return EngineHost.IsDebugBuild; } }

		public static void Log(object message) { Write(LogType.Log, message, null); }
		/// <summary>
		/// The context argument is ignored here and in the overloads below; in Unity it names the
		/// object the editor highlights when the message is selected.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void LogException(Exception exception, Object context) { LogException(exception); }

		// Pauses the editor; a player has nothing to pause.
		public static void Break() { }

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			switch (type)
			{
				case LogType.Log: Console.WriteLine(text); break;
				case LogType.Warning: Console.WriteLine("Warning: " + text); break;
				case LogType.Exception: Console.WriteLine("Exception: " + text + Environment.NewLine + stackTrace); break;
				default: Console.WriteLine("Error: " + text); break;
			}
			Application.LogCallback handler = Application.logCallback;
			if (inCallback) return;
			inCallback = true;
			try
			{
				string trace = stackTrace ?? Environment.StackTrace;
				if (handler != null) handler(text, trace, type);
				Application.RaiseLogMessage(text, trace, type);
			}
			catch (Exception e) { Console.WriteLine("Exception in log callback: " + e); }
			finally { inCallback = false; }
		}
	}
}
