/*
 * A designer session over the layouts of one Android project that are open in the editor. The
 * current layout is the one opened last; its path is the one that lint.xml ignore paths are
 * matched against.
 */
using System;
using System.Collections.Generic;
using Xamarin.AndroidDesigner.Completion;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner
{
	public class AndroidDesignerSession : DesignerSession
	{
		readonly List<LayoutInfo> layouts = new List<LayoutInfo> ();

		public AndroidDesignerSession (DesignerProject project) : base (project)
		{
		}

		public LayoutInfo CurrentLayout { get; private set; }
		public string CurrentLayoutPath => CurrentLayout?.Path;
		public int LayoutCount => layouts.Count;
		public AndroidLayoutCompletionEngine LayoutCompletionEngine => Project.LayoutCompletionEngine;

		public event EventHandler ViewLoaded;

		public IEnumerable<LayoutInfo> GetAllLayouts () => layouts;

		public void AddLayout (LayoutInfo layout)
		{
			layouts.Add (layout);
			CurrentLayout = layout;
			ViewLoaded?.Invoke (this, EventArgs.Empty);
		}
	}
}
