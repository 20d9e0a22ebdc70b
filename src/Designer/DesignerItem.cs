/*
 * The items that a designer shows: each has an id that the designer's panels keep for it, a parent
 * and children, and says whether elements can be dropped into it; DropChild inserts an element's
 * text among its children and gives the id of the new item. A DesignerSurface shows the items of
 * one session; ScaledImage and DesignerDragOperation carry the image shown while dragging.
 */
using System.Collections.Generic;
using Xwt;

namespace Xamarin.Designer
{
	public abstract class DesignerItem
	{
		public abstract string Id { get; }
		public abstract DesignerItem Parent { get; }
		public abstract IList<DesignerItem> Children { get; }
		public abstract bool CanDrop { get; }
		public virtual bool IsPlaceholder => false;

		/// <summary>
		/// Inserts the element written as xml at index among the children (-1 appends) and gives
		/// the id of the new item.
		/// </summary>
		public abstract string DropChild (int index, string xml);
	}

	public class DesignerSurface
	{
		public DesignerSurface (DesignerSession session)
		{
			Session = session;
		}

		public DesignerSession Session { get; }
	}

	/// <summary>
	/// The widget on which a surface is drawn; the drawing is the host's renderer's.
	/// </summary>
	public class DesignerWidget : Widget
	{
	}

	public class ScaledImage
	{
		public ScaledImage (Xwt.Drawing.Image image)
		{
			Image = image;
		}

		public Xwt.Drawing.Image Image { get; }
	}

	/// <summary>
	/// A drag under way: its image can be set until it is frozen or hidden.
	/// </summary>
	public class DesignerDragOperation
	{
		readonly DragOperation operation;
		bool frozen, hidden;

		public DesignerDragOperation (DragOperation operation)
		{
			this.operation = operation;
		}

		public void SetDragImage (ScaledImage image, double hotX, double hotY)
		{
			if (!frozen && !hidden && image?.Image != null)
				operation.SetDragImage (image.Image, hotX, hotY);
		}

		public void FreezeDragImage (bool freeze) => frozen = freeze;

		public void HideDragImage () => hidden = true;
	}
}
