/*
 * Replacement for the XML syntax-tree package's classifier (not served by the registry): walks
 * the tokens of a tree that fall inside a window and reports each token's span, its node and the
 * syntax category it belongs to. Missing tokens and skipped text are not reported.
 */
using System;
using System.Linq;

namespace Microsoft.Language.Xml
{
	public enum XmlClassificationTypes
	{
		None,
		XmlAttributeName,
		XmlAttributeQuotes,
		XmlAttributeValue,
		XmlCDataSection,
		XmlComment,
		XmlDelimiter,
		XmlEntityReference,
		XmlName,
		XmlProcessingInstruction,
		XmlText,
	}

	public static class ClassifierVisitor
	{
		/// <summary>
		/// Reports every token whose span meets the window [windowStart, windowStart +
		/// windowLength); start is the offset of the node within the text, added to each span.
		/// </summary>
		public static void VisitRecursive (SyntaxNode node, int windowStart, int windowLength, Action<int, int, SyntaxNode, XmlClassificationTypes> resultCollector, int start)
		{
			int windowEnd = windowStart + windowLength;
			foreach (var token in node.DescendantTokens ()) {
				int spanStart = start + token.SpanStart - node.Start;
				if (token.Width == 0 || spanStart + token.Width <= windowStart || spanStart >= windowEnd)
					continue;
				var type = Classify (token);
				if (type != XmlClassificationTypes.None)
					resultCollector (spanStart, token.Width, token.Parent, type);
			}
		}

		static XmlClassificationTypes Classify (SyntaxToken token)
		{
			switch (token.TokenKind) {
			case TokenKind.LessThan:
			case TokenKind.LessThanSlash:
			case TokenKind.GreaterThan:
			case TokenKind.SlashGreaterThan:
			case TokenKind.Equals:
				return XmlClassificationTypes.XmlDelimiter;
			case TokenKind.Colon:
			case TokenKind.Name:
				return token.Ancestors ().Any (a => a is XmlAttributeSyntax) ? XmlClassificationTypes.XmlAttributeName : XmlClassificationTypes.XmlName;
			case TokenKind.Quote:
				return XmlClassificationTypes.XmlAttributeQuotes;
			case TokenKind.Value:
				return XmlClassificationTypes.XmlAttributeValue;
			case TokenKind.Text:
				return XmlClassificationTypes.XmlText;
			case TokenKind.CommentStart:
			case TokenKind.CommentText:
			case TokenKind.CommentEnd:
				return XmlClassificationTypes.XmlComment;
			case TokenKind.CDataStart:
			case TokenKind.CDataText:
			case TokenKind.CDataEnd:
				return XmlClassificationTypes.XmlCDataSection;
			case TokenKind.ProcessingStart:
			case TokenKind.ProcessingText:
			case TokenKind.ProcessingEnd:
				return XmlClassificationTypes.XmlProcessingInstruction;
			default:
				return XmlClassificationTypes.None;
			}
		}
	}
}
