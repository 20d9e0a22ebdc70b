/*
 * Offers a Suppress this warning fix for every diagnostic, whatever its ID, by adding that ID to
 * the tools ignore attribute of the element at the diagnostic's start. These fixes use priority
 * None rather than Medium.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class SuppressWarningFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				var span = diagnostic.Span;
				var item = layout.Root.FindItemAtPosition (span.Start);
				var ignoredIds = item.GetAttributeValue (AttributeType.Tools, "ignore");
				// IDs are comma-joined onto any existing list: ignore="HardcodedColor" plus
				// DuplicateIDs gives "HardcodedColor,DuplicateIDs". With no attribute present, the
				// ID stands alone.
				ignoredIds = ignoredIds != null ? ignoredIds + "," + diagnostic.Info.Id : diagnostic.Info.Id;
				yield return DiagnosticFix.Create (diagnostic, "Suppress this warning", AndroidXmlTransaction.Create ()
					.SetAttributeValue (AttributeType.Tools, "ignore", ignoredIds), DiagnosticFixPriority.None);
			}
		}
	}
}
