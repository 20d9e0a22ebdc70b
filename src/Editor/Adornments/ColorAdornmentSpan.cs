/*
 * Describes a colour preview marker at one position in a snapshot; the adornment tag attached to
 * it can be set later.
 */
using Microsoft.VisualStudio.Text;
using Xwt.Drawing;

namespace Xamarin.AndroidDesigner.Editor.Adornments
{
    public class ColorAdornmentSpan
    {
        public ColorAdornmentSpan (ITextSnapshot snapshot, int position, Color color)
        {
            Snapshot = snapshot;
            Position = position;
            Color = color;
        }

        public ITextSnapshot Snapshot { get; }
        public int Position { get; }
        public Color Color { get; }
        /// <summary>
        /// A zero-length span at Position, so the marker anchors to a point and covers no text.
        /// </summary>
        public SnapshotSpan TagSpan => new SnapshotSpan (Snapshot, Position, 0);
        public Microsoft.VisualStudio.Text.Tagging.ITag AdornmentTag { get; set; }
    }
}
