/*
 * Shows a list in which tapping a row opens a modal detail-and-reply page for that item, and then
 * clears the row's selection.
 */
using System;
using Xamarin.Forms;


using Xamarin.Forms.Xaml;
using Norrabex.Models;

namespace Norrabex.Views.SubViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FriendsMessagesView : ContentView
	{
		public FriendsMessagesView()
		{
			InitializeComponent();
		}

		async void FriendMessageListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
			{
				return;
			}

			var friendMessages = e.Item as Models.service;

			// The row is de-selected only after this modal push completes, because the handler
			// awaits it.
			await Navigation.PushModalAsync(new MessageDetailAndReplyView(friendMessages));

			((ListView)sender).SelectedItem = null; // de-select the row
			
		}


	}
}
