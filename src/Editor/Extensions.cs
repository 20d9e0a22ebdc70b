/*
 * Extension methods that find per-buffer designer state and parse results by reading and caching
 * entries in each text buffer's property bag, keyed by strings or by type. GetDesignerProject and
 * GetLayoutInfo fall back to the designer session when the direct property is absent, and
 * GetAndroidXmlDocument picks the layout or resource document by content type name.
 * GetUpToDateXmlDocumentSyntax prefers the live document's syntax when its snapshot matches.
 * Otherwise it parses the snapshot through the VsTextBuffer adapter and caches the tree weakly per
 * snapshot. The remaining helpers find syntax nodes by position, convert offsets and spans, and
 * translate tag spans between snapshots for taggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Language.Xml;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Diagnostics;
using Xamarin.AndroidDesigner.IO;
using Xamarin.AndroidDesigner.Xml;
using Xamarin.Designer;
using ITextBuffer = Microsoft.VisualStudio.Text.ITextBuffer;

namespace Xamarin.AndroidDesigner.Editor
{
    public static class Extensions
    {
        public static bool HasBeenInitialized (this ITextBuffer buffer)
        {
            // Only the project key is tested, so a buffer that has a session but no directly
            // stored project reports false here, even though GetDesignerProject can still reach a
            // project through that session.
            return buffer.Properties.ContainsProperty ("_DesignerProject_");
        }

        public static AndroidDesignerSession GetDesignerSession (this ITextBuffer textBuffer)
        {
            var props = textBuffer.Properties;
            if (props.TryGetProperty<AndroidDesignerSession> ("_DesignerSession_", out var session))
                return session;

            return null;
        }

        public static DesignerProject GetDesignerProject (this ITextBuffer textBuffer)
        {
            var props = textBuffer.Properties;
            if (props.TryGetProperty<DesignerProject> ("_DesignerProject_", out var project))
                return project;

            // Fallback when no project was stored directly: take the session's project, or null
            // when there is no session either.
            var session = textBuffer.GetDesignerSession ();
            return session?.Project;
        }

        /// <summary>
        /// Resolves the layout for this buffer and caches it under the layout key, so later calls
        /// skip the search; a null result is not cached, and the search runs again on the next
        /// call.
        /// </summary>
        public static LayoutInfo GetLayoutInfo (this ITextBuffer textBuffer)
        {
            var props = textBuffer.Properties;
            if (props.TryGetProperty ("_LayoutInfo_", out LayoutInfo layout))
                return layout;

            var session = textBuffer.GetDesignerSession ();
            if (session == null)
                return null;

            // With exactly one layout it is taken without checking; otherwise a layout matches
            // when its file owns this very buffer, or when the buffer's text document has an equal
            // file path according to PathEx.PathEquals.
            if (session.LayoutCount == 1) {
                layout = session.GetAllLayouts ().Single ();
            } else {
                foreach (var item in session.GetAllLayouts ()) {
                    if (item.File is BaseProjectFile file &&
                        (file.Buffer == textBuffer || textBuffer.Properties.TryGetProperty (typeof (ITextDocument), out ITextDocument doc) && PathEx.PathEquals (doc.FilePath, file.Document.FilePath))) {
                        layout = item;
                        break;
                    }
                }
            }

            if (layout != null)
                props.AddProperty ("_LayoutInfo_", layout);

            return layout;
        }

        public static VisualStudioXmlDocument GetResourceXmlDocument (this ITextBuffer textBuffer)
        {
            var props = textBuffer.Properties;
            // One document instance per buffer: the property bag stores it under its type on the
            // first call and returns the same instance afterwards.
            return props.GetOrCreateSingletonProperty (() => new VisualStudioXmlDocument (textBuffer));
        }

        public static AndroidXmlDocument GetAndroidXmlDocument (this ITextBuffer textBuffer)
        {
            var contentType = textBuffer.ContentType;
            var typeName = contentType.TypeName;

            // Dispatch on the exact, case-sensitive content type name: layout buffers yield their
            // LayoutInfo, resource buffers yield a per-buffer VisualStudioXmlDocument, and any
            // other content type yields null.
            if (string.Equals (typeName, "AndroidLayoutXml", StringComparison.Ordinal))
                return textBuffer.GetLayoutInfo ();
            if (string.Equals (typeName, "AndroidResourceXml", StringComparison.Ordinal))
                return textBuffer.GetResourceXmlDocument ();

            return null;
        }

        public static XmlDocumentSyntax GetXmlDocument (this ITextBuffer textBuffer)
        {
            return textBuffer.GetAndroidXmlDocument ()?.XmlDocument;
        }

        /// <summary>
        /// Parse results for snapshots that the live document had not caught up to; the weak table
        /// lets an entry be collected together with its snapshot.
        /// </summary>
        static readonly ConditionalWeakTable<ITextSnapshot, XmlDocumentSyntax> parsedDocumentFromSnapshots = new ConditionalWeakTable<ITextSnapshot, XmlDocumentSyntax> ();

        public static XmlDocumentSyntax GetUpToDateXmlDocumentSyntax (this ITextSnapshot snapshot)
            => GetUpToDateXmlDocumentSyntax (snapshot, CancellationToken.None);

        public static XmlDocumentSyntax GetUpToDateXmlDocumentSyntax (this ITextSnapshot snapshot, CancellationToken token)
        {
            var buf = snapshot.TextBuffer;

            if (parsedDocumentFromSnapshots.TryGetValue (snapshot, out var doc))
                return doc;

            var document = buf.GetAndroidXmlDocument ();
            if (document != null) {
                var currentSnapshot = document.LastBuffer.TryGetVsSnapshot ();
                // Fast path: the live document already reflects this snapshot, so its syntax is
                // returned without parsing.
                if (ReferenceEquals (currentSnapshot, snapshot)) {
                    return document.XmlDocument;
                }
                // Waits up to 100 ms for the live document to reach this snapshot. Cancellation
                // also ends the wait, and the next line then throws OperationCanceledException. On
                // timeout, control falls through to a separate parse.
                if (SpinWait.SpinUntil (() => token.IsCancellationRequested || ReferenceEquals (document.LastBuffer.TryGetVsSnapshot (), snapshot), 100)) {
                    token.ThrowIfCancellationRequested ();
                    return document.XmlDocument;
                }
            }
            // The table stores one tree per snapshot, so later requests for the same older
            // snapshot reuse it instead of parsing again.
            return parsedDocumentFromSnapshots.GetValue (snapshot, s => Parser.Parse (s.ToXmlBuffer ()));
        }

        /// <summary>
        /// Adapts an immutable ITextSnapshot to the parser's Buffer abstraction; each read goes
        /// straight to the snapshot without first copying the whole text.
        /// </summary>
        class VsTextBuffer : Buffer
        {
            ITextSnapshot snapshot;
            public VsTextBuffer (ITextSnapshot snapshot)
            {
                this.snapshot = snapshot;
            }

            public override char this[int index] => snapshot[index];

            public override int Length => snapshot.Length;

            public override void CopyTo (int sourceIndex, char [] destination, int destinationIndex, int count)
            {
                snapshot.CopyTo (sourceIndex, destination, destinationIndex, count);
            }

            public override string GetText (int start, int length)
            {
                return snapshot.GetText (start, length);
            }
        }

        public static AndroidLayoutCompletionEngine GetCompletionEngine (this ITextBuffer textBuffer)
        {
            var session = textBuffer.GetDesignerSession ();
            var completion = session?.LayoutCompletionEngine;

            // Prefer the session's engine; without a session or engine, fall back to the
            // project's, and return null when neither exists.
            if (completion == null) {
                var project = textBuffer.GetDesignerProject ();
                if (project == null)
                    return null;

                completion = project.LayoutCompletionEngine;
            }

            return completion;
        }

        public static FormatPreferences GetFormatPreferences (this ITextBuffer textBuffer, IEditorOptionsFactoryService editorOptionsFactoryService)
        {
            var options = editorOptionsFactoryService.GetOptions (textBuffer);
            return options.GetFormatPreferences ();
        }

        /// <summary>
        /// One observable per buffer holds the current analyzer registration;
        /// InitializeDiagnosticsExecution replaces its value, which notifies every subscriber with
        /// the new registration.
        /// </summary>
        internal static ObservableProperty<AnalyzerExecutor.Registration> GetAnalyzerExecutorRegistration (this ITextBuffer buffer)
        {
            return buffer.Properties.GetOrCreateSingletonProperty (() => new ObservableProperty<AnalyzerExecutor.Registration> ());
        }

        public static void InitializeDiagnosticsExecution (this ITextBuffer buffer, AndroidDesignerSession session, DiagnosticRegistry registry)
        {
            var lastExecution = buffer.GetAnalyzerExecutorRegistration ();
            var layout = buffer.GetLayoutInfo ();
            // The layout may be null when GetLayoutInfo finds none, and it is passed on as is.
            var newExecution = registry.Executor.RegisterForExecution (session, layout, registry.Analyzers);

            lastExecution.CurrentValue = newExecution;
        }

        public static SyntaxNode GetNodeAtPosition (this XmlDocumentSyntax xmlDoc, int position)
        {
            var rootNode = xmlDoc?.RootSyntax?.AsNode;
            return GetNodeAtPosition (rootNode, position);
        }

        public static SyntaxNode GetParentSyntaxNodeAtPosition (this XmlDocumentSyntax xmlDoc, int position)
        {
            var syntaxNode = SyntaxLocator.FindNode (xmlDoc, position);

            // Climbs past list nodes so the caller gets the nearest enclosing non-list node rather
            // than a container of siblings.
            while (syntaxNode.IsList) {
                syntaxNode = syntaxNode.Parent;
            }

            return syntaxNode;
        }

        public static (int Line, int Column) GetLineAndColumnFromOffset (this ITextSnapshot snapshot, int offset)
        {
            var line = snapshot.GetLineFromPosition (offset);
            var lineNumber = line.LineNumber;
            // Line and column are both zero-based: offset 12 on a line that starts at 10 gives
            // column 2.
            var lineColumn = offset - line.Start;

            return (lineNumber, lineColumn);
        }

        /// <summary>
        /// Depth-first descent: the first child containing the position is followed recursively, so
        /// the deepest containing node is returned; the result is null when even this node does not
        /// contain the position.
        /// </summary>
        public static SyntaxNode GetNodeAtPosition (this SyntaxNode node, int position)
        {
            if (node == null)
                return null;

            foreach (var child in node.ChildNodes) {
                if (child.ContainsPosition (position))
                    return child.GetNodeAtPosition (position);
            }

            if (node.ContainsPosition (position))
                return node;

            return null;
        }

        /// <summary>
        /// End-exclusive: a node with SpanStart 10 and Width 5 contains positions 10 through 14 but
        /// not 15.
        /// </summary>
        public static bool ContainsPosition (this SyntaxNode syntaxNode, int position)
        {
            var spanStart = syntaxNode.SpanStart;
            var spanEnd = spanStart + syntaxNode.Width;

            return (position >= spanStart && position < spanEnd);
        }

        public static Span ToVsSpan (this TextSpan xmlSpan)
            => new Span (xmlSpan.Start, xmlSpan.Length);

        /// <summary>
        /// Returns defaultChar instead of throwing at or past the end of the snapshot, for example
        /// at position Length.
        /// </summary>
        public static char TryGetChar (this SnapshotPoint point, char defaultChar = '\0')
            => point.Position >= 0 && point.Position < point.Snapshot.Length ? point.GetChar () : defaultChar;

        /// <summary>
        /// Yields tags from domainList whose spans, translated to the snapshot of the first
        /// requested range, overlap a requested range. When isNormalized is true, one enumerator is
        /// shared across all ranges, which relies on both the ranges and domainList being ordered
        /// by position. Otherwise the enumerator is reset for each range and the whole list is
        /// scanned again.
        /// </summary>
        public static IEnumerable<ITagSpan<TTag>> GetMappedTags<TTag, TIntermediary> (
            this NormalizedSnapshotSpanCollection requestedRanges,
            ICollection<TIntermediary> domainList,
            Func<TIntermediary, SnapshotSpan> spanGetter,
            Func<TIntermediary, TTag> tagGetter,
            bool isNormalized = true)
            where TTag : ITag
        {
            if (requestedRanges.Count == 0 || domainList.Count == 0)
                yield break;

            var targetSnapshot = requestedRanges [0].Snapshot;
            using (var iterator = domainList.GetEnumerator ()) {
                // An item that lies wholly past one range is kept for the next range.
                bool pending = false;
                foreach (var requestedRange in requestedRanges) {
                    if (!isNormalized)
                        iterator.Reset ();

                    var requestedEnd = requestedRange.Span.End;

                    bool hasIterator = true;
                    while (pending || (hasIterator = iterator.MoveNext ())) {
                        pending = false;
                        var item = iterator.Current;
                        var intermediarySpan = spanGetter.Invoke (item);
                        // Items from another buffer cannot be translated, so they are skipped.
                        if (intermediarySpan.Snapshot.TextBuffer != targetSnapshot.TextBuffer)
                            continue;

                        var translatedSpan = intermediarySpan.TranslateTo (targetSnapshot, SpanTrackingMode.EdgeExclusive);
                        // Non-empty spans must intersect the range; empty spans, such as point
                        // markers, count when their position lies inside it.
                        var intersects = (translatedSpan.Length > 0 && requestedRange.IntersectsWith (translatedSpan)) || (translatedSpan.Length == 0 && requestedRange.Contains (translatedSpan.Start));
                        if (intersects) {
                            // An item whose span was unchanged by translation and that already is
                            // a tag span is yielded as is, which avoids allocating a new TagSpan.
                            if (translatedSpan == intermediarySpan && item is ITagSpan<TTag> tagSpan) {
                                yield return tagSpan;
                            } else {
                                var tagValue = tagGetter.Invoke (item);
                                yield return new TagSpan<TTag> (translatedSpan, tagValue);
                            }
                        }

                        // Once an item reaches the end of this range, later items in ordered input
                        // lie beyond it, so scanning moves on to the next range.
                        if (isNormalized && translatedSpan.Span.End >= requestedEnd) {
                            pending = !intersects;
                            break;
                        }
                    }

                    // An exhausted list cannot yield anything for later ranges in ordered mode, so
                    // the outer loop stops.
                    if (!hasIterator && isNormalized)
                        break;
                }
            }
        }

        public static Buffer ToXmlBuffer (this ITextSnapshot snapshot)
        {
            return new VsTextBuffer (snapshot);
        }
    }
}
