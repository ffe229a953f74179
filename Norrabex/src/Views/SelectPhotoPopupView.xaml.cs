using System;
using System.IO;
using Norrabex.Common.Interface;
using Norrabex.ViewModels;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views
{
    /// <summary>
    /// Lets the person pick the dog's photo; it is shown on the profile and uploaded when the
    /// profile is saved.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPhotoPopupView
    {
        readonly ProfileViewModel _profileVM;

        public SelectPhotoPopupView(ProfileViewModel profileVM, Page page)
        {
            InitializeComponent();
            _profileVM = profileVM;
        }

        /// <summary>
        /// A cancelled pick leaves the popup open; a failure is swallowed as in the post photo.
        /// </summary>
        async void Gallery_Clicked(object sender, EventArgs e)
        {
            try
            {
                var file = await CrossMedia.Current.PickPhotoAsync();
                if (file == null)
                    return;

                var mediaService = DependencyService.Get<IMediaService>();
                var imageData = await mediaService.ResizeImage(await mediaService.GetMediaInBytes(file.Path), 500, 500);
                App.imgFilePath = file.Path;
                _profileVM.dog_imageBase64 = Convert.ToBase64String(imageData);
                _profileVM.dog_image = ImageSource.FromStream(() => new MemoryStream(imageData));
            }
            catch (Exception)
            {
            }
            await Navigation.PopAllPopupAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
