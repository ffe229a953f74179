/*
 * Code-behind for a post-creation page that lets the user attach either a photo or a video URL. It
 * builds a CreatePostViewModel and makes it the binding context. The tap handlers then write the
 * view model's image and video fields directly. Each handler sets all three panels (selection,
 * video, image) so that exactly one is visible at a time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Extensions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Norrabex.ViewModels;
using Norrabex.Helpers;
using Acr.UserDialogs;
using Norrabex.Models;
using System.Net.Http;
using Norrabex.UserControls;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Norrabex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreatePostPage : ContentPage
	{
        CreatePostViewModel postVM;
        public CreatePostPage()
		{
			InitializeComponent ();
            // The view model receives this page's Navigation so it can navigate on its own.
            postVM = new CreatePostViewModel(Navigation);
            BindingContext = postVM;
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        async void Cancel_Tapped(object sender, System.EventArgs e)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                App.BackToTabPage = true;
            }
            await Navigation.PopModalAsync(true);
        }

        async void SelectPostImage_Tapped(object sender, System.EventArgs e)
        {
            // The image panel is shown only after the awaited selection has filled the base64
            // field.
            await postVM.SelectPhotoAsync();
            // No photo was chosen, so the choice stays open.
            if (string.IsNullOrEmpty(postVM.post_imageBase64))
                return;

            stkSelect.IsVisible = false;
            stkVideo.IsVisible = false;
            stkImage.IsVisible = true;
        }

        void SelectPostVideoUrl_Tapped(object sender, System.EventArgs e)
        {
            stkSelect.IsVisible = false;
            stkVideo.IsVisible = true;
            stkImage.IsVisible = false;
        }

        void CancelImage_Tapped(object sender, System.EventArgs e)
        {
            // The path and the base64 form are both emptied, so no stale photo stays attached.
            this.postVM.post_image = string.Empty;
            this.postVM.post_imageBase64 = string.Empty;
            stkSelect.IsVisible = true;
            stkVideo.IsVisible = false;
            stkImage.IsVisible = false;
        }

        void CancelVideo_Tapped(object sender, System.EventArgs e)
        {
            // The URL is cleared so a cancelled video leaves nothing behind in the view model.
            this.postVM.post_videoUrl = string.Empty;
            stkSelect.IsVisible = true;
            stkVideo.IsVisible = false;
            stkImage.IsVisible = false;
        }
    }
}
