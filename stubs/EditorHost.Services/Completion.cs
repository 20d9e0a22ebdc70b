/*
 * Stand-in for the host editor's text view and completion broker, which come with the IDE and
 * cannot run here. The text view is a view of one text buffer with nothing drawn: it answers its
 * buffer, snapshot and properties alone. The broker has no completion user interface, so it never
 * holds a session; the caller runs a completion source itself.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace EditorHost.Services
{
	public class HostTextView : DispatchProxy
	{
		ITextBuffer buffer;
		readonly PropertyCollection properties = new PropertyCollection ();

		public static ITextView Create (ITextBuffer buffer)
		{
			var view = Create<ITextView, HostTextView> ();
			((HostTextView)(object)view).buffer = buffer;
			return view;
		}

		protected override object Invoke (MethodInfo targetMethod, object [] args) => targetMethod.Name switch {
			"get_TextBuffer" => buffer,
			"get_TextSnapshot" => buffer.CurrentSnapshot,
			"get_Properties" => properties,
			_ => throw new NotSupportedException ("The host's text view stand-in draws nothing: " + targetMethod.Name),
		};
	}

	[Export (typeof (IAsyncCompletionBroker))]
	public class HostCompletionBroker : IAsyncCompletionBroker
	{
		public event EventHandler<CompletionTriggeredEventArgs> CompletionTriggered;

		public bool IsCompletionActive (ITextView textView) => false;
		public bool IsCompletionSupported (IContentType contentType) => false;
		public bool IsCompletionSupported (IContentType contentType, ITextViewRoleSet roles) => false;
		public IAsyncCompletionSession GetSession (ITextView textView) => null;
		public IAsyncCompletionSession TriggerCompletion (ITextView textView, CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token) => null;

		public Task<AggregatedCompletionContext> GetAggregatedCompletionContextAsync (ITextView textView, CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
			=> throw new NotSupportedException ("The host's completion broker stand-in has no sources of its own.");
	}
}
