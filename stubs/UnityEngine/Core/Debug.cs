// Stand-in for the Unity engine's Debug, ILogger and Logger (scripting API), written for this build: see README.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
	}

	public static class Debug
	{
		static Logger log = new Logger();
		public static ILogger logger => log;
		public static bool isDebugBuild { get; set; }

		internal static void Write(LogType type, string text, string stack)
		{
			if (!log.logEnabled) return;
			Application.Log(text, stack, type);
			Console.Out.WriteLine(type == LogType.Log ? text : type == LogType.Exception ? text + "\n" + stack : type + ": " + text);
		}
		static string Text(object message) => message?.ToString() ?? "Null";

		public static void Log(object message) => Write(LogType.Log, Text(message), "");
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(LogType.Error, Text(message), "");
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void Break() { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }

		internal static void ResetState() { log = new Logger(); isDebugBuild = false; }
	}
}
