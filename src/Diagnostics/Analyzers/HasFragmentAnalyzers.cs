/*
 * Reports MissingId on each fragment element that has neither an android:id nor an android:tag,
 * since the system cannot restore such a fragment when the activity is recreated.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class HasFragmentAnalyzers : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo MissingId = new DiagnosticInfo ("MissingId", AndroidStrings.MissingFragmentIdTitle,
			AndroidStrings.MissingFragmentIdDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Warning);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			if (string.Equals (item.Name, "fragment", StringComparison.Ordinal) && item.GetAndroidAttributeValue ("id") == null && item.GetAndroidAttributeValue ("tag") == null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (MissingId, analysisContext.Buffer, item));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (MissingId);
	}
}
