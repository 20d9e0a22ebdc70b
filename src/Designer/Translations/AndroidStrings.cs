/*
 * The user-facing texts of the Android designer's diagnostics: rule titles, descriptions,
 * explanations and categories. DuplicateIdAlreadyDefined formats its message from the id that is
 * defined twice.
 */
namespace Xamarin.Designer.Translations
{
	/// <summary>
	/// Each text is a property that returns a fixed English literal on every read, so callers
	/// always get the same wording. DuplicateIdAlreadyDefined is the one exception: it is an object
	/// that builds its message from an argument.
	/// </summary>
	public static class AndroidStrings
	{
		/// <summary>
		/// The three category names under which the rules below are filed. Each rule has a title
		/// and a description, and some also have an explanation or a help link.
		/// </summary>
		public static string AndroidAnalyzerCategoryAccessibilty => "Accessibility";
		public static string AndroidAnalyzerCategoryCorrectness => "Correctness";
		public static string AndroidAnalyzerCategoryDesign => "Design";

		/// <summary>
		/// The title, description, explanation and help link for an AdapterView whose children are
		/// written in the XML, such as a ListView with child elements.
		/// </summary>
		public static string AdapterViewWithChildrenTitle => "AdapterViews cannot have children in XML";
		public static string AdapterViewWithChildrenDescription => "This AdapterView has children declared in XML.";
		public static string AdapterViewWithChildrenExplanation => "AdapterViews such as ListView must be configured with data from Java code, such as a ListAdapter.";
		public static string AdapterViewWithChildrenHelpUrl => "https://developer.android.com/reference/android/widget/AdapterView.html";

		/// <summary>
		/// A single message with no title. It warns that a contentDescription hides the hint when
		/// an element sets both.
		/// </summary>
		public static string DoNotSetBothContentDescriptionAndHintMessage => "Do not set both contentDescription and hint: the contentDescription will mask the hint";

		public static string DuplicateIDsTitle => "Duplicate ids within a single layout";
		public static string DuplicateIdsWithinASingleLayoutDescription => "This id is already defined in this layout.";
		public static string DuplicateIdsWithinASingleLayoutExplanation => "Within a layout, id's should be unique since otherwise findViewById() can return an unexpected view.";
		/// <summary>
		/// Created once, when the class is first used. Callers get the message by calling
		/// AndroidStrings.DuplicateIdAlreadyDefined.Id (id), not by reading a string.
		/// </summary>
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

		public static string IncludeLayoutParamsTitle => "Ignored layout params on include";
		/// <summary>
		/// The three descriptions share the title above and cover three cases: both sizes missing,
		/// only layout_width missing, and only layout_height missing.
		/// </summary>
		public static string IncludeLayoutParamsMissingWidthAndHeightDescription => "Layout parameters on an include are ignored unless both layout_width and layout_height are set.";
		public static string IncludeLayoutParamsMissingWidthDescription => "Layout parameters on an include are ignored unless layout_width is also set.";
		public static string IncludeLayoutParamsMissingHeightDescription => "Layout parameters on an include are ignored unless layout_height is also set.";

		public static string InputTypeTitle => "Text field input type";
		public static string MissingInputTypeDescription => "This text field does not specify an inputType.";
		/// <summary>
		/// Each description pairs what the id suggests with the inputType that does not match it.
		/// The mismatches cover numbers, phone numbers, passwords, PINs, email addresses, web
		/// addresses and dates.
		/// </summary>
		public static string InputTypeNumberDescription => "The id suggests a number, but the inputType is not numeric.";
		public static string InputTypePhoneDescription => "The id suggests a phone number, but the inputType is not phone.";
		public static string InputTypePasswordDescription => "The id suggests a password, but the inputType is not a password type.";
		public static string InputTypePINDescription => "The id suggests a PIN, but the inputType is not numberPassword.";
		public static string InputTypeEmailDescription => "The id suggests an email address, but the inputType is not an email type.";
		public static string InputTypeURIDescription => "The id suggests a web address, but the inputType is not textUri.";
		public static string InputTypeDateDescription => "The id suggests a date, but the inputType is not a date type.";

		public static string MissingFragmentIdTitle => "Fragment without id";
		/// <summary>
		/// A fragment with neither an id nor a tag is flagged, because it cannot be restored when
		/// the activity is recreated.
		/// </summary>
		public static string MissingFragmentIdDescription => "This fragment has neither an id nor a tag, so it cannot be restored when the activity is recreated.";

		public static string RequiredSizeTitle => "Missing layout size";
		public static string RequiredSizeWidthDescription => "The required layout_width attribute is missing.";
		public static string RequiredSizeHeightDescription => "The required layout_height attribute is missing.";

		public static string WebViewLayoutTitle => "WebView in a wrap_content parent";
		public static string WebViewLayoutDescription => "A WebView should not be placed in a parent whose height is wrap_content.";

		public static string OrientationTitle => "Missing orientation";
		/// <summary>
		/// The description gives the default orientation, horizontal, so the user can see which way
		/// the children will be laid out.
		/// </summary>
		public static string OrientationDescription => "This LinearLayout has several children but no orientation; the default is horizontal.";
		public static string Suspicious0dpTitle => "Suspicious 0dp dimension";
		/// <summary>
		/// Flags a 0dp size in the direction that the parent LinearLayout does not weigh.
		/// </summary>
		public static string Suspicious0dpDescription => "This 0dp dimension is in the direction that the parent LinearLayout does not weigh.";

		public static string NegativeMarginTitle => "Negative margin";
		public static string NegativeMarginDescription => "Negative margins are not supported by every layout and may be clipped.";

		public static string ScrollViewSizeTitle => "ScrollView child size";
		public static string ScrollViewSizeDescription => "The child of a ScrollView should use wrap_content in the scrolling direction.";

		public static string WrongCaseTitle => "Wrong case of a layout tag";
		public static string WrongCaseDescription => "This special layout tag must be written in lower case.";

		/// <summary>
		/// Lets a message take an argument while callers still reach it through a property like the
		/// other texts.
		/// </summary>
		public class DuplicateIdMessage
		{
			/// <summary>
			/// Only the leading and trailing whitespace of the id is trimmed. For example, "
			/// @+id/name " gives "Duplicate id @+id/name, already defined earlier in this layout."
			/// A null id throws a NullReferenceException at Trim.
			/// </summary>
			public string Id (string id) => $"Duplicate id {id.Trim ()}, already defined earlier in this layout.";
		}
	}
}
