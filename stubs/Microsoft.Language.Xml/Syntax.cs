/*
 * Replacement for the XML syntax-tree package that the editor parts name; the registry does not
 * serve it. It holds only the members that the project calls: a full-fidelity tree in which every
 * character of the text belongs to exactly one token. A token's leading white space is its trivia,
 * so a node's full span starts at that white space and its span at the first real character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Language.Xml
{
	public readonly struct TextSpan
	{
		public TextSpan (int start, int length)
		{
			Start = start;
			Length = length;
		}

		public int Start { get; }
		public int Length { get; }
		public int End => Start + Length;
	}

	/// <summary>
	/// The text the parser reads; the editor hands in its snapshots through a derived class.
	/// </summary>
	public abstract class Buffer
	{
		public abstract char this [int index] { get; }
		public abstract int Length { get; }
		public abstract void CopyTo (int sourceIndex, char [] destination, int destinationIndex, int count);
		public abstract string GetText (int start, int length);
	}

	public class StringBuffer : Buffer
	{
		readonly string text;

		public StringBuffer (string text)
		{
			this.text = text ?? "";
		}

		public override char this [int index] => text [index];
		public override int Length => text.Length;
		public override void CopyTo (int sourceIndex, char [] destination, int destinationIndex, int count) => text.CopyTo (sourceIndex, destination, destinationIndex, count);
		public override string GetText (int start, int length) => text.Substring (start, length);
	}

	public enum SyntaxKind
	{
		List,
		Token,
		Document,
		Element,
		EmptyElement,
		StartTag,
		EndTag,
		Name,
		Prefix,
		Attribute,
		String,
		Text,
		Comment,
		CDataSection,
		ProcessingInstruction,
		Skipped,
	}

	public abstract class SyntaxNode
	{
		readonly SyntaxNode [] slots;

		protected SyntaxNode (SyntaxKind kind, int start, params SyntaxNode [] slots)
		{
			Kind = kind;
			Start = start;
			this.slots = slots;
			foreach (var slot in slots) {
				if (slot == null)
					continue;
				slot.Parent = this;
				FullWidth += slot.FullWidth;
			}
		}

		public SyntaxKind Kind { get; }
		public SyntaxNode Parent { get; private set; }

		/// <summary>
		/// Where the full span begins, leading trivia included.
		/// </summary>
		public int Start { get; }
		public int FullWidth { get; protected set; }
		public virtual int LeadingTriviaWidth {
			get {
				foreach (var child in ChildNodes) {
					if (child.FullWidth > 0)
						return child.LeadingTriviaWidth;
				}
				return 0;
			}
		}

		public int SpanStart => Start + LeadingTriviaWidth;
		public int Width => FullWidth - LeadingTriviaWidth;
		public int End => Start + FullWidth;
		public TextSpan Span => new TextSpan (SpanStart, Width);
		public virtual bool IsList => false;

		public IEnumerable<SyntaxNode> ChildNodes => slots.Where (s => s != null);

		public IEnumerable<SyntaxToken> DescendantTokens ()
		{
			if (this is SyntaxToken token) {
				yield return token;
				yield break;
			}
			foreach (var child in ChildNodes)
				foreach (var t in child.DescendantTokens ())
					yield return t;
		}

		public IEnumerable<SyntaxNode> Ancestors ()
		{
			for (var node = Parent; node != null; node = node.Parent)
				yield return node;
		}

		public string ToFullString ()
		{
			var builder = new StringBuilder ();
			foreach (var token in DescendantTokens ())
				builder.Append (token.LeadingTrivia).Append (token.Text);
			return builder.ToString ();
		}
	}

	public enum TokenKind
	{
		LessThan,
		LessThanSlash,
		GreaterThan,
		SlashGreaterThan,
		Equals,
		Colon,
		Quote,
		Name,
		Text,
		Value,
		CommentStart,
		CommentText,
		CommentEnd,
		CDataStart,
		CDataText,
		CDataEnd,
		ProcessingStart,
		ProcessingText,
		ProcessingEnd,
		Skipped,
		EndOfFile,
	}

	public class SyntaxToken : SyntaxNode
	{
		public SyntaxToken (TokenKind tokenKind, int start, string leadingTrivia, string text) : base (SyntaxKind.Token, start)
		{
			TokenKind = tokenKind;
			LeadingTrivia = leadingTrivia;
			Text = text;
			FullWidth = leadingTrivia.Length + text.Length;
		}

		public TokenKind TokenKind { get; }
		/// <summary>
		/// Trivia here is a plain string, and only leading trivia exists, so all white space
		/// belongs to the next token. The library's tokens also carry trailing trivia, made of
		/// trivia nodes, so spans and full spans near white space can differ from it.
		/// </summary>
		public string LeadingTrivia { get; }
		public string Text { get; }
		/// <summary>
		/// Any token with empty text counts as missing here. That includes the end-of-file token
		/// and the value token of an attribute written as a="". The library marks as missing only
		/// the tokens its parser had to supply.
		/// </summary>
		public bool IsMissing => Text.Length == 0;
		public override int LeadingTriviaWidth => LeadingTrivia.Length;
	}

	public class SyntaxList : SyntaxNode
	{
		public SyntaxList (int start, IEnumerable<SyntaxNode> items) : base (SyntaxKind.List, start, items.ToArray ())
		{
		}

		public override bool IsList => true;
	}

	public class XmlNameSyntax : SyntaxNode
	{
		public XmlNameSyntax (int start, SyntaxToken prefix, SyntaxToken colon, SyntaxToken localName) : base (SyntaxKind.Name, start, prefix, colon, localName)
		{
			PrefixToken = prefix;
			LocalNameToken = localName;
		}

		public SyntaxToken PrefixToken { get; }
		public SyntaxToken LocalNameToken { get; }
		public string Prefix => PrefixToken?.Text ?? "";
		public string LocalName => LocalNameToken.Text;
		public string FullName => PrefixToken == null ? LocalName : Prefix + ":" + LocalName;
	}

	public class XmlStringSyntax : SyntaxNode
	{
		public XmlStringSyntax (int start, SyntaxToken startQuote, SyntaxToken value, SyntaxToken endQuote) : base (SyntaxKind.String, start, startQuote, value, endQuote)
		{
			StartQuoteToken = startQuote;
			ValueToken = value;
			EndQuoteToken = endQuote;
		}

		public SyntaxToken StartQuoteToken { get; }
		public SyntaxToken ValueToken { get; }
		public SyntaxToken EndQuoteToken { get; }
	}

	public class XmlAttributeSyntax : SyntaxNode
	{
		public XmlAttributeSyntax (int start, XmlNameSyntax name, SyntaxToken equals, XmlStringSyntax value) : base (SyntaxKind.Attribute, start, name, equals, value)
		{
			NameNode = name;
			ValueNode = value;
		}

		public XmlNameSyntax NameNode { get; }
		public XmlStringSyntax ValueNode { get; }
		public string Name => NameNode.FullName;
		public string Value => ValueNode.ValueToken.Text;
	}

	/// <summary>
	/// The plain view of an element: its name and its attributes as name/value pairs.
	/// </summary>
	public interface IXmlElement
	{
		string Name { get; }
		IEnumerable<KeyValuePair<string, string>> Attributes { get; }
	}

	public interface IXmlElementSyntax
	{
		string Name { get; }
		XmlNameSyntax NameNode { get; }
		IEnumerable<XmlAttributeSyntax> Attributes { get; }
		IEnumerable<IXmlElementSyntax> Elements { get; }
		IXmlElementSyntax Parent { get; }
		SyntaxNode AsNode { get; }
		IXmlElement AsElement { get; }
	}

	public abstract class XmlElementBaseSyntax : SyntaxNode, IXmlElementSyntax, IXmlElement
	{
		protected XmlElementBaseSyntax (SyntaxKind kind, int start, params SyntaxNode [] slots) : base (kind, start, slots)
		{
		}

		public abstract XmlNameSyntax NameNode { get; }
		public abstract SyntaxList AttributesNode { get; }
		public string Name => NameNode.FullName;
		public IEnumerable<XmlAttributeSyntax> Attributes => AttributesNode.ChildNodes.Cast<XmlAttributeSyntax> ();
		public virtual IEnumerable<IXmlElementSyntax> Elements => Enumerable.Empty<IXmlElementSyntax> ();
		public new IXmlElementSyntax Parent => Ancestors ().OfType<IXmlElementSyntax> ().FirstOrDefault ();
		public SyntaxNode AsNode => this;
		public IXmlElement AsElement => this;
		IEnumerable<KeyValuePair<string, string>> IXmlElement.Attributes => Attributes.Select (a => new KeyValuePair<string, string> (a.Name, a.Value));
	}

	public class XmlElementStartTagSyntax : SyntaxNode
	{
		public XmlElementStartTagSyntax (int start, SyntaxToken lessThan, XmlNameSyntax name, SyntaxList attributes, SyntaxToken greaterThan) : base (SyntaxKind.StartTag, start, lessThan, name, attributes, greaterThan)
		{
			LessThanToken = lessThan;
			NameNode = name;
			AttributesNode = attributes;
		}

		public SyntaxToken LessThanToken { get; }
		public XmlNameSyntax NameNode { get; }
		public SyntaxList AttributesNode { get; }
	}

	public class XmlElementEndTagSyntax : SyntaxNode
	{
		public XmlElementEndTagSyntax (int start, SyntaxToken lessThanSlash, XmlNameSyntax name, SyntaxToken greaterThan) : base (SyntaxKind.EndTag, start, lessThanSlash, name, greaterThan)
		{
			NameNode = name;
		}

		public XmlNameSyntax NameNode { get; }
	}

	/// <summary>
	/// An element with a start tag, content and an end tag; EndTag is null when the text has none.
	/// </summary>
	public class XmlElementSyntax : XmlElementBaseSyntax
	{
		public XmlElementSyntax (int start, XmlElementStartTagSyntax startTag, SyntaxList content, XmlElementEndTagSyntax endTag) : base (SyntaxKind.Element, start, startTag, content, endTag)
		{
			StartTag = startTag;
			Content = content;
			EndTag = endTag;
		}

		public XmlElementStartTagSyntax StartTag { get; }
		public SyntaxList Content { get; }
		public XmlElementEndTagSyntax EndTag { get; }
		public override XmlNameSyntax NameNode => StartTag.NameNode;
		public override SyntaxList AttributesNode => StartTag.AttributesNode;
		public override IEnumerable<IXmlElementSyntax> Elements => Content.ChildNodes.OfType<IXmlElementSyntax> ();
	}

	/// <summary>
	/// A self-closing element; a tag that the text leaves unclosed is one too, with a missing end.
	/// </summary>
	public class XmlEmptyElementSyntax : XmlElementBaseSyntax
	{
		public XmlEmptyElementSyntax (int start, SyntaxToken lessThan, XmlNameSyntax name, SyntaxList attributes, SyntaxToken slashGreaterThan) : base (SyntaxKind.EmptyElement, start, lessThan, name, attributes, slashGreaterThan)
		{
			LessThanToken = lessThan;
			NameNode = name;
			AttributesNode = attributes;
			SlashGreaterThanToken = slashGreaterThan;
		}

		public SyntaxToken LessThanToken { get; }
		public override XmlNameSyntax NameNode { get; }
		public override SyntaxList AttributesNode { get; }
		public SyntaxToken SlashGreaterThanToken { get; }
	}

	/// <summary>
	/// Text, comments, CDATA sections, processing instructions and skipped text: a run of tokens.
	/// </summary>
	public class XmlTokensSyntax : SyntaxNode
	{
		/// <summary>
		/// One class stands for text, comments, CDATA, processing instructions and skipped text,
		/// told apart only by Kind. The library gives each of these its own syntax class, so type
		/// tests written against it find nothing here.
		/// </summary>
		public XmlTokensSyntax (SyntaxKind kind, int start, params SyntaxToken [] tokens) : base (kind, start, tokens)
		{
		}
	}

	public class XmlDocumentSyntax : SyntaxNode
	{
		public XmlDocumentSyntax (int start, SyntaxList precedingMisc, XmlElementBaseSyntax body, SyntaxList followingMisc, SyntaxToken endOfFile) : base (SyntaxKind.Document, start, precedingMisc, body, followingMisc, endOfFile)
		{
			Body = body;
		}

		public XmlElementBaseSyntax Body { get; }
		public IXmlElementSyntax RootSyntax => Body;
	}

	public static class SyntaxLocator
	{
		/// <summary>
		/// The deepest node, a token included, whose full span holds the position; a position at
		/// the end of the given node belongs to its last child.
		/// </summary>
		public static SyntaxNode FindNode (SyntaxNode node, int position)
		{
			while (true) {
				SyntaxNode next = null;
				foreach (var child in node.ChildNodes) {
					if (child.FullWidth > 0 && child.Start <= position && (position < child.End || (position == node.End && child.End == node.End))) {
						next = child;
						break;
					}
				}
				if (next == null)
					return node;
				node = next;
			}
		}
	}
}
