/*
 * Reports RequiredSizeWidth and RequiredSizeHeight on each view element that lacks
 * android:layout_width or android:layout_height. Tags that are not views (include, merge,
 * requestFocus, tag and the data binding elements) are skipped, and so is an element with a style
 * attribute, since the style may give the sizes.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Xml;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class RequiredSizeAnalyzer : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo RequiredSizeWidth = new DiagnosticInfo ("RequiredSizeWidth", AndroidStrings.RequiredSizeTitle,
			AndroidStrings.RequiredSizeWidthDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);
		internal static readonly DiagnosticInfo RequiredSizeHeight = new DiagnosticInfo ("RequiredSizeHeight", AndroidStrings.RequiredSizeTitle,
			AndroidStrings.RequiredSizeHeightDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);

		static readonly ImmutableHashSet<string> ExemptElements = ImmutableHashSet.Create (StringComparer.Ordinal,
			"include", "merge", "requestFocus", "tag", "layout", "data", "variable", "import");

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			if (ExemptElements.Contains (item.Name) || item.GetAttributeValue (AttributeType.Untyped, "style") != null)
				return;
			if (item.GetAndroidAttributeValue ("layout_width") == null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (RequiredSizeWidth, analysisContext.Buffer, item));
			if (item.GetAndroidAttributeValue ("layout_height") == null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (RequiredSizeHeight, analysisContext.Buffer, item));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (RequiredSizeWidth, RequiredSizeHeight);
	}
}
