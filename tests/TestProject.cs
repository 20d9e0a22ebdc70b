/*
 * Test helper: an Android project folder in the temporary directory, made from (path, text)
 * pairs, and its files opened through the example host as the IDE would open them.
 */
using System;
using System.IO;
using EditorHost;
using Microsoft.VisualStudio.Text;

namespace AndroidLayoutEditor.Tests
{
	class TestProject
	{
		public TestProject (params (string Path, string Text) [] files)
		{
			Directory = Path.Combine (Path.GetTempPath (), "android-editor-tests", Guid.NewGuid ().ToString ("N"));
			System.IO.Directory.CreateDirectory (Path.Combine (Directory, "res"));
			foreach (var (path, text) in files)
				Write (path, text);
		}

		public string Directory { get; }
		public Host Host { get; } = new Host ();

		public void Write (string path, string text)
		{
			var fullPath = Path.Combine (Directory, path);
			System.IO.Directory.CreateDirectory (Path.GetDirectoryName (fullPath));
			File.WriteAllText (fullPath, text);
		}

		public ITextBuffer Open (string path) => Host.Open (Path.Combine (Directory, path)).TextBuffer;

		/// <summary>
		/// A layout whose root declares the android and tools namespaces around the given content.
		/// </summary>
		public static string Layout (string content)
			=> "<LinearLayout xmlns:android=\"http://schemas.android.com/apk/res/android\" xmlns:tools=\"http://schemas.android.com/tools\">\n" + content + "\n</LinearLayout>\n";
	}
}
