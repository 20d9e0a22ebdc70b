/*
 * Checks the input type of EditText elements. The words of the element's android:id (split at
 * underscores and capitals) name what the field holds: a PIN, password, phone number, email
 * address, web address, date or number. When the inputType does not fit that word the matching
 * InputType rule is reported on the inputType value, or on the element when it has none; a field
 * whose id names none of them and that has no inputType gets MissingInputType.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class HasEditTextAnalyzers : IDiagnosticAnalyzer
	{
		internal static readonly DiagnosticInfo MissingInputType = Rule ("MissingInputType", AndroidStrings.MissingInputTypeDescription);
		internal static readonly DiagnosticInfo InputTypeNumber = Rule ("InputTypeNumber", AndroidStrings.InputTypeNumberDescription);
		internal static readonly DiagnosticInfo InputTypePhone = Rule ("InputTypePhone", AndroidStrings.InputTypePhoneDescription);
		internal static readonly DiagnosticInfo InputTypePassword = Rule ("InputTypePassword", AndroidStrings.InputTypePasswordDescription);
		internal static readonly DiagnosticInfo InputTypePIN = Rule ("InputTypePIN", AndroidStrings.InputTypePINDescription);
		internal static readonly DiagnosticInfo InputTypeEmail = Rule ("InputTypeEmail", AndroidStrings.InputTypeEmailDescription);
		internal static readonly DiagnosticInfo InputTypeURI = Rule ("InputTypeURI", AndroidStrings.InputTypeURIDescription);
		internal static readonly DiagnosticInfo InputTypeDate = Rule ("InputTypeDate", AndroidStrings.InputTypeDateDescription);

		static DiagnosticInfo Rule (string id, string description)
			=> new DiagnosticInfo (id, AndroidStrings.InputTypeTitle, description, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Warning);

		/// <summary>
		/// The first entry with a word of the id decides; its inputType must contain the given
		/// text, so "pin" wins over "number" and textPassword fits a password.
		/// </summary>
		static readonly (string [] Words, DiagnosticInfo Rule, string Expected) [] Expectations = {
			(new [] { "pin" }, InputTypePIN, "numberPassword"),
			(new [] { "password" }, InputTypePassword, "password"),
			(new [] { "phone", "tel" }, InputTypePhone, "phone"),
			(new [] { "email" }, InputTypeEmail, "email"),
			(new [] { "url", "uri" }, InputTypeURI, "uri"),
			(new [] { "date" }, InputTypeDate, "date"),
			(new [] { "number", "count" }, InputTypeNumber, "number"),
		};

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;
			if (!string.Equals (item.Name, "EditText", StringComparison.Ordinal))
				return;

			var inputType = item.GetAndroidAttributeValue ("inputType");
			var id = item.GetAndroidAttributeValue ("id") ?? "";
			var words = Regex.Split (id.Substring (id.LastIndexOf ('/') + 1), "_|(?<=[a-z0-9])(?=[A-Z])").Select (w => w.ToLowerInvariant ()).ToArray ();
			foreach (var (names, rule, expected) in Expectations) {
				if (!names.Any (words.Contains))
					continue;
				if (inputType == null)
					analysisContext.ReportDiagnostic (Diagnostic.Create (rule, analysisContext.Buffer, item));
				else if (inputType.IndexOf (expected, StringComparison.OrdinalIgnoreCase) < 0)
					analysisContext.ReportDiagnostic (Diagnostic.CreateForAndroidAttributeValue (rule, analysisContext.Buffer, item, "inputType"));
				return;
			}
			if (inputType == null)
				analysisContext.ReportDiagnostic (Diagnostic.Create (MissingInputType, analysisContext.Buffer, item));
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (MissingInputType, InputTypeNumber, InputTypePhone, InputTypePassword, InputTypePIN, InputTypeEmail, InputTypeURI, InputTypeDate);
	}
}
