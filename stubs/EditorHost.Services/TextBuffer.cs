/*
 * Stand-in for the host editor's text model, which comes with the IDE and cannot run here: a text
 * buffer whose edits make new immutable snapshots, each with its version, lines and the changes
 * that lead to the next version, so that spans and points track across versions. Members that no
 * part calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace EditorHost.Services
{
	public class HostTextBuffer : ITextBuffer
	{
		public HostTextBuffer (IContentType contentType, string text)
		{
			ContentType = contentType;
			CurrentSnapshot = new HostTextSnapshot (this, new HostTextVersion (this, 0, text.Length), text);
		}

		public PropertyCollection Properties { get; } = new PropertyCollection ();
		public IContentType ContentType { get; private set; }
		public ITextSnapshot CurrentSnapshot { get; private set; }
		public bool EditInProgress { get; private set; }

		public event EventHandler<SnapshotSpanEventArgs> ReadOnlyRegionsChanged;
		public event EventHandler<TextContentChangedEventArgs> Changed;
		public event EventHandler<TextContentChangedEventArgs> ChangedLowPriority;
		public event EventHandler<TextContentChangedEventArgs> ChangedHighPriority;
		/// <summary>
		/// Changing is never raised in this stub, so no handler can cancel an edit, unlike the
		/// editor's buffer. ReadOnlyRegionsChanged is never raised either.
		/// </summary>
		public event EventHandler<TextContentChangingEventArgs> Changing;
		public event EventHandler PostChanged;
		public event EventHandler<ContentTypeChangedEventArgs> ContentTypeChanged;

		public ITextEdit CreateEdit () => CreateEdit (EditOptions.None, null, null);

		/// <summary>
		/// The options and reiteratedVersionNumber are ignored. The change events report
		/// EditOptions.None whatever was asked for.
		/// </summary>
		public ITextEdit CreateEdit (EditOptions options, int? reiteratedVersionNumber, object editTag)
		{
			if (EditInProgress)
				throw new InvalidOperationException ("An edit is already in progress");
			EditInProgress = true;
			return new HostTextEdit (this, editTag);
		}

		public ITextSnapshot Insert (int position, string text) => Replace (new Span (position, 0), text);

		public ITextSnapshot Delete (Span deleteSpan) => Replace (deleteSpan, "");

		public ITextSnapshot Replace (Span replaceSpan, string replaceWith)
		{
			using (var edit = CreateEdit ()) {
				edit.Replace (replaceSpan, replaceWith);
				return edit.Apply ();
			}
		}

		/// <summary>
		/// Applies the changes of one edit, given in positions of the current snapshot, as one new
		/// version, then raises the change events.
		/// </summary>
		internal ITextSnapshot ApplyChanges (List<(Span Span, string Text)> changes, object editTag)
		{
			EditInProgress = false;
			var before = (HostTextSnapshot)CurrentSnapshot;
			if (changes.Count == 0)
				return before;
			changes.Sort ((a, b) => a.Span.Start.CompareTo (b.Span.Start));
			var text = before.GetText ();
			var builder = new System.Text.StringBuilder ();
			var normalized = new HostTextChangeCollection ();
			int last = 0, delta = 0;
			foreach (var (span, newText) in changes) {
				if (span.Start < last)
					throw new InvalidOperationException ("Overlapping changes in one edit");
				builder.Append (text, last, span.Start - last).Append (newText);
				normalized.Add (new HostTextChange (span.Start, span.Start + delta, text.Substring (span.Start, span.Length), newText));
				delta += newText.Length - span.Length;
				last = span.End;
			}
			builder.Append (text, last, text.Length - last);
			var newContent = builder.ToString ();
			var version = (HostTextVersion)before.Version;
			version.Changes = normalized;
			version.Next = new HostTextVersion (this, version.VersionNumber + 1, newContent.Length);
			CurrentSnapshot = new HostTextSnapshot (this, version.Next, newContent);
			var args = new TextContentChangedEventArgs (before, CurrentSnapshot, EditOptions.None, editTag);
			ChangedHighPriority?.Invoke (this, args);
			Changed?.Invoke (this, args);
			ChangedLowPriority?.Invoke (this, args);
			PostChanged?.Invoke (this, EventArgs.Empty);
			return CurrentSnapshot;
		}

		internal void CancelEdit () => EditInProgress = false;

		/// <summary>
		/// No new snapshot or version is made here, so the event's before and after snapshots are
		/// the same, and CurrentSnapshot.ContentType still gives the old type. The editor's buffer
		/// moves to a new version that carries the new type.
		/// </summary>
		public void ChangeContentType (IContentType newContentType, object editTag)
		{
			var old = ContentType;
			ContentType = newContentType;
			ContentTypeChanged?.Invoke (this, new ContentTypeChangedEventArgs (CurrentSnapshot, CurrentSnapshot, old, newContentType, editTag));
		}

		/// <summary>
		/// Edit access and thread ownership are not checked in this stub, so any thread may edit.
		/// The editor's buffer rejects edits from other threads once TakeThreadOwnership has been
		/// called.
		/// </summary>
		public bool CheckEditAccess () => true;
		public void TakeThreadOwnership () { }
		/// <summary>
		/// No position is ever read-only here, and CreateReadOnlyRegionEdit throws, so read-only
		/// regions cannot be made.
		/// </summary>
		public bool IsReadOnly (int position) => false;
		public bool IsReadOnly (int position, bool isEdit) => false;
		public bool IsReadOnly (Span span) => false;
		public bool IsReadOnly (Span span, bool isEdit) => false;
		public NormalizedSpanCollection GetReadOnlyExtents (Span span) => new NormalizedSpanCollection ();
		public IReadOnlyRegionEdit CreateReadOnlyRegionEdit () => throw new NotSupportedException ();
	}

	class HostTextEdit : ITextEdit
	{
		readonly HostTextBuffer buffer;
		readonly object editTag;
		readonly List<(Span, string)> changes = new List<(Span, string)> ();
		bool done;

		public HostTextEdit (HostTextBuffer buffer, object editTag)
		{
			this.buffer = buffer;
			this.editTag = editTag;
			Snapshot = buffer.CurrentSnapshot;
		}

		public ITextSnapshot Snapshot { get; }
		public bool Canceled { get; private set; }
		public bool HasEffectiveChanges => changes.Count > 0;
		public bool HasFailedChanges => false;

		public bool Insert (int position, string text) => Replace (new Span (position, 0), text);
		public bool Insert (int position, char [] characterBuffer, int startIndex, int length) => Insert (position, new string (characterBuffer, startIndex, length));
		public bool Delete (Span deleteSpan) => Replace (deleteSpan, "");
		public bool Delete (int startPosition, int charsToDelete) => Replace (new Span (startPosition, charsToDelete), "");
		public bool Replace (int startPosition, int charsToReplace, string replaceWith) => Replace (new Span (startPosition, charsToReplace), replaceWith);

		/// <summary>
		/// This stub only checks that the span ends within the snapshot and always returns true.
		/// The editor's edits also refuse read-only spans.
		/// </summary>
		public bool Replace (Span replaceSpan, string replaceWith)
		{
			if (replaceSpan.End > Snapshot.Length)
				throw new ArgumentOutOfRangeException (nameof (replaceSpan));
			if (replaceSpan.Length > 0 || replaceWith.Length > 0)
				changes.Add ((replaceSpan, replaceWith));
			return true;
		}

		/// <summary>
		/// This stub does not check whether the edit was already applied or canceled before
		/// applying. The editor's edits throw InvalidOperationException in that case.
		/// </summary>
		public ITextSnapshot Apply ()
		{
			done = true;
			return buffer.ApplyChanges (changes, editTag);
		}

		public void Cancel ()
		{
			Canceled = done = true;
			buffer.CancelEdit ();
		}

		public void Dispose ()
		{
			if (!done)
				Cancel ();
		}
	}

	class HostTextVersion : ITextVersion
	{
		public HostTextVersion (ITextBuffer buffer, int number, int length)
		{
			TextBuffer = buffer;
			VersionNumber = number;
			Length = length;
		}

		public ITextBuffer TextBuffer { get; }
		public int VersionNumber { get; }
		/// <summary>
		/// The reiterated number always equals the version number here. In the editor, an undo or
		/// redo that restores earlier text carries that earlier version's number.
		/// </summary>
		public int ReiteratedVersionNumber => VersionNumber;
		public int Length { get; }
		public ITextVersion Next { get; internal set; }
		public INormalizedTextChangeCollection Changes { get; internal set; }

		public ITrackingPoint CreateTrackingPoint (int position, PointTrackingMode trackingMode) => new HostTrackingPoint (this, position, trackingMode);
		public ITrackingPoint CreateTrackingPoint (int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => CreateTrackingPoint (position, trackingMode);
		public ITrackingSpan CreateTrackingSpan (Span span, SpanTrackingMode trackingMode) => new HostTrackingSpan (this, span, trackingMode);
		public ITrackingSpan CreateTrackingSpan (Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => CreateTrackingSpan (span, trackingMode);
		public ITrackingSpan CreateTrackingSpan (int start, int length, SpanTrackingMode trackingMode) => CreateTrackingSpan (new Span (start, length), trackingMode);
		public ITrackingSpan CreateTrackingSpan (int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => CreateTrackingSpan (new Span (start, length), trackingMode);
		public ITrackingSpan CreateCustomTrackingSpan (Span span, TrackingFidelityMode trackingFidelity, object customState, CustomTrackToVersion behavior) => throw new NotSupportedException ();
	}

	class HostTextChange : ITextChange
	{
		public HostTextChange (int oldPosition, int newPosition, string oldText, string newText)
		{
			OldPosition = oldPosition;
			NewPosition = newPosition;
			OldText = oldText;
			NewText = newText;
		}

		public int OldPosition { get; }
		public int NewPosition { get; }
		public string OldText { get; }
		public string NewText { get; }
		public Span OldSpan => new Span (OldPosition, OldLength);
		public Span NewSpan => new Span (NewPosition, NewLength);
		public int Delta => NewLength - OldLength;
		public int OldEnd => OldPosition + OldLength;
		public int NewEnd => NewPosition + NewLength;
		public int OldLength => OldText.Length;
		public int NewLength => NewText.Length;
		public int LineCountDelta => NewText.Count (c => c == '\n') - OldText.Count (c => c == '\n');
	}

	class HostTextChangeCollection : List<ITextChange>, INormalizedTextChangeCollection
	{
		public bool IncludesLineChanges => this.Any (c => c.LineCountDelta != 0);
	}

	class HostTrackingSpan : ITrackingSpan
	{
		readonly ITextVersion version;
		readonly Span span;

		public HostTrackingSpan (ITextVersion version, Span span, SpanTrackingMode mode)
		{
			this.version = version;
			this.span = span;
			TrackingMode = mode;
		}

		public ITextBuffer TextBuffer => version.TextBuffer;
		public SpanTrackingMode TrackingMode { get; }
		/// <summary>
		/// Fidelity is always Forward in this stub, and the fidelity argument of the Create methods
		/// is ignored.
		/// </summary>
		public TrackingFidelityMode TrackingFidelity => TrackingFidelityMode.Forward;

		public Span GetSpan (ITextVersion target) => target.VersionNumber >= version.VersionNumber
			? Tracking.TrackSpanForwardInTime (TrackingMode, span, version, target)
			: Tracking.TrackSpanBackwardInTime (TrackingMode, span, version, target);

		public SnapshotSpan GetSpan (ITextSnapshot snapshot) => new SnapshotSpan (snapshot, GetSpan (snapshot.Version));
		public string GetText (ITextSnapshot snapshot) => GetSpan (snapshot).GetText ();
		public SnapshotPoint GetStartPoint (ITextSnapshot snapshot) => GetSpan (snapshot).Start;
		public SnapshotPoint GetEndPoint (ITextSnapshot snapshot) => GetSpan (snapshot).End;
	}

	class HostTrackingPoint : ITrackingPoint
	{
		readonly ITextVersion version;
		readonly int position;

		public HostTrackingPoint (ITextVersion version, int position, PointTrackingMode mode)
		{
			this.version = version;
			this.position = position;
			TrackingMode = mode;
		}

		public ITextBuffer TextBuffer => version.TextBuffer;
		public PointTrackingMode TrackingMode { get; }
		public TrackingFidelityMode TrackingFidelity => TrackingFidelityMode.Forward;

		public int GetPosition (ITextVersion target) => target.VersionNumber >= version.VersionNumber
			? Tracking.TrackPositionForwardInTime (TrackingMode, position, version, target)
			: Tracking.TrackPositionBackwardInTime (TrackingMode, position, version, target);

		public int GetPosition (ITextSnapshot snapshot) => GetPosition (snapshot.Version);
		public SnapshotPoint GetPoint (ITextSnapshot snapshot) => new SnapshotPoint (snapshot, GetPosition (snapshot));
		public char GetCharacter (ITextSnapshot snapshot) => snapshot [GetPosition (snapshot)];
	}

	class HostTextSnapshot : ITextSnapshot
	{
		readonly string text;
		readonly int [] lineStarts;

		public HostTextSnapshot (ITextBuffer buffer, ITextVersion version, string text)
		{
			TextBuffer = buffer;
			ContentType = buffer.ContentType;
			Version = version;
			this.text = text;
			var starts = new List<int> { 0 };
			for (int i = 0; i < text.Length; i++) {
				// Only \n, \r\n and a lone \r end a line here. The editor also breaks lines at
				// U+0085, U+2028 and U+2029.
				if (text [i] == '\n' || (text [i] == '\r' && (i + 1 >= text.Length || text [i + 1] != '\n')))
					starts.Add (i + 1);
			}
			lineStarts = starts.ToArray ();
		}

		public ITextBuffer TextBuffer { get; }
		public IContentType ContentType { get; }
		public ITextVersion Version { get; }
		public int Length => text.Length;
		public int LineCount => lineStarts.Length;
		public char this [int position] => text [position];
		public IEnumerable<ITextSnapshotLine> Lines => Enumerable.Range (0, LineCount).Select (GetLineFromLineNumber);

		public string GetText () => text;
		public string GetText (Span span) => text.Substring (span.Start, span.Length);
		public string GetText (int startIndex, int length) => text.Substring (startIndex, length);
		public char [] ToCharArray (int startIndex, int length) => text.ToCharArray (startIndex, length);
		public void CopyTo (int sourceIndex, char [] destination, int destinationIndex, int count) => text.CopyTo (sourceIndex, destination, destinationIndex, count);
		public void Write (TextWriter writer) => writer.Write (text);
		public void Write (TextWriter writer, Span span) => writer.Write (GetText (span));

		public ITrackingPoint CreateTrackingPoint (int position, PointTrackingMode trackingMode) => Version.CreateTrackingPoint (position, trackingMode);
		public ITrackingPoint CreateTrackingPoint (int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => Version.CreateTrackingPoint (position, trackingMode);
		public ITrackingSpan CreateTrackingSpan (Span span, SpanTrackingMode trackingMode) => Version.CreateTrackingSpan (span, trackingMode);
		public ITrackingSpan CreateTrackingSpan (Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => Version.CreateTrackingSpan (span, trackingMode);
		public ITrackingSpan CreateTrackingSpan (int start, int length, SpanTrackingMode trackingMode) => Version.CreateTrackingSpan (new Span (start, length), trackingMode);
		public ITrackingSpan CreateTrackingSpan (int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => Version.CreateTrackingSpan (new Span (start, length), trackingMode);

		public int GetLineNumberFromPosition (int position)
		{
			if (position < 0 || position > text.Length)
				throw new ArgumentOutOfRangeException (nameof (position));
			int index = Array.BinarySearch (lineStarts, position);
			return index >= 0 ? index : ~index - 1;
		}

		public ITextSnapshotLine GetLineFromPosition (int position) => GetLineFromLineNumber (GetLineNumberFromPosition (position));

		public ITextSnapshotLine GetLineFromLineNumber (int lineNumber)
		{
			// A line number outside 0 to LineCount - 1 throws IndexOutOfRangeException from the
			// array here, where the editor throws ArgumentOutOfRangeException.
			int start = lineStarts [lineNumber];
			int endWithBreak = lineNumber + 1 < lineStarts.Length ? lineStarts [lineNumber + 1] : text.Length;
			int end = endWithBreak;
			if (end > start && text [end - 1] == '\n')
				end--;
			if (end > start && text [end - 1] == '\r')
				end--;
			return new HostTextSnapshotLine (this, lineNumber, start, end - start, endWithBreak - end);
		}
	}

	class HostTextSnapshotLine : ITextSnapshotLine
	{
		public HostTextSnapshotLine (ITextSnapshot snapshot, int lineNumber, int start, int length, int lineBreakLength)
		{
			Snapshot = snapshot;
			LineNumber = lineNumber;
			Start = new SnapshotPoint (snapshot, start);
			Length = length;
			LineBreakLength = lineBreakLength;
		}

		public ITextSnapshot Snapshot { get; }
		public int LineNumber { get; }
		public SnapshotPoint Start { get; }
		public int Length { get; }
		public int LineBreakLength { get; }
		public int LengthIncludingLineBreak => Length + LineBreakLength;
		public SnapshotPoint End => Start + Length;
		public SnapshotPoint EndIncludingLineBreak => Start + LengthIncludingLineBreak;
		public SnapshotSpan Extent => new SnapshotSpan (Start, Length);
		public SnapshotSpan ExtentIncludingLineBreak => new SnapshotSpan (Start, LengthIncludingLineBreak);
		public string GetText () => Extent.GetText ();
		public string GetTextIncludingLineBreak () => ExtentIncludingLineBreak.GetText ();
		public string GetLineBreakText () => new SnapshotSpan (End, LineBreakLength).GetText ();
	}
}
