/*
 * Small helpers that the designer shares: argument checks, the platform test, path comparison in
 * the file system's case rules, and the Android log, which writes errors and warnings to standard
 * error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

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
