/*
 * Supplies fixes for include elements that lack layout size attributes. The matching diagnostic id
 * decides which attributes the transaction sets: width and height together in one fix, or just the
 * one that is missing.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;

using System.Collections.Generic;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders {
	[Export(typeof(IDiagnosticFixProvider))]
	internal class HasIncludeFixProvider : IDiagnosticFixProvider {
		/// <summary>
		/// The declared fixable ids come from the analyzer descriptors, while the dispatch below
		/// matches the literal ids beginning with "IncludeLayoutParams".
		/// </summary>
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds {
			get;
		} = ImmutableArray.Create (HasIncludeAnalyzers.MissingWidthAndHeight.Id, HasIncludeAnalyzers.MissingWidth.Id, HasIncludeAnalyzers.MissingHeight.Id);

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				// Each branch sets its missing size as the item fix does, width to match_parent
				// and height to wrap_content, yielding exactly one fix per recognised diagnostic.
				if (diagnostic.Info.Id == "IncludeLayoutParamsMissingWidthAndHeight") {
					yield return DiagnosticFix.Create (diagnostic, "Add 'layout__width' and 'layout__height' attributes", AndroidXmlTransaction.Create ()
						.SetAndroidAttributeValue ("layout_width", "match_parent")
						.SetAndroidAttributeValue ("layout_height", "wrap_content"));
				} else if (diagnostic.Info.Id == "IncludeLayoutParamsMissingWidth") {
					yield return DiagnosticFix.Create (diagnostic, "Add 'layout__width' attribute", AndroidXmlTransaction.Create ()
						.SetAndroidAttributeValue ("layout_width", "match_parent"));
				} else if (diagnostic.Info.Id == "IncludeLayoutParamsMissingHeight") {
					yield return DiagnosticFix.Create (diagnostic, "Add 'layout__height' attribute", AndroidXmlTransaction.Create ()
						.SetAndroidAttributeValue ("layout_height", "wrap_content"));
				}
			}
		}
	}
}
