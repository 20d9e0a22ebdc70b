/*
 * The XML base: the element model types attributes by namespace and edits the buffer through
 * transactions.
 */
using System.Linq;
using Xamarin.AndroidDesigner.Editor;
using Xamarin.AndroidDesigner.Xml;
using Xunit;

namespace AndroidLayoutEditor.Tests
{
	/// <summary>
	/// Tests that open layout files from a temporary project and check how attributes are typed and
	/// how a transaction rewrites the buffer.
	/// </summary>
	public class XmlModelTests
	{
		[Fact]
		public void AttributeTypeFollowsTheNamespaceNotThePrefix ()
		{
			// Prefix x is bound to the Android URI and prefix android to another URI, so x:id is
			// expected as the Android id, android:id as Unknown and the bare id as Untyped.
			var project = new TestProject (("res/layout/main.xml", "<a xmlns:x=\"http://schemas.android.com/apk/res/android\" xmlns:android=\"urn:other\" x:id=\"1\" android:id=\"2\" id=\"3\"><b x:text=\"4\"/></a>"));
			var root = project.Open ("res/layout/main.xml").GetAndroidXmlDocument ().Root;

			Assert.Equal ("1", root.GetAndroidAttributeValue ("id"));
			// The two xmlns declarations count as attributes too, in document order.
			Assert.Equal (new [] { AttributeType.Xmlns, AttributeType.Xmlns, AttributeType.Android, AttributeType.Unknown, AttributeType.Untyped }, root.Attributes ().Select (a => a.Type));
			// The child resolves x through the declaration on its parent.
			Assert.Equal ("4", root.Elements ().Single ().GetAndroidAttributeValue ("text"));
		}

		[Fact]
		public void TransactionEditsTheBufferAndDeclaresAMissingNamespace ()
		{
			// The file declares no android namespace, which the transaction must add.
			var project = new TestProject (("res/layout/main.xml", "<a>\n  <b id=\"x\" tools:old=\"1\"/>\n</a>"));
			var buffer = project.Open ("res/layout/main.xml");
			var document = buffer.GetAndroidXmlDocument ();

			// The steps set android:id, remove the untyped id by passing null, and rename b to c.
			AndroidXmlTransaction.Create ()
				.SetAndroidAttributeValue ("id", "a<b")
				.SetAttributeValue (AttributeType.Untyped, "id", null)
				.SetName ("c")
				.Run (document.Root.Elements ().Single ());

			// The android declaration is added to the root, the new attribute follows tools:old,
			// and the value's < is escaped as &lt;.
			Assert.Equal ("<a xmlns:android=\"http://schemas.android.com/apk/res/android\">\n  <c tools:old=\"1\" android:id=\"a&lt;b\"/>\n</a>", buffer.CurrentSnapshot.GetText ());
			// The document queried after the edit reports the unescaped value.
			Assert.Equal ("a<b", document.Root.Elements ().Single ().GetAndroidAttributeValue ("id"));
		}
	}
}
