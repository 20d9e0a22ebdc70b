/*
 * Lets users rearrange layout elements by dragging rows in an outline tree. Starting a drag packs
 * the first selected item into drag data and opens an atomic undo scope. Drag-over then checks
 * each target row, and a drop inserts the element through DropChild and selects the new item after
 * the session refreshes. When the drag finishes, the source item is removed if the drag reports
 * DeleteSource, before the undo scope closes.
 */
using Xwt;
using System;
using System.Linq;
using Xamarin.Designer;
using Xamarin.Designer.Telemetry;
using Xamarin.AndroidDesigner.Layouts;
using System.Collections.Generic;
using Xamarin.AndroidDesigner.Xml;
using Xwt.Drawing;

namespace Xamarin.AndroidDesigner
{
	public class AndroidDesignerOutlinePanel : DesignerOutlinePanel
	{
		AndroidDesignerSurface surface;
		public DesignerWidget DesignerWidget { get; set; }

		AndroidDesignerSession session => surface?.Session;

		protected override bool SupportsDragging { get { return true; } }
		protected override Type DragType { get { return typeof(AndroidDesignerDragData); } }

		public AndroidDesignerOutlinePanel ()
		{
		}

		/// <summary>
		/// A null surface clears the data source, and each non-null surface gets a new data source.
		/// </summary>
		public void SetSurface (AndroidDesignerSurface surface)
		{
			this.surface = surface;
			SetDataSource (surface != null ? new AndroidDesignerOutlinePanelDataSource (surface) : null);
		}

		protected override void HandleDragOver (object sender, DragOverEventArgs e)
		{
			// The drag is rejected unless one of the accepting branches below sets AllowedAction.
			e.AllowedAction = DragDropAction.None;

			DesignerItem item;

			RowDropPosition position;
			TreePosition pos;
			if (tree.GetDropTargetRow (e.Position.X, e.Position.Y, out position, out pos)) {
				var id = store.GetNavigatorAt (pos).GetValue (itemIdField);
				item = session.GetItem (id);

				var data = e.Data.GetValue<AndroidDesignerDragData> ();
				if (data == null) return;

				// The ancestor checks apply only to a move within the same session. Copies and
				// drags from another session skip them.
				var canMove = session.Guid == data.SessionGuid && e.Action == DragDropAction.Move;

				if (position == RowDropPosition.Into) {
					// For a move, HasAncestor must find no dragged id for the target row.
					if (item is ViewGroup && (!canMove || !data.ItemIds.Any (dragid => HasAncestor (Wrap (item), dragid))) && item.CanDrop) {
						e.AllowedAction = e.Action;
						return;
					}
				} else if (item.Parent != null) {
					if (!canMove || !data.ItemIds.Any (dragid => HasAncestor (Wrap (item.Parent), dragid))) {
						if (item.Parent.CanDrop) {
							e.AllowedAction = e.Action;
							return;
						}
					}
				}
			}
		}

		protected override void HandleDragDrop (object sender, DragEventArgs e)
		{
			var data = e.Data.GetValue<AndroidDesignerDragData> ();

			// Success starts as true and is reset to false on every path that inserts nothing.
			e.Success = true;

			RowDropPosition position;
			TreePosition pos;
			if (tree.GetDropTargetRow (e.Position.X, e.Position.Y, out position, out pos)) {
				if (session.RequestChange ()) {
					var id = store.GetNavigatorAt (pos).GetValue (itemIdField);
					var item = (AndroidDesignerItem)session.GetItem (id);
					// Only the first dragged element is dropped.
					var element = data.GetItemAt (0);
					if (element == null) {
						e.Success = false;
						return;
					}

					string newId = null;
					if (position == RowDropPosition.Into) {
						if (item is ViewGroup) {
							// Drops into a container row pass -1 as the index.
							newId = item.DropChild (-1, element);
						}
					} else if (position == RowDropPosition.Before) {
						var index = item.Parent.Children.IndexOf (item);
						if (index != -1) {
							newId = item.Parent.DropChild (index, element);
						}
					} else {
						var index = item.Parent.Children.IndexOf (item);
						if (index != -1) {
							// For example, dropping after the child at index 2 inserts at index 3.
							newId = item.Parent.DropChild (index + 1, element);
						}
					}
					if (newId != null) {
						// Selection waits for the refresh, because the new item is looked up by
						// its id afterwards.
						session.QueuePostRefreshAction (() =>
							{
								var newItem = session.GetAndroidItem (newId);
								if (newItem != null) {
									((ISelectionDataSource<DesignerItem>)Datasource).SelectedItems = new DesignerItem [] { newItem };
								}
							}
						);
						session.TriggerRefresh ("HandleDragDrop");
						return;
					}
				}
			}
			e.Success = false;
		}

		protected override void HandleDragStarted (object sender, DragStartedEventArgs e)
		{
			// Only the first selected item is dragged.
			var item = (AndroidDesignerItem)session.GetItem (SelectedItems [0].Id);

			if (item != null) {
				var dragData = session.CreateDragData (new [] { item });
				var drag = session.Service.CreateDragOperation (e.DragOperation);
				e.DragOperation.Data.AddValue (dragData);
				// This undo scope closes in the Finished handler's finally block, so it still
				// closes if Remove throws.
				session.BeginAtomicUndo ();
				e.DragOperation.Finished += async (s, args) =>
				{
					try {
						drag.FreezeDragImage (true);
						try {
							if (args.DeleteSource) {
								if (session.RequestChange ()) {
									session.Remove (item);
								}
							}
						} finally {
							await session.EndAtomicUndoAsync ();
						}
						await session.Refresh ();
						drag.HideDragImage ();
					} catch (Exception ex) {
						Loggers.Android.LogError ("Outline DragOperationFinished", ex);
					}
				};
				// The drag image arrives through a callback, and a faulted setup task is ignored.
				Tasks.IgnoreIfFaulted (item.ClassDescriptor.SetupDragImage (session, img => {
					drag.SetDragImage ((ScaledImage)img, 0, 0);
				}, null, item));
			}
		}

		protected override IOutlinePanelItem CreateWrapper (DesignerItem item)
		{
			// Placeholder items get no outline row.
			return item.IsPlaceholder ? null : new AndroidOutlinePanelItem ((AndroidDesignerItem)item, this);
		}
	}
}
