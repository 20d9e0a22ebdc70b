/*
 * Quick fixes as the editor reaches them: the suggested actions at a diagnostic's position, one
 * chosen by its title and invoked, the edited text, and the diagnostic gone on the next run. Then
 * the rules of the analyzers that the fix providers name, on the cases that they must pass.
 */
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Editor;
using Xunit;

namespace AndroidLayoutEditor.Tests
{
	/// <summary>
	/// Each call of Open, Ids(string) and Fix starts a fresh project, so no test depends on edits
	/// made by another.
	/// </summary>
	public class FixesTests
	{
		const string LayoutPath = "res/layout/main.xml";

		/// <summary>
		/// The content is wrapped by TestProject.Layout before being written, so the layout holds
		/// more than the given elements.
		/// </summary>
		static (TestProject Project, ITextBuffer Buffer) Open (string content)
		{
			var project = new TestProject ();
			project.Write (LayoutPath, TestProject.Layout (content));
			return (project, project.Open (LayoutPath));
		}

		static string [] Ids (ITextBuffer buffer)
			=> buffer.GetAnalyzerExecutorRegistration ().CurrentValue.Diagnostics.Select (d => d.Info.Id).ToArray ();

		/// <summary>
		/// Used for cases that must report, or must not report, an id without applying a fix.
		/// </summary>
		static string [] Ids (string content) => Ids (Open (content).Buffer);

		/// <summary>
		/// Invokes the fix with the title offered at the start of the first occurrence of
		/// <paramref name="at"/>, checks that one diagnostic with the id is gone, and returns the text.
		/// </summary>
		static string Fix (string content, string at, string id, string title)
		{
			var (project, buffer) = Open (content);
			// Other diagnostics with the same id may remain, so the check is for exactly one
			// fewer, not for none.
			var before = Ids (buffer).Count (i => i == id);
			// IndexOf finds the first occurrence, so each at text is chosen to occur first at the
			// element or value under test.
			var actions = project.Host.SuggestedActions (buffer, buffer.CurrentSnapshot.GetText ().IndexOf (at));
			// First throws when no action has that exact title.
			actions.First (a => a.DisplayText == title).Invoke (CancellationToken.None);
			// The diagnostics are read again right after invoking, so the fix's edit must already
			// have been analyzed.
			Assert.Equal (before - 1, Ids (buffer).Count (i => i == id));
			return buffer.CurrentSnapshot.GetText ();
		}

		[Fact]
		public void EditTextFixesSetTheInputTypeThatTheIdNames ()
		{
			// An id naming a PIN with a numeric input type is switched to numberPassword.
			Assert.Contains (@"android:inputType=""numberPassword""", Fix (@"<EditText android:id=""@+id/pinNumber"" android:inputType=""number""/>", "number\"", "InputTypePIN", "Change 'inputType' to 'numberPassword'"));
			// The added inputType follows the existing id, with the value text.
			Assert.Contains (@"<EditText android:id=""@+id/name"" android:inputType=""text""/>", Fix (@"<EditText android:id=""@+id/name""/>", "EditText", "MissingInputType", "Add 'inputType' attribute"));
			Assert.Contains ("InputTypePhone", Ids (@"<EditText android:id=""@+id/home_tel""/>"));
			// An id naming a password with a password input type reports no InputType rule at all.
			Assert.DoesNotContain (Ids (@"<EditText android:id=""@+id/userPassword"" android:inputType=""textWebPassword""/>"), id => id.Contains ("InputType"));
		}

		[Fact]
		public void FragmentAndIncludeFixesAddTheMissingAttributes ()
		{
			// The new id is appended after name as @+id/fragment1.
			Assert.Contains (@"<fragment android:name=""a.B"" android:id=""@+id/fragment1""/>", Fix (@"<fragment android:name=""a.B""/>", "fragment", "MissingId", "Add 'id' attribute"));
			// A tag is enough to identify a fragment, so MissingId is not reported.
			Assert.DoesNotContain ("MissingId", Ids (@"<fragment android:tag=""t""/>"));

			// Only the missing height is added, as wrap_content, after the existing width.
			Assert.Contains (@"<include layout=""@layout/a"" android:layout_width=""match_parent"" android:layout_height=""wrap_content""/>", Fix (@"<include layout=""@layout/a"" android:layout_width=""match_parent""/>", "include", "IncludeLayoutParamsMissingHeight", "Add 'layout__height' attribute"));
			// A layout_margin alone counts as a layout param, so both sizes are reported missing.
			Assert.Contains ("IncludeLayoutParamsMissingWidthAndHeight", Ids (@"<include layout=""@layout/a"" android:layout_margin=""1dp""/>"));
			// An include with no layout params at all reports none of these rules.
			Assert.DoesNotContain (Ids (@"<include layout=""@layout/a""/>"), id => id.StartsWith ("IncludeLayoutParams"));
		}

