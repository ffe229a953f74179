/*
 * Composes a new message in a modal page. The page builds a NewMessageViewModel around its own
 * Navigation and binds to it. It opens a dog-picker popup that gets both this page and that same
 * view model. GetDogDetails writes a chosen dog's name and user ID into the label and view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Norrabex.ViewModels;
using Rg.Plugins.Popup.Extensions;

namespace Norrabex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateNewMessageView : ContentPage
	{
		NewMessageViewModel newmsgVM;
		SelectDogPickerView dogpickerpopup;
		public CreateNewMessageView ()
		{
			InitializeComponent ();
			newmsgVM = new NewMessageViewModel (Navigation);
			this.BindingContext = newmsgVM;
			this.On<iOS> ().SetUseSafeArea (true);
		}
		async void Cancel_Tapped(object sender, EventArgs e)
		{
			if (Device.OS == TargetPlatform.iOS) 
			{
				App.BackToTabPage = true;
			}
			// Cancelling only pops this modal page, with animation.
			await Navigation.PopModalAsync (true);
		}
		public void GetDogDetails(string userID , string UserName , string DogName)
		{
			lblDogName.TextColor = Color.Black;
			lblDogName.Text = DogName;
			newmsgVM.UserName = DogName;
			newmsgVM.ToUserId = userID;
		}
		async void DogPickerRecognizer_Tapped(object sender, EventArgs e)
		{
			// A new popup is built on each tap, always sharing the page's single view model
			// instance.
			dogpickerpopup = new SelectDogPickerView (this , newmsgVM);
			await Navigation.PushPopupAsync (dogpickerpopup);
		}
	}
}
