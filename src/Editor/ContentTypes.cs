/*
 * The two content types of Android XML files that the editor parts are exported for: layouts and
 * the other resource files, both based on xml.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;

namespace Xamarin.AndroidDesigner.Editor
{
	static class ContentTypes
	{
		[Export, Name ("AndroidLayoutXml"), BaseDefinition ("xml")]
		internal static ContentTypeDefinition AndroidLayoutXml;

		[Export, Name ("AndroidResourceXml"), BaseDefinition ("xml")]
		internal static ContentTypeDefinition AndroidResourceXml;
	}
}
