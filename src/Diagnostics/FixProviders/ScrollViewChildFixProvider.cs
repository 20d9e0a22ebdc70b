/*
 * Offers a medium-priority fix for each ScrollViewSize diagnostic that sets the flagged size
 * attribute to wrap_content.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class ScrollViewChildFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "ScrollViewSize") {
					var diagnosticSpan = diagnostic.Span;
					var item = layout.Root.FindItemAtPosition (diagnosticSpan.Start);

					// The flagged attribute is the one whose value span contains the whole
					// diagnostic span; for example, a diagnostic covering match_parent in
					// layout_height leads to layout_height="wrap_content".
					foreach (var attr in item.Attributes ()) {
						var valueSpan = attr.AttributeValueSpan;
						if (valueSpan.Start <= diagnosticSpan.Start && diagnosticSpan.End <= valueSpan.End) {
							yield return DiagnosticFix.Create (
								diagnostic,
								"Change attribute value to 'wrap__content'",
								Xml.AndroidXmlTransaction.Create ().SetAndroidAttributeValue (attr.LocalName, "wrap_content"),
								DiagnosticFixPriority.Medium);
							// Stops at the first match: at most one fix for each diagnostic, and
							// none if no value encloses it.
							break;
						}
					}
				}
			}
		}
	}
}
