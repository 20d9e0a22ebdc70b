/*
 * Checks include elements that set layout parameters: these are ignored unless both
 * android:layout_width and android:layout_height are given, so an include with any android:layout_*
 * attribute but without one or both sizes gets the matching IncludeLayoutParams rule on the
 * element. An include without any layout parameter takes those of the included layout and passes.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using Xamarin.AndroidDesigner.Xml;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class HasIncludeAnalyzers : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo MissingWidthAndHeight = Rule ("IncludeLayoutParamsMissingWidthAndHeight", AndroidStrings.IncludeLayoutParamsMissingWidthAndHeightDescription);
		internal static readonly DiagnosticInfo MissingWidth = Rule ("IncludeLayoutParamsMissingWidth", AndroidStrings.IncludeLayoutParamsMissingWidthDescription);
		internal static readonly DiagnosticInfo MissingHeight = Rule ("IncludeLayoutParamsMissingHeight", AndroidStrings.IncludeLayoutParamsMissingHeightDescription);

		static DiagnosticInfo Rule (string id, string description)
			=> new DiagnosticInfo (id, AndroidStrings.IncludeLayoutParamsTitle, description, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			if (!string.Equals (item.Name, "include", StringComparison.Ordinal))
				return;
			if (!item.Attributes ().Any (a => a.Type == AttributeType.Android && a.LocalName.StartsWith ("layout_", StringComparison.Ordinal)))
				return;

			bool hasWidth = item.GetAndroidAttributeValue ("layout_width") != null;
			bool hasHeight = item.GetAndroidAttributeValue ("layout_height") != null;
			var rule = hasWidth ? (hasHeight ? null : MissingHeight) : (hasHeight ? MissingWidth : MissingWidthAndHeight);
			if (rule != null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (rule, analysisContext.Buffer, item));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (MissingWidthAndHeight, MissingWidth, MissingHeight);
	}
}
