/*
 * The core types of layout diagnostics: a reported Diagnostic (its rule, the span of text it
 * points at, its severity after configuration and its message), the severities and fix priorities,
 * the phases an analyzer can register for, and the contracts of analyzers and fix providers.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Xml;
using ITextBuffer = Xamarin.AndroidDesigner.IO.ITextBuffer;

namespace Xamarin.AndroidDesigner.Diagnostics
{
	public enum DiagnosticSeverity
	{
		Unknown,
		Ignore,
		Suggestion,
		Info,
		Warning,
		Error,
	}

	public enum DiagnosticFixPriority
	{
		None,
		Low,
		Medium,
		High,
	}

	/// <summary>
	/// All runs a callback on every element of the layout, Root on the root element alone.
	/// </summary>
	public enum AndroidItemFilterOption
	{
		All,
		Root,
	}

	public interface IDiagnosticAnalyzer
	{
		ImmutableArray<DiagnosticInfo> SupportedDiagnostics { get; }
		void Initialize (DiagnosticContext context);
	}

	interface IDiagnosticFixProvider
	{
		ImmutableArray<string> FixableDiagnosticIds { get; }
		IEnumerable<DiagnosticFix> GetFixesForDiagnostics (AndroidDesignerSession session, LayoutInfo layout, ImmutableArray<Diagnostic> diagnostics);
	}

	public class Diagnostic
	{
		public Diagnostic (DiagnosticInfo info, Span span, DiagnosticSeverity severity, string message)
		{
			Info = info;
			Span = span;
			Severity = severity;
			Message = message;
		}

		public DiagnosticInfo Info { get; }
		public Span Span { get; }
		public DiagnosticSeverity Severity { get; }
		public string Message { get; }

		/// <summary>
		/// Points at the element's name; without a message the rule's description is used.
		/// </summary>
		public static Diagnostic Create (DiagnosticInfo info, ITextBuffer buffer, AndroidXmlItem item, string message = null)
			=> new Diagnostic (info, item.NameSpan, info.DefaultSeverity, message ?? info.Description);

		/// <summary>
		/// Points at the value of the android attribute, or at the element's name when it has none.
		/// </summary>
		public static Diagnostic CreateForAndroidAttributeValue (DiagnosticInfo info, ITextBuffer buffer, AndroidXmlItem item, string localName, string message = null)
		{
			var attribute = item.GetAttribute (AttributeType.Android, localName);
			return new Diagnostic (info, attribute?.AttributeValueSpan ?? item.NameSpan, info.DefaultSeverity, message ?? info.Description);
		}

		/// <summary>
		/// Points at the name of the attribute, or at the element's name when it has none.
		/// </summary>
		public static Diagnostic CreateForAttributeName (DiagnosticInfo info, ITextBuffer buffer, AndroidXmlItem item, AttributeType type, string name, string message = null)
		{
			var attribute = item.GetAttribute (type, name);
			return new Diagnostic (info, attribute?.AttributeNameSpan ?? item.NameSpan, info.DefaultSeverity, message ?? info.Description);
		}
	}
}
