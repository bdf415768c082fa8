using System;
using System.IO;
using System.Linq;
using c;
using UnityEngine;

namespace Support
{
	public enum LogCat
	{
		DIGA,
		PLUGINS
	}

	public static class PlatformHelper
	{
		public delegate string MemoryReporter();

		/// <summary>
		/// When set, every log line carries the memory figure it reports.
		/// </summary>
		public static MemoryReporter MemoryReportCallback;

		/// <summary>
		/// The program's arguments: a setting is on when its name is among them, and "name=value"
		/// passes a value to a web player.
		/// </summary>
		public static string[] Arguments = Environment.GetCommandLineArgs();

		public static bool IsTestRun
		{
			get { return Arguments.Contains("TestRun"); }
		}

		public static bool IsAbortRequested()
		{
			return Arguments.Contains("AbortTestRun");
		}

		public static bool IsEnabled(PlatformSettings setting)
		{
			return Arguments.Contains(setting.ToString());
		}

		public static float GetTime()
		{
			return Time.time;
		}

		public static MagicBuildTarget GetPlatform()
		{
			return Application.isWebPlayer ? MagicBuildTarget.WebPlayer : MagicBuildTarget.Android;
		}

		/// <summary>
		/// The device's identifier.
		/// </summary>
		public static string E()
		{
			return Environment.MachineName;
		}

		/// <summary>
		/// The file's bytes; none when it is missing.
		/// </summary>
		public static byte[] A(FileInfo file)
		{
			return file.Exists ? File.ReadAllBytes(file.FullName) : new byte[0];
		}

		/// <summary>
		/// Read the protobuf ad layouts in the editor too.
		/// </summary>
		public static bool e()
		{
			return Arguments.Contains("ProtobufLayouts");
		}

		public static void LogInfo(string message, object context = null)
		{
			Write("INFO", null, message, context);
		}

		public static void LogInfo(LogCat cat, string message, object context = null)
		{
			Write("INFO", cat, message, context);
		}

		public static void LogWarning(string message, object context = null)
		{
			Write("WARNING", null, message, context);
		}

		public static void LogWarning(LogCat cat, string message, object context = null)
		{
			Write("WARNING", cat, message, context);
		}

		public static void LogError(string message, object context = null)
		{
			Write("ERROR", null, message, context);
		}

		public static void LogError(LogCat cat, string message, object context = null)
		{
			Write("ERROR", cat, message, context);
		}

		public static void LogDebug(string message, object context = null)
		{
			Write("DEBUG", null, message, context);
		}

		public static void LogDebug(LogCat cat, string message, object context = null)
		{
			Write("DEBUG", cat, message, context);
		}

		private static void Write(string level, LogCat? cat, string message, object context)
		{
			MemoryReporter reporter = MemoryReportCallback;
			string memory = string.Empty;
			if (reporter != null)
			{
				// A line logged while the reporter runs is written without a memory figure.
				MemoryReportCallback = null;
				try
				{
					memory = "[memory " + reporter() + "] ";
				}
				finally
				{
					MemoryReportCallback = reporter;
				}
			}
			string name = context is UnityEngine.Object ? ((UnityEngine.Object)context).name : null;
			Console.WriteLine(level + (cat == null ? string.Empty : " [" + cat + "]") + " " + memory + message + (name == null ? string.Empty : " (" + name + ")"));
		}
	}
}
