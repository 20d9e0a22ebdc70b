/*
 * The parsed form of one Android XML file: its syntax tree, the element view of its root and the
 * text it was parsed from. Each new version of the text is parsed again and announced through
 * Changed with the new tree, the new text and the ranges that changed. VisualStudioXmlDocument
 * follows an editor buffer, reparsing after every edit of it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Language.Xml;
using Xamarin.AndroidDesigner.IO;

namespace Xamarin.AndroidDesigner.Xml
{
	public class AndroidXmlDocument
	{
		public XmlDocumentSyntax XmlDocument { get; private set; }
		public AndroidXmlItem Root { get; private set; }
		public ITextBuffer LastBuffer { get; private set; }

		public event EventHandler<XmlDocumentChangeEventArgs> Changed;

		/// <summary>
		/// Parses the text; changes is null for a first load, which raises no event.
		/// </summary>
		protected void Load (ITextBuffer content, IList<TextChangeRange> changes)
		{
			var syntax = Parser.ParseText (content.GetText (0, content.Length));
			XmlDocument = syntax;
			Root = syntax.Body != null ? new AndroidXmlItem (this, syntax.Body, null) : null;
			LastBuffer = content;
			if (changes != null)
				Changed?.Invoke (this, new XmlDocumentChangeEventArgs (syntax, content, changes));
		}
	}

	public class XmlDocumentChangeEventArgs : EventArgs
	{
		public XmlDocumentChangeEventArgs (XmlDocumentSyntax newDocument, ITextBuffer content, IList<TextChangeRange> changes)
		{
			NewDocument = newDocument;
			Content = content;
			Changes = changes;
		}

		public XmlDocumentSyntax NewDocument { get; }
		public ITextBuffer Content { get; }
		public IList<TextChangeRange> Changes { get; }
	}

	public class VisualStudioXmlDocument : AndroidXmlDocument
	{
		public VisualStudioXmlDocument (Microsoft.VisualStudio.Text.ITextBuffer textBuffer)
		{
			TextBuffer = textBuffer;
			Load (new SnapshotTextBuffer (textBuffer.CurrentSnapshot), null);
			textBuffer.Changed += (sender, e) => Load (new SnapshotTextBuffer (e.After), TextChangeRange.FromChanges (e.Changes));
		}

		public Microsoft.VisualStudio.Text.ITextBuffer TextBuffer { get; }
	}
}
