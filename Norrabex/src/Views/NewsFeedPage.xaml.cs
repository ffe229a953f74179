/*
 * Builds a compiled-XAML news feed page and binds it to a new NewsFeedViewModel given this page's
 * Navigation; the second constructor titles the page with a city name and sets its icon.
 */
using Norrabex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsFeedPage : ContentPage
    {
        public NewsFeedPage()
        {
            InitializeComponent();
            Title = "Newsfeed";
            this.BindingContext = new NewsFeedViewModel(Navigation);
			// Applies the iOS safe-area inset, which only this constructor sets.
			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        public NewsFeedPage(string cityName,string icon)
        {
            InitializeComponent();
            Title = cityName;
            Icon = icon;
            this.BindingContext = new NewsFeedViewModel(Navigation);
        }

    }
}
