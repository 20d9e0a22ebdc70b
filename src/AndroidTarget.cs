/*
 * The Android platform that the designer embeds, as far as completion reads it: the completion
 * schemas of manifests, drawables, mipmaps and menus, loaded from the library's data files once,
 * by Preload, off the caller's thread.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Xamarin.AndroidDesigner.Schema;

namespace Xamarin.AndroidDesigner
{
	public class AndroidTarget
	{
		readonly AsyncLazy<bool> preload;

		public AndroidTarget ()
		{
			preload = new AsyncLazy<bool> (async () => {
				await TaskScheduler.Default;
				ManifestCompletionSchema = new CompletionSchema ("Manifest");
				DrawableCompletionSchema = new CompletionSchema ("Drawable");
				MipmapCompletionSchema = new CompletionSchema ("Mipmap");
				MenuCompletionSchema = new CompletionSchema ("Menu");
				return true;
			}, null);
		}

		public CompletionSchema ManifestCompletionSchema { get; private set; }
		public CompletionSchema DrawableCompletionSchema { get; private set; }
		public CompletionSchema MipmapCompletionSchema { get; private set; }
		public CompletionSchema MenuCompletionSchema { get; private set; }

		public Task Preload () => preload.GetValueAsync ();
	}
}
