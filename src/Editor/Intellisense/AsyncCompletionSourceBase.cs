/*
 * The editor's async completion plumbing shared by the layout and schema sources. It finds where
 * the caret stands from the text and the syntax tree: right after "<" or in an element's name, in a
 * start tag between attributes, or inside an attribute's quotes. It then asks the subclass for
 * element, attribute or attribute value items, and builds those items with their icon, filters,
 * insertion text (or snippet) and description.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Language.Xml;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Threading;

using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Editor.Intellisense.CompletionTemplate;
using Xamarin.AndroidDesigner.Resources;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Editor.Intellisense
{
	public enum XmlCompletionType
	{
		Element,
		AttributeName,
		AttributeValue,
	}

	static class CompletionStrings
	{
		public static string ProjectResourcesCategoryText => "Project resources";
		public static string FrameworkResourcesCategoryText => "Framework resources";
	}

	abstract class AsyncCompletionSourceBase : IAsyncCompletionSource
	{
		readonly IEditorOptionsFactoryService editorOptionsFactoryService;

		protected AsyncCompletionSourceBase (IEditorOptionsFactoryService editorOptionsFactoryService, IAsyncCompletionBroker completionBroker, JoinableTaskFactory jtf)
		{
			this.editorOptionsFactoryService = editorOptionsFactoryService;
		}

		protected abstract Task<ImmutableArray<CompletionItem>> GetElementCompletionsAsync (SnapshotPoint triggerLocation, char followingChar, IXmlElementSyntax currentElement, IXmlElementSyntax parent, XmlDocumentSyntax document, CancellationToken token);

		protected abstract Task<ImmutableArray<CompletionItem>> GetAttributeCompletionsAsync (SnapshotPoint triggerLocation, IXmlElementSyntax element, XmlDocumentSyntax document, CancellationToken token);

		protected abstract Task<ImmutableArray<CompletionItem>> GetAttributeValueCompletionsAsync (SnapshotPoint triggerLocation, IXmlElementSyntax parent, XmlAttributeSyntax attribute, XmlDocumentSyntax xmlDoc, CancellationToken token);

		/// <summary>
		/// What the caret is in: the kind of items, the element of the tag (and the attribute, for
		/// a value), and the span that the chosen item replaces.
		/// </summary>
		readonly record struct Context (XmlCompletionType Type, IXmlElementSyntax Element, XmlAttributeSyntax Attribute, Span Span);

		/// <summary>
		/// Looks back from the caret for the nearest "<" or ">": after a ">" the caret is in
		/// content and gets nothing. In a tag, text without white space is the element's name, a
		/// caret between an attribute's quotes is in its value, and otherwise it is between
		/// attributes.
		/// </summary>
		static Context? FindContext (SnapshotPoint triggerLocation, XmlDocumentSyntax document)
		{
			var snapshot = triggerLocation.Snapshot;
			int position = triggerLocation.Position;
			int open = position - 1;
			while (open >= 0 && snapshot [open] != '<' && snapshot [open] != '>')
				open--;
			if (open < 0 || snapshot [open] == '>')
				return null;
			var tag = snapshot.GetText (open + 1, position - open - 1);
			if (tag.StartsWith ("/", StringComparison.Ordinal) || tag.StartsWith ("!", StringComparison.Ordinal) || tag.StartsWith ("?", StringComparison.Ordinal))
				return null;
			var element = SyntaxLocator.FindNode (document, open).Ancestors ().OfType<IXmlElementSyntax> ().FirstOrDefault ();
			if (element == null)
				return null;
			if (!tag.Any (char.IsWhiteSpace))
				return new Context (XmlCompletionType.Element, element, null, WordSpan (snapshot, open + 1, position));
			var attribute = element.Attributes.FirstOrDefault (a => !a.ValueNode.StartQuoteToken.IsMissing && a.ValueNode.StartQuoteToken.End <= position && position <= a.ValueNode.ValueToken.End);
			if (attribute != null)
				return new Context (XmlCompletionType.AttributeValue, element, attribute, new Span (attribute.ValueNode.ValueToken.Start, attribute.ValueNode.ValueToken.FullWidth));
			int start = position;
			while (start > open && IsNameChar (snapshot [start - 1]))
				start--;
			return new Context (XmlCompletionType.AttributeName, element, null, WordSpan (snapshot, start, position));
		}

		static bool IsNameChar (char c) => char.IsLetterOrDigit (c) || c == ':' || c == '_' || c == '-' || c == '.';

		/// <summary>
		/// From the start through the caret and on over the rest of the name after it.
		/// </summary>
		static Span WordSpan (ITextSnapshot snapshot, int start, int position)
		{
			int end = position;
			while (end < snapshot.Length && IsNameChar (snapshot [end]))
				end++;
			return Span.FromBounds (start, end);
		}

		public CompletionStartData InitializeCompletion (CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
		{
			var context = FindContext (triggerLocation, triggerLocation.Snapshot.GetUpToDateXmlDocumentSyntax (token));
			if (context == null)
				return CompletionStartData.DoesNotParticipateInCompletion;
			return new CompletionStartData (CompletionParticipation.ProvidesItems, new SnapshotSpan (triggerLocation.Snapshot, context.Value.Span));
		}

		public async Task<CompletionContext> GetCompletionContextAsync (IAsyncCompletionSession session, CompletionTrigger trigger, SnapshotPoint triggerLocation, SnapshotSpan applicableToSpan, CancellationToken token)
		{
			var document = triggerLocation.Snapshot.GetUpToDateXmlDocumentSyntax (token);
			var context = FindContext (triggerLocation, document);
			if (context == null)
				return CompletionContext.Empty;
			var c = context.Value;
			var items = c.Type switch {
				XmlCompletionType.Element => await GetElementCompletionsAsync (triggerLocation, new SnapshotPoint (triggerLocation.Snapshot, c.Span.End).TryGetChar (), c.Element, c.Element.Parent, document, token),
				XmlCompletionType.AttributeName => await GetAttributeCompletionsAsync (triggerLocation, c.Element, document, token),
				_ => await GetAttributeValueCompletionsAsync (triggerLocation, c.Element, c.Attribute, document, token),
			};
			return new CompletionContext (items);
		}

		public Task<object> GetDescriptionAsync (IAsyncCompletionSession session, CompletionItem item, CancellationToken token)
			=> Task.FromResult<object> (item.Properties.TryGetProperty (typeof (string), out string description) ? description : null);

		protected AndroidLayoutCompletionEngine GetCompletionEngine (SnapshotPoint triggerLocation)
			=> triggerLocation.Snapshot.TextBuffer.GetCompletionEngine ();

		protected FormatPreferences GetFormatPreferences (SnapshotPoint triggerLocation)
			=> triggerLocation.Snapshot.TextBuffer.GetFormatPreferences (editorOptionsFactoryService);

		protected T GetOptionValue<T> (SnapshotPoint triggerLocation, EditorOptionKey<T> key)
			=> editorOptionsFactoryService.GetOptions (triggerLocation.Snapshot.TextBuffer).GetOptionValue (key);

		/// <summary>
		/// The column of the caret on its line, counted from 0, a tab reaching the next multiple of
		/// the tab size.
		/// </summary>
		protected int GetCurrentIndent (SnapshotPoint triggerLocation)
		{
			int tabSize = GetOptionValue (triggerLocation, DefaultOptions.TabSizeOptionId);
			var line = triggerLocation.GetContainingLine ();
			int column = 0;
			foreach (var c in triggerLocation.Snapshot.GetText (line.Start, triggerLocation - line.Start))
				column = c == '\t' ? (column / tabSize + 1) * tabSize : column + 1;
			return column;
		}

		/// <summary>
		/// The prefix that the node or one of its ancestors declares for the android namespace;
		/// "android" when none declares it.
		/// </summary>
		protected static string CurrentAndroidPrefix (SyntaxNode node)
			=> AndroidXmlItem.LookupPrefix (node.Ancestors ().Prepend (node).OfType<IXmlElementSyntax> ().FirstOrDefault (), AndroidNamespaces.Android) ?? "android";

		/// <summary>
		/// An item shows the display text, inserts the insertion text (the display text when there
		/// is none, or the snippet's whole text) and is filtered by what it inserts.
		/// </summary>
		protected CompletionItem CreateXmlCompletionItem (string displayText, string insertText, Template template, string description, AndroidCompletionType androidCompletionType, XmlCompletionType xmlCompletionType, ImmutableArray<CompletionFilter> filters = default)
		{
			var icon = xmlCompletionType switch {
				XmlCompletionType.Element => new ImageElement (KnownImageIds.XMLElement),
				XmlCompletionType.AttributeName => new ImageElement (KnownImageIds.XMLAttribute),
				_ => null,
			};
			insertText ??= displayText;
			var item = new CompletionItem (displayText, this, icon, filters.IsDefault ? ImmutableArray<CompletionFilter>.Empty : filters, "", template?.ToString () ?? insertText, displayText, insertText, ImmutableArray<ImageElement>.Empty);
			if (description != null)
				item.Properties.AddProperty (typeof (string), description);
			return item;
		}

		/// <summary>
		/// The attribute's enum or flag values, then "@type/name" references of the types it takes:
		/// the project's under the project filter, the framework's under the framework filter.
		/// </summary>
		protected async Task<ImmutableArray<CompletionItem>> GetAttributeDescriptorValueCompletionsAsync (SnapshotPoint triggerLocation, string elementName, AttributeDescriptor attribute, CancellationToken token)
		{
			if (attribute == null)
				return ImmutableArray<CompletionItem>.Empty;
			var builder = ImmutableArray.CreateBuilder<CompletionItem> ();
			foreach (var value in attribute.Values)
				builder.Add (CreateXmlCompletionItem (value, null, null, attribute.Name, AndroidCompletionType.Plain, XmlCompletionType.AttributeValue));
			var buffer = triggerLocation.Snapshot.TextBuffer;
			var project = buffer.GetDesignerProject ();
			if (project != null) {
				var scope = await AndroidResourceUtils.GetResourceScopeAsync (buffer.GetDesignerSession (), project);
				foreach (var value in scope.Values.Where (v => attribute.Takes (v.Type)).OrderBy (v => v.Type + "/" + v.Name, StringComparer.Ordinal))
					builder.Add (CreateXmlCompletionItem ("@" + value.Type + "/" + value.Name, null, null, value.Value, AndroidCompletionType.Plain, XmlCompletionType.AttributeValue, CompletionFilters.ProjectCompletionFilters));
			}
			foreach (var (type, name) in GetCompletionEngine (triggerLocation)?.FrameworkResources.Where (r => attribute.Takes (r.Type)) ?? Enumerable.Empty<(string, string)> ())
				builder.Add (CreateXmlCompletionItem ("@android:" + type + "/" + name, null, null, null, AndroidCompletionType.Plain, XmlCompletionType.AttributeValue, CompletionFilters.FrameworkCompletionFilters));
			return builder.ToImmutable ();
		}
	}
}
