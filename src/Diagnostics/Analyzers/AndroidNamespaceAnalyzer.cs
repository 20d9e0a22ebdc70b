/*
 * Reports an error for each attribute written without any namespace prefix, checking every element
 * except include and layout tags. AnalyzeAndroidItem only forwards to
 * CheckForMissingAndroidNamespace, and the diagnostic points at the attribute name rather than its
 * value.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using AndroidStrings = Xamarin.Designer.Translations.AndroidStrings;

namespace Xamarin.AndroidDesigner.Diagnostics.Analyzers
{
	[Export (typeof (IDiagnosticAnalyzer))]
	class AndroidNamespaceAnalyzer : IDiagnosticAnalyzer
	{
		public const string RuleMissingAndroidNamespaceID = "MissingAndroidNamespace";
		internal static readonly DiagnosticInfo MissingAndroidNamespace = new DiagnosticInfo (RuleMissingAndroidNamespaceID, AndroidStrings.MissingAndroidNamespaceOnAttributeTitle,
			AndroidStrings.MissingAndroidNamespaceOnAttributeDescription, AndroidStrings.AndroidAnalyzerCategoryCorrectness, null, DiagnosticSeverity.Error);

		public void Initialize (DiagnosticContext context)
		{
			context.RegisterAndroidItemAction (AnalyzeAndroidItem, AndroidItemFilterOption.All);
		}

		static void AnalyzeAndroidItem (in AndroidItemActionContext analysisContext)
		{
			CheckForMissingAndroidNamespace (analysisContext);
		}

		/// <summary>
		/// Names of elements whose attributes are never checked here; the match is ordinal, so case
		/// matters.
		/// </summary>
		static readonly ImmutableHashSet<string> ExemptItems = ImmutableHashSet.Create (StringComparer.Ordinal,
			"include", "layout");

		static void CheckForMissingAndroidNamespace (in AndroidItemActionContext analysisContext)
		{
			var item = analysisContext.Item;

			foreach (var attr in item.Attributes ()) {
				// An attribute passes if its full name contains a colon or starts with android.
				// For example, layout_width on a LinearLayout is reported and android:layout_width
				// is not, while the bare layout attribute of an include is exempt.
				if (attr.FullName.IndexOf (":", StringComparison.Ordinal) == -1 && !attr.FullName.StartsWith ("android.", StringComparison.Ordinal) && !ExemptItems.Contains (item.Name))
					analysisContext.ReportDiagnostic (Diagnostic.CreateForAttributeName (MissingAndroidNamespace, analysisContext.Buffer, item, Xml.AttributeType.Untyped, attr.FullName));
			}
		}

		public ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; } =
			ImmutableArray.Create (MissingAndroidNamespace);
	}
}
