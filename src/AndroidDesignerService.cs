/*
 * The designer's start, as the IDE calls it when it opens an Android XML document. It finds the
 * Android project (the nearest folder above the file that holds res/), keeps one DesignerProject
 * and one AndroidDesignerSession per project, and stores them in the buffer's properties under the
 * keys that the editor parts read, with the embedded widget catalogue as the project's completion
 * engine. A layout also gets its LayoutInfo there, and its diagnostics start running with the
 * composed analyzers. The embedded Android target serves the completion schemas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Diagnostics;
using Xamarin.AndroidDesigner.Editor;
using Xamarin.AndroidDesigner.IO;
using ITextBuffer = Microsoft.VisualStudio.Text.ITextBuffer;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner
{
	[Export]
	public class AndroidDesignerService
	{
		readonly Dictionary<string, AndroidDesignerSession> sessions = new Dictionary<string, AndroidDesignerSession> (StringComparer.Ordinal);

		[ImportingConstructor]
		public AndroidDesignerService (DiagnosticRegistry registry)
		{
			Registry = registry;
			IdeInstance = this;
		}

		public static AndroidDesignerService IdeInstance { get; private set; }

		public DiagnosticRegistry Registry { get; }

		public AndroidTarget EmbeddedTarget { get; } = new AndroidTarget ();

		/// <summary>
		/// Starts the designer for an opened document; a file outside an Android project is left
		/// alone and gives null.
		/// </summary>
		public AndroidDesignerSession OpenDocument (ITextDocument document)
		{
			var directory = FindProjectDirectory (document.FilePath);
			if (directory == null)
				return null;

			if (!sessions.TryGetValue (directory, out var session)) {
				session = new AndroidDesignerSession (new DesignerProject (directory) { LayoutCompletionEngine = AndroidLayoutCompletionEngine.Embedded }, this);
				sessions.Add (directory, session);
				session.Project.Initialize ();
			}

			var buffer = document.TextBuffer;
			buffer.Properties ["_DesignerProject_"] = session.Project;
			if (buffer.ContentType.TypeName != "AndroidLayoutXml")
				return session;

			var layout = new LayoutInfo (new BaseProjectFile (buffer, document));
			session.AddLayout (layout);
			buffer.Properties ["_DesignerSession_"] = session;
			buffer.Properties ["_LayoutInfo_"] = layout;
			buffer.InitializeDiagnosticsExecution (session, Registry);
			return session;
		}

		/// <summary>
		/// The designer's side of a drag that the toolkit started.
		/// </summary>
		public DesignerDragOperation CreateDragOperation (Xwt.DragOperation operation) => new DesignerDragOperation (operation);

		static string FindProjectDirectory (string filePath)
		{
			for (var directory = Path.GetDirectoryName (Path.GetFullPath (filePath)); directory != null; directory = Path.GetDirectoryName (directory)) {
				if (Directory.Exists (Path.Combine (directory, "res")))
					return directory;
			}
			return null;
		}
	}
}
