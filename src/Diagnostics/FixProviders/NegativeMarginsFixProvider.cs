/*
 * Offers a medium-priority fix for each NegativeMargin diagnostic that rewrites the offending
 * margin attribute's value to 0dp, keeping the attribute name as found.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class NegativeMarginsFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "NegativeMargin") {
					var diagnosticSpan = diagnostic.Span;
					var item = layout.Root.FindItemAtPosition (diagnosticSpan.Start);

					// The attribute to change is the one whose value span fully encloses the
					// diagnostic span, e.g. a diagnostic inside layout_marginTop="-8dp" rewrites
					// layout_marginTop; if no value encloses it, nothing is yielded.
					foreach (var attr in item.Attributes ()) {
						var valueSpan = attr.AttributeValueSpan;
						if (valueSpan.Start <= diagnosticSpan.Start && diagnosticSpan.End <= valueSpan.End) {
							yield return DiagnosticFix.Create (
								diagnostic,
								"Change margin value to 0dp",
								Xml.AndroidXmlTransaction.Create ().SetAndroidAttributeValue (attr.LocalName, "0dp"),
								DiagnosticFixPriority.Medium);
							break;
						}
					}
				}
			}
		}
	}
}
