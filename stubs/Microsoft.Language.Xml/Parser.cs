/*
 * Replacement parser for the XML syntax-tree package (not served by the registry). It reads the
 * whole buffer into a full-fidelity tree: white space inside tags is leading trivia of the next
 * token, text between tags is a text node, and anything it cannot place becomes a skipped node,
 * so malformed input still gives a tree whose text equals the input. A tag left without '>' or
 * '/>' ends as an empty element with a missing close, and an end tag that closes an ancestor
 * closes the elements between without end tags.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Language.Xml
{
	public static class Parser
	{
		public static XmlDocumentSyntax Parse (Buffer buffer) => new Reader (buffer.GetText (0, buffer.Length)).ParseDocument ();

		public static XmlDocumentSyntax ParseText (string text) => Parse (new StringBuffer (text));

		class Reader
		{
			readonly string text;
			int pos;
			readonly List<string> openNames = new List<string> ();

			public Reader (string text)
			{
				this.text = text;
			}

			bool At (string s) => string.CompareOrdinal (text, pos, s, 0, s.Length) == 0;

			char Current => pos < text.Length ? text [pos] : '\0';

			static bool IsSpace (char c) => c == ' ' || c == '\t' || c == '\r' || c == '\n';

			static bool IsNameChar (char c) => char.IsLetterOrDigit (c) || c == '_' || c == '-' || c == '.';

			string ReadTrivia ()
			{
				int start = pos;
				while (pos < text.Length && IsSpace (text [pos]))
					pos++;
				return text.Substring (start, pos - start);
			}

			SyntaxToken Token (TokenKind kind, int start, string trivia, int length)
			{
				var token = new SyntaxToken (kind, start, trivia, text.Substring (pos, length));
				pos += length;
				return token;
			}

			/// <summary>
			/// Takes the trivia and the expected text, or gives a missing token and leaves the
			/// white space for the token that follows.
			/// </summary>
			SyntaxToken Expect (TokenKind kind, string expected)
			{
				int start = pos;
				var trivia = ReadTrivia ();
				if (At (expected))
					return Token (kind, start, trivia, expected.Length);
				pos = start;
				return new SyntaxToken (kind, start, "", "");
			}

			SyntaxToken ReadUntil (TokenKind kind, string end, int extra = 0)
			{
				int index = text.IndexOf (end, pos, StringComparison.Ordinal);
				int stop = index == -1 ? text.Length : index + extra;
				return Token (kind, pos, "", stop - pos);
			}

			public XmlDocumentSyntax ParseDocument ()
			{
				var preceding = new List<SyntaxNode> ();
				var following = new List<SyntaxNode> ();
				XmlElementBaseSyntax body = null;
				int precedingStart = pos;
				while (true) {
					int start = pos;
					var trivia = ReadTrivia ();
					if (pos >= text.Length) {
						pos = start;
						break;
					}
					pos = start;
					var misc = ParseMarkup ();
					if (misc is XmlElementBaseSyntax element && body == null) {
						body = element;
						continue;
					}
					if (misc == null) {
						ReadTrivia ();
						int textStart = pos;
						while (pos < text.Length && text [pos] != '<')
							pos++;
						if (pos == textStart)
							pos++;
						var skippedToken = new SyntaxToken (TokenKind.Skipped, start, trivia, text.Substring (textStart, pos - textStart));
						misc = new XmlTokensSyntax (SyntaxKind.Skipped, start, skippedToken);
					}
					(body == null ? preceding : following).Add (misc);
				}
				var precedingList = new SyntaxList (precedingStart, preceding);
				var followingStart = body?.End ?? precedingList.End;
				var followingList = new SyntaxList (followingStart, following);
				int eofStart = pos;
				var eof = new SyntaxToken (TokenKind.EndOfFile, eofStart, ReadTrivia (), "");
				return new XmlDocumentSyntax (0, precedingList, body, followingList, eof);
			}

			/// <summary>
			/// Parses one piece of markup at the position (after its leading white space), or
			/// returns null, with the position unchanged, when none starts there.
			/// </summary>
			SyntaxNode ParseMarkup ()
			{
				int start = pos;
				var trivia = ReadTrivia ();
				if (At ("<!--"))
					return Tokens (SyntaxKind.Comment, start, Token (TokenKind.CommentStart, start, trivia, 4), ReadUntil (TokenKind.CommentText, "-->"), Expect (TokenKind.CommentEnd, "-->"));
				if (At ("<![CDATA["))
					return Tokens (SyntaxKind.CDataSection, start, Token (TokenKind.CDataStart, start, trivia, 9), ReadUntil (TokenKind.CDataText, "]]>"), Expect (TokenKind.CDataEnd, "]]>"));
				// Every `<?...?>` becomes a processing-instruction node, including a leading
				// `<?xml ...?>` declaration. That node lands in the preceding list. The library
				// instead parses the declaration into a separate declaration node that the
				// document holds apart from the preceding nodes.
				if (At ("<?"))
					return Tokens (SyntaxKind.ProcessingInstruction, start, Token (TokenKind.ProcessingStart, start, trivia, 2), ReadUntil (TokenKind.ProcessingText, "?>"), Expect (TokenKind.ProcessingEnd, "?>"));
				if (At ("<!"))
					return Tokens (SyntaxKind.Skipped, start, ReadUntil (TokenKind.Skipped, ">", 1));
				if (At ("</")) {
					pos = start;
					return null;
				}
				if (At ("<"))
					return ParseElement (start, Token (TokenKind.LessThan, start, trivia, 1));
				pos = start;
				return null;
			}

			static XmlTokensSyntax Tokens (SyntaxKind kind, int start, params SyntaxToken [] tokens) => new XmlTokensSyntax (kind, start, tokens);

			XmlNameSyntax ParseName ()
			{
				int start = pos;
				var trivia = ReadTrivia ();
				int nameStart = pos;
				while (pos < text.Length && IsNameChar (text [pos]))
					pos++;
				int length = pos - nameStart;
				pos = nameStart;
				var first = Token (TokenKind.Name, start, trivia, length);
				if (Current != ':')
					return new XmlNameSyntax (start, null, null, first);
				var colon = Token (TokenKind.Colon, pos, "", 1);
				int localStart = pos;
				while (pos < text.Length && IsNameChar (text [pos]))
					pos++;
				length = pos - localStart;
				pos = localStart;
				return new XmlNameSyntax (start, first, colon, Token (TokenKind.Name, localStart, "", length));
			}

			XmlAttributeSyntax ParseAttribute ()
			{
				int start = pos;
				var name = ParseName ();
				var equals = Expect (TokenKind.Equals, "=");
				int valueStart = pos;
				var trivia = ReadTrivia ();
				char quote = Current;
				SyntaxToken startQuote, value, endQuote;
				if (!equals.IsMissing && (quote == '"' || quote == '\'')) {
					startQuote = Token (TokenKind.Quote, valueStart, trivia, 1);
					int textStart = pos;
					while (pos < text.Length && text [pos] != quote && text [pos] != '<')
						pos++;
					int length = pos - textStart;
					pos = textStart;
					value = Token (TokenKind.Value, textStart, "", length);
					endQuote = Current == quote ? Token (TokenKind.Quote, pos, "", 1) : new SyntaxToken (TokenKind.Quote, pos, "", "");
				} else {
					pos = valueStart;
					startQuote = new SyntaxToken (TokenKind.Quote, pos, "", "");
					value = new SyntaxToken (TokenKind.Value, pos, "", "");
					endQuote = new SyntaxToken (TokenKind.Quote, pos, "", "");
				}
				return new XmlAttributeSyntax (start, name, equals, new XmlStringSyntax (valueStart, startQuote, value, endQuote));
			}

			SyntaxNode ParseElement (int start, SyntaxToken lessThan)
			{
				var name = ParseName ();
				var attributes = new List<SyntaxNode> ();
				int attributesStart = pos;
				while (true) {
					int before = pos;
					ReadTrivia ();
					bool isName = IsNameChar (Current) && Current != '-' && Current != '.';
					pos = before;
					if (!isName)
						break;
					attributes.Add (ParseAttribute ());
				}
				var attributeList = new SyntaxList (attributesStart, attributes);
				int closeStart = pos;
				var closeTrivia = ReadTrivia ();
				if (At ("/>"))
					return new XmlEmptyElementSyntax (start, lessThan, name, attributeList, Token (TokenKind.SlashGreaterThan, closeStart, closeTrivia, 2));
				if (!At (">")) {
					pos = closeStart;
					return new XmlEmptyElementSyntax (start, lessThan, name, attributeList, new SyntaxToken (TokenKind.SlashGreaterThan, pos, "", ""));
				}
				var startTag = new XmlElementStartTagSyntax (start, lessThan, name, attributeList, Token (TokenKind.GreaterThan, closeStart, closeTrivia, 1));
				openNames.Add (name.FullName);
				var content = new List<SyntaxNode> ();
				int contentStart = pos;
				XmlElementEndTagSyntax endTag = null;
				while (pos < text.Length) {
					if (At ("</")) {
						int tagStart = pos;
						var lessThanSlash = Token (TokenKind.LessThanSlash, pos, "", 2);
						var endName = ParseName ();
						int index = openNames.LastIndexOf (endName.FullName);
						if (index >= 0 && index < openNames.Count - 1) {
							// It closes an ancestor: this element ends here, without an end tag.
							pos = tagStart;
							break;
						}
						if (index == openNames.Count - 1) {
							endTag = new XmlElementEndTagSyntax (tagStart, lessThanSlash, endName, Expect (TokenKind.GreaterThan, ">"));
							break;
						}
						// An end tag that closes nothing open is kept as skipped text.
						pos = tagStart;
						content.Add (Tokens (SyntaxKind.Skipped, tagStart, ReadUntil (TokenKind.Skipped, ">", 1)));
						continue;
					}
					if (Current == '<') {
						var markup = ParseMarkup ();
						if (markup != null) {
							content.Add (markup);
							continue;
						}
					}
					int textStart = pos;
					pos++;
					while (pos < text.Length && text [pos] != '<')
						pos++;
					int length = pos - textStart;
					pos = textStart;
					content.Add (Tokens (SyntaxKind.Text, textStart, Token (TokenKind.Text, textStart, "", length)));
				}
				openNames.RemoveAt (openNames.Count - 1);
				return new XmlElementSyntax (start, startTag, new SyntaxList (contentStart, content), endTag);
			}
		}
	}
}
