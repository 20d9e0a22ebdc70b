/*
 * The designer's outline panel: a tree with one row per item of the session that its data source
 * gives, each row holding the item's id and label. The panel reloads the tree when the data source
 * asks and selects the rows of the items selected in the data source, by id, so the selection
 * survives a reload. A panel that supports dragging accepts its own drag type on the tree, whose
 * drag events reach the overridable handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xwt;

namespace Xamarin.Designer
{
	public interface IOutlinePanelItem
	{
		string Id { get; }
		string Label { get; }
		IOutlinePanelItem Parent { get; }
	}

	public interface ISelectionDataSource<T>
	{
		T [] SelectedItems { get; set; }
	}

	public class DesignerSurfaceOutlinePanelDatasource : ISelectionDataSource<DesignerItem>
	{
		DesignerItem [] selectedItems = Array.Empty<DesignerItem> ();

		public DesignerSurfaceOutlinePanelDatasource (DesignerSurface surface)
		{
			SetSession (surface.Session);
		}

		protected DesignerSession Session { get; private set; }

		public virtual DesignerItem [] RootItems => Session?.RootItem != null ? new [] { Session.RootItem } : Array.Empty<DesignerItem> ();

		public DesignerItem [] SelectedItems {
			get => selectedItems;
			set {
				selectedItems = value ?? Array.Empty<DesignerItem> ();
				SelectionChanged?.Invoke (this, EventArgs.Empty);
			}
		}

		public event EventHandler ReloadPanel;
		public event EventHandler SelectionChanged;

		protected virtual void SetSession (DesignerSession session) => Session = session;

		protected void RaiseReloadPanel (object sender, EventArgs e) => ReloadPanel?.Invoke (this, EventArgs.Empty);
	}

	public abstract class DesignerOutlinePanel : Widget
	{
		protected readonly DataField<string> itemIdField = new DataField<string> ();
		protected readonly DataField<string> labelField = new DataField<string> ();
		protected readonly TreeStore store;
		protected readonly TreeView tree;
		readonly Dictionary<string, IOutlinePanelItem> rows = new Dictionary<string, IOutlinePanelItem> ();

		protected DesignerOutlinePanel ()
		{
			store = new TreeStore (itemIdField, labelField);
			tree = new TreeView (store) { HeadersVisible = false };
			tree.Columns.Add ("", labelField);
			Content = tree;
			if (SupportsDragging) {
				tree.SetDragSource (DragDropAction.Move | DragDropAction.Copy, DragType);
				tree.SetDragDropTarget (DragDropAction.Move | DragDropAction.Copy, DragType);
				tree.DragOver += HandleDragOver;
				tree.DragDrop += HandleDragDrop;
				tree.DragStarted += HandleDragStarted;
			}
		}

		protected virtual bool SupportsDragging => false;
		protected virtual Type DragType => null;

		public DesignerSurfaceOutlinePanelDatasource Datasource { get; private set; }

		/// <summary>
		/// The items of the selected rows.
		/// </summary>
		public IOutlinePanelItem [] SelectedItems
			=> tree.SelectedRows.Select (row => rows [store.GetNavigatorAt (row).GetValue (itemIdField)]).ToArray ();

		public void SetDataSource (DesignerSurfaceOutlinePanelDatasource datasource)
		{
			if (Datasource != null) {
				Datasource.ReloadPanel -= Reload;
				Datasource.SelectionChanged -= SelectRows;
			}
			Datasource = datasource;
			if (datasource != null) {
				datasource.ReloadPanel += Reload;
				datasource.SelectionChanged += SelectRows;
			}
			Reload (this, EventArgs.Empty);
		}

		void Reload (object sender, EventArgs e)
		{
			store.Clear ();
			rows.Clear ();
			void Add (DesignerItem item, TreePosition parent)
			{
				var wrapper = Wrap (item);
				if (wrapper == null)
					return;
				rows [wrapper.Id] = wrapper;
				var node = store.AddNode (parent).SetValues (itemIdField, wrapper.Id, labelField, wrapper.Label);
				foreach (var child in item.Children)
					Add (child, node.CurrentPosition);
			}
			foreach (var item in Datasource?.RootItems ?? Array.Empty<DesignerItem> ())
				Add (item, null);
			SelectRows (this, EventArgs.Empty);
		}

		void SelectRows (object sender, EventArgs e)
		{
			tree.UnselectAll ();
			foreach (var item in Datasource?.SelectedItems ?? Array.Empty<DesignerItem> ()) {
				var node = store.FindNavigators (item.Id, itemIdField).FirstOrDefault ();
				if (node != null)
					tree.SelectRow (node.CurrentPosition);
			}
		}

		protected virtual void HandleDragOver (object sender, DragOverEventArgs e)
		{
		}

		protected virtual void HandleDragDrop (object sender, DragEventArgs e)
		{
		}

		protected virtual void HandleDragStarted (object sender, DragStartedEventArgs e)
		{
		}

		protected internal IOutlinePanelItem Wrap (DesignerItem item) => item != null ? CreateWrapper (item) : null;

		protected abstract IOutlinePanelItem CreateWrapper (DesignerItem item);

		/// <summary>
		/// Whether the item or one of its ancestors has the id.
		/// </summary>
		protected static bool HasAncestor (IOutlinePanelItem item, string id)
		{
			for (; item != null; item = item.Parent) {
				if (item.Id == id)
					return true;
			}
			return false;
		}
	}
}
