/*
 * Completion in resource, lint, manifest, drawable, mipmap and menu files from a completion
 * schema: the elements that stand under the current parent, the attributes of an element that it
 * does not have yet, and an attribute's values. The schema is given ready or as a task that loads
 * it, which is awaited on first use.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Language.Xml;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Threading;

using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Schema;

namespace Xamarin.AndroidDesigner.Editor.Intellisense
{
	sealed class SchemaAsyncCompletionSource : AsyncCompletionSourceBase
	{
		readonly Task<CompletionSchema> schema;

		public SchemaAsyncCompletionSource (IEditorOptionsFactoryService editorOptionsFactoryService, IAsyncCompletionBroker completionBroker, JoinableTaskFactory jtf, CompletionSchema schema, Task<CompletionSchema> asyncSchema)
			: base (editorOptionsFactoryService, completionBroker, jtf)
		{
			this.schema = schema != null ? Task.FromResult (schema) : asyncSchema;
		}

		ImmutableArray<CompletionItem> CreateItems (IEnumerable<string> names, XmlCompletionType type)
			=> names.Select (name => CreateXmlCompletionItem (name, null, null, null, AndroidCompletionType.Plain, type)).ToImmutableArray ();

		protected override async Task<ImmutableArray<CompletionItem>> GetElementCompletionsAsync (SnapshotPoint triggerLocation, char followingChar, IXmlElementSyntax currentElement, IXmlElementSyntax parent, XmlDocumentSyntax document, CancellationToken token)
			=> CreateItems ((await schema).GetElements (parent?.Name), XmlCompletionType.Element);

		protected override async Task<ImmutableArray<CompletionItem>> GetAttributeCompletionsAsync (SnapshotPoint triggerLocation, IXmlElementSyntax element, XmlDocumentSyntax document, CancellationToken token)
			=> CreateItems ((await schema).GetAttributes (element.Name).Where (name => !element.Attributes.Any (a => a.Name == name)), XmlCompletionType.AttributeName);

		protected override async Task<ImmutableArray<CompletionItem>> GetAttributeValueCompletionsAsync (SnapshotPoint triggerLocation, IXmlElementSyntax parent, XmlAttributeSyntax attribute, XmlDocumentSyntax xmlDoc, CancellationToken token)
			=> CreateItems ((await schema).GetValues (parent.Name, attribute.Name), XmlCompletionType.AttributeValue);
	}
}
