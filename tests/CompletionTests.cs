/*
 * Completion as the editor runs it: in layouts the widget elements with their snippet, the
 * attributes that the element lacks, an attribute's values and the predicted items; in the other
 * Android files the items of the schema that the provider picks for the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Xamarin.AndroidDesigner.Editor.Intellisense;
using Xunit;

namespace AndroidLayoutEditor.Tests
{
	/// <summary>
	/// Every test opens a fresh project holding the file under test and a colours file.
	/// </summary>
	public class CompletionTests
	{
		/// <summary>
		/// The variable is set for the whole process once, before the first test of this class
		/// runs, and stays set for each test here, the ★ expectations included.
		/// </summary>
		static CompletionTests () => Environment.SetEnvironmentVariable ("XAM_ANDROID_INTELLICODE", "1");

		/// <summary>
		/// The bare "\t&lt;" line is the element completion point, the empty values of orientation,
		/// tools and background are the value points, and the apostrophe in "Don't" checks that
		/// completion still works after a value holding one.
		/// </summary>
		const string Layout = "<LinearLayout xmlns:android=\"http://schemas.android.com/apk/res/android\" xmlns:tools=\"\" android:orientation=\"\">\n"
			+ "\t<\n"
			+ "\t<Button android:text=\"Don't\" android:background=\"\"/>\n"
			+ "</LinearLayout>\n";

		static (TestProject Project, ITextBuffer Buffer) Open (string path, string text)
		{
			// The single project colour gives the one @color/primary item that the value test
			// looks for in the project category.
			var project = new TestProject ((path, text), ("res/values/colors.xml", "<resources><color name=\"primary\">#FF0000</color></resources>"));
			return (project, project.Open (path));
		}

		/// <summary>
		/// The items offered with the caret right after the first occurrence of the given text.
		/// </summary>
		static IList<CompletionItem> Complete (TestProject project, ITextBuffer buffer, string before)
			=> project.Host.Complete (buffer, buffer.CurrentSnapshot.GetText ().IndexOf (before, StringComparison.Ordinal) + before.Length);

		/// <summary>
		/// Only the display text is compared, so a ★ prefix is part of the name.
		/// </summary>
		static IEnumerable<string> Names (IEnumerable<CompletionItem> items) => items.Select (item => item.DisplayText);

		[Fact]
		public void ElementsAtLessThanInsertTheSizeSnippetOfTheParentsLayoutParams ()
		{
			var (project, buffer) = Open ("res/layout/main.xml", Layout);
			// The first "\t<" is the bare line, which comes before "\t<Button".
			var items = Complete (project, buffer, "\t<");
			var button = items.Single (item => item.DisplayText == "Button");
			// The snippet puts each size attribute on its own line, indented by eight spaces, with
			// either line ending accepted.
			Assert.Matches ("^Button\r?\n {8}android:layout_width=\"\"\r?\n {8}android:layout_height=\"\"/>$", button.InsertText);
			Assert.Contains ("include", Names (items));
			Assert.DoesNotContain ("ViewGroup", Names (items));
			// Inside the closing tag of the root nothing at all is offered.
			Assert.Empty (Complete (project, buffer, "\n</"));

			// The option is set only for this buffer's options; with snippets off the insert text
			// is the bare element name.
			project.Host.Get<IEditorOptionsFactoryService> ().GetOptions (buffer).SetOptionValue (Options.UseTemplateSnippets.OptionKey, false);
			Assert.Equal ("Button", Complete (project, buffer, "\t<").Single (item => item.DisplayText == "Button").InsertText);
		}

		[Fact]
		public void AttributesOfTheElementAndItsLayoutParamsLeaveOutThoseItHas ()
		{
			var (project, buffer) = Open ("res/layout/main.xml", Layout);
			// The caret sits after the space in the Button tag; layout_weight comes from the
			// parent LinearLayout's layout params.
			var names = Names (Complete (project, buffer, "<Button "));
			Assert.Contains ("android:textSize", names);
			Assert.Contains ("android:layout_weight", names);
			Assert.Contains ("tools:text", names);
			Assert.Contains ("style", names);
			// android:text is already on this Button, so it is left out; orientation is set on the
			// parent, not here.
			Assert.DoesNotContain ("android:text", names);
			Assert.DoesNotContain ("android:orientation", names);
			// The second caret sits after the quoted "Don't" value, still inside the tag.
			Assert.Contains ("android:textSize", Names (Complete (project, buffer, "Don't\" ")));
		}

		[Fact]
		public void ValuesAreEnumValuesResourcesSplitByFilterAndNamespaces ()
		{
			var (project, buffer) = Open ("res/layout/main.xml", Layout);
			// With the resource items filtered out, the enum values must be exactly these two, in
			// this order.
			Assert.Equal (new [] { "horizontal", "vertical" }, Names (Complete (project, buffer, "orientation=\"")).Where (n => !n.StartsWith ("@")));
			var background = Complete (project, buffer, "background=\"");
			// Each resource item carries exactly one filter, the project or framework category.
			Assert.Equal (CompletionStrings.ProjectResourcesCategoryText, background.Single (item => item.DisplayText == "@color/primary").Filters.Single ().DisplayText);
			Assert.Equal (CompletionStrings.FrameworkResourcesCategoryText, background.Single (item => item.DisplayText == "@android:color/black").Filters.Single ().DisplayText);
			// An xmlns:tools value offers a single item, the tools namespace.
			Assert.Equal ("http://schemas.android.com/tools", Names (Complete (project, buffer, "xmlns:tools=\"")).Single ());
		}

		[Fact]
		public void PredictedItemsComeFirstWhileTheOptionIsOn ()
		{
			var (project, buffer) = Open ("res/layout/main.xml", Layout);
			// A predicted item is the name behind a leading space, a star and a space.
			Assert.Equal (" ★ TextView", Names (Complete (project, buffer, "\t<")).First (n => n.Contains ("TextView")));
			Assert.StartsWith (" ★ ", Complete (project, buffer, "\t<").First ().DisplayText);
			var attributes = Names (Complete (project, buffer, "<Button "));
			Assert.Contains (" ★ android:layout_width", attributes);
			// android:text is present on the Button, so no starred item for it is expected.
			Assert.DoesNotContain (" ★ android:text", attributes);

			// Turning the option off for this buffer removes every starred item.
			project.Host.Get<IEditorOptionsFactoryService> ().GetOptions (buffer).SetOptionValue (Options.UseLayoutIntelliCode.OptionKey, false);
			Assert.DoesNotContain (Names (Complete (project, buffer, "\t<")), n => n.Contains ('★'));
		}

		/// <summary>
		/// Each row pairs a name the file's schema offers at the caret with a name it must not
		/// offer there, such as the root element inside itself or the value "Warning" in place of
		/// "warning".
		/// </summary>
		[Theory]
		[InlineData ("res/values/strings.xml", "<resources>\n\t<\n\t<string name=\"a\" />\n</resources>", "\t<", "string", "resources")]
		[InlineData ("res/values/strings.xml", "<resources>\n\t<string name=\"a\" />\n</resources>", "name=\"a\" ", "translatable", "name")]
		[InlineData ("lint.xml", "<lint>\n\t<issue id=\"\" severity=\"\" />\n</lint>", "severity=\"", "warning", "Warning")]
		[InlineData ("lint.xml", "<lint>\n\t<issue id=\"\" severity=\"\" />\n</lint>", "id=\"", "HardcodedColor", "warning")]
		[InlineData ("AndroidManifest.xml", "<manifest>\n\t<application>\n\t\t<\n\t</application>\n</manifest>", "\t\t<", "activity", "application")]
		[InlineData ("res/drawable-hdpi/x.xml", "<selector>\n\t<\n</selector>", "\t<", "item", "selector")]
		[InlineData ("res/mipmap/ic.xml", "<adaptive-icon>\n\t<\n</adaptive-icon>", "\t<", "foreground", "item")]
		[InlineData ("res/menu/main.xml", "<menu>\n\t<\n</menu>", "\t<", "group", "foreground")]
		public void OtherFilesGetTheItemsOfTheirSchema (string path, string text, string before, string offered, string notOffered)
		{
			var (project, buffer) = Open (path, text);
			var names = Names (Complete (project, buffer, before));
			Assert.Contains (offered, names);
			Assert.DoesNotContain (notOffered, names);
		}
	}
}
