// Stand-in for UnityEngine.Debug: log lines go to the console (errors and exceptions to standard error).
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		static void Write(string kind, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if( kind == "Error" || kind == "Exception" ) Console.Error.WriteLine("[" + kind + "] " + text);
			else Console.WriteLine("[" + kind + "] " + text);
		}

		public static void Log(object message) { Write("Log", message); }
		/// <summary>
		/// The context argument is ignored here; Unity links the console entry to that object.
		/// </summary>
		public static void Log(object message, Object context) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogWarning(object message, Object context) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogError(object message, Object context) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception", exception); }

		public static void Assert(bool condition) { if( !condition ) Write("Error", "Assertion failed"); }
		public static void Assert(bool condition, object message) { if( !condition ) Write("Error", "Assertion failed: " + message); }

		/// <summary>
		/// These Draw methods have empty bodies here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}
}
