/*
 * Reports elements whose android id repeats within a layout. Initialize subscribes only to the
 * root element, and AnalyzeAndroidItem walks the whole tree from there through FindIDs, sharing
 * one set of seen keys for that run.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Xamarin.AndroidDesigner.Xml;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class DuplicateIDsAnalyzer : IDiagnosticAnalyzer
	{
		public const string RuleWithinLayoutID = "DuplicateIDs";

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.Root);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			FindIDs (new HashSet<string> (), item, "", analysisContext);
		}

		static void FindIDs (HashSet<string> seen, AndroidXmlItem item, string prefix, AndroidItemActionContext analysisContext)
		{
			var id = item.GetAndroidAttributeValue ("id");
			string newPrefix = prefix;
			if (id != null) {
				if (id.StartsWith ("@+", System.StringComparison.Ordinal)) {
					// Stripping the plus makes @+id/a and @id/a the same key.
					id = "@" + id.Substring (2);
				}
				
				newPrefix += " " + id;
				if (seen.Contains (newPrefix)) {
					string explanation = AndroidStrings.DuplicateIdAlreadyDefined.Id (newPrefix);
					analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (RuleWithinLayout, analysisContext.Buffer, item, "id", explanation));
					// A duplicate's subtree is not searched, so duplicates nested beneath it are
					// not reported.
					return;
				} else {
					seen.Add (newPrefix);
				}
			}

			foreach (var child in item.Elements ()) {
				FindIDs (seen, child, newPrefix, analysisContext);
			}
		}

		static readonly DiagnosticInfo RuleWithinLayout = new DiagnosticInfo (
			RuleWithinLayoutID,
			AndroidStrings.DuplicateIDsTitle,
			AndroidStrings.DuplicateIdsWithinASingleLayoutDescription,
			AndroidStrings.AndroidAnalyzerCategoryCorrectness,
			AndroidStrings.DuplicateIdsWithinASingleLayoutExplanation,
			DiagnosticSeverity.Error);

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (RuleWithinLayout);
	}
}
