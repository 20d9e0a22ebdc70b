/*
 * Offers a Decapitalize view tag fix for each WrongCase diagnostic, renaming the element found at
 * the diagnostic's start to its lower-cased name.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Diagnostics;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders
{
	[Export (typeof (IDiagnosticFixProvider))]
	class WrongCapitalizationFixProvider : IDiagnosticFixProvider
	{
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds { get; }

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "WrongCase") {
					yield return DiagnosticFix.Create (diagnostic,
						"Decapitalize view tag",
						Xml.AndroidXmlTransaction.Create ().SetName (
							layout.Root.FindItemAtPosition (diagnostic.Span.Start).Name.ToLower ()),
						DiagnosticFixPriority.Medium);
				}
			}
		}
	}
	
}
