/*
 * Reports WebViewLayout on a WebView whose parent's android:layout_height is wrap_content: the
 * WebView then cannot size itself and may show nothing.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	/// <summary>
	/// Runs on every element; the name test below keeps only WebView.
	/// </summary>
	[Export (typeof (IDiagnosticAnalyzer))]
	class WebViewLayoutAnalyzer : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo WebViewLayout = new DiagnosticInfo ("WebViewLayout", AndroidStrings.WebViewLayoutTitle,
			AndroidStrings.WebViewLayoutDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			// Only the direct parent is checked. A root WebView has no parent, so the null from ?.
			// never equals "wrap_content" and nothing is reported. The ordinal match needs that
			// exact text, so a size that comes from a style or a resource is not seen. The
			// diagnostic points at the WebView's name, not at the parent's attribute.
			if (string.Equals (item.Name, "WebView", StringComparison.Ordinal) && string.Equals (item.Parent?.GetAndroidAttributeValue ("layout_height"), "wrap_content", StringComparison.Ordinal))
				analysisContext.ReportDiagnostic (Diagnostic.Create (WebViewLayout, analysisContext.Buffer, item));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (WebViewLayout);
	}
}
