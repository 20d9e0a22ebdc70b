/*
 * Supplies the outline tree's root items from an Android designer session, returning an empty
 * array until the session has a root item. It also reloads the panel each time the session's view
 * loads.
 */
using System;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner
{
	public class AndroidDesignerOutlinePanelDataSource : DesignerSurfaceOutlinePanelDatasource
	{
		new AndroidDesignerSession Session {
			get { return (AndroidDesignerSession)base.Session; }
		}

		public AndroidDesignerOutlinePanelDataSource (AndroidDesignerSurface surface) : base (surface)
		{
		}

		public override DesignerItem[] RootItems
		{
			get
			{
				if (Session?.RootItem == null) return Array.Empty<DesignerItem>();
				return base.RootItems;
			}
		}

		protected override void SetSession (DesignerSession session)
		{
			// Unsubscribing before switching stops a replaced session from still reloading this
			// panel.
			if (Session != null) {
				Session.ViewLoaded -= RaiseReloadPanel;
			}
			base.SetSession (session);
			if (Session != null) {
				Session.ViewLoaded += RaiseReloadPanel;
			}
		}
	}
}
