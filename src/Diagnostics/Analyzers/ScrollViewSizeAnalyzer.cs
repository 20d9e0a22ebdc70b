/*
 * Reports ScrollViewSize on the size of a scroll view's child that fills the parent in the
 * scrolling direction: layout_height under a ScrollView, layout_width under a
 * HorizontalScrollView, when it is match_parent or fill_parent.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class ScrollViewSizeAnalyzer : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo ScrollViewSize = new DiagnosticInfo ("ScrollViewSize", AndroidStrings.ScrollViewSizeTitle,
			AndroidStrings.ScrollViewSizeDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Warning);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			var dimension = item.Parent?.Name switch {
				"ScrollView" => "layout_height",
				"HorizontalScrollView" => "layout_width",
				_ => null,
			};
			var value = dimension != null ? item.GetAndroidAttributeValue (dimension) : null;
			if (value == "match_parent" || value == "fill_parent")
				analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (ScrollViewSize, analysisContext.Buffer, item, dimension));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (ScrollViewSize);
	}
}
