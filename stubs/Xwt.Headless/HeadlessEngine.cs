/*
 * Stand-in for an Xwt toolkit backend (Xwt ships its toolkits as separate packages that are not
 * served here). It draws nothing and has no main loop: it gives the widgets that the outline
 * panel uses (a custom widget holding a tree view) backends that keep their state in memory. The
 * tree view lays its rows out one under another, depth first, RowHeight apart, and answers
 * GetDropTargetRow from those positions. Drag plays a drag of one row onto a point the way a
 * toolkit reports a mouse drag: started, over, drop when allowed, finished.
 * Load it with Xwt.Application.Initialize (typeof (HeadlessEngine).AssemblyQualifiedName).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xwt;
using Xwt.Backends;

namespace Xwt.Headless
{
	public class HeadlessEngine : ToolkitEngineBackend
	{
		public override void InitializeBackends ()
		{
			RegisterBackend<ICustomWidgetBackend, CustomWidgetBackend> ();
			RegisterBackend<ITreeViewBackend, TreeViewBackend> ();
			RegisterBackend<ImageBackendHandler, ImageBackend> ();
		}

		public override void RunApplication ()
		{
		}

		public override void ExitApplication ()
		{
		}

		public override void InvokeAsync (Action action) => action ();

		public override object TimerInvoke (Func<bool> action, TimeSpan timeSpan) => throw new NotSupportedException ();

		public override void CancelTimerInvoke (object id) => ((IDisposable)id).Dispose ();

		public override object GetNativeWidget (Widget w) => null;

		public override void DispatchPendingEvents ()
		{
		}

		public override object GetBackendForImage (object nativeImage) => nativeImage;

		public override IWindowFrameBackend GetBackendForWindow (object nativeWindow) => null;

		public override object GetNativeWindow (IWindowFrameBackend backend) => null;

		public override bool HasNativeParent (Widget w) => false;
	}

	public class WidgetBackend : IWidgetBackend
	{
		protected IWidgetEventSink EventSink { get; private set; }

		/// <summary>
		/// Xwt needs an image for every drag; a toolkit that draws nothing gives a blank one first,
		/// which the widget's own handlers may replace.
		/// </summary>
		public void InitializeBackend (object frontend, ApplicationContext context)
		{
			if (frontend is Widget widget)
				widget.DragStarted += (sender, e) => e.DragOperation.SetDragImage (context.Toolkit.WrapImage (new Size (1, 1)), 0, 0);
		}

		public void Initialize (IWidgetEventSink eventSink) => EventSink = eventSink;

		public void EnableEvent (object eventId)
		{
		}

		public void DisableEvent (object eventId)
		{
		}

		public void Dispose ()
		{
		}

		public bool Visible { get; set; } = true;
		public bool Sensitive { get; set; } = true;
		public string Name { get; set; }
		public bool CanGetFocus { get; set; }
		public bool HasFocus { get; set; }
		public double Opacity { get; set; } = 1;
		public Size Size { get; set; } = new Size (300, 400);
		public object NativeWidget => this;
		public object Font { get; set; }
		public Drawing.Color BackgroundColor { get; set; }
		public string TooltipText { get; set; }

		public Point ConvertToParentCoordinates (Point widgetCoordinates) => widgetCoordinates;
		public Point ConvertToWindowCoordinates (Point widgetCoordinates) => widgetCoordinates;
		public Point ConvertToScreenCoordinates (Point widgetCoordinates) => widgetCoordinates;

		public void SetMinSize (double width, double height)
		{
		}

		public void SetSizeRequest (double width, double height)
		{
		}

		public void SetFocus () => HasFocus = true;

		public void UpdateLayout ()
		{
		}

		public Size GetPreferredSize (SizeConstraint widthConstraint, SizeConstraint heightConstraint) => Size;

		public void DragStart (DragStartData data)
		{
		}

		public void SetDragSource (TransferDataType [] types, DragDropAction dragAction)
		{
		}

		public void SetDragTarget (TransferDataType [] types, DragDropAction dragAction)
		{
		}

		public void SetCursor (CursorType cursorType)
		{
		}
	}

	public class CustomWidgetBackend : WidgetBackend, ICustomWidgetBackend
	{
		public IWidgetBackend Content { get; private set; }

		public void SetContent (IWidgetBackend widget) => Content = widget;

		public void UpdateChildPlacement (IWidgetBackend childBackend)
		{
		}
	}

	public class TreeViewBackend : WidgetBackend, ITreeViewBackend
	{
		public const double RowHeight = 20;

		ITreeDataSource source;
		readonly List<TreePosition> selection = new List<TreePosition> ();

		public void SetSource (ITreeDataSource source, IBackend sourceBackend)
		{
			this.source = source;
			source.Cleared += (sender, e) => selection.Clear ();
		}

		/// <summary>
		/// Every row in display order: each node, then its children.
		/// </summary>
		public IReadOnlyList<TreePosition> Rows {
			get {
				var rows = new List<TreePosition> ();
				void Add (TreePosition parent)
				{
					for (var i = 0; i < (source?.GetChildrenCount (parent) ?? 0); i++) {
						var row = source.GetChild (parent, i);
						rows.Add (row);
						Add (row);
					}
				}
				Add (null);
				return rows;
			}
		}

		public object GetValue (TreePosition row, int column) => source.GetValue (row, column);

		public int GetDepth (TreePosition row)
		{
			var depth = 0;
			for (var parent = source.GetParent (row); parent != null; parent = source.GetParent (parent))
				depth++;
			return depth;
		}

		public TreePosition [] SelectedRows => selection.ToArray ();
		public TreePosition FocusedRow { get; set; }
		public TreePosition CurrentEventRow { get; set; }
		public bool BorderVisible { get; set; }
		public bool HeadersVisible { get; set; }
		public GridLines GridLinesVisible { get; set; }
		public bool UseAlternatingRowColors { get; set; }
		public bool AnimationsEnabled { get; set; }
		public ScrollPolicy VerticalScrollPolicy { get; set; }
		public ScrollPolicy HorizontalScrollPolicy { get; set; }

		public void SelectRow (TreePosition pos)
		{
			if (!selection.Contains (pos))
				selection.Add (pos);
			((ITableViewEventSink)EventSink).OnSelectionChanged ();
		}

		public void UnselectRow (TreePosition pos)
		{
			selection.Remove (pos);
			((ITableViewEventSink)EventSink).OnSelectionChanged ();
		}

		public void SelectAll ()
		{
			foreach (var row in Rows)
				SelectRow (row);
		}

		public void UnselectAll ()
		{
			selection.Clear ();
			((ITableViewEventSink)EventSink).OnSelectionChanged ();
		}

		public bool IsRowSelected (TreePosition pos) => selection.Contains (pos);
		public bool IsRowExpanded (TreePosition pos) => true;

		public void ExpandRow (TreePosition pos, bool expandChildren)
		{
		}

		public void CollapseRow (TreePosition pos)
		{
		}

		public void ScrollToRow (TreePosition pos)
		{
		}

		public void ExpandToRow (TreePosition pos)
		{
		}

		public void SetSelectionMode (SelectionMode mode)
		{
		}

		public bool GetDropTargetRow (double x, double y, out RowDropPosition pos, out TreePosition nodePosition)
		{
			nodePosition = GetRowAtPosition (new Point (x, y));
			var offset = y % RowHeight;
			pos = offset < RowHeight / 4 ? RowDropPosition.Before : offset >= RowHeight * 3 / 4 ? RowDropPosition.After : RowDropPosition.Into;
			return nodePosition != null;
		}

		public TreePosition GetRowAtPosition (Point p)
		{
			var rows = Rows;
			var index = (int)Math.Floor (p.Y / RowHeight);
			return p.Y >= 0 && index < rows.Count ? rows [index] : null;
		}

		public Rectangle GetRowBounds (TreePosition pos, bool includeMargin)
		{
			var index = Rows.ToList ().IndexOf (pos);
			return index < 0 ? Rectangle.Zero : new Rectangle (0, index * RowHeight, Size.Width, RowHeight);
		}

		public Rectangle GetCellBounds (TreePosition pos, CellView cell, bool includeMargin) => GetRowBounds (pos, includeMargin);

		public object AddColumn (ListViewColumn col) => col;

		public void RemoveColumn (ListViewColumn col, object handle)
		{
		}

		public void UpdateColumn (ListViewColumn col, object handle, ListViewColumnChange change)
		{
		}

		public IScrollControlBackend CreateVerticalScrollControl () => null;
		public IScrollControlBackend CreateHorizontalScrollControl () => null;

		/// <summary>
		/// Drags the row at index from onto a point of the tree: the row is selected as a press
		/// on it does, the drag starts, the data is offered at the point, dropped there when the
		/// tree allows the action, and the drag finishes, deleting the source for a done move.
		/// Gives whether the drop succeeded.
		/// </summary>
		public bool Drag (int from, Point to, DragDropAction action)
		{
			UnselectAll ();
			SelectRow (Rows [from]);
			var start = EventSink.OnDragStarted ();
			if (start == null)
				return false;
			var data = new TransferDataStore ();
			foreach (var type in start.Data.DataTypes)
				data.AddValue (type, start.Data.GetValue (type));

			var over = new DragOverEventArgs (to, data, action);
			EventSink.OnDragOver (over);
			var success = false;
			if (over.AllowedAction != DragDropAction.None) {
				var drop = new DragEventArgs (to, data, over.AllowedAction);
				EventSink.OnDragDrop (drop);
				success = drop.Success;
			}
			EventSink.OnDragFinished (new DragFinishedEventArgs (success && over.AllowedAction == DragDropAction.Move));
			return success;
		}
	}

	/// <summary>
	/// Images without pixels: an image is only its size, enough for the drag image that Xwt asks for.
	/// </summary>
	public class ImageBackend : ImageBackendHandler
	{
		public override object LoadFromStream (System.IO.Stream stream) => new Size (1, 1);

		public override void SaveToStream (object backend, System.IO.Stream stream, Drawing.ImageFileType fileType)
		{
		}

		public override Drawing.Image GetStockIcon (string id) => null;

		public override bool IsBitmap (object handle) => false;

		public override object ConvertToBitmap (ImageDescription idesc, double scaleFactor, Drawing.ImageFormat format) => idesc.Size;

		public override bool HasMultipleSizes (object handle) => false;

		public override Size GetSize (object handle) => (Size)handle;

		public override Size GetSize (string file) => Size.Zero;

		public override object CopyBitmap (object handle) => handle;

		public override void CopyBitmapArea (object srcHandle, int srcX, int srcY, int width, int height, object destHandle, int destX, int destY)
		{
		}

		public override object CropBitmap (object handle, int srcX, int srcY, int width, int height) => new Size (width, height);

		public override void SetBitmapPixel (object handle, int x, int y, Drawing.Color color)
		{
		}

		public override Drawing.Color GetBitmapPixel (object handle, int x, int y) => Drawing.Colors.Transparent;
	}
}
