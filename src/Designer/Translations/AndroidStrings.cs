/*
 * The user-facing texts of the Android designer's diagnostics: rule titles, descriptions,
 * explanations and categories. DuplicateIdAlreadyDefined formats its message from the id that is
 * defined twice.
 */
namespace Xamarin.Designer.Translations
{
	public static class AndroidStrings
	{
		public static string AndroidAnalyzerCategoryAccessibilty => "Accessibility";
		public static string AndroidAnalyzerCategoryCorrectness => "Correctness";
		public static string AndroidAnalyzerCategoryDesign => "Design";

		public static string AdapterViewWithChildrenTitle => "AdapterViews cannot have children in XML";
		public static string AdapterViewWithChildrenDescription => "This AdapterView has children declared in XML.";
		public static string AdapterViewWithChildrenExplanation => "AdapterViews such as ListView must be configured with data from Java code, such as a ListAdapter.";
		public static string AdapterViewWithChildrenHelpUrl => "https://developer.android.com/reference/android/widget/AdapterView.html";

		public static string DoNotSetBothContentDescriptionAndHintMessage => "Do not set both contentDescription and hint: the contentDescription will mask the hint";

		public static string DuplicateIDsTitle => "Duplicate ids within a single layout";
		public static string DuplicateIdsWithinASingleLayoutDescription => "This id is already defined in this layout.";
		public static string DuplicateIdsWithinASingleLayoutExplanation => "Within a layout, id's should be unique since otherwise findViewById() can return an unexpected view.";
		public static DuplicateIdMessage DuplicateIdAlreadyDefined { get; } = new DuplicateIdMessage ();

		public static string HardcodedColorTitle => "Hardcoded color";
		public static string HardcodedColorDescription => "Hardcoded color value; consider a @color resource instead.";
		public static string HardcodedSizeTitle => "Hardcoded size";
		public static string HardcodedSizeDescription => "Hardcoded size value; consider a @dimen resource instead.";

		public static string ImageWithoutContentDescriptionTitle => "Image without contentDescription";
		public static string ImageWithoutContentDescriptionDescription => "Missing contentDescription attribute on image.";
		public static string ImageWithoutContentDescriptionExplanation => "Non-textual widgets like ImageViews and ImageButtons should use the contentDescription attribute to give a textual description of the widget, so that screen readers can describe it.";

		public static string MissingAndroidNamespaceOnAttributeTitle => "Missing Android namespace";
		public static string MissingAndroidNamespaceOnAttributeDescription => "Attribute is missing the Android namespace prefix.";

		public class DuplicateIdMessage
		{
			public string Id (string id) => $"Duplicate id {id.Trim ()}, already defined earlier in this layout.";
		}
	}
}
