/*
 * Android editor renderer that shows the CustomEditor placeholder as the native hint and removes
 * the native background. The hint is applied when an element attaches, and again each time the
 * Placeholder property changes, so the native view follows the shared element.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Norrabex.Droid.Renderer;
using Norrabex.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Norrabex.Droid.Renderer
{
    class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer():base()
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var customEditor = e.NewElement as CustomEditor;
                Control.Hint = customEditor.Placeholder;
                // A null Background drops the edit text's default native background drawable.
                Control.Background = null;
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Other property changes are left to the base renderer.
            if (e.PropertyName == CustomEditor.PlaceholderProperty.PropertyName)
            {
                var customEditor = Element as CustomEditor;
                Control.Hint = customEditor.Placeholder;
                Control.Background = null;
            }
        }
    }
}
