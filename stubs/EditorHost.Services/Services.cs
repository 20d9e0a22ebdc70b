/*
 * Stand-in for the host editor's services, which come with the IDE and cannot run here: content
 * types, text documents loaded from files, editor options with the defaults that
 * parts export, the classification type registry and the joinable task context. Each is exported
 * through MEF, so a container over the library and this assembly composes the real parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Utilities;

namespace EditorHost.Services
{
	class HostContentType : IContentType
	{
		public HostContentType (string name, IEnumerable<IContentType> baseTypes)
		{
			TypeName = name;
			BaseTypes = baseTypes.ToArray ();
		}

		public string TypeName { get; }
		public string DisplayName => TypeName;
		public IEnumerable<IContentType> BaseTypes { get; }

		/// <summary>
		/// Names match here without regard to case, for the type itself and for each of its base
		/// types.
		/// </summary>
		public bool IsOfType (string type) => string.Equals (type, TypeName, StringComparison.OrdinalIgnoreCase) || BaseTypes.Any (b => b.IsOfType (type));

		public override string ToString () => TypeName;
	}

	/// <summary>
	/// Knows text and xml, and the content types whose definitions the parts export.
	/// </summary>
	[Export (typeof (IContentTypeRegistryService))]
	public class HostContentTypeRegistry : IContentTypeRegistryService
	{
		readonly Dictionary<string, IContentType> types = new Dictionary<string, IContentType> (StringComparer.OrdinalIgnoreCase);

		[ImportingConstructor]
		public HostContentTypeRegistry ([ImportMany] IEnumerable<Lazy<ContentTypeDefinition, IDictionary<string, object>>> definitions)
		{
			UnknownContentType = AddContentType ("UNKNOWN", new string [0]);
			AddContentType ("text", new string [0]);
			AddContentType ("xml", new [] { "text" });
			foreach (var definition in definitions) {
				if (definition.Metadata.TryGetValue ("Name", out var name) && name is string typeName)
					AddContentType (typeName, definition.Metadata.TryGetValue ("BaseDefinition", out var bases) && bases is string [] baseNames ? baseNames : new string [0]);
			}
		}

		public IContentType UnknownContentType { get; }
		public IEnumerable<IContentType> ContentTypes => types.Values;

		public IContentType GetContentType (string typeName) => types.TryGetValue (typeName, out var type) ? type : null;

		/// <summary>
		/// A name that is already registered silently replaces the earlier type in this stub, where
		/// the editor's registry throws InvalidOperationException.
		/// </summary>
		public IContentType AddContentType (string typeName, IEnumerable<string> baseTypeNames)
		{
			var type = new HostContentType (typeName, baseTypeNames.Select (GetContentType));
			types [typeName] = type;
			return type;
		}

		public void RemoveContentType (string typeName) => types.Remove (typeName);
	}

	class HostTextDocument : ITextDocument
	{
		public HostTextDocument (ITextBuffer buffer, string filePath)
		{
			TextBuffer = buffer;
			FilePath = filePath;
			buffer.Properties [typeof (ITextDocument)] = this;
		}

		public string FilePath { get; }
		public ITextBuffer TextBuffer { get; }
		/// <summary>
		/// The document never becomes dirty in this stub, and UpdateDirtyState below does nothing.
		/// The editor's documents track edits to the buffer and raise DirtyStateChanged.
		/// </summary>
		public bool IsDirty => false;
		public DateTime LastSavedTime { get; }
		public DateTime LastContentModifiedTime => LastSavedTime;
		public Encoding Encoding { get; set; } = new UTF8Encoding (false);
		public bool IsReloading => false;

		public event EventHandler<EncodingChangedEventArgs> EncodingChanged;
		public event EventHandler<TextDocumentFileActionEventArgs> FileActionOccurred;
		public event EventHandler DirtyStateChanged;

		/// <summary>
		/// Saving throws NotSupportedException in this stub, whereas the editor's documents write
		/// the buffer to FilePath.
		/// </summary>
		public void Save () => throw new NotSupportedException ();
		public void SaveAs (string filePath, bool overwrite) => throw new NotSupportedException ();
		public void SaveAs (string filePath, bool overwrite, bool createFolder) => throw new NotSupportedException ();
		public void SaveAs (string filePath, bool overwrite, IContentType newContentType) => throw new NotSupportedException ();
		public void SaveAs (string filePath, bool overwrite, bool createFolder, IContentType newContentType) => throw new NotSupportedException ();
		public void SaveCopy (string filePath, bool overwrite) => throw new NotSupportedException ();
		public void SaveCopy (string filePath, bool overwrite, bool createFolder) => throw new NotSupportedException ();
		public void Rename (string newFilePath) => throw new NotSupportedException ();
		public ReloadResult Reload () => throw new NotSupportedException ();
		public ReloadResult Reload (EditOptions options) => throw new NotSupportedException ();
		public void SetEncoderFallback (EncoderFallback fallback) { }
		public void UpdateDirtyState (bool isDirty, DateTime lastContentModifiedTime) { }
		public void Dispose () => TextBuffer.Properties.RemoveProperty (typeof (ITextDocument));
	}

	/// <summary>
	/// Opens a file into a new buffer the way the IDE does; the document is kept in the buffer's
	/// properties under its type.
	/// </summary>
	[Export (typeof (ITextDocumentFactoryService))]
	public class HostTextDocumentFactoryService : ITextDocumentFactoryService
	{
		public event EventHandler<TextDocumentEventArgs> TextDocumentCreated;
		public event EventHandler<TextDocumentEventArgs> TextDocumentDisposed;

		public ITextDocument CreateAndLoadTextDocument (string filePath, IContentType contentType)
			=> CreateTextDocument (new HostTextBuffer (contentType, File.ReadAllText (filePath)), filePath);

		/// <summary>
		/// The encoding argument is ignored and no substitution is ever reported. File.ReadAllText
		/// picks the encoding from the byte order mark, or reads UTF-8 without one, while Encoding
		/// stays UTF-8 whatever the file used.
		/// </summary>
		public ITextDocument CreateAndLoadTextDocument (string filePath, IContentType contentType, Encoding encoding, out bool characterSubstitutionsOccurred)
		{
			characterSubstitutionsOccurred = false;
			return CreateAndLoadTextDocument (filePath, contentType);
		}

		public ITextDocument CreateAndLoadTextDocument (string filePath, IContentType contentType, bool attemptUtf8Detection, out bool characterSubstitutionsOccurred)
		{
			characterSubstitutionsOccurred = false;
			return CreateAndLoadTextDocument (filePath, contentType);
		}

		public ITextDocument CreateTextDocument (ITextBuffer textBuffer, string filePath)
		{
			var document = new HostTextDocument (textBuffer, filePath);
			TextDocumentCreated?.Invoke (this, new TextDocumentEventArgs (document));
			return document;
		}

		public bool TryGetTextDocument (ITextBuffer textBuffer, out ITextDocument textDocument)
			=> textBuffer.Properties.TryGetProperty (typeof (ITextDocument), out textDocument);
	}

	/// <summary>
	/// Options of one scope; a value not set here comes from the parent scope, and at the global
	/// scope from the exported option definitions.
	/// </summary>
	class HostEditorOptions : IEditorOptions
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();
		readonly IEnumerable<EditorOptionDefinition> definitions;

		public HostEditorOptions (IEditorOptions parent, IEnumerable<EditorOptionDefinition> definitions)
		{
			Parent = parent;
			this.definitions = definitions;
		}

		public IEditorOptions Parent { get; set; }
		public IEditorOptions GlobalOptions => Parent?.GlobalOptions ?? this;
		public IEnumerable<EditorOptionDefinition> SupportedOptions => definitions;

		public event EventHandler<EditorOptionChangedEventArgs> OptionChanged;

		public object GetOptionValue (string optionId)
		{
			if (values.TryGetValue (optionId, out var value))
				return value;
			if (Parent != null)
				return Parent.GetOptionValue (optionId);
			var definition = definitions.FirstOrDefault (d => d.Name == optionId);
			if (definition == null)
				throw new ArgumentException ("Unknown option " + optionId, nameof (optionId));
			return definition.DefaultValue;
		}

		public T GetOptionValue<T> (string optionId) => (T)GetOptionValue (optionId);
		public T GetOptionValue<T> (EditorOptionKey<T> key) => GetOptionValue<T> (key.Name);

		/// <summary>
		/// Any option id and value is stored here, and OptionChanged fires on every call. The
		/// editor's options throw for an option with no definition and raise the event only when
		/// the value changes.
		/// </summary>
		public void SetOptionValue (string optionId, object value)
		{
			values [optionId] = value;
			OptionChanged?.Invoke (this, new EditorOptionChangedEventArgs (optionId));
		}

		public void SetOptionValue<T> (EditorOptionKey<T> key, T value) => SetOptionValue (key.Name, value);

		public bool IsOptionDefined (string optionId, bool localScopeOnly)
			=> values.ContainsKey (optionId) || (!localScopeOnly && (Parent?.IsOptionDefined (optionId, false) ?? definitions.Any (d => d.Name == optionId)));

		public bool IsOptionDefined<T> (EditorOptionKey<T> key, bool localScopeOnly) => IsOptionDefined (key.Name, localScopeOnly);
		public bool ClearOptionValue (string optionId) => values.Remove (optionId);
		public bool ClearOptionValue<T> (EditorOptionKey<T> key) => ClearOptionValue (key.Name);
	}

	[Export (typeof (IEditorOptionsFactoryService))]
	public class HostEditorOptionsFactoryService : IEditorOptionsFactoryService
	{
		readonly IEnumerable<EditorOptionDefinition> definitions;

		[ImportingConstructor]
		public HostEditorOptionsFactoryService ([ImportMany] IEnumerable<EditorOptionDefinition> definitions)
		{
			this.definitions = definitions;
			GlobalOptions = new HostEditorOptions (null, definitions);
		}

		public IEditorOptions GlobalOptions { get; }

		public IEditorOptions CreateOptions () => new HostEditorOptions (GlobalOptions, definitions);

		public IEditorOptions GetOptions (IPropertyOwner scope)
			=> scope.Properties.GetOrCreateSingletonProperty (() => new HostEditorOptions (GlobalOptions, definitions));
	}

	class HostClassificationType : IClassificationType
	{
		public HostClassificationType (string classification, IEnumerable<IClassificationType> baseTypes)
		{
			Classification = classification;
			BaseTypes = baseTypes.ToArray ();
		}

		public string Classification { get; }
		public IEnumerable<IClassificationType> BaseTypes { get; }
		public bool IsOfType (string type) => Classification == type || BaseTypes.Any (b => b.IsOfType (type));
		public override string ToString () => Classification;
	}

	/// <summary>
	/// Knows the classification types whose definitions are exported by name; GetClassificationType
	/// gives null for any other name, as the editor does.
	/// </summary>
	[Export (typeof (IClassificationTypeRegistryService))]
	public class HostClassificationTypeRegistry : IClassificationTypeRegistryService
	{
		readonly Dictionary<string, IClassificationType> types = new Dictionary<string, IClassificationType> (StringComparer.OrdinalIgnoreCase);

		[ImportingConstructor]
		public HostClassificationTypeRegistry ([ImportMany] IEnumerable<Lazy<ClassificationTypeDefinition, IDictionary<string, object>>> definitions)
		{
			// Only the Name metadata is read, so every exported type here has no base types. The
			// editor links each one to its BaseDefinition types.
			foreach (var definition in definitions) {
				if (definition.Metadata.TryGetValue ("Name", out var name) && name is string typeName)
					CreateClassificationType (typeName, Enumerable.Empty<IClassificationType> ());
			}
		}

		public IClassificationType GetClassificationType (string type) => types.TryGetValue (type, out var result) ? result : null;

		public IClassificationType CreateClassificationType (string type, IEnumerable<IClassificationType> baseTypes)
			=> types [type] = new HostClassificationType (type, baseTypes);

		public IClassificationType CreateTransientClassificationType (IEnumerable<IClassificationType> baseTypes)
			=> new HostClassificationType (string.Join (" - ", baseTypes.Select (b => b.Classification)), baseTypes);

		public IClassificationType CreateTransientClassificationType (params IClassificationType [] baseTypes) => CreateTransientClassificationType ((IEnumerable<IClassificationType>)baseTypes);
		public ILayeredClassificationType GetClassificationType (ClassificationLayer layer, string type) => throw new NotSupportedException ();
		public ILayeredClassificationType CreateClassificationType (ClassificationLayer layer, string type, IEnumerable<IClassificationType> baseTypes) => throw new NotSupportedException ();
	}

	/// <summary>
	/// The host's one JoinableTaskContext, made on the thread that composes the parts.
	/// </summary>
	public class HostThreading
	{
		[Export]
		public JoinableTaskContext JoinableTaskContext { get; } = new JoinableTaskContext ();
	}
}
