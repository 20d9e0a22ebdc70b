/*
 * Provides editor completion for Android XML. Two exported providers each hand out one lazily
 * created completion source per provider instance. The resource provider picks that source from
 * the file's name, the project's diagnostics configuration paths and the name of the containing
 * folder. The layout source builds element, attribute and attribute-value items from a completion
 * engine. It can wrap elements in a snippet that pre-fills layout_width and layout_height, and it
 * appends star-marked predicted items. Those predictions come from a static suggestion-processor
 * task that the first layout source starts, and they are added only once that task has produced a
 * processor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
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
using Microsoft.VisualStudio.Utilities;

using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Editor.Intellisense.CompletionTemplate;
using Xamarin.AndroidDesigner.Schema;
using Xamarin.Designer;
using Xamarin.Designer.Loggers;

namespace Xamarin.AndroidDesigner.Editor.Intellisense
{
	/// <summary>
	/// Serves layout buffers: the text view is ignored, so every view gets the same source
	/// instance.
	/// </summary>
	[Export (typeof (IAsyncCompletionSourceProvider))]
	[ContentType ("AndroidLayoutXml")]
	[ExportMetadata ("ContentType", "AndroidLayoutXml")]
	[Name ("Android Layout Completion Source Provider")]
	class LayoutAsyncCompletionSourceProvider : IAsyncCompletionSourceProvider
	{
		/// <summary>
		/// Built on first GetOrCreate, when the MEF imports are already set; building it in the
		/// constructor would read null imports.
		/// </summary>
		Lazy<LayoutAsyncCompletionSource> layoutCompletionSource;

		[Import]
		IEditorOptionsFactoryService EditorOptionsFactoryService { get; set; }

		[Import]
		IAsyncCompletionBroker CompletionBroker { get; set; }

		[Import]
		public JoinableTaskContext JoinableTaskContext { get; set; }

		[ImportMany]
		public IEnumerable<ICompletionSuggestionModelProvider> CompletionSuggestionProviders { get; set; }

		public LayoutAsyncCompletionSourceProvider ()
		{
			layoutCompletionSource = new Lazy<LayoutAsyncCompletionSource> (() => new LayoutAsyncCompletionSource (CompletionSuggestionProviders, EditorOptionsFactoryService, CompletionBroker, JoinableTaskContext.Factory));
		}

        public IAsyncCompletionSource GetOrCreate(ITextView textView)
        {
			return layoutCompletionSource.Value;
        }
    }
    /// <summary>
    /// Serves resource buffers by choosing one of six schema-backed sources per file; each source
    /// is created once, on first use.
    /// </summary>
    [Export(typeof(IAsyncCompletionSourceProvider))]
    [ContentType("AndroidResourceXml")]
    [ExportMetadata("ContentType", "AndroidResourceXml")]
    [Name("Android Resource Completion Source Provider")]
    class ResourceAsyncCompletionSourceProvider : IAsyncCompletionSourceProvider
    {
        /// <summary>
        /// Sources given a ready schema pass it directly and null for the async schema; the others
        /// pass null for the schema and a task that produces it.
        /// </summary>
        Lazy<SchemaAsyncCompletionSource> resourceCompletionSource;
        Lazy<SchemaAsyncCompletionSource> lintCompletionSource;
        Lazy<SchemaAsyncCompletionSource> manifestCompletionSource;
        Lazy<SchemaAsyncCompletionSource> drawableCompletionSource;
        Lazy<SchemaAsyncCompletionSource> mipmapCompletionSource;
        Lazy<SchemaAsyncCompletionSource> menuCompletionSource;

        [Import]
        ITextDocumentFactoryService TextDocumentFactoryService { get; set; }

        [Import]
        IEditorOptionsFactoryService EditorOptionsFactoryService { get; set; }

        [Import]
        IAsyncCompletionBroker CompletionBroker { get; set; }

        [Import]
        public JoinableTaskContext JoinableTaskContext { get; set; }

        public ResourceAsyncCompletionSourceProvider()
        {
            resourceCompletionSource = new Lazy<SchemaAsyncCompletionSource>(() => new SchemaAsyncCompletionSource(
                EditorOptionsFactoryService,
                CompletionBroker,
                JoinableTaskContext.Factory,
                AndroidResourceCompletionSchema.Instance,
                null));
            lintCompletionSource = new Lazy<SchemaAsyncCompletionSource>(() => new SchemaAsyncCompletionSource(
                EditorOptionsFactoryService,
                CompletionBroker,
                JoinableTaskContext.Factory,
                AndroidDiagnosticsConfCompletionSchema.Instance,
                null));
            // GetAsyncSchema runs only when this Lazy value is first built, so the target preload
            // starts when the first manifest file asks for completion.
            manifestCompletionSource = new Lazy<SchemaAsyncCompletionSource>(() => new SchemaAsyncCompletionSource(
                EditorOptionsFactoryService,
                CompletionBroker,
                JoinableTaskContext.Factory,
                null,
                GetAsyncSchema(t => t.ManifestCompletionSchema)));
            drawableCompletionSource = new Lazy<SchemaAsyncCompletionSource>(() => new SchemaAsyncCompletionSource(
                EditorOptionsFactoryService,
                CompletionBroker,
                JoinableTaskContext.Factory,
                null,
                GetAsyncSchema(t => t.DrawableCompletionSchema)));
            mipmapCompletionSource = new Lazy<SchemaAsyncCompletionSource>(() => new SchemaAsyncCompletionSource(
                EditorOptionsFactoryService,
                CompletionBroker,
                JoinableTaskContext.Factory,
                null,
                GetAsyncSchema(t => t.MipmapCompletionSchema)));
            menuCompletionSource = new Lazy<SchemaAsyncCompletionSource>(() => new SchemaAsyncCompletionSource(
                EditorOptionsFactoryService,
                CompletionBroker,
                JoinableTaskContext.Factory,
                null,
                GetAsyncSchema(t => t.MenuCompletionSchema)));
        }

        /// <summary>
        /// Reads the embedded target, moves to the main thread and awaits Preload before the
        /// selector picks a schema from the loaded target.
        /// </summary>
        async Task<CompletionSchema> GetAsyncSchema(Func<AndroidTarget, CompletionSchema> selector)
        {
            var target = AndroidDesignerService.IdeInstance.EmbeddedTarget;
            await JoinableTaskContext.Factory.SwitchToMainThreadAsync();
            await target.Preload();
            return selector(target);
        }

        /// <summary>
        /// The checks run in a fixed order: manifest name first, then lint configuration, then
        /// resource folders, with the generic resource schema as fallback. A lint file inside a
        /// drawable folder therefore gets the lint schema.
        /// </summary>
        public IAsyncCompletionSource GetOrCreate(ITextView textView)
        {
            var buffer = textView.TextBuffer;
            string path = null;
            if (TextDocumentFactoryService.TryGetTextDocument(buffer, out var doc) && doc != null)
            {
                path = doc.FilePath;
            }
            // A buffer with no document leaves path null; both GetFileName and GetDirectoryName
            // return null for null, so the names become empty and no name check matches.
            var fileName = System.IO.Path.GetFileName(path) ?? "";
            var parentFolder = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(path) ?? "");
            // The manifest is matched by exact, case-sensitive file name, whatever folder it sits
            // in.
            if (string.Equals(fileName, "AndroidManifest.xml", StringComparison.Ordinal))
            {
                return manifestCompletionSource.Value;
            }
            if (IsLintFile(buffer.GetDesignerProject(), path))
            {
                return lintCompletionSource.Value;
            }
            if (IsResourceSubdirectory(parentFolder, "drawable"))
            {
                return drawableCompletionSource.Value;
            }
            if (IsResourceSubdirectory(parentFolder, "mipmap"))
            {
                return mipmapCompletionSource.Value;
            }
            if (IsResourceSubdirectory(parentFolder, "menu"))
            {
                return menuCompletionSource.Value;
            }
            return resourceCompletionSource.Value;
        }

        static bool IsLintFile(DesignerProject project, string filePath)
            => project.DiagnosticConfPaths.Contains(filePath, PathEx.PathComparer);

        /// <summary>
        /// Matches the bare folder or a qualified variant: "drawable" and "drawable-hdpi" match,
        /// "drawables" does not, since a suffix must follow a hyphen.
        /// </summary>
        static bool IsResourceSubdirectory(string directoryName, string resourceType)
            => string.Equals(directoryName, resourceType, StringComparison.Ordinal) || directoryName.StartsWith(resourceType + "-", StringComparison.Ordinal);
    }

	/// <summary>
	/// Single-filter arrays for project and framework resources; the second CompletionFilter
	/// argument is the access key.
	/// </summary>
	static class CompletionFilters
	{
		public static readonly ImmutableArray<CompletionFilter> ProjectCompletionFilters = ImmutableArray.Create (
			new CompletionFilter (CompletionStrings.ProjectResourcesCategoryText, "p", new ImageElement (KnownImageIds.LocalResources)));

		public static readonly ImmutableArray<CompletionFilter> FrameworkCompletionFilters = ImmutableArray.Create (
			new CompletionFilter (CompletionStrings.FrameworkResourcesCategoryText, "f", new ImageElement (KnownImageIds.SystemResources)));
	}

	sealed class LayoutAsyncCompletionSource : AsyncCompletionSourceBase
	{
		/// <summary>
		/// Shared by all layout sources; LazyInitializer keeps only the first task stored, so later
		/// instances reuse it whatever providers they were given.
		/// </summary>
		static Task<CompletionSuggestionProcessor> suggestionProcessorLoader;

		public LayoutAsyncCompletionSource (IEnumerable<ICompletionSuggestionModelProvider> completionSuggestionProviders, IEditorOptionsFactoryService editorOptionsFactoryService, IAsyncCompletionBroker completionBroker, JoinableTaskFactory jtf)
			: base (editorOptionsFactoryService, completionBroker, jtf)
		{
			LazyInitializer.EnsureInitialized (ref suggestionProcessorLoader, () => CreateSuggestionProcessorAsync (completionSuggestionProviders));
		}

		/// <summary>
		/// When the feature flag is off, returns an already completed inert processor. Otherwise it
		/// appends the embedded model provider after the imported ones and starts the async load.
		/// </summary>
		static Task<CompletionSuggestionProcessor> CreateSuggestionProcessorAsync (IEnumerable<ICompletionSuggestionModelProvider> completionSuggestionProviders)
		{
			if (!FeatureHelper.XamAndroidIntellicode) {
				return Task.FromResult (CompletionSuggestionProcessor.Inert);
			}

			completionSuggestionProviders = completionSuggestionProviders.Append (new EmbeddedCompletionSuggestionModelProvider ());
			return CompletionSuggestionProcessor.CreateAsync (completionSuggestionProviders);
		}

		/// <summary>
		/// Lists elements from the engine and optionally attaches a snippet. It then appends
		/// predicted elements, whose failures are logged and swallowed so the plain items are still
		/// returned.
		/// </summary>
		protected override async Task<ImmutableArray<CompletionItem>> GetElementCompletionsAsync(
				SnapshotPoint triggerLocation,
				char followingChar,
				IXmlElementSyntax currentElement,
				IXmlElementSyntax parent,
				XmlDocumentSyntax document,
				CancellationToken token)
		{
			var engine = GetCompletionEngine (triggerLocation);
			IList<ClassDescriptor> elements = engine.GetElementCompletions (completeTag: true);
			var builder = ImmutableArray.CreateBuilder<CompletionItem> (elements.Count);

			var template = ImmutableArray<TemplateItem>.Empty;
			string endl = GetFormatPreferences (triggerLocation).EolMarker;

			bool useSnippets = GetOptionValue (triggerLocation, Options.UseTemplateSnippets.OptionKey);
			// A snippet needs the option on, a parent element, and layout params associated with
			// the parent's class descriptor.
			if (useSnippets && parent != null) {
				var parentName = parent?.Name;
				var parentDescriptor = parentName != null ? engine.GetClassDescriptor (parentName) : null;
				var parentLayoutParamsDescriptor = parentDescriptor?.GetAssociatedLayoutParams (engine);
				if (parentLayoutParamsDescriptor != null) {
					// Worked example: a current indent of 5 and an indent size of 4 give
					// indentChars 4 and attribute lines indented by 8.
					int indentChars = GetCurrentIndent (triggerLocation) - 1;
					int nextIndentChars = indentChars + GetFormatPreferences (triggerLocation).IndentSize;
					var prefix = CurrentAndroidPrefix (parent.AsNode);

					var layoutWidthLine = CreateAttributeTemplateItem (triggerLocation, parentLayoutParamsDescriptor, "layout_width", prefix, nextIndentChars, isLastAttribute: false);
					var layoutHeightLine = CreateAttributeTemplateItem (triggerLocation, parentLayoutParamsDescriptor, "layout_height", prefix, nextIndentChars, true);

					// Both attributes must exist in the layout params; a missing one yields a
					// default TemplateItem, and then no element gets a snippet.
					if (!layoutWidthLine.IsDefault && !layoutHeightLine.IsDefault) {
						template = ImmutableArray.Create (layoutWidthLine, layoutHeightLine);
					}
				}
			}

			foreach (ClassDescriptor element in elements) {
				Template templ = null;
				if (useSnippets && !template.IsDefaultOrEmpty) {
					// The snippet is offered only when no element is being edited or the element
					// has no attributes yet. The template also receives whether the character
					// after the caret is '>'.
					if (currentElement == null || !currentElement.Attributes.Any ()) {
						templ = new Template(element.TagName + endl, template, "/>", followingChar == '>');
					}
				}

				builder.Add (CreateXmlCompletionItem (element.TagName, null, templ, element.Description, AndroidCompletionType.Plain, XmlCompletionType.Element));
			}

			if (GetOptionValue (triggerLocation, Options.UseLayoutIntelliCode.OptionKey)) {
				try {
					await AddElementSuggestionsAsync (builder, parent, token);
				} catch (Exception ex) {
					Android.LogError ("IntelliCode model failed to load", ex);
				}
			}

			return builder.ToImmutable ();
		}

		/// <summary>
		/// Builds one snippet line for an attribute present on the descriptor. With prefix
		/// "android", width 8 and a non-last attribute, the text is the 8-char indent plus
		/// android:layout_width=" and the end is a quote plus the EOL marker. The last attribute
		/// gets no EOL.
		/// </summary>
		TemplateItem CreateAttributeTemplateItem (SnapshotPoint triggerLocation, ClassDescriptor classDescriptor, string attributeName, string prefix, int indentCharacters, bool isLastAttribute)
		{
			foreach (AttributeDescriptor attribute in classDescriptor.Properties) {
				if (string.Equals (attribute.Name, attributeName, StringComparison.Ordinal)) {
					var preferences = GetFormatPreferences (triggerLocation);
					var indent = preferences.GetIndent (indentCharacters);
					var end = isLastAttribute ? "" : preferences.EolMarker;

					var text = indent + prefix + ":" + attributeName + "=\"";

					return new TemplateItem (text, "\"" + end);
				}
			}
			// A default (IsDefault) item signals that the descriptor lacks this attribute.
			return default;
		}

		/// <summary>
		/// Returns nothing for an unnamed element. Otherwise it asks the engine for attributes
		/// given the element, its parent's name, the android prefix and the attributes already
		/// present.
		/// </summary>
		protected override async Task<ImmutableArray<CompletionItem>> GetAttributeCompletionsAsync(
				SnapshotPoint triggerLocation,
				IXmlElementSyntax element,
				XmlDocumentSyntax document,
				CancellationToken token)
		{
			string elementName = element?.Name;
			if (string.IsNullOrEmpty (elementName)) {
				return ImmutableArray<CompletionItem>.Empty;
			}

			var prefix = CurrentAndroidPrefix (element.AsNode);
			ImmutableDictionary<string, string> existingAtts = element.AsElement.Attributes.ToImmutableDictionary ();
			var data = new AndroidElementCompletionData(elementName, element.Parent?.Name, prefix);
			IList<AttributeDescriptor> attributes = GetCompletionEngine (triggerLocation).GetAttributeCompletions (data, existingAtts, true);
			var builder = ImmutableArray.CreateBuilder<CompletionItem> (attributes.Count);

			foreach (AttributeDescriptor attribute in attributes) {
				string name = attribute.Name;
				// hasPrefix is taken before any prefix is added, so only names that already
				// contained ':' become IdReference items.
				bool hasPrefix = name.IndexOf (':') != -1;
				// "style" and "layout" stay bare, as do all names when the prefix is empty. With
				// prefix "android", "text" becomes "android:text".
				if (!name.Equals ("style", StringComparison.Ordinal) &&
					!name.Equals ("layout", StringComparison.Ordinal) &&
					!string.IsNullOrEmpty (prefix) && !hasPrefix) {
					name = prefix + ":" + name;
				}
				AndroidCompletionType androidCompletion = hasPrefix ? AndroidCompletionType.IdReference : AndroidCompletionType.Plain;

				builder.Add (CreateXmlCompletionItem (name, null, null, attribute.Description, androidCompletion, XmlCompletionType.AttributeName));
			}

			if (GetOptionValue (triggerLocation, Options.UseLayoutIntelliCode.OptionKey)) {
				try {
					await AddAttributeSuggestionsAsync (builder, element, existingAtts, token);
				} catch (Exception ex) {
					Android.LogError ("IntelliCode model failed to load", ex);
				}
			}

			return builder.ToImmutable ();
		}

		/// <summary>
		/// Values for namespace declarations come from the engine's namespace lookup; all other
		/// values come from the attribute's descriptor.
		/// </summary>
		protected override async Task<ImmutableArray<CompletionItem>> GetAttributeValueCompletionsAsync (
				SnapshotPoint triggerLocation,
				IXmlElementSyntax parent,
				XmlAttributeSyntax attribute,
				XmlDocumentSyntax xmlDoc,
				CancellationToken token)
		{
			string elementName = parent?.Name;
			if (string.IsNullOrEmpty (elementName) || attribute?.NameNode == null) {
				return ImmutableArray<CompletionItem>.Empty;
			}

			var prefix = CurrentAndroidPrefix (parent.AsNode);
			var data = new AndroidElementCompletionData(elementName, parent.Parent?.Name, prefix);
			var attributeData = new AndroidAttributeCompletionData(attribute.NameNode?.LocalName, attribute.Name);

			// Matched case-insensitively. When the engine has no value for this namespace name,
			// control falls through to the descriptor lookup below.
			if (attributeData.FullName.StartsWith ("xmlns:", StringComparison.OrdinalIgnoreCase)) {
				var value = GetCompletionEngine (triggerLocation).GetNamespaceValueCompletion (attributeData.Name);
				if (value != null) {
					return ImmutableArray.Create (CreateXmlCompletionItem (value, null, null, null, AndroidCompletionType.Plain, XmlCompletionType.AttributeValue));
				}
			}

			var attributeDescriptor = GetCompletionEngine (triggerLocation).GetAttributeDescriptor (data, attributeData);

			return await GetAttributeDescriptorValueCompletionsAsync (triggerLocation, data.ElementName, attributeDescriptor, token);
		}

		/// <summary>
		/// Adds predicted child elements for the parent. Nothing is added without a parent or
		/// before the processor task has produced a processor, because the task is not awaited
		/// here.
		/// </summary>
		async Task AddElementSuggestionsAsync (ImmutableArray<CompletionItem>.Builder builder, IXmlElementSyntax parent, CancellationToken token)
		{
			string parentName = parent?.Name;
			if (parentName == null) {
				return;
			}

			// The model keys on qualified class names, so bare tags are qualified: "LinearLayout"
			// becomes "android.widget.LinearLayout", while "androidx.foo.Bar" stays as is.
			if (parentName.IndexOf ('.') == -1) {
				parentName = "android.widget." + parentName;
			}

			CompletionSuggestionProcessor suggestionProcessor = suggestionProcessorLoader?.GetIfCompleted ();
			if (suggestionProcessor == null) {
				return;
			}

			foreach ((string tag, _) in await suggestionProcessor.GetTagCompletionSuggestionsAsync (parentName, token)) {
				string label = tag;
				// The prefix is stripped so the predicted tag matches the form that layouts use;
				// the star text is what gets displayed, and the plain label is passed as the
				// second argument.
				if (label.StartsWith ("android.widget.", StringComparison.Ordinal)) {
					label = label.Substring ("android.widget.".Length);
				}

				builder.Add (CreateXmlCompletionItem (" ★ " + label, label, null, "Intellicode predicted element", AndroidCompletionType.Plain, XmlCompletionType.Element));
			}
		}

		/// <summary>
		/// Adds predicted attributes for the element in its parent context, passing the names of
		/// attributes already on the element.
		/// </summary>
		async Task AddAttributeSuggestionsAsync (
				ImmutableArray<CompletionItem>.Builder builder,
				IXmlElementSyntax element,
				ImmutableDictionary<string, string> existingAtts,
				CancellationToken token)
		{
			CompletionSuggestionProcessor suggestionProcessor = suggestionProcessorLoader?.GetIfCompleted ();
			if (suggestionProcessor == null) {
				return;
			}

			string elementName = element?.Name;
			if (elementName.IndexOf ('.') == -1) {
				elementName = "android.widget." + elementName;
			}
			var parentName = element.Parent?.Name;
			if (parentName != null) {
				if (parentName.IndexOf ('.') == -1) {
					parentName = "android.widget." + parentName;
				}
				// The key joins the qualified parent and element with '~': a TextView inside a
				// LinearLayout gives "android.widget.LinearLayout~android.widget.TextView".
				elementName = parentName + "~" + elementName;
			}

			foreach ((string att, _) in await suggestionProcessor.GetAttributeCompletionSuggestionsAsync (elementName, existingAtts.Keys, existingAtts.Count - 1, token)) {
				bool hasPrefix = att.IndexOf (':') != -1;
				builder.Add (CreateXmlCompletionItem (" ★ " + att, att, null, "Intellicode predicted attribute", hasPrefix ? AndroidCompletionType.IdReference : AndroidCompletionType.Plain, XmlCompletionType.AttributeName));
			}
		}
	}
}
