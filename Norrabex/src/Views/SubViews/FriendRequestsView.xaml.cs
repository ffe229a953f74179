/*
 * Code-behind for a Xamarin.Forms view that loads its compiled XAML and clears a list's selection
 * after each tap so rows don't stay highlighted.
 */
using Xamarin.Forms;

namespace Norrabex.Views.SubViews
{
	using Xamarin.Forms.Xaml;

	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class FriendRequestsView : ContentView
	{
		public FriendRequestsView ()
		{
			InitializeComponent ();
		}

        void FriendRequestsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps without an item are ignored and leave the selection unchanged.
            if (e.Item == null)
                return;

            ((ListView)sender).SelectedItem = null; //de-select the row
        }
	}
}
