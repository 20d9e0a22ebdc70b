/*
 * Layout diagnostics as the designer's start runs them: each analyzer's finding, the lint.xml
 * configuration (severity override, path ignore, baseline choice, later edits), tools:ignore on an
 * ancestor, and the run that follows a buffer edit.
 */
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Diagnostics;
using Xamarin.AndroidDesigner.Editor;
using Xunit;

namespace AndroidLayoutEditor.Tests
{
	/// <summary>
	/// Each test writes the layout into its project before opening it, and reads the diagnostics
	/// right after the open or an edit.
	/// </summary>
	public class DiagnosticsTests
	{
		const string LayoutPath = "res/layout/main.xml";

		/// <summary>
		/// The layouts here leave out sizes and orientation, which rules of their own report; those
		/// findings are left out.
		/// </summary>
		static Diagnostic [] Diagnostics (ITextBuffer buffer)
			=> buffer.GetAnalyzerExecutorRegistration ().CurrentValue.Diagnostics
				.Where (d => !d.Info.Id.StartsWith ("RequiredSize") && d.Info.Id != "Orientation").ToArray ();

		/// <summary>
		/// OrderBy is a stable sort, so findings with the same id keep their order, as the two
		/// HardcodedSize entries for 12sp and 4dip do.
		/// </summary>
		static (string Id, DiagnosticSeverity Severity, string Text) [] Findings (TestProject project, string layout)
		{
			project.Write (LayoutPath, layout);
			var buffer = project.Open (LayoutPath);
			return Diagnostics (buffer).Select (d => (d.Info.Id, d.Severity, buffer.CurrentSnapshot.GetText (d.Span))).OrderBy (f => f.Id).ToArray ();
		}

		[Fact]
		public void EachAnalyzerReportsItsFinding ()
		{
			// The expectations below show the reported text: the element name for element rules,
			// the value for value rules and the attribute name for the namespace rule; "0sp", the
			// ImageButton and requestFocus in the ListView must give nothing.
			var findings = Findings (new TestProject (), TestProject.Layout (@"
<TextView android:id=""@+id/a"" android:textColor=""#F00"" android:textSize=""12sp""/>
<TextView android:id=""@id/a"" android:textSize=""0sp"" android:padding=""4dip""/>
<ImageView android:contentDescription=""x"" android:hint=""y""/>
<ImageButton android:importantForAccessibility=""no""/>
<Button text=""b""/>
<ListView><requestFocus/></ListView>
<GridView><TextView/></GridView>"));

			Assert.Equal (new [] {
				("AdapterViewChildren", DiagnosticSeverity.Warning, "GridView"),
				("ContentDescription", DiagnosticSeverity.Warning, "ImageView"),
				("DuplicateIDs", DiagnosticSeverity.Error, "@id/a"),
				("HardcodedColor", DiagnosticSeverity.Info, "#F00"),
				("HardcodedSize", DiagnosticSeverity.Info, "12sp"),
				("HardcodedSize", DiagnosticSeverity.Info, "4dip"),
				("MissingAndroidNamespace", DiagnosticSeverity.Error, "text"),
			}, findings);
		}

		[Fact]
		public void LintConfigurationOverridesSeverityAndIgnoresPaths ()
		{
			// HardcodedColor is configured twice and the later severity, error, is the one
			// expected; HardcodedSize is ignored for this very path; MissingAndroidNamespace has
			// nothing to report here.
			var project = new TestProject (("lint.xml", @"<lint>
	<issue id=""HardcodedColor"" severity=""warning""/>
	<issue id=""HardcodedColor"" severity=""error""/>
	<issue id=""HardcodedSize""><ignore path=""res/layout/main.xml""/></issue>
	<issue id=""MissingAndroidNamespace"" severity=""fatal""/>
</lint>"));
			var findings = Findings (project, TestProject.Layout (@"<TextView android:textColor=""#F00"" android:textSize=""12sp""/>"));

			Assert.Equal (new [] { ("HardcodedColor", DiagnosticSeverity.Error, "#F00") }, findings);
		}

		[Fact]
		public void BaselineFileWinsOverLintXml ()
		{
			// Both files set HardcodedColor; the baseline's warning is the severity expected.
			var project = new TestProject (
				("lint.xml", @"<lint><issue id=""HardcodedColor"" severity=""error""/></lint>"),
				("lint-baseline.xml", @"<issues><issue id=""HardcodedColor"" severity=""warning""/></issues>"));
			var findings = Findings (project, TestProject.Layout (@"<TextView android:textColor=""#F00""/>"));

			Assert.Equal (DiagnosticSeverity.Warning, findings.Single ().Severity);
		}

		[Fact]
		public void ToolsIgnoreOnAnAncestorSuppressesTheListedIds ()
		{
			// The ignore list is comma-separated and reaches the ImageView two levels down, while
			// the ImageView outside the FrameLayout still reports ContentDescription.
			var findings = Findings (new TestProject (), TestProject.Layout (@"
<FrameLayout tools:ignore=""HardcodedColor,ContentDescription"">
	<FrameLayout><ImageView android:background=""#FFF""/></FrameLayout>
</FrameLayout>
<ImageView/>"));

			Assert.Equal (new [] { ("ContentDescription", DiagnosticSeverity.Warning, "ImageView") }, findings);
		}

		[Fact]
		public void EditsOfTheLayoutAndOfLintXmlAreSeenByTheNextRun ()
		{
			var project = new TestProject ();
			// With no lint configuration the colour finding has its default severity, Info.
			project.Write (LayoutPath, TestProject.Layout (@"<TextView android:textColor=""#F00""/>"));
			var buffer = project.Open (LayoutPath);
			Assert.Equal (DiagnosticSeverity.Info, Diagnostics (buffer).Single ().Severity);

			// lint.xml is written after the buffer is open; only the run after the next edit is
			// expected to see it.
			project.Write ("lint.xml", @"<lint><issue id=""HardcodedColor"" severity=""warning""/></lint>");
			var position = buffer.CurrentSnapshot.GetText ().IndexOf ("#F00");
			// A resource reference is not a hardcoded colour, so this run reports nothing.
			buffer.Replace (new Span (position, 4), "@color/red");
			Assert.Empty (Diagnostics (buffer));

			// The first edit grew the value from 4 to 10 characters, so the span now covers
			// "@color/red" starting at the same offset.
			buffer.Replace (new Span (position, "@color/red".Length), "#0F0");
			Assert.Equal (DiagnosticSeverity.Warning, Diagnostics (buffer).Single ().Severity);
		}
	}
}
