/*
 * A set of changes to one element, gathered first and then written into the editor's buffer as
 * a single edit when Run is given the element: attributes set, replaced or removed (a null value
 * removes) and the element renamed. A new attribute in a namespace that is not declared yet gets
 * its xmlns declaration on the root element in the same edit. Values are escaped for XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;

namespace Xamarin.AndroidDesigner.Xml
{
	public class AndroidXmlTransaction
	{
		readonly List<Action<AndroidXmlItem, List<(Span Span, string Text)>>> operations = new List<Action<AndroidXmlItem, List<(Span Span, string Text)>>> ();

		AndroidXmlTransaction ()
		{
		}

		public static AndroidXmlTransaction Create () => new AndroidXmlTransaction ();

		public AndroidXmlTransaction SetAndroidAttributeValue (string localName, string value)
			=> SetAttributeValue (AttributeType.Android, localName, value);

		public AndroidXmlTransaction SetAttributeValue (AttributeType type, string localName, string value)
		{
			operations.Add ((item, edits) => {
				var existing = item.GetAttribute (type, localName);
				if (existing != null) {
					// Removal takes the whitespace before the attribute along with it.
					if (value == null)
						edits.Add ((new Span (existing.Syntax.Start, existing.Syntax.FullWidth), ""));
					else
						edits.Add ((existing.AttributeValueSpan, Escape (value)));
					return;
				}
				if (value == null)
					return;
				var name = localName;
				var (uri, defaultPrefix) = AndroidNamespaces.GetNamespace (type);
				if (uri != null) {
					var prefix = item.LookupPrefix (uri);
					if (prefix == null) {
						prefix = defaultPrefix;
						var root = item;
						while (root.Parent != null)
							root = root.Parent;
						edits.Add ((new Span (root.NameSpan.End, 0), $" xmlns:{prefix}=\"{uri}\""));
					}
					name = prefix + ":" + localName;
				}
				var last = item.Syntax.Attributes.LastOrDefault ();
				var position = last != null ? last.End : item.NameSpan.End;
				edits.Add ((new Span (position, 0), $" {name}=\"{Escape (value)}\""));
			});
			return this;
		}

		public AndroidXmlTransaction SetName (string name)
		{
			operations.Add ((item, edits) => {
				edits.Add ((item.NameSpan, name));
				if (item.Syntax is Microsoft.Language.Xml.XmlElementSyntax element && element.EndTag != null)
					edits.Add ((new Span (element.EndTag.NameNode.SpanStart, element.EndTag.NameNode.Width), name));
			});
			return this;
		}

		/// <summary>
		/// Applies every change to the buffer that the item's document follows, in one edit whose
		/// positions are those of the text the item was parsed from; insertions at one position
		/// keep the order in which they were asked for.
		/// </summary>
		public void Run (AndroidXmlItem item)
		{
			var edits = new List<(Span Span, string Text)> ();
			foreach (var operation in operations)
				operation (item, edits);

			var snapshot = item.Document.LastBuffer.TryGetVsSnapshot ();
			using (var edit = snapshot.TextBuffer.CreateEdit ()) {
				foreach (var group in edits.GroupBy (e => e.Span)) {
					var text = string.Concat (group.Select (e => e.Text));
					edit.Replace (new SnapshotSpan (snapshot, group.Key).TranslateTo (edit.Snapshot, SpanTrackingMode.EdgeExclusive), text);
				}
				edit.Apply ();
			}
		}

		static string Escape (string value)
			=> value.Replace ("&", "&amp;").Replace ("<", "&lt;").Replace ("\"", "&quot;");
	}
}
