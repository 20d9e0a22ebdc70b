/*
 * Warns when a ListView, GridView, Spinner or Gallery element has child elements in the layout.
 * Initialize subscribes AnalyzeAndroidItem to every element, and elements with other names return
 * at once.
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
	class AdapterViewChildCountAnalyzer : IDiagnosticAnalyzer
	{
		public const string RuleHasChildrenID = "AdapterViewChildren";

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		private static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;

			if (!ApplicableElements.Contains (item.Name))
				return;
			
			// A requestFocus child is allowed, so a ListView holding only <requestFocus/> passes,
			// while one holding a TextView is reported. However many children qualify, the element
			// gets one diagnostic.
			if (item.Elements ().Any (x => x.Name != "requestFocus")) {
				analysisContext.ReportDiagnostic (Diagnostic.Create (RuleHasChildren, analysisContext.Buffer, item));
			}
		}

		/// <summary>
		/// Unlike the other rules in these analyzers, this one also passes
		/// AdapterViewWithChildrenHelpUrl as a seventh argument.
		/// </summary>
		static readonly DiagnosticInfo RuleHasChildren = new DiagnosticInfo (
			RuleHasChildrenID,
			AndroidStrings.AdapterViewWithChildrenTitle,
			AndroidStrings.AdapterViewWithChildrenDescription,
			AndroidStrings.AndroidAnalyzerCategoryCorrectness,
			AndroidStrings.AdapterViewWithChildrenExplanation,
			DiagnosticSeverity.Warning,
			AndroidStrings.AdapterViewWithChildrenHelpUrl);

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (RuleHasChildren);

		static readonly ImmutableHashSet<string> ApplicableElements = ImmutableHashSet.Create (StringComparer.Ordinal,
			"ListView", "GridView", "Spinner", "Gallery");
	}
}
