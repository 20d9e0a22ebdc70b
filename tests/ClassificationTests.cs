/*
 * Classification as the editor gets it from the exported tagger: the classified spans of a
 * layout, resource references retagged as resource urls, colour swatches for literal colours and
 * for @color resources of the project (through a chain of references), their refresh after an
 * edit, the tags of several requested ranges, the swatch property after its disposal, resource
 * text in resource files, and the Android colour order of the colour parse.
 */
using System.Linq;
using Microsoft.VisualStudio.Text;
using EditorHost;
using Xamarin.AndroidDesigner.Editor;
using Xamarin.AndroidDesigner.Editor.Classification;
using Xamarin.Designer;
using Xunit;

namespace AndroidLayoutEditor.Tests
{
	/// <summary>
	/// Each test builds its own project with Open, so an edit or a classification in one test never
	/// carries into another.
	/// </summary>
	public class ClassificationTests
	{
		const string Colors = "<resources>\n<color name=\"primary\">#3F51B5</color>\n<color name=\"accent\">@color/primary</color>\n</resources>\n";

		/// <summary>
		/// The colours file is always listed first; the test that opens colors.xml passes Colors
		/// itself, so both entries for that path carry the same text.
		/// </summary>
		static (TestProject Project, ITextBuffer Buffer) Open (string path, string text)
		{
			var project = new TestProject (("res/values/colors.xml", Colors), (path, text));
			return (project, project.Open (path));
		}

		/// <summary>
		/// Each tag becomes its classification name, a space and the covered text, so the comment
		/// body " c " gives "axml - comment  c " with two spaces.
		/// </summary>
		static string [] Classified (TestProject project, ITextBuffer buffer)
			=> project.Host.Classify (buffer).Select (t => t.Tag.ClassificationType.Classification + " " + t.Span.GetText ()).ToArray ();

		static string [] Swatches (ITextBuffer buffer)
			=> Host.ColorSwatches (buffer).Select (s => buffer.CurrentSnapshot.GetText (s.Position, 4) + " " + s.Color.Red.ToString ("0.00")).ToArray ();

		[Fact]
		public void LayoutSpansAreClassifiedAndReferencesAreResourceUrls ()
		{
			var (project, buffer) = Open ("res/layout/main.xml", "<!-- c --><TextView a=\"v\" b=\"@string/x\" c=\"?attr/y\"/>");
			// The comment splits into opener, body and closer, each quote is its own span, and
			// both the @ and the ? values come out as resource urls rather than attribute values.
			Assert.Equal (new [] {
				"axml - comment <!--", "axml - comment  c ", "axml - comment -->",
				"axml - delimiter <", "axml - name TextView",
				"axml - attribute name a", "axml - delimiter =", "axml - attribute quotes \"", "axml - attribute value v", "axml - attribute quotes \"",
				"axml - attribute name b", "axml - delimiter =", "axml - attribute quotes \"", "axml - resource url @string/x", "axml - attribute quotes \"",
				"axml - attribute name c", "axml - delimiter =", "axml - attribute quotes \"", "axml - resource url ?attr/y", "axml - attribute quotes \"",
				"axml - delimiter />" }, Classified (project, buffer));
		}

		[Fact]
		public void ASpanPastTheEndOfOneRequestedRangeIsTaggedInTheNext ()
		{
			// With two spaces the text is '<' at 0, 'A' at 1, spaces at 2 and 3, and 'b' at 4.
			var (project, buffer) = Open ("res/layout/main.xml", "<A  b=\"v\"/>");
			// The tagger is read from the buffer's properties under its own type, so a
			// classification has to run first.
			project.Host.Classify (buffer);
			var snapshot = buffer.CurrentSnapshot;
			// The two ranges, 0–3 and 4–5, are kept apart by offset 3, so normalizing leaves two
			// spans; "<" and "A" fall in the first range and "b" in the second, and "=" at 5 lies
			// in neither.
			var ranges = new NormalizedSnapshotSpanCollection (new [] { new SnapshotSpan (snapshot, 0, 3), new SnapshotSpan (snapshot, 4, 1) });
			var tagger = buffer.Properties.GetProperty<AndroidXmlClassifier> (typeof (AndroidXmlClassifier));
			Assert.Equal (new [] { "<", "A", "b" }, tagger.GetTags (ranges).Select (t => t.Span.GetText ()));
		}

		[Fact]
		public void ADisposedPropertyStillTakesValuesAndSubscribers ()
		{
			// There is no assertion: the test passes only if subscribing and setting a value after
			// Dispose, and disposing a registration after the property, throw nothing.
			var property = new ObservableProperty<int> ();
			var registration = property.Subscribe (v => { });
			property.Dispose ();
			registration.Dispose ();
			property.Subscribe (v => { });
			property.CurrentValue = 1;
		}

		[Fact]
		public void SwatchesMarkLiteralAndResourceColoursAndFollowEdits ()
		{
			// @color/none is not defined in the colours file, so only two swatches are expected.
			var (project, buffer) = Open ("res/layout/main.xml", TestProject.Layout ("<View android:background=\"#F00\" android:textColor=\"@color/accent\" android:tint=\"@color/none\"/>"));
			project.Host.Classify (buffer);
			// "#F00" widens F to FF, red 255/255 = 1.00; accent resolves through primary to 63/255
			// ≈ 0.25.
			Assert.Equal (new [] { "#F00 1.00", "@col 0.25" }, Swatches (buffer));

			// The literal keeps its length, so the swatch stays at the same offset with red now
			// 0.00.
			buffer.Replace (new Span (buffer.CurrentSnapshot.GetText ().IndexOf ("#F00"), 4), "#00F");
			// Classifying again is what refreshes the swatches after the edit.
			project.Host.Classify (buffer);
			Assert.Equal (new [] { "#00F 0.00", "@col 0.25" }, Swatches (buffer));
		}

		[Fact]
		public void ResourceFileTextReferencesAreResourceUrlsWithSwatches ()
		{
			var (project, buffer) = Open ("res/values/colors.xml", Colors);
			Assert.Contains ("axml - resource url @color/primary", Classified (project, buffer));
			// "#3F5" is the first four characters of #3F51B5; the second swatch is the
			// @color/primary text inside accent, resolved to the same colour.
			Assert.Equal (new [] { "#3F5 0.25", "@col 0.25" }, Swatches (buffer));
		}

		[Fact]
		public void ColoursParseInAndroidOrderWithAlphaFirst ()
		{
			// The first pair of digits is alpha: 0x80 = 128/255 ≈ 0.502, hence the rounding before
			// comparing with 0.5.
			Assert.True (ImageUtil.TryParseColor ("#80FF0000", out var argb));
			Assert.Equal ((0.5, 1.0, 0.0), (System.Math.Round (argb.Alpha, 1), argb.Red, argb.Green));
			// Four digits read as ARGB with each digit doubled: 8 gives 0x88 = 136/255 ≈ 0.53,
			// which rounds to 0.5.
			Assert.True (ImageUtil.TryParseColor ("#8F00", out var shortArgb));
			Assert.Equal ((0.5, 1.0), (System.Math.Round (shortArgb.Alpha, 1), shortArgb.Red));
			// Three digits carry no alpha, which then comes out as 1.0.
			Assert.True (ImageUtil.TryParseColor ("#0F0", out var rgb));
			Assert.Equal ((1.0, 1.0), (rgb.Alpha, rgb.Green));
			// A five-digit value and a colour name are both rejected.
			Assert.False (ImageUtil.TryParseColor ("#12345", out _));
			Assert.False (ImageUtil.TryParseColor ("red", out _));
		}
	}
}
