using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views.SubViews
{
    /// <summary>
    /// Binds to its page's view model, which it inherits.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsFeedView : ContentView
    {
        public NewsFeedView()
        {
            InitializeComponent();
        }
    }
}
