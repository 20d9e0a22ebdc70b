/*
 * Flags Android-namespace attributes whose value is a literal hex colour, reporting an info-level
 * diagnostic on the value of each one found. Initialize subscribes AnalyzeAndroidItem to every
 * element.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class HardcodedColorAnalyzer : IDiagnosticAnalyzer
	{
		public const string RuleHardcodedColorID = "HardcodedColor";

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
				// Only attributes of type Android count, so tools or unprefixed attributes with #
				// values are never flagged.
				if (value != null && IsColor (value) && att.Type == Xml.AttributeType.Android) {
					analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (RuleHardcodedColor, 
						analysisContext.Buffer, item, localName));
				}
			}
		}

		static private bool IsColor (string colorString)
		{
			// Resource references such as @color/accent fail here, since only values starting with
			// # are candidates.
			if (!colorString.StartsWith ("#", System.StringComparison.Ordinal)) {
				return false;
			}
			var toTest = colorString.Substring (1).ToUpper ();
			// The text after # must parse as a 32-bit hex integer: #FF0000 and #80FFFFFF pass,
			// while # alone or #GGG fails.
			return int.TryParse (toTest, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out _);
		}

		static readonly DiagnosticInfo RuleHardcodedColor = new DiagnosticInfo (
			RuleHardcodedColorID,
			AndroidStrings.HardcodedColorTitle,
			AndroidStrings.HardcodedColorDescription,
			AndroidStrings.AndroidAnalyzerCategoryDesign,
			null,
			DiagnosticSeverity.Info);

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (RuleHardcodedColor);
	}
}
