/*
 * Tabbed home page that loads its XAML-defined tabs, keeps content inside the iOS safe area, and
 * ignores the back button; a helper can store one geolocator fix in shared settings.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;
using Norrabex.Models;

namespace Norrabex.Views
{
    public partial class HomeTabbedPage : Xamarin.Forms.TabbedPage
    {
        public HomeTabbedPage()
        {
            // InitializeComponent runs inside init before the iOS safe-area option is applied.
            init();
            On<iOS>().SetUseSafeArea(true);

        }


        private async void init()
        {
            InitializeComponent();
          
        }

        async Task getLocation()
        {
            var locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = 50;
            // Null timeout and cancellation token, heading excluded; the fix overwrites the shared
            // position.
            Helpers.Settings.currentPosition = await locator.GetPositionAsync(null, null, false);
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
           
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
        }

       
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so back never leaves this page.
            return true;
        }
    }
}
