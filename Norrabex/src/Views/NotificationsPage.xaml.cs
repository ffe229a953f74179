/*
 * Builds the notifications page and binds it to a NotificationsViewModel that receives the page's
 * Navigation. The parameterless constructor also records tab index "2" in Settings and turns on
 * the iOS safe area.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrabex.ViewModels;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Norrabex.Helpers;

namespace Norrabex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationsPage : ContentPage
    {
		public NotificationsPage ()
		{
			InitializeComponent ();
            Title = "Notification";
            BindingContext = new NotificationsViewModel(this.Navigation);
            Settings.Psy_ActiveTabIndex = "2";

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// This overload uses the given city name and icon instead, and skips the tab index and
        /// safe-area steps.
        /// </summary>
        public NotificationsPage(string cityName, string icon)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            BindingContext = new NotificationsViewModel(this.Navigation);

        }
	}
}
