/*
 * A map page that binds a CheckInViewModel and shows or hides a popup layout when it receives the
 * "OpenServiceDetails" or "CloseServiceDetails" messages. Opening the popup first asks the view
 * model to load its data. Tapping the popup asks the user to confirm, then opens the view model's
 * website.
 */
using System;
using Norrabex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Norrabex.Views.SubViews;
using Acr.UserDialogs;
using Plugin.Geolocator.Abstractions;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]


    public partial class CheckInPage : ContentPage
    {
        CategoryDetailPopupView CategoryPopupView;

        /// <summary>
        /// Only the parameterless constructor assigns this; the message handlers and popupTapped
        /// read it.
        /// </summary>
        CheckInViewModel chVM;
       
        public CheckInPage() : base()
        {
            

            InitializeComponent();

            Title = "Map";           

            chVM = new CheckInViewModel(Navigation);
           


            this.BindingContext = chVM;

            this.On<iOS>().SetUseSafeArea(true);

            // ✅ SUBSCRIBE ONE TIME ONLY
            MessagingCenter.Subscribe<string>(this, "OpenServiceDetails", (sender) =>
            {

                // Changing IsVisible touches the UI, so the handler moves that work onto the main
                // thread, since a message can be sent from any thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Data loads before the layout appears, so the popup shows the current
                        // details.
                        chVM.GetData();
                        PopUpDialogLayout.IsVisible = true;
                    }
                    catch (Exception ex)
                    {

                    }

                });
            });


            // Closing only hides the layout and keeps the loaded data.
            MessagingCenter.Subscribe<string>(this, "CloseServiceDetails", (sender) =>
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        
                        PopUpDialogLayout.IsVisible = false;
                    }
                    catch (Exception ex)
                    {

                    }

                });
            });



        }

        /// <summary>
        /// Takes its title and icon from the arguments and binds a fresh view model, but keeps no
        /// reference to it and subscribes to no messages.
        /// </summary>
        public CheckInPage(string cityName, string icon) : base()
        {
            InitializeComponent();

            Title = cityName;
            Icon = icon;
            this.BindingContext = new CheckInViewModel(Navigation);
        }

        async void popupTapped(object sender, EventArgs e)
        {
            string YesOrNo = await UserDialogs.Instance.ConfirmAsync("Show me more?", null, "YES", "NO") ?
                                "YES" : "NO";
            // A place with no website, or one that is not an absolute address, opens nothing.
            if (!YesOrNo.Equals("NO") && Uri.TryCreate(chVM.Website, UriKind.Absolute, out Uri website))
            {
                Device.OpenUri(website);
            }
        }

        /// <summary>
        /// Hides the popup directly, without going through the messaging path.
        /// </summary>
        void Hide_Tapped(object sender, EventArgs e)
        {
            PopUpDialogLayout.IsVisible = false;

        }


        
    }
}
