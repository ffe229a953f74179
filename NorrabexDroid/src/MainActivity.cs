/*
 * Android entry activity. It registers the renderers for CustomMap, CustomEditor and CustomEntry,
 * and in OnCreate starts Forms and Forms Maps before loading the shared App.
 */
using Android.App;
using Android.Gms.Maps;
using Android.OS;
using Norrabex.Droid.Renderer;
using Norrabex.UserControls;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]
[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomRendererEntry))]

namespace Norrabex.Droid
{
	[Activity(Label = "Norrabex", Icon = "@drawable/launcher_logo")]
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		public static GoogleMap Gmap;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			global::Xamarin.Forms.Forms.Init(this, bundle);
			// Both Init calls must come before LoadApplication, since the App's pages and maps
			// need them in place.
			global::Xamarin.FormsMaps.Init(this, bundle);
			LoadApplication(new App());
		}
	}
}