		[Fact]
		public void AttributeFixesAddTheNamespaceTheDescriptionAndTheSizes ()
		{
			// The fix prefixes the bare attribute with android: and keeps its value.
			Assert.Contains (@"<Button android:text=""b""/>", Fix (@"<Button text=""b""/>", "text", "MissingAndroidNamespace", "Add Android namespace"));
			// The added description has the placeholder value "description".
			Assert.Contains (@"<ImageView android:contentDescription=""description""/>", Fix ("<ImageView/>", "ImageView", "ContentDescription", "Add 'contentDescription' attribute"));
			// Only the width is added, as match_parent.
			Assert.Contains (@"<Space android:layout_width=""match_parent""/>", Fix ("<Space/>", "Space", "RequiredSizeWidth", "Add 'layout__width' attribute"));
			// Only the root of the test layout lacks its sizes: a styled view and a merge need none.
			Assert.Equal (2, Ids (@"<TextView style=""@style/a""/><merge/>").Count (id => id.StartsWith ("RequiredSize")));
		}

		[Fact]
		public void LayoutFixesMendTheSizesAndTheOrientation ()
		{
			// The finding sits on the WebView, but the fix edits the parent: the height becomes
			// match_parent and a match_parent width is added.
			Assert.Contains (@"<FrameLayout android:layout_height=""match_parent"" android:layout_width=""match_parent""><WebView/>", Fix (@"<FrameLayout android:layout_height=""wrap_content""><WebView/></FrameLayout>", "WebView", "WebViewLayout", "Change parent width/height to 'match__parent'"));
			// Searching for the tag together with its first child picks this LinearLayout; with
			// two children the orientation added is horizontal.
			Assert.Contains (@"<LinearLayout android:orientation=""horizontal""><A/><B/>", Fix ("<LinearLayout><A/><B/></LinearLayout>", "LinearLayout><A", "Orientation", "Add 'orientation' attribute"));
			// In a vertical layout the weighted 0dp moves to the height, and the width becomes
			// match_parent.
			Assert.Contains (@"<B android:layout_weight=""1"" android:layout_width=""match_parent"" android:layout_height=""0dp""/>", Fix (@"<LinearLayout android:orientation=""vertical""><B android:layout_weight=""1"" android:layout_width=""0dp""/></LinearLayout>", "0dp", "Suspicious0dp", "Change 0dp dimension"));
			// Without an orientation the 0dp width with a weight is not reported.
			Assert.DoesNotContain ("Suspicious0dp", Ids (@"<LinearLayout><B android:layout_weight=""1"" android:layout_width=""0dp""/></LinearLayout>"));
			// The negative margin is set to 0dp.
			Assert.Contains (@"android:layout_marginTop=""0dp""", Fix (@"<B android:layout_marginTop=""-8dp""/>", "-8dp", "NegativeMargin", "Change margin value to 0dp"));
			// Inside a HorizontalScrollView the fill_parent width becomes wrap_content.
			Assert.Contains (@"<B android:layout_width=""wrap_content""/>", Fix (@"<HorizontalScrollView><B android:layout_width=""fill_parent""/></HorizontalScrollView>", "fill_parent", "ScrollViewSize", "Change attribute value to 'wrap__content'"));
			// A match_parent width inside a ScrollView is not reported.
			Assert.DoesNotContain ("ScrollViewSize", Ids (@"<ScrollView><B android:layout_width=""match_parent""/></ScrollView>"));
			// Both the opening and the closing tag are lowercased.
			Assert.Contains ("<merge></merge>", Fix ("<Merge></Merge>", "Merge", "WrongCase", "Decapitalize view tag"));
		}

		[Fact]
		public void SuppressFixAppendsTheIdToAnExistingToolsIgnore ()
		{
			// The id is appended to the existing tools:ignore list after a comma, rather than
			// added as a second attribute.
			var text = Fix (@"<TextView tools:ignore=""HardcodedSize"" android:textColor=""#F00""/>", "#F00", "HardcodedColor", "Suppress this warning");
			Assert.Contains (@"tools:ignore=""HardcodedSize,HardcodedColor""", text);
		}
	}
}
