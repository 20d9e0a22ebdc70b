/*
 * The designer's outline panel as the IDE shows it: a row for each element of the layout, and
 * rows dragged onto others, which moves or copies the elements in the text, refuses a drop into
 * the dragged element itself or into a view that holds no children, and can be undone.
 */
using System.Linq;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Editor;
using Xunit;

namespace AndroidLayoutEditor.Tests
{
	public class OutlineTests
	{
		const string Layout = "<LinearLayout xmlns:android=\"http://schemas.android.com/apk/res/android\">\n"
			+ "\t<TextView android:id=\"@+id/title\"/>\n"
			+ "\t<FrameLayout android:id=\"@+id/frame\">\n\t</FrameLayout>\n"
			+ "</LinearLayout>\n";

		static (TestProject Project, ITextBuffer Buffer) Open ()
		{
			var project = new TestProject (("res/layout/main.xml", Layout));
			return (project, project.Open ("res/layout/main.xml"));
		}

		static string Text (ITextBuffer buffer) => buffer.CurrentSnapshot.GetText ();

		[Fact]
		public void OutlineShowsEachElementAndMovesOneIntoAnother ()
		{
			var (project, buffer) = Open ();
			var (_, tree) = project.Host.Outline (buffer);
			Assert.Equal (new [] { 0, 1, 1 }, tree.Rows.Select (tree.GetDepth));
			Assert.Contains ("TextView", tree.GetValue (tree.Rows [1], 1).ToString ());

			Assert.True (project.Host.Drag (buffer, 1, 2));
			var frame = Text (buffer).IndexOf ("<FrameLayout");
			Assert.True (frame < Text (buffer).IndexOf ("<TextView") && Text (buffer).IndexOf ("<TextView") < Text (buffer).IndexOf ("</FrameLayout>"));
			Assert.Single (Text (buffer).Split ("<TextView").Skip (1));
			(_, tree) = project.Host.Outline (buffer);
			Assert.Equal (new [] { 0, 1, 2 }, tree.Rows.Select (tree.GetDepth));

			Assert.True (buffer.GetDesignerSession ().Undo ());
			Assert.Equal (Layout, Text (buffer));
		}

		[Fact]
		public void DropsCopyReorderAndRefuseWhatCannotHoldTheElement ()
		{
			var (project, buffer) = Open ();
			Assert.True (project.Host.Drag (buffer, 1, 2, copy: true));
			Assert.Equal (2, Text (buffer).Split ("<TextView").Length - 1);

			(project, buffer) = Open ();
			Assert.True (project.Host.Drag (buffer, 2, 1, "before"));
			Assert.True (Text (buffer).IndexOf ("<FrameLayout") < Text (buffer).IndexOf ("<TextView"));

			(project, buffer) = Open ();
			Assert.False (project.Host.Drag (buffer, 0, 2));
			Assert.False (project.Host.Drag (buffer, 2, 1));
			Assert.Equal (Layout, Text (buffer));
		}
	}
}
