/*
 * Turns a lint-style XML configuration file into immutable per-issue settings. The file-based
 * entry point loads the document, logging and swallowing load errors, and derives the base
 * directory from the file's location; it then hands both to the XDocument parser. The parser reads
 * each top-level "issue" element into one configuration holding its id, a mapped severity,
 * absolute ignore paths and extra name/value variables. A missing file, unreadable XML or a
 * rootless document all yield an empty list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;

using System.Xml.Linq;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner.Diagnostics
{
	public class DiagnosticConfiguration
	{
		public DiagnosticConfiguration (string id, DiagnosticSeverity severity, ImmutableList<string> pathsToIgnore, ImmutableDictionary<string, string> extraVariables)
		{
			Id = id;
			Severity = severity;
			PathsToIgnore = pathsToIgnore;
			ExtraVariables = extraVariables;
		}

		public string Id { get; }

		public DiagnosticSeverity Severity { get; }

		public ImmutableList<string> PathsToIgnore { get; }

		public ImmutableDictionary<string, string> ExtraVariables { get; }

		/// <summary>
		/// A null, empty or nonexistent path leaves doc null, which the parser turns into an empty
		/// list.
		/// </summary>
		public static ImmutableList<DiagnosticConfiguration> FromDiagnosticConfigurationFile (string diagnosticConfPath)
		{
			XDocument doc = null;
			string baseDirectory;

			try {
				if (!string.IsNullOrEmpty (diagnosticConfPath) && File.Exists (diagnosticConfPath)) {
					doc = XDocument.Load (diagnosticConfPath);
				}
			} catch (Exception e) {
				Loggers.Android.LogError ("Diagnostics file load failed", e);
			}

			// Path.GetDirectoryName returns null for a null path and can throw for malformed ones;
			// the fallback keeps parsing from failing on the base directory alone.
			try {
				baseDirectory = Path.GetDirectoryName (diagnosticConfPath);
			} catch (Exception) {
				baseDirectory = string.Empty;
			}

			return FromDiagnosticConfiguration (doc, baseDirectory);
		}

		/// <summary>
		/// Each issue becomes one entry in document order, even when its id attribute is absent (Id
		/// is then null) or an id repeats.
		/// </summary>
		public static ImmutableList<DiagnosticConfiguration> FromDiagnosticConfiguration (XDocument configuration, string baseDirectory)
		{
			if (configuration == null) {
				return ImmutableList<DiagnosticConfiguration>.Empty;
			}

			var root = configuration.Root;
			if (root == null) {
				return ImmutableList<DiagnosticConfiguration>.Empty;
			}

			var builder = ImmutableList.CreateBuilder<DiagnosticConfiguration> ();

			foreach (var issue in root.Elements ("issue")) {
				var id = issue.Attribute ("id")?.Value;
				var severity = issue.Attribute ("severity")?.Value ?? string.Empty;

				// The lookup uses the default case-sensitive comparer, so "Warning" or a missing
				// attribute falls through to Unknown.
				if (!ValidSeverities.TryGetValue (severity, out var diagnosticSeverity)) {
					diagnosticSeverity = DiagnosticSeverity.Unknown;
				}

				var ignoredPathsBuilder = ImmutableList.CreateBuilder<string> ();
				var extraVariablesBuilder = ImmutableDictionary.CreateBuilder<string, string> ();
				foreach (var element in issue.Elements ()) {
					var name = element.Name.ToString ();

					if (string.Equals (name, "ignore", StringComparison.Ordinal)) {
						var path = element.Attribute ("path")?.Value;
						if (!string.IsNullOrWhiteSpace (path)) {
							// Paths are written with forward slashes; converting them first makes
							// them comparable to Windows layout paths.
							if (Platform.IsWindows) {
								path = path.Replace ('/', Path.DirectorySeparatorChar);
							}
							// Relative paths are anchored at the config file's folder, e.g. base
							// C:\proj with "res/layout/main.xml" gives
							// C:\proj\res\layout\main.xml; a rooted path replaces the base under
							// Path.Combine.
							ignoredPathsBuilder.Add (Path.Combine (baseDirectory, path));
						}
					} else if (string.Equals (name, "variable", StringComparison.Ordinal)) {
						var varName = element.Attribute ("name")?.Value;
						var varValue = element.Attribute ("value")?.Value;
						// Blank names or values are skipped; a name repeated within one issue
						// takes the later value.
						if (!string.IsNullOrWhiteSpace (varName) && !string.IsNullOrWhiteSpace (varValue)) {
							extraVariablesBuilder[varName] = varValue;
						}
					}
				}

				builder.Add (new DiagnosticConfiguration (id, diagnosticSeverity, ignoredPathsBuilder.ToImmutable (), extraVariablesBuilder.ToImmutable ()));
			}

			return builder.ToImmutable ();
		}

		public override string ToString ()
		{
			return string.Format ("Id: {0} Severity: {1}", Id, Severity);
		}

		/// <summary>
		/// Maps lint severity words to designer severities: "error" and "fatal" both become Error,
		/// and "ignore" becomes Suggestion.
		/// </summary>
		public static ImmutableDictionary<string, DiagnosticSeverity> ValidSeverities = new Dictionary<string, DiagnosticSeverity> {
			{ "error", DiagnosticSeverity.Error },
			{ "fatal", DiagnosticSeverity.Error },
			{ "ignore", DiagnosticSeverity.Suggestion },
			{ "informational", DiagnosticSeverity.Info },
			{ "warning", DiagnosticSeverity.Warning },
		}.ToImmutableDictionary ();
	}
}
