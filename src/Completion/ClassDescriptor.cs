/*
 * What the designer knows of one widget class, by its element name.
 */
using System;
using System.Threading.Tasks;

namespace Xamarin.AndroidDesigner.Completion
{
	public class ClassDescriptor
	{
		public ClassDescriptor (string tagName)
		{
			TagName = tagName;
		}

		public string TagName { get; }

		/// <summary>
		/// Gives the image shown while the item is dragged to setImage. The image is a rendering of
		/// the view, which only the host's layout renderer makes; without one none is given.
		/// </summary>
		public Task SetupDragImage (AndroidDesignerSession session, Action<object> setImage, object options, AndroidDesignerItem item)
			=> Task.CompletedTask;
	}
}
