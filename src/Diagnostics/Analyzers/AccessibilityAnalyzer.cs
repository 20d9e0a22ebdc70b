/*
 * Checks ImageView and ImageButton elements for accessibility text and reports the single
 * ContentDescription rule in two cases: the description is missing, or it is set together with
 * hint, which gets its own explanation. Initialize subscribes AnalyzeAndroidItem to every element.
 * The rule, the element set and SupportedDiagnostics are static and shared.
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
	class AccessibilityAnalyzer : IDiagnosticAnalyzer
	{
		public const string RuleNoContentDescriptionID = "ContentDescription";

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;

			// Matching is ordinal and case-sensitive, so other widgets and differently cased tags
			// are skipped.
			if (!ApplicableElements.Contains (item.Name))
				return;

			bool hasContentDescription = item.GetAttribute (AttributeType.Android, "contentDescription") != null;

			// An element without a description that declares importantForAccessibility="no" is
			// exempt from both checks.
			if (!hasContentDescription && string.Equals ("no", item.GetAndroidAttributeValue ("importantForAccessibility"), StringComparison.Ordinal))
				return;

			bool hasHint = item.GetAttribute (AttributeType.Android, "hint") != null;

			// Having both attributes reports the rule with the replacement explanation; the
			// missing-description check below still runs afterwards.
			if (hasContentDescription && hasHint) {
				var explanation = AndroidStrings.DoNotSetBothContentDescriptionAndHintMessage;
				analysisContext.ReportDiagnostic (Diagnostic.Create (RuleNoContentDescription, analysisContext.Buffer, item, explanation));
			}

			if (item.GetAndroidAttributeValue ("contentDescription") == null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (RuleNoContentDescription, analysisContext.Buffer, item));
		}

		private static readonly DiagnosticInfo RuleNoContentDescription = new DiagnosticInfo (
			RuleNoContentDescriptionID,
			AndroidStrings.ImageWithoutContentDescriptionTitle,
			AndroidStrings.ImageWithoutContentDescriptionDescription,
			AndroidStrings.AndroidAnalyzerCategoryAccessibilty,
			AndroidStrings.ImageWithoutContentDescriptionExplanation,
			DiagnosticSeverity.Warning);

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (RuleNoContentDescription);

		static readonly ImmutableHashSet<string> ApplicableElements = ImmutableHashSet.Create (StringComparer.Ordinal,
			"ImageView", "ImageButton");
	}
}
