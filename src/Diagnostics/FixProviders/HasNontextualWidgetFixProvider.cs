/*
 * Yields one medium-priority fix for each ContentDescription diagnostic, the ID the accessibility
 * analyzer reports, and ignores every other ID.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class HasNontextualWidgetFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "ContentDescription") {
					// The literal text description is written as the value; it is fixed
					// placeholder text, not text derived from the element.
					yield return DiagnosticFix.Create (diagnostic, "Add 'contentDescription' attribute", Xml.AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("contentDescription", "description"), DiagnosticFixPriority.Medium);
				}
			}
		}
	}
}
