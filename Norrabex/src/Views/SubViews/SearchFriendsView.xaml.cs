/*
 * Code-behind for a XAML-declared view, compiled at build time, with no logic beyond loading its
 * markup.
 */
using System.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrabex.ViewModels;
using Norrabex.UserControls;
using Norrabex.Views;

namespace Norrabex.Views.SubViews
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SearchFriendsView : ContentView
	{
		public SearchFriendsView ()
		{
			// Builds the controls declared in the paired XAML; without this call the view renders
			// empty.
			InitializeComponent ();
        }
	}
}
