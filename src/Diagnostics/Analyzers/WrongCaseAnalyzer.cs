/*
 * Reports WrongCase on a special layout tag (merge, fragment, include) that is written with
 * capitals, such as Merge; the inflater only knows the lower-case names.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class WrongCaseAnalyzer : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo WrongCase = new DiagnosticInfo ("WrongCase", AndroidStrings.WrongCaseTitle,
			AndroidStrings.WrongCaseDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);

		/// <summary>
		/// The set holds lower-case names with an ordinal comparer, so it is only ever looked up
		/// with the lowered tag name.
		/// </summary>
		static readonly ImmutableHashSet<string> SpecialTags = ImmutableHashSet.Create (StringComparer.Ordinal,
			"merge", "fragment", "include");

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			// ToLowerInvariant gives the same result whatever the current culture.
			var lower = item.Name.ToLowerInvariant ();
			// Both tests must hold. "Merge" lowers to "merge", which differs from the name and is
			// in the set, so it is reported. "merge" equals its own lower form and passes.
			// "FrameLayout" lowers to "framelayout", which is not in the set, so it passes too.
			if (lower != item.Name && SpecialTags.Contains (lower))
				analysisContext.ReportDiagnostic (Diagnostic.Create (WrongCase, analysisContext.Buffer, item));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (WrongCase);
	}
}
