/*
 * Turns RequiredSizeWidth and RequiredSizeHeight diagnostics into one-click fixes. Each matching
 * diagnostic yields one medium-priority fix that writes the missing Android size attribute, and
 * diagnostics with any other ID produce nothing.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class HasItemFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "RequiredSizeWidth") {
					// Width is filled with match_parent but height with wrap_content, so the fixed
					// element spans its parent horizontally and sizes to its content vertically.
					yield return DiagnosticFix.Create (diagnostic, "Add 'layout__width' attribute", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("layout_width", "match_parent"), DiagnosticFixPriority.Medium);
				} else if (diagnostic.Info.Id == "RequiredSizeHeight") {
					yield return DiagnosticFix.Create (diagnostic, "Add 'layout__height' attribute", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("layout_height", "wrap_content"), DiagnosticFixPriority.Medium);
				}
			}
		}
	}
}
