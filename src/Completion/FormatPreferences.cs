/*
 * How inserted XML is laid out, read from the editor options of a buffer: the line ending and the
 * indentation (size, and tabs or spaces).
 */
using Microsoft.VisualStudio.Text.Editor;

namespace Xamarin.AndroidDesigner.Completion
{
	public class FormatPreferences
	{
		public string EolMarker { get; set; } = "\n";
		public int IndentSize { get; set; } = 4;
		public bool ConvertTabsToSpaces { get; set; } = true;

		/// <summary>
		/// Whitespace reaching the given column: spaces, or tabs and then spaces for the rest.
		/// </summary>
		public string GetIndent (int columns)
			=> ConvertTabsToSpaces ? new string (' ', columns) : new string ('\t', columns / IndentSize) + new string (' ', columns % IndentSize);
	}

	public static class FormatPreferencesExtensions
	{
		public static FormatPreferences GetFormatPreferences (this IEditorOptions options) => new FormatPreferences {
			EolMarker = options.GetOptionValue (DefaultOptions.NewLineCharacterOptionId),
			IndentSize = options.GetOptionValue (DefaultOptions.IndentSizeOptionId),
			ConvertTabsToSpaces = options.GetOptionValue (DefaultOptions.ConvertTabsToSpacesOptionId),
		};
	}
}
