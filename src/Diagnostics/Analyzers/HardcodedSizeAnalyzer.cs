/*
 * Flags Android-namespace attributes whose value is a non-zero whole number with a fixed unit,
 * reporting an info-level diagnostic on each such value. IsSize does the parsing, and Initialize
 * subscribes AnalyzeAndroidItem to every element.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class HardcodedSizeAnalyzer : IDiagnosticAnalyzer
	{
		public const string RuleHardcodedSizeID = "HardcodedSize";

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		private static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			foreach (var att in item.Attributes ()) {
				string localName = att.LocalName;
				string value = att.Value;
				if (value != null && IsSize (value) && att.Type == Xml.AttributeType.Android) {
					analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (RuleHardcodedSize,
						analysisContext.Buffer, item, localName));
				}
			}
		}

		/// <summary>
		/// Two-letter units, matched case-insensitively by IsSize; dip is handled separately
		/// because it is three letters long.
		/// </summary>
		static readonly ImmutableHashSet<string> ApplicableEndings = ImmutableHashSet.Create (System.StringComparer.Ordinal,
			 "px", "in", "mm", "pt", "dp", "sp");
		
		static private bool IsSize (string sizeString)
		{
			string endingless;
			if (ApplicableEndings.Any (x => sizeString.EndsWith (x, System.StringComparison.OrdinalIgnoreCase))) {
				endingless = sizeString.Substring (0, sizeString.Length - 2);
			} else if (sizeString.EndsWith ("dip", System.StringComparison.Ordinal)) {
				endingless = sizeString.Substring (0, sizeString.Length - 3);
			} else {
				return false;
			}
			// Plain int parsing rejects decimals, so 16dp is flagged and 1.5dp is not; -4dp is
			// also flagged, since only zero is exempt.
			if (!int.TryParse (endingless, out int size)) {
				return false;
			}
			// Zero sizes such as 0dp and 0px are never reported.
			return size != 0;
		}

		static readonly DiagnosticInfo RuleHardcodedSize = new DiagnosticInfo (
			RuleHardcodedSizeID,
			AndroidStrings.HardcodedSizeTitle,
			AndroidStrings.HardcodedSizeDescription,
			AndroidStrings.AndroidAnalyzerCategoryDesign,
			null,
			DiagnosticSeverity.Info);

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (RuleHardcodedSize);
	}
}
