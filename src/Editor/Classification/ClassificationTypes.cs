/*
 * The classification types that the XML classifiers ask the registry for, exported by name so
 * that the editor knows them.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace Xamarin.AndroidDesigner.Editor.Classification
{
	/// <summary>
	/// The fields are never assigned. Each is exported only for its Name attribute, and the
	/// registry finds a classification type by that exact string, so the string matters, not the
	/// field name.
	/// </summary>
	static class ClassificationTypes
	{
		/// <summary>
		/// No BaseDefinition is given here, so none of these types inherits formatting from another
		/// classification type.
		/// </summary>
		[Export, Name ("axml - text")]
		internal static ClassificationTypeDefinition Text;

		[Export, Name ("axml - delimiter")]
		internal static ClassificationTypeDefinition Delimiter;

		[Export, Name ("axml - attribute quotes")]
		internal static ClassificationTypeDefinition AttributeQuotes;

		[Export, Name ("axml - name")]
		internal static ClassificationTypeDefinition Name;

		[Export, Name ("axml - attribute name")]
		internal static ClassificationTypeDefinition AttributeName;

		[Export, Name ("axml - attribute value")]
		internal static ClassificationTypeDefinition AttributeValue;

		[Export, Name ("axml - processing instruction")]
		internal static ClassificationTypeDefinition ProcessingInstruction;

		[Export, Name ("axml - cdata section")]
		internal static ClassificationTypeDefinition CDataSection;

		[Export, Name ("axml - comment")]
		internal static ClassificationTypeDefinition Comment;

		/// <summary>
		/// The only name here not tied to an XML token kind.
		/// </summary>
		[Export, Name ("axml - resource url")]
		internal static ClassificationTypeDefinition ResourceUrl;
	}
}
