/*
 * Code-behind for the registration page: builds its XAML, then binds it to a RegistrationViewModel
 * that is given the page's Navigation.
 */
using Norrabex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        public RegistrationPage()
        {
            InitializeComponent();
            BindingContext = new RegistrationViewModel(Navigation);
        }
    }
}
