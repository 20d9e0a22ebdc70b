/*
 * Offers to move an attribute written without a namespace prefix into the Android namespace. For
 * each matching diagnostic it finds the item at the span start and the attribute whose name
 * encloses the span, then builds a transaction that copies the value to an Android attribute of
 * the same name and passes null for the unprefixed one.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;

using System.Collections.Generic;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders {
	[Export (typeof (IDiagnosticFixProvider))]
	internal class AndroidNamespaceFixProvider : IDiagnosticFixProvider {
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds {
			get;
		} = ImmutableArray.Create(AndroidNamespaceAnalyzer.MissingAndroidNamespace.Id);

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "MissingAndroidNamespace") {
					var span = diagnostic.Span;
					var item = layout.Root.FindItemAtPosition(span.Start);
					foreach (var attribute in item.Attributes()) {
						var nameSpan = attribute.AttributeNameSpan;
						// The whole diagnostic span must sit inside the attribute name; e.g. a
						// span 12–18 matches a name spanning 10–20, and only the first such
						// attribute yields a fix.
						if (nameSpan.Start <= span.Start && span.End <= nameSpan.End) {
							yield return DiagnosticFix.Create (diagnostic, "Add Android namespace", AndroidXmlTransaction.Create ().SetAndroidAttributeValue (attribute.FullName, attribute.Value).SetAttributeValue (AttributeType.Untyped, attribute.FullName, null));
							break;
						}
					}
				}
			}
		}
	}
}
