/*
 * The editor options of completion, exported with their defaults: whether an element item inserts
 * the layout_width/layout_height snippet, and whether predicted items are added to layouts.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace Xamarin.AndroidDesigner.Editor.Intellisense
{
	static class Options
	{
		[Export (typeof (EditorOptionDefinition))]
		[Name (Name)]
		public sealed class UseTemplateSnippets : EditorOptionDefinition<bool>
		{
			public new const string Name = "AndroidDesigner/UseTemplateSnippets";
			public static readonly EditorOptionKey<bool> OptionKey = new EditorOptionKey<bool> (Name);
			public override bool Default => true;
			public override EditorOptionKey<bool> Key => OptionKey;
		}

		[Export (typeof (EditorOptionDefinition))]
		[Name (Name)]
		public sealed class UseLayoutIntelliCode : EditorOptionDefinition<bool>
		{
			public new const string Name = "AndroidDesigner/UseLayoutIntelliCode";
			public static readonly EditorOptionKey<bool> OptionKey = new EditorOptionKey<bool> (Name);
			public override bool Default => true;
			public override EditorOptionKey<bool> Key => OptionKey;
		}
	}
}
