/*
 * Offers the fixes of the layout diagnostics as editor suggested actions. For a range of an
 * Android layout buffer the source takes the diagnostics of the buffer's current analyzer
 * registration that touch the range, hands them to every exported fix provider (several filter the
 * ids themselves rather than declaring them) and returns one set of DiagnosticFixSuggestedAction,
 * the highest priority first. A new analyzer registration tells the editor that the actions
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Xamarin.AndroidDesigner.Diagnostics;

namespace Xamarin.AndroidDesigner.Editor.Suggestions
{
	[Export (typeof (ISuggestedActionsSourceProvider))]
	[Name ("Android Layout Diagnostic Fixes")]
	[ContentType ("AndroidLayoutXml")]
	class DiagnosticFixSuggestedActionsSourceProvider : ISuggestedActionsSourceProvider
	{
		[ImportMany]
		IEnumerable<IDiagnosticFixProvider> FixProviders { get; set; }

		public ISuggestedActionsSource CreateSuggestedActionsSource (ITextView textView, ITextBuffer textBuffer)
		{
			return new DiagnosticFixSuggestedActionsSource (textBuffer, FixProviders.ToArray ());
		}

		class DiagnosticFixSuggestedActionsSource : ISuggestedActionsSource
		{
			readonly ITextBuffer buffer;
			readonly IDiagnosticFixProvider [] fixProviders;
			readonly IDisposable subscription;

			public DiagnosticFixSuggestedActionsSource (ITextBuffer buffer, IDiagnosticFixProvider [] fixProviders)
			{
				this.buffer = buffer;
				this.fixProviders = fixProviders;
				subscription = buffer.GetAnalyzerExecutorRegistration ().Subscribe (r => SuggestedActionsChanged?.Invoke (this, EventArgs.Empty));
			}

			public event EventHandler<EventArgs> SuggestedActionsChanged;

			IEnumerable<DiagnosticFix> GetFixes (SnapshotSpan range)
			{
				var layout = buffer.GetLayoutInfo ();
				var diagnostics = buffer.GetAnalyzerExecutorRegistration ().CurrentValue?.Diagnostics ?? default;
				if (layout == null || diagnostics.IsDefaultOrEmpty)
					return Enumerable.Empty<DiagnosticFix> ();
				var atRange = diagnostics.Where (d => range.Span.IntersectsWith (d.Span)).ToImmutableArray ();
				if (atRange.IsEmpty)
					return Enumerable.Empty<DiagnosticFix> ();
				var session = buffer.GetDesignerSession ();
				return fixProviders.SelectMany (p => p.GetFixesForDiagnostics (session, layout, atRange));
			}

			public IEnumerable<SuggestedActionSet> GetSuggestedActions (ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
			{
				var layout = buffer.GetLayoutInfo ();
				var actions = GetFixes (range).OrderByDescending (f => f.Priority).Select (f => new DiagnosticFixSuggestedAction (layout, f)).ToArray ();
				if (actions.Length == 0)
					return Enumerable.Empty<SuggestedActionSet> ();
				return new [] { new SuggestedActionSet (PredefinedSuggestedActionCategoryNames.CodeFix, actions) };
			}

			public Task<bool> HasSuggestedActionsAsync (ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
			{
				return Task.FromResult (GetFixes (range).Any ());
			}

			public bool TryGetTelemetryId (out Guid telemetryId)
			{
				telemetryId = Guid.Empty;
				return false;
			}

			public void Dispose ()
			{
				subscription.Dispose ();
			}
		}
	}
}
