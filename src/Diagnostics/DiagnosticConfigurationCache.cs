/*
 * Keeps one parsed configuration per file path across all callers and reuses it until the file's
 * write time moves forward. From the candidate paths only existing files count, and a single file
 * is chosen: the first one ending in "-baseline.xml", otherwise the first existing path.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

namespace Xamarin.AndroidDesigner.Diagnostics
{
	static class DiagnosticConfigurationCache
	{
		static readonly Dictionary<string, (DateTime LastWriteTime, ImmutableList<DiagnosticConfiguration> Configuration)> cachedDiagnostics = new Dictionary<string, (DateTime LastWriteTime, ImmutableList<DiagnosticConfiguration> Configuration)>();

		public static ImmutableList<DiagnosticConfiguration> GetLatestConfigurationForDiagnosticFiles (ICollection<string> diagnosticConfPaths)
		{
			var validPaths = VerifyPaths (diagnosticConfPaths);
			if (!validPaths.Any ()) {
				return ImmutableList<DiagnosticConfiguration>.Empty;
			}

			return MergeConfigurations (validPaths);
		}

		static ICollection<string> VerifyPaths(ICollection<string> diagnosticConfPaths)
		{
			return diagnosticConfPaths.Where (path => !string.IsNullOrEmpty (path) && File.Exists (path)).ToImmutableList();
		}

		static ImmutableList<DiagnosticConfiguration> MergeConfigurations (ICollection<string> validPaths)
		{
			string path = null;
			foreach (var filename in validPaths) {
				// ToLower makes the suffix test case-insensitive, so "Lint-Baseline.XML" also wins
				// over other files.
				if (filename.ToLower ().EndsWith ("-baseline.xml")) {
					path = filename;
					break;
				}
			}
			if (string.IsNullOrEmpty (path)) {
				path = validPaths.First ();
			}

			var lastWrite = File.GetLastWriteTimeUtc (path);
			// Reuses the cached list only if it was read at or after the file's current UTC write
			// time; e.g. cached at 10:00 and file saved at 10:05 forces a reparse that replaces
			// the entry.
			if (cachedDiagnostics.TryGetValue (path, out var cachedDiagnostic) && cachedDiagnostic.LastWriteTime >= lastWrite) {
				return cachedDiagnostic.Configuration;
			}

			var diagnostics = DiagnosticConfiguration.FromDiagnosticConfigurationFile (path);
			cachedDiagnostics [path] = (lastWrite, diagnostics);
			return diagnostics;
		}
	}
}
