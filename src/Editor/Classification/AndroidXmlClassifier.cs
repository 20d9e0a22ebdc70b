/*
 * The classifier of one Android layout or resource buffer, made by the exported tagger provider
 * for both content types. It classifies the buffer's AndroidXmlDocument once the designer has
 * set the buffer up, and again on each change event of that document. Resource files also
 * classify resource references in element text, as in <color name="a">@color/b</color>.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Utilities;
using Xamarin.AndroidDesigner.Xml;
using Xamarin.Designer;
using ITextBuffer = Microsoft.VisualStudio.Text.ITextBuffer;

namespace Xamarin.AndroidDesigner.Editor.Classification
{
	public class AndroidXmlClassifier : XmlClassifierBase
	{
		AndroidXmlDocument document;

		public AndroidXmlClassifier (ITextBuffer textBuffer, IClassificationTypeRegistryService registry, JoinableTaskFactory jtf)
			: base (textBuffer, registry, jtf)
		{
		}

		protected override AndroidXmlDocument AndroidXmlDocument => document;

		protected override bool AllowResourcesInXmlText => TextBuffer.ContentType.TypeName == "AndroidResourceXml";

		/// <summary>
		/// The first call after the designer has set the buffer up subscribes to the document and
		/// classifies it whole; false while the buffer has no document yet.
		/// </summary>
		protected override bool QueueClassificationIfNeeded ()
		{
			if (document != null)
				return true;
			document = TextBuffer.GetAndroidXmlDocument ();
			if (document == null)
				return false;
			document.Changed += OnDocumentChanged;
			TryUpdateClassificationsAsync (document.XmlDocument, document.LastBuffer.TryGetVsSnapshot (), null)
				.IgnoreIfFaulted (nameof (QueueClassificationIfNeeded));
			return true;
		}

		void OnDocumentChanged (object sender, XmlDocumentChangeEventArgs e) => TryUpdateClassificationFromChangeEvent (e);

		public override void Dispose ()
		{
			base.Dispose ();
			if (document != null)
				document.Changed -= OnDocumentChanged;
		}
	}

	/// <summary>
	/// One classifier per buffer, shared by every tagger that the editor asks for.
	/// </summary>
	[Export (typeof (ITaggerProvider))]
	[ContentType ("AndroidLayoutXml")]
	[ContentType ("AndroidResourceXml")]
	[TagType (typeof (IClassificationTag))]
	public class AndroidXmlClassifierProvider : ITaggerProvider
	{
		[Import]
		public IClassificationTypeRegistryService ClassificationTypeRegistry { get; set; }

		[Import]
		public JoinableTaskContext JoinableTaskContext { get; set; }

		public ITagger<T> CreateTagger<T> (ITextBuffer buffer) where T : ITag
			=> buffer.Properties.GetOrCreateSingletonProperty (() => new AndroidXmlClassifier (buffer, ClassificationTypeRegistry, JoinableTaskContext.Factory)) as ITagger<T>;
	}
}
