/*
 * The designer's items of a layout: one per element of the layout text, as the session read it
 * on its last refresh. An item keeps the snapshot it was read from, so its element is found in
 * the current text after later edits. Elements that take children are ViewGroups; dropping into
 * one inserts the element's text among its children, laid out like its siblings, and removing an
 * item deletes its element with the whitespace before it. The drag data carries the dragged
 * elements' text with their ids and session, and the outline row of an item shows its element
 * name and android:id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Language.Xml;
using Microsoft.VisualStudio.Text;
using Xamarin.AndroidDesigner.Completion;
using Xamarin.AndroidDesigner.Xml;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner
{
	public class AndroidDesignerItem : DesignerItem
	{
		readonly AndroidDesignerSession session;
		readonly ITextSnapshot snapshot;
		readonly AndroidDesignerItem parent;

		internal AndroidDesignerItem (AndroidDesignerSession session, ITextSnapshot snapshot, string id, AndroidXmlItem xmlItem, AndroidDesignerItem parent)
		{
			this.session = session;
			this.snapshot = snapshot;
			this.parent = parent;
			Id = id;
			XmlItem = xmlItem;
		}

		public override string Id { get; }
		public AndroidXmlItem XmlItem { get; }
		public override DesignerItem Parent => parent;
		public override IList<DesignerItem> Children { get; } = new List<DesignerItem> ();
		public override bool CanDrop => this is Layouts.ViewGroup;
		public ClassDescriptor ClassDescriptor => new ClassDescriptor (XmlItem.Name);

		/// <summary>
		/// A span of the text this item was read from, in the buffer's current text.
		/// </summary>
		internal SnapshotSpan Current (int start, int length)
			=> new SnapshotSpan (snapshot, start, length).TranslateTo (snapshot.TextBuffer.CurrentSnapshot, SpanTrackingMode.EdgeExclusive);

		/// <summary>
		/// The element's text as it is now.
		/// </summary>
		public string GetText () => Current (XmlItem.Span.Start, XmlItem.Span.Length).GetText ();

		public override string DropChild (int index, string xml)
		{
			var eol = snapshot.GetLineFromPosition (XmlItem.Span.Start).GetLineBreakText ();
			if (eol.Length == 0)
				eol = Environment.NewLine;
			var indent = Indentation (XmlItem);
			var children = XmlItem.Children;
			var childIndent = children.Count > 0 ? Indentation (children [0]) : indent + (indent.StartsWith ("\t") ? "\t" : "    ");
			if (index >= 0 && index < children.Count)
				return session.Insert (Current (children [index].Span.Start, 0), xml + eol + Indentation (children [index]), 0);
			if (children.Count > 0)
				return session.Insert (Current (children [children.Count - 1].Span.End, 0), eol + childIndent + xml, eol.Length + childIndent.Length);

			// With no children, the whitespace before the end of the element gives way to the new child.
			var closing = XmlItem.Syntax is XmlEmptyElementSyntax empty ? empty.SlashGreaterThanToken : (SyntaxNode)((XmlElementSyntax)XmlItem.Syntax).EndTag;
			var start = WhitespaceStart (closing.SpanStart);
			var text = eol + childIndent + xml + eol + indent;
			if (XmlItem.Syntax is XmlEmptyElementSyntax)
				return session.Insert (Current (start, closing.SpanStart + closing.Width - start), ">" + text + "</" + XmlItem.Name + ">", 1 + eol.Length + childIndent.Length);
			return session.Insert (Current (start, closing.SpanStart - start), text, eol.Length + childIndent.Length);
		}

		/// <summary>
		/// Deletes the element and the whitespace before it.
		/// </summary>
		internal void Remove ()
		{
			var start = WhitespaceStart (XmlItem.Span.Start);
			var span = Current (start, XmlItem.Span.End - start);
			span.Snapshot.TextBuffer.Delete (span);
		}

		int WhitespaceStart (int position)
		{
			while (position > 0 && char.IsWhiteSpace (snapshot [position - 1]))
				position--;
			return position;
		}

		string Indentation (AndroidXmlItem item)
		{
			var line = snapshot.GetLineFromPosition (item.Span.Start);
			var before = snapshot.GetText (line.Start, item.Span.Start - line.Start);
			return before.All (char.IsWhiteSpace) ? before : "";
		}
	}

	[Serializable]
	public class AndroidDesignerDragData
	{
		readonly string [] elements;

		public AndroidDesignerDragData (Guid sessionGuid, string [] itemIds, string [] elements)
		{
			SessionGuid = sessionGuid;
			ItemIds = itemIds;
			this.elements = elements;
		}

		public Guid SessionGuid { get; }
		public string [] ItemIds { get; }

		/// <summary>
		/// The text of the i-th dragged element, or null.
		/// </summary>
		public string GetItemAt (int index) => index >= 0 && index < elements.Length ? elements [index] : null;
	}

	public class AndroidOutlinePanelItem : IOutlinePanelItem
	{
		readonly AndroidDesignerItem item;
		readonly DesignerOutlinePanel panel;

		public AndroidOutlinePanelItem (AndroidDesignerItem item, DesignerOutlinePanel panel)
		{
			this.item = item;
			this.panel = panel;
		}

		public string Id => item.Id;
		public IOutlinePanelItem Parent => panel.Wrap (item.Parent);

		public string Label {
			get {
				var id = item.XmlItem.GetAndroidAttributeValue ("id");
				return id != null ? $"{item.XmlItem.Name} ({id})" : item.XmlItem.Name;
			}
		}
	}

	public class AndroidDesignerSurface : DesignerSurface
	{
		public AndroidDesignerSurface (AndroidDesignerSession session) : base (session)
		{
		}

		public new AndroidDesignerSession Session => (AndroidDesignerSession)base.Session;
	}
}

namespace Xamarin.AndroidDesigner.Layouts
{
	/// <summary>
	/// An item whose element holds child views: a layout, a scroll view, a view group or row, or
	/// the merge root.
	/// </summary>
	public class ViewGroup : AndroidDesignerItem
	{
		internal ViewGroup (AndroidDesignerSession session, ITextSnapshot snapshot, string id, AndroidXmlItem xmlItem, AndroidDesignerItem parent)
			: base (session, snapshot, id, xmlItem, parent)
		{
		}

		internal static bool IsViewGroup (string name)
			=> name == "merge" || new [] { "Layout", "ScrollView", "Group", "Row" }.Any (suffix => name.EndsWith (suffix, StringComparison.Ordinal));
	}
}
