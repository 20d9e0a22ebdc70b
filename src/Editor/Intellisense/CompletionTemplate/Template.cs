/*
 * A snippet that an element item inserts: the tag name, one line for each attribute to fill in
 * (its text up to the value and what follows the value), and the end that closes the tag. When the
 * character after the caret is already a ">", the end leaves its own ">" out.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Xamarin.AndroidDesigner.Editor.Intellisense.CompletionTemplate
{
	public readonly struct TemplateItem
	{
		public TemplateItem (string text, string end)
		{
			Text = text;
			End = end;
		}

		public string Text { get; }
		public string End { get; }
		public bool IsDefault => Text == null;
	}

	public class Template
	{
		public Template (string text, ImmutableArray<TemplateItem> items, string end, bool followedByGreaterThan)
		{
			Text = text;
			Items = items;
			End = followedByGreaterThan ? end.TrimEnd ('>') : end;
		}

		public string Text { get; }
		public ImmutableArray<TemplateItem> Items { get; }
		public string End { get; }

		public override string ToString () => Text + string.Concat (Items.Select (i => i.Text + i.End)) + End;
	}
}
