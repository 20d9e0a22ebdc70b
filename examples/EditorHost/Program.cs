/*
 * A short example that plays the IDE's part: it composes the library's parts with the host editor
 * stand-in through MEF, opens the file given on the command line into a buffer the way the IDE
 * opens a document (files under res/layout are layouts, other XML files resources), starts the
 * designer on it and prints what the parts give.
 *
 *   open FILE           the element tree, with the number of attributes of each element
 *   diagnostics FILE    each diagnostic: id, severity, line:column and message
 *   fixes FILE          each diagnostic's id and line:column, then the numbered fixes offered there
 *   fix FILE L:C N      applies the N-th fix offered at line L, column C and prints the new text
 *   classify FILE       each classified span (classification, line:column, text), then each colour
 *                       swatch (line:column, colour as #AARRGGBB)
 *   outline FILE        the outline panel's rows: number, depth and label
 *   drag FILE F T[:before|:after] [copy]
 *                       drags row F onto row T (into it, or before or after it) in the outline
 *                       panel, moving or copying the element, and prints the text or the refusal
 *   complete FILE L:C   the completion items offered with the caret at line L, column C, in the
 *                       editor's order: display text, insertion text and filters
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EditorHost.Services;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Utilities;
using Xamarin.AndroidDesigner;
using Xamarin.AndroidDesigner.Editor;
using Xamarin.AndroidDesigner.Editor.Adornments;
using Xamarin.AndroidDesigner.Xml;
using Xwt.Headless;

namespace EditorHost
{
	class Program
	{
		static int Main (string [] args)
		{
			if (args.Length < 2) {
				Console.Error.WriteLine ("usage: EditorHost open|diagnostics|fixes|classify|outline FILE, fix|complete FILE LINE:COLUMN [N], or drag FILE FROM TO[:before|:after] [copy]");
				return 2;
			}

			var host = new Host ();
			var document = host.Open (args [1]);
			var buffer = document.TextBuffer;
			switch (args [0]) {
			case "open":
				PrintItem (buffer.GetAndroidXmlDocument ()?.Root, "");
				return 0;
			case "diagnostics":
				foreach (var diagnostic in buffer.GetAnalyzerExecutorRegistration ().CurrentValue?.Diagnostics ?? default) {
					var (line, column) = buffer.CurrentSnapshot.GetLineAndColumnFromOffset (diagnostic.Span.Start);
					Console.WriteLine ($"{diagnostic.Info.Id} {diagnostic.Severity} {line + 1}:{column + 1} {diagnostic.Message}");
				}
				return 0;
			case "fixes":
				foreach (var diagnostic in buffer.GetAnalyzerExecutorRegistration ().CurrentValue?.Diagnostics ?? default) {
					var (line, column) = buffer.CurrentSnapshot.GetLineAndColumnFromOffset (diagnostic.Span.Start);
					Console.WriteLine ($"{diagnostic.Info.Id} {line + 1}:{column + 1}");
					var number = 0;
					foreach (var action in host.SuggestedActions (buffer, diagnostic.Span.Start))
						Console.WriteLine ($"  {++number} {action.DisplayText}");
				}
				return 0;
			case "fix":
				if (args.Length < 4) {
					Console.Error.WriteLine ("usage: EditorHost fix FILE LINE:COLUMN N");
					return 2;
				}
				var chosen = host.SuggestedActions (buffer, Offset (buffer, args [2])).ElementAtOrDefault (int.Parse (args [3]) - 1);
				if (chosen == null) {
					Console.Error.WriteLine ("no such fix at " + args [2]);
					return 1;
				}
				chosen.Invoke (CancellationToken.None);
				Console.Write (buffer.CurrentSnapshot.GetText ());
				return 0;
			case "classify":
				var snapshot = buffer.CurrentSnapshot;
				foreach (var tag in host.Classify (buffer)) {
					var (line, column) = snapshot.GetLineAndColumnFromOffset (tag.Span.Start);
					Console.WriteLine ($"{tag.Tag.ClassificationType.Classification} {line + 1}:{column + 1} {tag.Span.GetText ().Replace ("\n", "\\n")}");
				}
				foreach (var swatch in Host.ColorSwatches (buffer)) {
					var (line, column) = snapshot.GetLineAndColumnFromOffset (swatch.Position);
					var color = swatch.Color;
					Console.WriteLine ($"swatch {line + 1}:{column + 1} #{(int)Math.Round (color.Alpha * 255):X2}{(int)Math.Round (color.Red * 255):X2}{(int)Math.Round (color.Green * 255):X2}{(int)Math.Round (color.Blue * 255):X2}");
				}
				return 0;
			case "outline":
				var (_, tree) = host.Outline (buffer);
				for (var row = 0; row < tree.Rows.Count; row++)
					Console.WriteLine ($"{row} {new string (' ', 2 * tree.GetDepth (tree.Rows [row]))}{tree.GetValue (tree.Rows [row], 1)}");
				return 0;
			case "drag":
				if (args.Length < 4) {
					Console.Error.WriteLine ("usage: EditorHost drag FILE FROM TO[:before|:after] [copy]");
					return 2;
				}
				var target = args [3].Split (':');
				if (!host.Drag (buffer, int.Parse (args [2]), int.Parse (target [0]), target.ElementAtOrDefault (1), args.ElementAtOrDefault (4) == "copy")) {
					Console.WriteLine ("drop refused");
					return 1;
				}
				Console.Write (buffer.CurrentSnapshot.GetText ());
				return 0;
			case "complete":
				if (args.Length < 3) {
					Console.Error.WriteLine ("usage: EditorHost complete FILE LINE:COLUMN");
					return 2;
				}
				foreach (var item in host.Complete (buffer, Offset (buffer, args [2])))
					Console.WriteLine ($"{item.DisplayText}\t{item.InsertText.Replace ("\n", "\\n")}\t{string.Join (",", item.Filters.Select (f => f.DisplayText))}");
				return 0;
			default:
				Console.Error.WriteLine ("unknown command " + args [0]);
				return 2;
			}
		}

		static int Offset (ITextBuffer buffer, string lineColumn)
		{
			var position = lineColumn.Split (':');
			return buffer.CurrentSnapshot.GetLineFromLineNumber (int.Parse (position [0]) - 1).Start.Position + int.Parse (position [1]) - 1;
		}

		static void PrintItem (AndroidXmlItem item, string indent)
		{
			if (item == null)
				return;
			Console.WriteLine ($"{indent}{item.Name} ({item.Attributes ().Count ()} attributes)");
			foreach (var child in item.Elements ())
				PrintItem (child, indent + "  ");
		}
	}

	/// <summary>
	/// The parts composed with the host stand-in, and the opening of a document.
	/// </summary>
	public class Host
	{
		public Host ()
		{
			var catalog = new AggregateCatalog (
				new AssemblyCatalog (typeof (AndroidDesignerService).Assembly),
				new AssemblyCatalog (typeof (HostTextBuffer).Assembly),
				new AssemblyCatalog (typeof (DefaultOptions).Assembly));
			Container = new CompositionContainer (catalog, CompositionOptions.DisableSilentRejection);
		}

		public CompositionContainer Container { get; }

		public T Get<T> () => Container.GetExportedValue<T> ();

		/// <summary>
		/// The suggested actions that the editor would show with the caret at the offset.
		/// </summary>
		public ISuggestedAction [] SuggestedActions (ITextBuffer buffer, int offset)
		{
			var source = Get<ISuggestedActionsSourceProvider> ().CreateSuggestedActionsSource (null, buffer);
			var range = new SnapshotSpan (buffer.CurrentSnapshot, offset, 0);
			return source.GetSuggestedActions (null, range, CancellationToken.None).SelectMany (set => set.Actions).ToArray ();
		}

		/// <summary>
		/// The classified spans of the whole buffer, as the editor gets them once the classifier
		/// has caught up with the buffer's current text.
		/// </summary>
		public IList<ITagSpan<IClassificationTag>> Classify (ITextBuffer buffer)
		{
			var classified = buffer.Properties.GetOrCreateSingletonProperty (() => {
				var tagger = Container.GetExportedValues<ITaggerProvider> ().Select (p => p.CreateTagger<IClassificationTag> (buffer)).First (t => t != null);
				var created = new Classified { Tagger = tagger };
				tagger.TagsChanged += (sender, e) => created.Snapshot = e.Span.Snapshot;
				return created;
			});
			var snapshot = buffer.CurrentSnapshot;
			var whole = new NormalizedSnapshotSpanCollection (new SnapshotSpan (snapshot, 0, snapshot.Length));
			// The first request starts the classification of a newly set up buffer.
			classified.Tagger.GetTags (whole);
			Get<JoinableTaskContext> ().Factory.Run (async () => {
				for (var waited = 0; classified.Snapshot != snapshot && waited < 10000; waited += 10)
					await Task.Delay (10);
			});
			return classified.Tagger.GetTags (whole).ToList ();
		}

		/// <summary>
		/// A buffer's classifier, with the last snapshot whose classification it has announced.
		/// </summary>
		class Classified
		{
			public ITagger<IClassificationTag> Tagger;
			public volatile ITextSnapshot Snapshot;
		}

		/// <summary>
		/// The colour swatches that the classifier has recorded in the buffer's properties.
		/// </summary>
		public static ImmutableList<ColorAdornmentSpan> ColorSwatches (ITextBuffer buffer)
			=> buffer.Properties.GetOrCreateSingletonProperty (() => new ObservableProperty<ImmutableList<ColorAdornmentSpan>> ()).CurrentValue ?? ImmutableList<ColorAdornmentSpan>.Empty;

		/// <summary>
		/// An outline panel on the buffer's designer session, as the IDE shows it, on the headless
		/// toolkit, with the backend of its tree.
		/// </summary>
		public (AndroidDesignerOutlinePanel Panel, TreeViewBackend Tree) Outline (ITextBuffer buffer)
		{
			if (Xwt.Toolkit.CurrentEngine == null)
				Xwt.Application.Initialize (typeof (HeadlessEngine).AssemblyQualifiedName);
			var panel = new AndroidDesignerOutlinePanel ();
			panel.SetSurface (new AndroidDesignerSurface (buffer.GetDesignerSession ()));
			return (panel, (TreeViewBackend)((CustomWidgetBackend)Xwt.Toolkit.CurrentEngine.GetSafeBackend (panel)).Content);
		}

		/// <summary>
		/// Drags the outline's row <paramref name="from"/> onto row <paramref name="to"/>: into it, or
		/// "before" or "after" it, copying or moving. Gives false when the drop is refused.
		/// </summary>
		public bool Drag (ITextBuffer buffer, int from, int to, string position = null, bool copy = false)
		{
			var (_, outline) = Outline (buffer);
			var bounds = outline.GetRowBounds (outline.Rows [to], false);
			var y = position == null ? bounds.Center.Y : position == "before" ? bounds.Top + 1 : bounds.Bottom - 1;
			return outline.Drag (from, new Xwt.Point (1, y), copy ? Xwt.DragDropAction.Copy : Xwt.DragDropAction.Move);
		}

		/// <summary>
		/// Runs the completion source that the provider for the buffer's content type gives, as the
		/// editor does when completion is invoked with the caret at the offset, on the host's main
		/// thread; the items come in the editor's order.
		/// </summary>
		public IList<CompletionItem> Complete (ITextBuffer buffer, int offset)
			=> Get<JoinableTaskContext> ().Factory.Run (async () => {
				var provider = Container.GetExports<IAsyncCompletionSourceProvider, IDictionary<string, object>> ()
					.First (e => (string)e.Metadata ["ContentType"] == buffer.ContentType.TypeName).Value;
				var source = provider.GetOrCreate (HostTextView.Create (buffer));
				var point = new SnapshotPoint (buffer.CurrentSnapshot, offset);
				var trigger = new CompletionTrigger (CompletionTriggerReason.Invoke, buffer.CurrentSnapshot);
				var start = source.InitializeCompletion (trigger, point, CancellationToken.None);
				if (start.Participation == CompletionParticipation.DoesNotProvideItems)
					return new List<CompletionItem> ();
				var context = await source.GetCompletionContextAsync (null, trigger, point, start.ApplicableToSpan, CancellationToken.None);
				return (IList<CompletionItem>)context.ItemList.OrderBy (item => item.SortText, StringComparer.Ordinal).ToList ();
			});

		public ITextDocument Open (string path)
		{
			var fullPath = Path.GetFullPath (path);
			var directory = Path.GetFileName (Path.GetDirectoryName (fullPath));
			var contentType = Get<IContentTypeRegistryService> ().GetContentType (directory.StartsWith ("layout", StringComparison.Ordinal) ? "AndroidLayoutXml" : "AndroidResourceXml");
			var document = Get<ITextDocumentFactoryService> ().CreateAndLoadTextDocument (fullPath, contentType);
			Get<AndroidDesignerService> ().OpenDocument (document);
			return document;
		}
	}
}
