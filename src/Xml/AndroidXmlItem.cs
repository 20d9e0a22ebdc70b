/*
 * The element view over the syntax tree of an Android XML file. An item is one element: its name,
 * its parent and child elements, and its attributes, each typed by the namespace URI that its
 * prefix is bound to in scope (android, tools, app, an xmlns declaration, or none). Values are
 * given with XML entities decoded, and spans are those of the parsed text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.Language.Xml;
using Microsoft.VisualStudio.Text;

namespace Xamarin.AndroidDesigner.Xml
{
	public enum AttributeType
	{
		Untyped,
		Android,
		Tools,
		App,
		Xmlns,
		Unknown,
	}

	public static class AndroidNamespaces
	{
		public const string Android = "http://schemas.android.com/apk/res/android";
		public const string Tools = "http://schemas.android.com/tools";
		public const string App = "http://schemas.android.com/apk/res-auto";

		public static AttributeType GetAttributeType (string namespaceUri)
		{
			switch (namespaceUri) {
			case Android:
				return AttributeType.Android;
			case Tools:
				return AttributeType.Tools;
			case App:
				return AttributeType.App;
			default:
				// A project's own package namespace holds custom attributes just as res-auto does.
				return namespaceUri != null && namespaceUri.StartsWith ("http://schemas.android.com/apk/res/", StringComparison.Ordinal) ? AttributeType.App : AttributeType.Unknown;
			}
		}

		/// <summary>
		/// The namespace and usual prefix of a type, for writing a new attribute.
		/// </summary>
		public static (string Uri, string Prefix) GetNamespace (AttributeType type)
		{
			switch (type) {
			case AttributeType.Android:
				return (Android, "android");
			case AttributeType.Tools:
				return (Tools, "tools");
			case AttributeType.App:
				return (App, "app");
			default:
				return (null, null);
			}
		}
	}

	public class AndroidXmlAttribute
	{
		internal AndroidXmlAttribute (XmlAttributeSyntax syntax, AttributeType type)
		{
			Syntax = syntax;
			Type = type;
		}

		public XmlAttributeSyntax Syntax { get; }
		public AttributeType Type { get; }
		public string Prefix => Syntax.NameNode.Prefix;
		public string LocalName => Syntax.NameNode.LocalName;
		public string FullName => Syntax.NameNode.FullName;
		public string Value => WebUtility.HtmlDecode (Syntax.Value);
		public Span AttributeNameSpan => new Span (Syntax.NameNode.SpanStart, Syntax.NameNode.Width);
		public Span AttributeValueSpan => new Span (Syntax.ValueNode.ValueToken.SpanStart, Syntax.ValueNode.ValueToken.Width);
	}

	public class AndroidXmlItem
	{
		List<AndroidXmlItem> children;

		internal AndroidXmlItem (AndroidXmlDocument document, IXmlElementSyntax syntax, AndroidXmlItem parent)
		{
			Document = document;
			Syntax = syntax;
			Parent = parent;
		}

		public AndroidXmlDocument Document { get; }
		public IXmlElementSyntax Syntax { get; }
		public AndroidXmlItem Parent { get; }
		public string Name => Syntax.Name;
		public Span Span => new Span (Syntax.AsNode.SpanStart, Syntax.AsNode.Width);
		public Span NameSpan => new Span (Syntax.NameNode.SpanStart, Syntax.NameNode.Width);

		public IReadOnlyList<AndroidXmlItem> Children => children ??= Syntax.Elements.Select (e => new AndroidXmlItem (Document, e, this)).ToList ();

		public IEnumerable<AndroidXmlItem> Elements () => Children;

		public IEnumerable<AndroidXmlAttribute> Attributes ()
			=> Syntax.Attributes.Select (a => new AndroidXmlAttribute (a, GetAttributeType (a.NameNode)));

		public AndroidXmlAttribute GetAttribute (AttributeType type, string localName)
			=> Attributes ().FirstOrDefault (a => a.Type == type && string.Equals (a.LocalName, localName, StringComparison.Ordinal));

		public string GetAttributeValue (AttributeType type, string localName) => GetAttribute (type, localName)?.Value;

		public string GetAndroidAttributeValue (string localName) => GetAttributeValue (AttributeType.Android, localName);

		/// <summary>
		/// The prefix bound to a namespace on this element or an ancestor, or null.
		/// </summary>
		public string LookupPrefix (string namespaceUri) => LookupPrefix (Syntax, namespaceUri);

		public static string LookupPrefix (IXmlElementSyntax element, string namespaceUri)
		{
			for (; element != null; element = element.Parent) {
				foreach (var attribute in element.Attributes) {
					if (attribute.NameNode.Prefix == "xmlns" && attribute.Value == namespaceUri)
						return attribute.NameNode.LocalName;
				}
			}
			return null;
		}

		string LookupNamespace (string prefix)
		{
			for (var item = this; item != null; item = item.Parent) {
				foreach (var attribute in item.Syntax.Attributes) {
					if (attribute.NameNode.Prefix == "xmlns" && attribute.NameNode.LocalName == prefix)
						return attribute.Value;
				}
			}
			return null;
		}

		AttributeType GetAttributeType (XmlNameSyntax name)
		{
			if (name.PrefixToken == null)
				return name.LocalName == "xmlns" ? AttributeType.Xmlns : AttributeType.Untyped;
			if (name.Prefix == "xmlns")
				return AttributeType.Xmlns;
			return AndroidNamespaces.GetAttributeType (LookupNamespace (name.Prefix));
		}

		/// <summary>
		/// The deepest item whose element holds the position, or null when this one does not.
		/// </summary>
		public AndroidXmlItem FindItemAtPosition (int position)
		{
			if (position < Span.Start || position >= Span.End)
				return null;
			foreach (var child in Children) {
				var found = child.FindItemAtPosition (position);
				if (found != null)
					return found;
			}
			return this;
		}
	}
}
