/*
 * Offers to add an Android id to an element flagged by the missing-id analyzer, matching the
 * diagnostic by its literal id.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;

using System.Collections.Generic;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders {
	[Export(typeof(IDiagnosticFixProvider))]
	internal class HasFragmentFixProvider : IDiagnosticFixProvider {
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds {
			get;
		} = ImmutableArray.Create (HasFragmentAnalyzers.MissingId.Id);

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				if (diagnostic.Info.Id == "MissingId") {
					// The suggested id is always "@+id/fragment1", so applying it to several
					// elements gives them the same id.
					yield return DiagnosticFix.Create (diagnostic, "Add 'id' attribute", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("id", "@+id/fragment1"));
				}
			}
		}
	}
}
