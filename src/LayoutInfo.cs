/*
 * One layout file open in the editor: the XML document that follows its buffer, with the file it
 * was opened from and its path.
 */
using Xamarin.AndroidDesigner.IO;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner
{
	public class LayoutInfo : VisualStudioXmlDocument
	{
		public LayoutInfo (BaseProjectFile file) : base (file.Buffer)
		{
			File = file;
		}

		public BaseProjectFile File { get; }
		public string Path => File.Document.FilePath;
	}
}
