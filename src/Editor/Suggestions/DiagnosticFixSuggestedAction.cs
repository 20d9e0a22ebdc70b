/*
 * Wraps one diagnostic fix for a layout as an editor suggested action: the fix's title is the
 * display text, and invoking it applies the fix to the stored layout with the caller's
 * cancellation token. It offers no icon, gesture text, nested action sets, preview or telemetry
 * id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Xamarin.AndroidDesigner.Diagnostics;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner.Editor.Suggestions
{
	class DiagnosticFixSuggestedAction : ISuggestedAction
	{
		readonly LayoutInfo layout;
		readonly DiagnosticFix fix;

		public DiagnosticFixSuggestedAction (LayoutInfo layout, DiagnosticFix fix)
		{
			this.layout = layout;
			this.fix = fix;
		}

		public string DisplayText { get { return fix.Title; } }

		public void Invoke (CancellationToken cancellationToken)
		{
			fix.Apply (layout, cancellationToken);
		}

		public void Dispose ()
		{
		}

		public ImageMoniker IconMoniker { get { return default (ImageMoniker); } }

		public string IconAutomationText { get { return null; } }

		public string InputGestureText { get { return null; } }

		public bool HasActionSets { get { return false; } }

		public bool HasPreview { get { return false; } }

		public Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync (CancellationToken cancellationToken)
		{
			// Matches HasActionSets being false: the completed task holds null rather than an
			// empty set.
			return Task.FromResult<IEnumerable<SuggestedActionSet>> (null);
		}

		public Task<object> GetPreviewAsync (CancellationToken cancellationToken)
		{
			return Task.FromResult<object> (null);
		}

		public bool TryGetTelemetryId (out Guid telemetryId)
		{
			// Returns false with an empty id, so no telemetry id is reported for this action.
			telemetryId = Guid.Empty;
			return false;
		}
	}
}
