// Stands in for UnityEngine's Application (paths settable by the host), Time (advanced by Host.Step),
// Debug (to stderr; Debug.logger.logEnabled = false silences it), Logger.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string s_streaming, s_persistent;
		// The Unity "Assets" folder; the host sets it.
		public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
		public static string streamingAssetsPath { get { return s_streaming ?? dataPath + "/StreamingAssets"; } set { s_streaming = value; } }
		public static string persistentDataPath
		{
			get { return s_persistent ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game"); }
			set { s_persistent = value; }
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		// advanced by Host.Step with the frame time, so runs are repeatable
		public static float realtimeSinceStartup { get; internal set; }
	}

	public class Logger
	{
		public bool logEnabled { get; set; } = true;
		internal void write(string kind, object message)
		{
			if (logEnabled) Console.Error.WriteLine(kind + message);
		}
	}

	public static class Debug
	{
		public static Logger logger { get; } = new Logger();
		public static void Log(object message) { logger.write("", message); }
		public static void LogFormat(string format, params object[] args) { logger.write("", string.Format(format, args)); }
		public static void LogWarning(object message) { logger.write("Warning: ", message); }
		public static void LogError(object message) { logger.write("Error: ", message); }
		public static void LogException(Exception exception) { logger.write("Exception: ", exception); }
	}
}
