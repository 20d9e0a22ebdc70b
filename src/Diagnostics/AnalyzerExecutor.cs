/*
 * Runs the layout analyzers. RegisterForExecution analyses a layout at once and again after each
 * change of its text; every run makes a fresh DiagnosticContext, so an edited lint configuration
 * counts from the next run. Root-phase callbacks see the root element, All-phase callbacks every
 * element. The registration holds the latest diagnostics until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics
{
	[Export]
	public class AnalyzerExecutor
	{
		public Registration RegisterForExecution (AndroidDesignerSession session, LayoutInfo layout, IEnumerable<IDiagnosticAnalyzer> analyzers)
			=> new Registration (session, layout, analyzers);

		public sealed class Registration : IDisposable
		{
			readonly AndroidDesignerSession session;
			readonly LayoutInfo layout;
			readonly IEnumerable<IDiagnosticAnalyzer> analyzers;

			internal Registration (AndroidDesignerSession session, LayoutInfo layout, IEnumerable<IDiagnosticAnalyzer> analyzers)
			{
				this.session = session;
				this.layout = layout;
				this.analyzers = analyzers;
				if (layout == null)
					return;
				layout.Changed += OnLayoutChanged;
				Run ();
			}

			public ImmutableArray<Diagnostic> Diagnostics { get; private set; } = ImmutableArray<Diagnostic>.Empty;

			public AnalyzersDiagnosticTelemetry Telemetry { get; } = new AnalyzersDiagnosticTelemetry ();

			void OnLayoutChanged (object sender, XmlDocumentChangeEventArgs e) => Run ();

			void Run ()
			{
				var context = new DiagnosticContext (session, layout);
				foreach (var analyzer in analyzers)
					analyzer.Initialize (context);

				var builder = ImmutableArray.CreateBuilder<Diagnostic> ();
				var root = layout.Root;
				if (root != null) {
					builder.AddRange (context.Invoke (layout.LastBuffer, root, AndroidItemFilterOption.Root, Telemetry));
					Visit (root);
				}
				Diagnostics = builder.ToImmutable ();

				void Visit (AndroidXmlItem item)
				{
					builder.AddRange (context.Invoke (layout.LastBuffer, item, AndroidItemFilterOption.All, Telemetry));
					foreach (var child in item.Elements ())
						Visit (child);
				}
			}

			public void Dispose ()
			{
				if (layout != null)
					layout.Changed -= OnLayoutChanged;
			}
		}
	}
}
