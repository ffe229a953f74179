/*
 * Gives StackLayouts that use this renderer the border drawable as their native background.
 */
using Android.Content;
using Norrabex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Norrabex.Droid.Renderer
{
	public class CustomBorderStackRenderer : VisualElementRenderer<StackLayout>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
		{
			base.OnElementChanged(e);
			// The Forms color is made transparent before the drawable is set, so the color does
			// not paint in place of the border.
			Element.BackgroundColor = Color.Transparent;

			SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.border));
		}
	}
}
