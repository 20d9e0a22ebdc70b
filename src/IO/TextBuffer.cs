/*
 * The designer's view of a text: one immutable version of a document's content, which the XML
 * document model parses and the analyzers report against. SnapshotTextBuffer wraps a snapshot of
 * the editor's buffer, so TryGetVsSnapshot gives that snapshot back. TextChangeRange describes one
 * change between two versions in the positions of the old one, and BaseProjectFile is a project
 * file opened in the editor, with its buffer and text document.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;

namespace Xamarin.AndroidDesigner.IO
{
	public interface ITextBuffer
	{
		int Length { get; }
		string GetText (int start, int length);
		ITextSnapshot TryGetVsSnapshot ();
	}

	public class SnapshotTextBuffer : ITextBuffer
	{
		readonly ITextSnapshot snapshot;

		public SnapshotTextBuffer (ITextSnapshot snapshot)
		{
			this.snapshot = snapshot;
		}

		public int Length => snapshot.Length;

		public string GetText (int start, int length) => snapshot.GetText (start, length);

		public ITextSnapshot TryGetVsSnapshot () => snapshot;
	}

	public readonly struct TextChangeRange
	{
		public TextChangeRange (int position, int length, int newLength)
		{
			Position = position;
			Length = length;
			NewLength = newLength;
		}

		public int Position { get; }
		public int Length { get; }
		public int NewLength { get; }

		/// <summary>
		/// The changes of one editor edit, in the order of the text; their positions are those of
		/// the text before the edit.
		/// </summary>
		public static IList<TextChangeRange> FromChanges (INormalizedTextChangeCollection changes)
			=> changes.Select (c => new TextChangeRange (c.OldPosition, c.OldLength, c.NewLength)).ToList ();
	}

	public class BaseProjectFile
	{
		public BaseProjectFile (Microsoft.VisualStudio.Text.ITextBuffer buffer, ITextDocument document)
		{
			Buffer = buffer;
			Document = document;
		}

		public Microsoft.VisualStudio.Text.ITextBuffer Buffer { get; }
		public ITextDocument Document { get; }
	}
}
