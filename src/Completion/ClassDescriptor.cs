/*
 * What the designer knows of one widget class, by its element name: whether it stands as an
 * element, its base class, its description, its attributes (with those of its bases) and the
 * layout params that it gives its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.AndroidDesigner.Completion
{
	public class ClassDescriptor
	{
		readonly List<AttributeDescriptor> properties = new List<AttributeDescriptor> ();
		readonly string baseName, layoutParamsName;
		readonly AndroidLayoutCompletionEngine engine;

		public ClassDescriptor (string tagName)
		{
			TagName = tagName;
		}

		internal ClassDescriptor (string tagName, string kind, string baseName, string layoutParamsName, string description, AndroidLayoutCompletionEngine engine) : this (tagName)
		{
			IsElement = kind == "class";
			IsLayoutParams = kind == "params";
			this.baseName = baseName;
			this.layoutParamsName = layoutParamsName;
			this.engine = engine;
			Description = description;
		}

		public string TagName { get; }
		public string Description { get; }
		public bool IsElement { get; }
		public bool IsLayoutParams { get; }

		ClassDescriptor Base => engine?.GetClassDescriptor (baseName);

		public IEnumerable<AttributeDescriptor> Properties => (Base?.Properties ?? Enumerable.Empty<AttributeDescriptor> ()).Concat (properties);

		internal void AddProperty (AttributeDescriptor attribute) => properties.Add (attribute);

		/// <summary>
		/// The layout params that this class, or the nearest base that names them, gives its
		/// children; null for a class that holds none.
		/// </summary>
		public ClassDescriptor GetAssociatedLayoutParams (AndroidLayoutCompletionEngine engine)
			=> layoutParamsName != null ? engine.GetClassDescriptor (layoutParamsName) : Base?.GetAssociatedLayoutParams (engine);

		/// <summary>
		/// Gives the image shown while the item is dragged to setImage. The image is a rendering of
		/// the view, which only the host's layout renderer makes; without one none is given.
		/// </summary>
		public Task SetupDragImage (AndroidDesignerSession session, Action<object> setImage, object options, AndroidDesignerItem item)
			=> Task.CompletedTask;
	}
}
