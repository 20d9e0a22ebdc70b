/*
 * What an analyzer callback gets for one element: the session, layout, text and item, and
 * ReportDiagnostic, which drops the ids suppressed by tools:ignore or the lint configuration,
 * gives a diagnostic the severity that the configuration sets for its id, fills the configuration's
 * variables of that id into its message ("{name}") and keeps the rest in AccumulatedDiagnostics.
 */
using System.Collections.Generic;
using Xamarin.AndroidDesigner.IO;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics
{
	public readonly struct AndroidItemActionContext
	{
		readonly HashSet<string> suppressed;
		readonly Dictionary<string, DiagnosticSeverity> overriddenSeverities;
		readonly Dictionary<(string DiagnosticId, string VariableName), string> variables;
		readonly List<Diagnostic> accumulated;

		internal AndroidItemActionContext (AndroidDesignerSession session, LayoutInfo layout, ITextBuffer buffer, AndroidXmlItem item,
			HashSet<string> suppressed, Dictionary<string, DiagnosticSeverity> overriddenSeverities,
			Dictionary<(string DiagnosticId, string VariableName), string> variables)
		{
			Session = session;
			Layout = layout;
			Buffer = buffer;
			Item = item;
			this.suppressed = suppressed;
			this.overriddenSeverities = overriddenSeverities;
			this.variables = variables;
			accumulated = new List<Diagnostic> ();
		}

		public AndroidDesignerSession Session { get; }
		public LayoutInfo Layout { get; }
		public ITextBuffer Buffer { get; }
		public AndroidXmlItem Item { get; }

		internal IList<Diagnostic> AccumulatedDiagnostics => accumulated;

		public void ReportDiagnostic (Diagnostic diagnostic)
		{
			var id = diagnostic.Info.Id;
			if (suppressed.Contains (id))
				return;

			var severity = overriddenSeverities.TryGetValue (id, out var overridden) ? overridden : diagnostic.Severity;
			var message = diagnostic.Message;
			foreach (var variable in variables) {
				if (variable.Key.DiagnosticId == id)
					message = message.Replace ("{" + variable.Key.VariableName + "}", variable.Value);
			}
			accumulated.Add (new Diagnostic (diagnostic.Info, diagnostic.Span, severity, message));
		}
	}
}
