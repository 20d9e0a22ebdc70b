/*
 * Collects layout analyzers by phase and runs them against one layout item with suppression and
 * configuration applied. The constructor fixes the lint configuration once from the project's
 * config paths. Each Invoke builds the set of suppressed ids, severity overrides and extra
 * variables, packs them with the buffer and item into an action context, runs every callback
 * registered for that phase and returns what the context gathered.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using Xamarin.AndroidDesigner.IO;
using Xamarin.AndroidDesigner.Xml;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner.Diagnostics {
	public class DiagnosticContext {
		private readonly ImmutableList<DiagnosticConfiguration> currentConfiguration;
		private readonly Dictionary<AndroidItemFilterOption, List<Callback<AndroidItemActionContext>>> registeredAnalyzers = new Dictionary<AndroidItemFilterOption, List<Callback<AndroidItemActionContext>>> ();

		public DiagnosticContext (AndroidDesignerSession session, LayoutInfo layout)
		{
			Session = session ?? throw new ArgumentNullException (nameof (session));
			Layout = layout ?? throw new ArgumentNullException (nameof (layout));
			// Read once here, so edits to the config file take effect only for contexts created
			// afterwards.
			currentConfiguration = DiagnosticConfigurationCache.GetLatestConfigurationForDiagnosticFiles (session.Project.DiagnosticConfPaths);
		}

		public AndroidDesignerSession Session { get; }
		public LayoutInfo Layout { get; }

		public void RegisterAndroidItemAction (Callback<AndroidItemActionContext> callback, AndroidItemFilterOption filterOption = AndroidItemFilterOption.All)
		{
			if (!registeredAnalyzers.TryGetValue (filterOption, out var callbacks)) {
				callbacks = new List<Callback<AndroidItemActionContext>> ();
				registeredAnalyzers.Add (filterOption, callbacks);
			}

			callbacks.Add (callback);
		}

		/// <summary>
		/// A phase with no registered callbacks returns an empty list without computing
		/// suppressions.
		/// </summary>
		internal IList<Diagnostic> Invoke (ITextBuffer buffer, AndroidXmlItem item, AndroidItemFilterOption phase, AnalyzersDiagnosticTelemetry telemetry = null)
		{
			if (!registeredAnalyzers.TryGetValue (phase, out var callbackForPhase)) {
				return ImmutableList<Diagnostic>.Empty;
			}

			var suppressed = GetSuppressedDiagnosticInfos (item);
			var overriddenSeverities = GetOverriddenSeverities (out var ignored);
			var extraVariables = GetConfigurationVariables ();
			// Ids configured with the Ignore severity are merged into the same suppressed set as
			// tools:ignore ids, so analyzers see one uniform list.
			foreach (var id in ignored) {
				suppressed.Add (id);
			}
			var context = new AndroidItemActionContext (Session, Layout, buffer, item, suppressed, overriddenSeverities, extraVariables);

			// Callbacks run in registration order; a throwing analyzer is logged and skipped so
			// later analyzers still run, and its end telemetry is not recorded.
			foreach (var callback in callbackForPhase) {
				try {
					var start = 0L;
					var analyzerName = callback.Method.DeclaringType.Name;
					if (telemetry != null) {
						start = telemetry.BeginAnalyzerTelemetry (analyzerName);
					}

					callback?.Invoke (context);

					if (telemetry != null) {
						telemetry.EndAnalyzerTelemetry (analyzerName, start);
					}
				} catch (Exception e) {
					Loggers.Android.LogError ("Couldn't run analyzer", e);
				}
			}

			return context.AccumulatedDiagnostics;
		}

		/// <summary>
		/// Configurations with Unknown severity are left out entirely, leaving the analyzer's own
		/// default in force. If two configurations give an id a severity, the later one wins.
		/// </summary>
		Dictionary<string, DiagnosticSeverity> GetOverriddenSeverities (out HashSet<string> ignored)
		{
			var result = new Dictionary<string, DiagnosticSeverity>();
			ignored = new HashSet<string> ();

			foreach (var config in currentConfiguration) {
				if (config.Severity != DiagnosticSeverity.Unknown) {
					if (config.Severity == DiagnosticSeverity.Ignore) {
						ignored.Add (config.Id);
					} else {
						result[config.Id] = config.Severity;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Walks from the item up through every ancestor, so a tools:ignore on a parent suppresses
		/// ids for all its descendants.
		/// </summary>
		HashSet<string> GetSuppressedDiagnosticInfos (AndroidXmlItem item)
		{
			var result = new HashSet<string> ();

			while (item != null) {
				foreach (var attribute in item.Attributes ()) {
					if (attribute.Type == AttributeType.Tools && string.Equals (attribute.LocalName, "ignore", StringComparison.Ordinal)) {
						// Split only on commas with no trimming, so "A,B" adds "A" and "B" while
						// "A, B" adds " B".
						var ignores = attribute.Value.Split (',');
						foreach (var ignore in ignores) {
							result.Add (ignore);
						}
					}
				}
				item = item.Parent;
			}

			// Ignore paths are matched by exact string equality against the current layout path,
			// so the stored absolute form must match it character for character.
			var rootPath = Session.CurrentLayoutPath;
			foreach (var config in currentConfiguration) {
				if (config.PathsToIgnore != null && config.PathsToIgnore.Contains (rootPath)) {
					result.Add (config.Id);
				}
			}

			return result;
		}

		Dictionary<(string DiagnosticId, string VariableName), string> GetConfigurationVariables ()
		{
			var result = new Dictionary<(string DiagnosticId, string VariableName), string> ();

			foreach (var config in currentConfiguration) {
				var id = config.Id;
				if (config.ExtraVariables.Count > 0) {
					foreach (var kvp in config.ExtraVariables) {
						// Keyed by issue id and variable name; if two configurations share both,
						// the later one overwrites the earlier.
						result[(id, kvp.Key)] = kvp.Value;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The "in" modifier passes the struct context by read-only reference, so each callback
		/// sees the same instance without copying it.
		/// </summary>
		public delegate void Callback<TActionContext> (in TActionContext actionContext) where TActionContext : struct;
	}
}
