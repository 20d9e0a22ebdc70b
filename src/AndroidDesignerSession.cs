/*
 * A designer session over the layouts of one Android project that are open in the editor. The
 * current layout is the one opened last; its path is the one that lint.xml ignore paths are
 * matched against. The session shows the items of the current layout as they were read on its
 * last refresh. An item keeps its id through edits: each id follows the start of its element, and
 * a dropped element gets its id when it is inserted. Changes made between BeginAtomicUndo and
 * EndAtomicUndoAsync are undone together by Undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Xml;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner
{
	public class AndroidDesignerSession : DesignerSession
	{
		readonly List<LayoutInfo> layouts = new List<LayoutInfo> ();
		readonly Dictionary<string, AndroidDesignerItem> items = new Dictionary<string, AndroidDesignerItem> ();
		readonly List<(string Id, ITrackingPoint Start)> ids = new List<(string, ITrackingPoint)> ();
		readonly List<Action> postRefreshActions = new List<Action> ();
		readonly Stack<(ITextSnapshot Before, ITextSnapshot After)> undoSteps = new Stack<(ITextSnapshot, ITextSnapshot)> ();
		ITextSnapshot undoStart;
		int undoDepth, lastId;
		AndroidDesignerItem rootItem;

		public AndroidDesignerSession (DesignerProject project, AndroidDesignerService service) : base (project)
		{
			Service = service;
		}

		public AndroidDesignerService Service { get; }
		public Guid Guid { get; } = Guid.NewGuid ();
		public LayoutInfo CurrentLayout { get; private set; }
		public string CurrentLayoutPath => CurrentLayout?.Path;
		public int LayoutCount => layouts.Count;
		public AndroidLayoutCompletionEngine LayoutCompletionEngine => Project.LayoutCompletionEngine;
		public override DesignerItem RootItem => rootItem;

		public event EventHandler ViewLoaded;

		public IEnumerable<LayoutInfo> GetAllLayouts () => layouts;

		public void AddLayout (LayoutInfo layout)
		{
			layouts.Add (layout);
			CurrentLayout = layout;
			ReadItems ();
			ViewLoaded?.Invoke (this, EventArgs.Empty);
		}

		public DesignerItem GetItem (string id) => GetAndroidItem (id);

		public AndroidDesignerItem GetAndroidItem (string id) => id != null && items.TryGetValue (id, out var item) ? item : null;

		/// <summary>
		/// Whether the current layout may be changed.
		/// </summary>
		public bool RequestChange () => CurrentLayout != null;

		public void QueuePostRefreshAction (Action action) => postRefreshActions.Add (action);

		public void TriggerRefresh (string reason) => Refresh ().IgnoreIfFaulted (reason);

		/// <summary>
		/// Reads the items of the current layout again, loads the view, then runs the actions
		/// queued for after the refresh.
		/// </summary>
		public Task Refresh ()
		{
			ReadItems ();
			ViewLoaded?.Invoke (this, EventArgs.Empty);
			var actions = postRefreshActions.ToList ();
			postRefreshActions.Clear ();
			foreach (var action in actions)
				action ();
			return Task.CompletedTask;
		}

		void ReadItems ()
		{
			items.Clear ();
			var snapshot = CurrentLayout.TextBuffer.CurrentSnapshot;
			var previous = ids.ToList ();
			ids.Clear ();
			AndroidDesignerItem Read (AndroidXmlItem xmlItem, AndroidDesignerItem parent)
			{
				var start = xmlItem.Span.Start;
				var match = previous.FindIndex (i => i.Start.GetPosition (snapshot) == start);
				var id = match >= 0 ? previous [match].Id : (++lastId).ToString ();
				if (match >= 0)
					previous.RemoveAt (match);
				ids.Add ((id, snapshot.CreateTrackingPoint (start, PointTrackingMode.Positive)));
				var item = Layouts.ViewGroup.IsViewGroup (xmlItem.Name)
					? new Layouts.ViewGroup (this, snapshot, id, xmlItem, parent)
					: new AndroidDesignerItem (this, snapshot, id, xmlItem, parent);
				items [id] = item;
				foreach (var child in xmlItem.Children)
					item.Children.Add (Read (child, item));
				return item;
			}
			rootItem = CurrentLayout.Root != null ? Read (CurrentLayout.Root, null) : null;
		}

		/// <summary>
		/// Replaces a span of the current text and gives the id of the element that the new text
		/// holds at elementOffset.
		/// </summary>
		internal string Insert (SnapshotSpan span, string text, int elementOffset)
		{
			var snapshot = span.Snapshot.TextBuffer.Replace (span, text);
			var id = (++lastId).ToString ();
			ids.Insert (0, (id, snapshot.CreateTrackingPoint (span.Start + elementOffset, PointTrackingMode.Positive)));
			return id;
		}

		public void Remove (AndroidDesignerItem item) => item.Remove ();

		public AndroidDesignerDragData CreateDragData (IEnumerable<AndroidDesignerItem> dragged)
			=> new AndroidDesignerDragData (Guid, dragged.Select (i => i.Id).ToArray (), dragged.Select (i => i.GetText ()).ToArray ());

		public void BeginAtomicUndo ()
		{
			if (undoDepth++ == 0)
				undoStart = CurrentLayout.TextBuffer.CurrentSnapshot;
		}

		public Task EndAtomicUndoAsync ()
		{
			var current = undoStart.TextBuffer.CurrentSnapshot;
			if (--undoDepth == 0 && current.Version.VersionNumber != undoStart.Version.VersionNumber)
				undoSteps.Push ((undoStart, current));
			return Task.CompletedTask;
		}

		/// <summary>
		/// Undoes the last atomic change: the text that it changed is put back as it was before.
		/// Gives false when there is nothing to undo.
		/// </summary>
		public bool Undo ()
		{
			if (undoSteps.Count == 0)
				return false;
			var (before, after) = undoSteps.Pop ();
			string old = before.GetText (), changed = after.GetText ();
			var prefix = 0;
			while (prefix < old.Length && prefix < changed.Length && old [prefix] == changed [prefix])
				prefix++;
			var suffix = 0;
			while (suffix < old.Length - prefix && suffix < changed.Length - prefix && old [old.Length - 1 - suffix] == changed [changed.Length - 1 - suffix])
				suffix++;
			var span = new SnapshotSpan (after, prefix, changed.Length - prefix - suffix).TranslateTo (after.TextBuffer.CurrentSnapshot, SpanTrackingMode.EdgeInclusive);
			after.TextBuffer.Replace (span, old.Substring (prefix, old.Length - prefix - suffix));
			return true;
		}
	}
}
