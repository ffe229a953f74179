using System;
using System.ComponentModel;
using Norrabex.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePage : ContentPage
	{
		SelectPhotoPopupView popupSelectPhotoPopupView;

		private ProfileViewModel profileVM;

		private int doglovertoggled;

		public ProfilePage()
		{
			InitializeComponent();

			On<iOS>().SetUseSafeArea(true);



			this.Title = "Profile";

			profileVM = new ProfileViewModel(this.Navigation);

			this.BindingContext = profileVM;

			var _imageGesture = new TapGestureRecognizer();
			imgDogProfile.GestureRecognizers.Add(_imageGesture);

			_imageGesture.Tapped += _imgDogProfile_Tapped;

			switchdogLover.Toggled += SwitchdogLover_Toggled;

			txtNotes.PropertyChanged += TxtNotes_PropertyChanged;
		}

		private void TxtNotes_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Fires for any property change on txtNotes, not only text edits; the switch handler
			// does not read this counter.
			App.doglovertoggled = 0;
		}

		private void SwitchdogLover_Toggled(object sender, ToggledEventArgs e)
		{
			// Only acts when the switch differs from the view model's choice, so the toggle made
			// by the profile load through the binding leaves the view model alone.
			if (profileVM.DogLoverSel != e.Value)
			{
				if (profileVM.DogLoverSel)
				{
					profileVM.DogLoverSel = false;
					profileVM.DogLover = false;
					profileVM.IsAllFieldsEnabled = true;
					App.doglovertoggled++;
				}
				else
				{
					profileVM.DogLoverSel = true;
					profileVM.DogLover = true;
					profileVM.IsAllFieldsEnabled = false;
					App.doglovertoggled++;
				}
			}
		}

		async void _imgDogProfile_Tapped(object sender, EventArgs e)
		{
			popupSelectPhotoPopupView = new SelectPhotoPopupView(profileVM, this);
			await Navigation.PushPopupAsync(popupSelectPhotoPopupView);
		}
	

		public ProfilePage (string cityName, string icon)
		{
			InitializeComponent();

			this.Title = cityName;
			// Xamarin.Forms' string conversion takes icon as a file name.
			this.Icon = icon;

			// This constructor leaves profileVM unset and attaches no tap or switch handlers.
			this.BindingContext = new ProfileViewModel(this.Navigation);
		}
			
	}
}
