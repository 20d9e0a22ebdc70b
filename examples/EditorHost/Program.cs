/*
 * A short example that plays the IDE's part: it composes the library's parts with the host editor
 * stand-in through MEF, opens the file given on the command line into a buffer the way the IDE
 * opens a document (files under res/layout are layouts, other XML files resources), starts the
 * designer on it and prints what the parts give.
 *
 *   open FILE           the element tree, with the number of attributes of each element
 *   diagnostics FILE    each diagnostic: id, severity, line:column and message
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using EditorHost.Services;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Xamarin.AndroidDesigner;
using Xamarin.AndroidDesigner.Editor;
using Xamarin.AndroidDesigner.Xml;

namespace EditorHost
{
	class Program
	{
		static int Main (string [] args)
		{
			if (args.Length < 2) {
				Console.Error.WriteLine ("usage: EditorHost open|diagnostics FILE");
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
			default:
				Console.Error.WriteLine ("unknown command " + args [0]);
				return 2;
			}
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
				new AssemblyCatalog (typeof (HostTextBuffer).Assembly));
			Container = new CompositionContainer (catalog, CompositionOptions.DisableSilentRejection);
		}

		public CompositionContainer Container { get; }

		public T Get<T> () => Container.GetExportedValue<T> ();

		public ITextDocument Open (string path)
		{
			var directory = Path.GetFileName (Path.GetDirectoryName (Path.GetFullPath (path)));
			var contentType = Get<IContentTypeRegistryService> ().GetContentType (directory.StartsWith ("layout", StringComparison.Ordinal) ? "AndroidLayoutXml" : "AndroidResourceXml");
			var document = Get<ITextDocumentFactoryService> ().CreateAndLoadTextDocument (path, contentType);
			Get<AndroidDesignerService> ().OpenDocument (document);
			return document;
		}
	}
}
