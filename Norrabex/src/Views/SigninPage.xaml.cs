/*
 * Code-behind for the sign-in page: builds its XAML, then binds it to a LoginViewModel that is
 * given the page's Navigation.
 */
using Norrabex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SigninPage : ContentPage
    {
        public SigninPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel(Navigation);
        }
    }
}
