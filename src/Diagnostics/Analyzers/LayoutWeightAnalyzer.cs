/*
 * Two LinearLayout rules. Orientation: a LinearLayout with two or more child elements and no
 * android:orientation, reported on the element, since the horizontal default is often not meant.
 * Suspicious0dp: a weighted child whose 0dp dimension lies across the layout's direction
 * (layout_width in a vertical layout, layout_height in a horizontal one), reported on that value.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class LayoutWeightAnalyzer : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo Orientation = new DiagnosticInfo ("Orientation", AndroidStrings.OrientationTitle,
			AndroidStrings.OrientationDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);
		internal static readonly DiagnosticInfo Suspicious0dp = new DiagnosticInfo ("Suspicious0dp", AndroidStrings.Suspicious0dpTitle,
			AndroidStrings.Suspicious0dpDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			if (string.Equals (item.Name, "LinearLayout", StringComparison.Ordinal) && item.Children.Count > 1 && item.GetAndroidAttributeValue ("orientation") == null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (Orientation, analysisContext.Buffer, item));

			var parent = item.Parent;
			if (parent == null || !string.Equals (parent.Name, "LinearLayout", StringComparison.Ordinal) || item.GetAndroidAttributeValue ("layout_weight") == null)
				return;
			var across = string.Equals (parent.GetAndroidAttributeValue ("orientation"), "vertical", StringComparison.Ordinal) ? "layout_width" : "layout_height";
			if (string.Equals (item.GetAndroidAttributeValue (across), "0dp", StringComparison.Ordinal))
				analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (Suspicious0dp, analysisContext.Buffer, item, across));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (Orientation, Suspicious0dp);
	}
}
