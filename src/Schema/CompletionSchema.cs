/*
 * A completion schema: which elements stand under each parent (and at the root), which attributes
 * each element takes and the values of those attributes, read from one of the schema data files
 * embedded in the library. Each line of a file is ELEMENT [> CHILD...] [| ATTRIBUTE[=VALUE,...]
 * ...], and the children of "(root)" are the root elements. The resource schema serves res/values
 * files and the other resource files; the lint schema serves lint.xml and baselines and takes the
 * issue ids from the analyzers and the severities from the configuration reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.AndroidDesigner.Diagnostics;

namespace Xamarin.AndroidDesigner.Schema
{
	public class CompletionSchema
	{
		const string Root = "(root)";

		readonly Dictionary<string, (string [] Children, Dictionary<string, string []> Attributes)> elements = new Dictionary<string, (string [], Dictionary<string, string []>)> (StringComparer.Ordinal);

		/// <summary>
		/// The schema in the embedded data file Schema/NAME.txt.
		/// </summary>
		public CompletionSchema (string name)
		{
			using var reader = new StreamReader (typeof (CompletionSchema).Assembly.GetManifestResourceStream ("Xamarin.AndroidDesigner.Schema." + name + ".txt"));
			for (var line = reader.ReadLine (); line != null; line = reader.ReadLine ()) {
				if (line.StartsWith ("#", StringComparison.Ordinal) || string.IsNullOrWhiteSpace (line))
					continue;
				var parts = line.Split ('|');
				var head = parts [0].Split ('>');
				var attributes = parts.Length < 2 ? new Dictionary<string, string []> () : parts [1].Split (' ', StringSplitOptions.RemoveEmptyEntries)
					.Select (a => a.Split ('='))
					.ToDictionary (a => a [0], a => a.Length > 1 ? a [1].Split (',') : Array.Empty<string> (), StringComparer.Ordinal);
				elements.Add (head [0].Trim (), (head.Length < 2 ? Array.Empty<string> () : head [1].Split (' ', StringSplitOptions.RemoveEmptyEntries), attributes));
			}
		}

		/// <summary>
		/// The elements that may stand under the parent, or at the root when parent is null.
		/// </summary>
		public IEnumerable<string> GetElements (string parent)
			=> elements.TryGetValue (parent ?? Root, out var element) ? element.Children : Enumerable.Empty<string> ();

		public IEnumerable<string> GetAttributes (string element)
			=> elements.TryGetValue (element, out var e) ? e.Attributes.Keys : Enumerable.Empty<string> ();

		public virtual IEnumerable<string> GetValues (string element, string attribute)
			=> elements.TryGetValue (element, out var e) && e.Attributes.TryGetValue (attribute, out var values) ? values : Enumerable.Empty<string> ();
	}

	public static class AndroidResourceCompletionSchema
	{
		public static CompletionSchema Instance { get; } = new CompletionSchema ("Values");
	}

	public class AndroidDiagnosticsConfCompletionSchema : CompletionSchema
	{
		public static AndroidDiagnosticsConfCompletionSchema Instance { get; } = new AndroidDiagnosticsConfCompletionSchema ();

		AndroidDiagnosticsConfCompletionSchema () : base ("Lint")
		{
		}

		public override IEnumerable<string> GetValues (string element, string attribute)
		{
			if (element == "issue" && attribute == "severity")
				return DiagnosticConfiguration.ValidSeverities.Keys.OrderBy (s => s, StringComparer.Ordinal);
			if (element == "issue" && attribute == "id")
				return (AndroidDesignerService.IdeInstance?.Registry.Analyzers ?? Enumerable.Empty<IDiagnosticAnalyzer> ())
					.SelectMany (a => a.SupportedDiagnostics).Select (d => d.Id).Distinct ().OrderBy (id => id, StringComparer.Ordinal);
			return base.GetValues (element, attribute);
		}
	}
}
