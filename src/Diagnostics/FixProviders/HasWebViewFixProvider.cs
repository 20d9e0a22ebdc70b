/*
 * Fixes WebViewLayout diagnostics by editing the flagged element's parent rather than the element
 * itself, setting both of the parent's layout dimensions to match_parent in a single
 * medium-priority fix.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class HasWebViewFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "WebViewLayout") {
					var span = diagnostic.Span;
					// The element at the diagnostic's start offset is looked up first. Its Parent
					// is then passed to DiagnosticFix.Create as the element the transaction
					// edits.
					var item = layout.Root.FindItemAtPosition (span.Start);
					var parent = item.Parent;

					yield return DiagnosticFix.Create (diagnostic,
						"Change parent width/height to 'match__parent'",
						Xml.AndroidXmlTransaction.Create ()
							.SetAndroidAttributeValue ("layout_width", "match_parent")
							.SetAndroidAttributeValue ("layout_height", "match_parent"),
						parent,
						DiagnosticFixPriority.Medium
					);
				}
			}
		}
	}
}
