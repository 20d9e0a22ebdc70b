/*
 * Reports NegativeMargin on the value of each android:layout_margin* attribute that starts with a
 * minus sign, such as layout_marginTop="-8dp".
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Xml;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	/// <summary>
	/// Registered with the All filter, so the callback runs once for every element of the layout
	/// and checks all of that element's attributes itself.
	/// </summary>
	[Export (typeof (IDiagnosticAnalyzer))]
	class NegativeMarginAnalyzer : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo NegativeMargin = new DiagnosticInfo ("NegativeMargin", AndroidStrings.NegativeMarginTitle,
			AndroidStrings.NegativeMarginDescription, AndroidStrings.AndroidAnalyzerCategoryDesign, null, DiagnosticSeverity.Warning);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			foreach (var attr in item.Attributes ()) {
				// Only android-namespace attributes count, and the "layout_margin" prefix takes in
				// the plain margin and every side, such as layout_marginTop or layout_marginStart.
				// TrimStart lets " -8dp" match too. Only the literal text is checked, so a
				// resource reference such as "@dimen/x" never matches. Each matching attribute is
				// reported separately: -4dp on both Top and Left gives two diagnostics.
				if (attr.Type == AttributeType.Android && attr.LocalName.StartsWith ("layout_margin", StringComparison.Ordinal) && attr.Value.TrimStart ().StartsWith ("-", StringComparison.Ordinal))
					analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (NegativeMargin, analysisContext.Buffer, item, attr.LocalName));
			}
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (NegativeMargin);
	}
}
