/*
 * Code-behind for a compiled XAML view whose list tap handler clears the row selection after each
 * tap that carries an item, so tapped rows don't stay highlighted.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Rg.Plugins.Popup.Services;
using Norrabex.ViewModels;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Linq.Expressions;

namespace Norrabex.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentsView : ContentView
    {
        public CommentsView()
        {
            InitializeComponent();
        }


        void CommentsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps with no item return early and leave any current selection unchanged.
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null; //de-select the row
        }
    }
}
