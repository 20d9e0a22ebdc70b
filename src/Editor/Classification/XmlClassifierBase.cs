/*
 * Tags the parts of a layout document's XML syntax tree with editor classifications and collects
 * colour swatch positions, caching both per snapshot. A derived class feeds document change events
 * into TryUpdateClassificationFromChangeEvent, which rebuilds the full tag and colour lists from
 * the new tree, keeps them unless the cache already holds a newer version, and raises TagsChanged
 * for the edited ranges. GetTags then answers the editor from that cache. Until the project is
 * initialized no resource scope exists, so a one-time Initialized handler reruns classification
 * over the whole buffer once resources can be resolved.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Language.Xml;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Text.Classification;
using System.Collections.Immutable;
using System.Collections.Concurrent;
using Microsoft.VisualStudio.Threading;
using Xamarin.AndroidDesigner.Xml;
using Xamarin.AndroidDesigner.Resources;
using Xamarin.Designer;
using Xamarin.Designer.Telemetry;
using XwtColor = Xwt.Drawing.Color;
using Xamarin.AndroidDesigner.Editor.Adornments;
using Xamarin.AndroidDesigner.Resources.Ast;
using Xamarin.AndroidDesigner.IO;
using ITextBuffer = Microsoft.VisualStudio.Text.ITextBuffer;
using TextChangeRange = Xamarin.AndroidDesigner.IO.TextChangeRange;

namespace Xamarin.AndroidDesigner.Editor.Classification
{
	public abstract class XmlClassifierBase : ITagger<IClassificationTag>, IDisposable
	{
		readonly IClassificationTag resourceUrlClassification;
		/// <summary>
		/// Maps each syntax category reported by the visitor to its tag; categories absent from
		/// this map produce no tag at all. Entity references share the attribute name
		/// classification.
		/// </summary>
		readonly Dictionary<XmlClassificationTypes, IClassificationTag> xmlClassifications;
		readonly JoinableTaskFactory joinableTaskFactory;
		/// <summary>
		/// Snapshot the cached spans were built from; used to reject results computed for an older
		/// version of the same buffer.
		/// </summary>
		ITextSnapshot currentSnapshot;
		ImmutableList<ITagSpan<IClassificationTag>> currentClassificationSpans;
		bool registeredForProjectInitialized;
		bool isDisposed;

		public ITextBuffer TextBuffer { get; }
		public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

		/// <summary>
		/// Stored in the buffer's property bag and created on first access, so every reader of that
		/// buffer property gets the same swatch list.
		/// </summary>
		ObservableProperty<ImmutableList<ColorAdornmentSpan>> ColorAdornmentSpans => TextBuffer.Properties.GetOrCreateSingletonProperty (() => new ObservableProperty<ImmutableList <ColorAdornmentSpan>> ());

		protected XmlClassifierBase (ITextBuffer textBuffer, IClassificationTypeRegistryService registry, JoinableTaskFactory jtf)
		{
			TextBuffer = textBuffer;
			joinableTaskFactory = jtf;

			this.resourceUrlClassification = new ClassificationTag (registry.GetClassificationType ("axml - resource url"));

			this.xmlClassifications = new Dictionary<XmlClassificationTypes, IClassificationTag> {
				{ XmlClassificationTypes.XmlText, new ClassificationTag (registry.GetClassificationType ("axml - text")) },
				{ XmlClassificationTypes.XmlDelimiter, new ClassificationTag (registry.GetClassificationType ("axml - delimiter")) },
				{ XmlClassificationTypes.XmlAttributeQuotes, new ClassificationTag (registry.GetClassificationType ("axml - attribute quotes")) },
				{ XmlClassificationTypes.XmlName, new ClassificationTag (registry.GetClassificationType ("axml - name")) },
				{ XmlClassificationTypes.XmlEntityReference, new ClassificationTag (registry.GetClassificationType ("axml - attribute name")) },
				{ XmlClassificationTypes.XmlAttributeName, new ClassificationTag (registry.GetClassificationType ("axml - attribute name")) },
				{ XmlClassificationTypes.XmlAttributeValue, new ClassificationTag (registry.GetClassificationType ("axml - attribute value")) },
				{ XmlClassificationTypes.XmlProcessingInstruction, new ClassificationTag (registry.GetClassificationType ("axml - processing instruction")) },
				{ XmlClassificationTypes.XmlCDataSection, new ClassificationTag (registry.GetClassificationType ("axml - cdata section")) },
				{ XmlClassificationTypes.XmlComment, new ClassificationTag (registry.GetClassificationType ("axml - comment")) }
			};
		}

		public virtual void Dispose()
		{
			// Only sets a flag; a pending OnProjectInitialized checks it before reclassifying.
			isDisposed = true;
		}

		internal bool IsDisposed => isDisposed;

		protected void TryUpdateClassificationFromChangeEvent (XmlDocumentChangeEventArgs e)
		{
			// The task is not awaited; its faults go to IgnoreIfFaulted with this method's name.
			TryUpdateClassificationsAsync (e.NewDocument, e.Content.TryGetVsSnapshot (), e.Changes)
				.IgnoreIfFaulted (nameof (TryUpdateClassificationFromChangeEvent));
		}

		protected async Task TryUpdateClassificationsAsync (XmlDocumentSyntax xmlDoc, ITextSnapshot snapshot, IList<TextChangeRange> changes)
		{
			// The project lookup and event registration at the start of generation run on the main
			// thread; generation then moves the tree walk to the thread pool.
			await joinableTaskFactory.SwitchToMainThreadAsync ();
			var (classificationSpans, colorSpans) = await GenerateClassificationSpansAsync (xmlDoc, snapshot);
			// A stale result for an older version of the same buffer is dropped from the cache,
			// but the change notifications below still fire.
			if (currentClassificationSpans == null || currentSnapshot == null || currentSnapshot.TextBuffer != snapshot.TextBuffer || currentSnapshot.Version.VersionNumber <= snapshot.Version.VersionNumber) {
				currentClassificationSpans = classificationSpans;
				ColorAdornmentSpans.CurrentValue = colorSpans;
				currentSnapshot = snapshot;
			}

			// A null change list, as passed from OnProjectInitialized, invalidates the whole
			// snapshot.
			if (changes == null) {
				var changedSpan = new SnapshotSpan (snapshot, new Span (0, snapshot.Length));
				TagsChanged?.Invoke (this, new SnapshotSpanEventArgs (changedSpan));
				return;
			}

			var delta = 0;
			foreach (var change in changes) {
				// Each span starts at the change position shifted by the net growth of earlier
				// changes and covers the larger of old and new length, so insertions and deletions
				// are both invalidated. Example: changes (pos 10, len 2, new 5) then (pos 20, len
				// 0, new 4) give spans 10..15 and 23..27.
				var changedSpan = new SnapshotSpan (snapshot, new Span (change.Position + delta, Math.Max (change.Length, change.NewLength)));
				delta += change.NewLength - change.Length;
				TagsChanged?.Invoke (this, new SnapshotSpanEventArgs (changedSpan));
			}
		}

		/*
		 * Initiates classification changes if required.
		 * If returns false, the caller should noop.
		 */
		protected abstract bool QueueClassificationIfNeeded ();

		protected abstract AndroidXmlDocument AndroidXmlDocument { get; }

		protected abstract bool AllowResourcesInXmlText { get; }

		async Task<(ImmutableList<ITagSpan<IClassificationTag>>, ImmutableList<ColorAdornmentSpan>)> GenerateClassificationSpansAsync (XmlDocumentSyntax xmlDoc, ITextSnapshot snapshot)
		{
			var designerSession = TextBuffer.GetDesignerSession ();
			var project = TextBuffer.GetDesignerProject ();
			ResourceScope scope = null;
			// Before initialization scope stays null, so references are still tagged but get no
			// colour swatches.
			if (project.ProjectInitialized) {
				scope = await AndroidResourceUtils.GetResourceScopeAsync (designerSession, project).ConfigureAwait (false);
			} else if (!registeredForProjectInitialized) {
				project.Initialized += OnProjectInitialized;
				registeredForProjectInitialized = true;
			}
			await TaskScheduler.Default;
			var newClassifications = ImmutableList.CreateBuilder<ITagSpan<IClassificationTag>> ();
			var newColorAdornments = ImmutableList.CreateBuilder<ColorAdornmentSpan> ();

			var visitor = new Action<int, int, SyntaxNode, XmlClassificationTypes> (delegate (int start, int length, SyntaxNode currentNode, XmlClassificationTypes type) {
				if (!xmlClassifications.TryGetValue (type, out var newClassification))
					return;
				try {
					// Attribute values, and XML text when the derived class allows it, are checked
					// for resource or theme references, which are retagged as resource urls.
					if (type == XmlClassificationTypes.XmlAttributeValue || (AllowResourcesInXmlText && type == XmlClassificationTypes.XmlText)) {
						var value = snapshot.GetText (start, length);
						if (AndroidResourceUtils.IsResource (value) || AndroidResourceUtils.IsThemeReference (value)) {
							newClassification = resourceUrlClassification;
							// Lookup failures are swallowed so the reference keeps its tag, just
							// without a swatch.
							try {
								if (scope != null) {
									var resource = AndroidResourceUtils.GetResourceValue (designerSession, project, scope, value);
									// A swatch is added only when the reference resolves to a
									// colour resource whose value parses as a colour; it sits at
									// the reference's start.
									if (resource != null && AndroidResourceUtils.IsColorResource (resource.Type, resource.Value) && ImageUtil.TryParseColor (resource.Value, out XwtColor color)) {
										newColorAdornments.Add (new ColorAdornmentSpan (snapshot, start, color));
									}
								}
							} catch (Exception) {
							}
						} else if (ImageUtil.TryParseColor (value, out XwtColor color)) {
							// Literal colour values keep their own classification but still get a
							// swatch.
							newColorAdornments.Add (new ColorAdornmentSpan (snapshot, start, color));
						}
					}
					newClassifications.Add (new TagSpan<IClassificationTag> (new SnapshotSpan (snapshot, start, length), newClassification));
				} catch (ArgumentOutOfRangeException) {
					// A range outside the snapshot throws from GetText or the span constructor; it
					// is logged, gets no tag, and the walk continues.
					Loggers.Android.LogWarning ("Out-of-range classification at {0}", new Span (start, length));
				}
			});

			ClassifierVisitor.VisitRecursive (xmlDoc, xmlDoc.Start, xmlDoc.Span.Length, visitor, 0);
			return (newClassifications.ToImmutable (), newColorAdornments.ToImmutable ());
		}

		void OnProjectInitialized (object sender, EventArgs e)
		{
			((DesignerProject)sender).Initialized -= OnProjectInitialized;
			// Unsubscribing first makes the handler run once; the null change list refreshes the
			// whole buffer, now with a resource scope available.
			if (!isDisposed) {
				TryUpdateClassificationsAsync (AndroidXmlDocument.XmlDocument, TextBuffer.CurrentSnapshot, null)
					.IgnoreIfFaulted (nameof (OnProjectInitialized));
			}
		}

		public IEnumerable<ITagSpan<IClassificationTag>> GetTags (NormalizedSnapshotSpanCollection requestedRange)
		{
			if (!TextBuffer.HasBeenInitialized ()) {
				return ImmutableList<ITagSpan<IClassificationTag>>.Empty;
			}

			// A false result yields no tags even when an older cache exists.
			if (!QueueClassificationIfNeeded ()) {
				return ImmutableList<ITagSpan<IClassificationTag>>.Empty;
			}

			if (currentClassificationSpans == null || currentClassificationSpans.Count == 0 || requestedRange.Count == 0) {
				return ImmutableList<ITagSpan<IClassificationTag>>.Empty;
			}

			// Mapping errors are logged and reported as no tags, so the editor never receives an
			// exception from this call.
			try {
				return NormalizeClassificationSpans (requestedRange, currentClassificationSpans);
			}
			catch (Exception ex) {
				Loggers.Android.LogError ("GetTags", ex);
				return ImmutableList<ITagSpan<IClassificationTag>>.Empty;
			}
		}

		IEnumerable<ITagSpan<IClassificationTag>> NormalizeClassificationSpans (NormalizedSnapshotSpanCollection requestedRanges, IList<ITagSpan<IClassificationTag>> spans)
		{
			return requestedRanges.GetMappedTags (spans, tagSpan => tagSpan.Span, tagSpan => tagSpan.Tag, true);
		}
	}
}
