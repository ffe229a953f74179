/*
 * Android entry renderer that, when the element is a CustomEntry, tints the native background with
 * the view's drawing-cache background color. Plain entries keep the base renderer's look.
 */
using Norrabex.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Norrabex.Droid.Renderer;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace Norrabex.Droid.Renderer
{
    public class CustomRendererEntry : EntryRenderer
    {
        public CustomRendererEntry()
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null && Element != null)
            {
                var customEntry = Element as CustomEntry;
                if (customEntry != null)
                {
                    // SrcIn keeps the drawable's shape but replaces its colors with the filter
                    // color.
                    Control.Background.SetColorFilter(DrawingCacheBackgroundColor, PorterDuff.Mode.SrcIn);
                }
            }
        }
    }
}
