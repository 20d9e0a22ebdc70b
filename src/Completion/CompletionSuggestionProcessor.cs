/*
 * Predicted items of layout completion. A model provider hands over a suggestion model (the
 * library embeds one, SuggestionModel.txt): how often each child element stands under a parent
 * and each attribute on an element. The processor ranks by those counts the elements to offer
 * under a parent and the attributes, not yet written, to offer on an element. The inert processor
 * has no model and predicts nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.AndroidDesigner.Completion
{
	public interface ICompletionSuggestionModelProvider
	{
		/// <summary>
		/// The model's text, or null when this provider has none.
		/// </summary>
		Task<TextReader> GetModelAsync ();
	}

	public class EmbeddedCompletionSuggestionModelProvider : ICompletionSuggestionModelProvider
	{
		public Task<TextReader> GetModelAsync ()
			=> Task.FromResult<TextReader> (new StreamReader (typeof (EmbeddedCompletionSuggestionModelProvider).Assembly.GetManifestResourceStream ("Xamarin.AndroidDesigner.Completion.SuggestionModel.txt")));
	}

	public class CompletionSuggestionProcessor
	{
		/// <summary>
		/// How many predicted items are offered at most.
		/// </summary>
		const int MaxSuggestions = 3;

		readonly Dictionary<(string Kind, string Key), List<(string Name, int Count)>> counts = new Dictionary<(string Kind, string Key), List<(string Name, int Count)>> ();

		public static CompletionSuggestionProcessor Inert { get; } = new CompletionSuggestionProcessor (TextReader.Null);

		CompletionSuggestionProcessor (TextReader model)
		{
			for (var line = model.ReadLine (); line != null; line = model.ReadLine ()) {
				var words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length != 4 || line.StartsWith ("#", StringComparison.Ordinal))
					continue;
				if (!counts.TryGetValue ((words [0], words [1]), out var list))
					counts.Add ((words [0], words [1]), list = new List<(string Name, int Count)> ());
				list.Add ((words [2], int.Parse (words [3])));
			}
		}

		/// <summary>
		/// The model of the first provider that has one, providers that fail being passed over.
		/// </summary>
		public static async Task<CompletionSuggestionProcessor> CreateAsync (IEnumerable<ICompletionSuggestionModelProvider> providers)
		{
			foreach (var provider in providers) {
				try {
					using var model = await provider.GetModelAsync ();
					if (model != null)
						return new CompletionSuggestionProcessor (model);
				} catch (Exception ex) {
					Loggers.Android.LogError ("Completion suggestion model failed to load", ex);
				}
			}
			return Inert;
		}

		/// <summary>
		/// The likeliest children of the parent class, with the share of its children each is.
		/// </summary>
		public Task<IEnumerable<(string Tag, double Probability)>> GetTagCompletionSuggestionsAsync (string parentClass, CancellationToken token)
			=> Task.FromResult (Rank ("tag", parentClass, Enumerable.Empty<string> ()));

		/// <summary>
		/// The likeliest attributes of the element (PARENT~ELEMENT), without those it has; the
		/// model counts attributes whatever their place, so the index of the last attribute
		/// written does not change the ranking.
		/// </summary>
		public Task<IEnumerable<(string Attribute, double Probability)>> GetAttributeCompletionSuggestionsAsync (string element, IEnumerable<string> existingAttributes, int lastAttributeIndex, CancellationToken token)
			=> Task.FromResult (Rank ("attribute", element, existingAttributes));

		IEnumerable<(string, double)> Rank (string kind, string key, IEnumerable<string> exclude)
		{
			if (!counts.TryGetValue ((kind, key), out var list))
				return Enumerable.Empty<(string, double)> ();
			double total = list.Sum (e => e.Count);
			return list.Where (e => !exclude.Contains (e.Name)).OrderByDescending (e => e.Count).Take (MaxSuggestions).Select (e => (e.Name, e.Count / total)).ToList ();
		}
	}
}
