/*
 * Offers fixes for two diagnostics: Orientation gets an orientation attribute set to horizontal,
 * and Suspicious0dp gets a swap of which size dimension is 0dp.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class LayoutWeightFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "Orientation") {
					yield return DiagnosticFix.Create (diagnostic, "Add 'orientation' attribute", Xml.AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("orientation", "horizontal"), DiagnosticFixPriority.Medium);
				} else if (diagnostic.Info.Id == "Suspicious0dp") {
					var diagnosticSpan = diagnostic.Span;
					// Finds the flagged element from the diagnostic's start, then the attribute
					// whose value span encloses the whole diagnostic span; with no such attribute,
					// no fix is offered.
					var item = layout.Root.FindItemAtPosition (diagnosticSpan.Start);

					foreach (var attr in item.Attributes ()) {
						var valueSpan = attr.AttributeValueSpan;
						if (valueSpan.Start <= diagnosticSpan.Start && diagnosticSpan.End <= valueSpan.End) {
							var localName = attr.LocalName;
							// For example, a flagged layout_height="0dp" becomes match_parent
							// while layout_width becomes 0dp; any attribute name other than
							// layout_width is treated as the height side.
							string otherDimension = string.Equals (localName, "layout_width", StringComparison.Ordinal) ?
								"layout_height" : "layout_width";
							yield return DiagnosticFix.Create (
								diagnostic,
								"Change 0dp dimension",
								Xml.AndroidXmlTransaction.Create ().SetAndroidAttributeValue (localName, "match_parent")
									.SetAndroidAttributeValue (otherDimension, "0dp"),
								DiagnosticFixPriority.Medium);
							// Stops at the first match, so there is at most one fix for each
							// diagnostic.
							break;
						}
					}
				}
			}
		}
	}
}
