/*
 * The catalogue of layout widgets, their attributes and values that layout completion offers.
 */
namespace Xamarin.AndroidDesigner.Completion
{
	public class AndroidLayoutCompletionEngine
	{
	}
}
