/*
 * Supplies input-type fixes for text entry warnings. Each recognised diagnostic id yields one or
 * more fixes, each a transaction that sets the Android inputType attribute to a fixed value; a
 * diagnostic with several candidate values yields several alternative fixes in the order listed,
 * all at the default priority. Any diagnostic whose id matches none of the branches yields
 * nothing.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;

using System.Collections.Generic;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics.FixProviders {
	[Export(typeof(IDiagnosticFixProvider))]
	internal class HasEditTextFixProvider : IDiagnosticFixProvider {
		/// <summary>
		/// Declares the ids this provider handles through the analyzers' descriptors, while the
		/// dispatch below compares against literal id strings.
		/// </summary>
		ImmutableArray<string> IDiagnosticFixProvider.FixableDiagnosticIds {
			get;
		} = ImmutableArray.Create (HasEditTextAnalyzers.MissingInputType.Id, HasEditTextAnalyzers.InputTypeNumber.Id, HasEditTextAnalyzers.InputTypePhone.Id, HasEditTextAnalyzers.InputTypePassword.Id, HasEditTextAnalyzers.InputTypePIN.Id, HasEditTextAnalyzers.InputTypeEmail.Id, HasEditTextAnalyzers.InputTypeURI.Id, HasEditTextAnalyzers.InputTypeDate.Id);

		IEnumerable<DiagnosticFix> IDiagnosticFixProvider.GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics)
		{
			foreach (var diagnostic in diagnostics) {
				// Without any inputType the fix adds the plain "text" value.
				if (diagnostic.Info.Id == "MissingInputType") {
					yield return DiagnosticFix.Create (diagnostic, "Add 'inputType' attribute", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "text"));
				} else if (diagnostic.Info.Id == "InputTypePhone") {
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'phone'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "phone"));
				} else if (diagnostic.Info.Id == "InputTypeNumber") {
					// Numeric fields get three alternatives: unsigned, signed and decimal numbers.
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'number'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "number"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'numberSigned'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "numberSigned"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'numberDecimal'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "numberDecimal"));
				} else if (diagnostic.Info.Id == "InputTypePassword") {
					// Password fields get three choices: hidden text, visible text, or the web
					// password variant.
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textPassword'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textPassword"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textVisiblePassword'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textVisiblePassword"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textWebPassword'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textWebPassword"));
				} else if (diagnostic.Info.Id == "InputTypePIN") {
					// A PIN maps to the numeric password input type.
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'numberPassword'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "numberPassword"));
				} else if (diagnostic.Info.Id == "InputTypeEmail") {
					// Email fields can use a full address, a subject line or the web address
					// variant.
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textEmailAddress'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textEmailAddress"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textEmailSubject'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textEmailSubject"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textWebEmailAddress'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textWebEmailAddress"));
				} else if (diagnostic.Info.Id == "InputTypeURI") {
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'textUri'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "textUri"));
				} else if (diagnostic.Info.Id == "InputTypeDate") {
					// Date fields may allow just a date or a date with time.
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'date'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "date"));
					yield return DiagnosticFix.Create (diagnostic, "Change 'inputType' to 'datetime'", AndroidXmlTransaction.Create ().SetAndroidAttributeValue ("inputType", "datetime"));
				}
			}
		}
	}
}
