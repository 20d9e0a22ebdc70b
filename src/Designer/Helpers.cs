/*
 * Small helpers that the designer shares: argument checks, the platform test, path comparison in
 * the file system's case rules, the logging of faults of tasks that nobody awaits, the result of a
 * task only once it has one, the parsing of Android colour values, the feature flags read from the
 * environment, and the Android log, which writes errors and warnings to standard error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Xamarin
{
	/// <summary>
	/// In the namespace that holds both the designer and the Android designer, so that every
	/// part sees it without an import.
	/// </summary>
	public static class StringExtensions
	{
		public static void ThrowIfNullOrEmpty (this string value, string paramName)
		{
			if (string.IsNullOrEmpty (value))
				throw new ArgumentException ("Value cannot be null or empty.", paramName);
		}
	}
}

namespace Xamarin.Designer
{
	public static class Platform
	{
		public static bool IsWindows { get; } = RuntimeInformation.IsOSPlatform (OSPlatform.Windows);
	}

	public static class PathEx
	{
		/// <summary>
		/// Windows and macOS file systems ignore case by default; Linux does not.
		/// </summary>
		public static StringComparison PathComparison { get; } = RuntimeInformation.IsOSPlatform (OSPlatform.Linux) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

		public static bool PathEquals (string path1, string path2)
		{
			if (path1 == null || path2 == null)
				return path1 == path2;
			return string.Equals (Path.GetFullPath (path1), Path.GetFullPath (path2), PathComparison);
		}

		/// <summary>
		/// Compares paths as PathEquals does.
		/// </summary>
		public static IEqualityComparer<string> PathComparer { get; } = new FullPathComparer ();

		class FullPathComparer : IEqualityComparer<string>
		{
			public bool Equals (string path1, string path2) => PathEquals (path1, path2);
			public int GetHashCode (string path) => StringComparer.FromComparison (PathComparison).GetHashCode (Path.GetFullPath (path));
		}
	}

	public static class Tasks
	{
		/// <summary>
		/// For a task that is not awaited: a fault is logged under the caller's name instead of
		/// going unobserved.
		/// </summary>
		public static void IgnoreIfFaulted (this Task task, string caller = null)
		{
			task.ContinueWith (t => Loggers.Android.LogError (caller ?? "Task", t.Exception), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>
		/// The task's result when it has completed successfully, and otherwise the default, without
		/// waiting.
		/// </summary>
		public static T GetIfCompleted<T> (this Task<T> task)
			=> task.Status == TaskStatus.RanToCompletion ? task.Result : default;
	}

	public static class FeatureHelper
	{
		/// <summary>
		/// Predicted completion items in layouts, on when XAM_ANDROID_INTELLICODE is "1" or "true".
		/// </summary>
		public static bool XamAndroidIntellicode
			=> Environment.GetEnvironmentVariable ("XAM_ANDROID_INTELLICODE") is string value && (value == "1" || value.Equals ("true", StringComparison.OrdinalIgnoreCase));
	}

	public static class ImageUtil
	{
		/// <summary>
		/// Parses an Android colour value: #RGB, #ARGB, #RRGGBB or #AARRGGBB, alpha first.
		/// </summary>
		public static bool TryParseColor (string value, out Xwt.Drawing.Color color)
		{
			color = default;
			value = value?.Trim ();
			if (value == null || !value.StartsWith ("#", StringComparison.Ordinal) || !uint.TryParse (value.Substring (1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var number))
				return false;
			var digits = value.Length - 1;
			if (digits == 3 || digits == 4) {
				// Each digit stands for a doubled one: #F80 is #FF8800.
				uint wide = 0;
				for (var shift = (digits - 1) * 4; shift >= 0; shift -= 4)
					wide = (wide << 8) | ((number >> shift) & 0xF) * 0x11;
				number = wide;
			} else if (digits != 6 && digits != 8) {
				return false;
			}
			if (digits == 3 || digits == 6)
				number |= 0xFF000000;
			color = Xwt.Drawing.Color.FromBytes ((byte)(number >> 16), (byte)(number >> 8), (byte)number, (byte)(number >> 24));
			return true;
		}
	}
}

namespace Xamarin.Designer.Loggers
{
	public static class Android
	{
		public static void LogError (string message, Exception exception)
			=> Console.Error.WriteLine ($"error: {message}: {exception}");

		public static void LogWarning (string format, params object [] args)
			=> Console.Error.WriteLine ("warning: " + string.Format (format, args));
	}
}
