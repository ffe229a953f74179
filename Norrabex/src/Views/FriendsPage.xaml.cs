/*
 * Shows a friends page bound to a FriendsViewModel built from the page's Navigation; the
 * parameterless constructor also reloads the friend message list whenever a string-sender
 * "UpdateFriendsMessageList" message arrives.
 */
using Norrabex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FriendsPage : ContentPage
    {
        FriendsViewModel FriendspageVM;
        public FriendsPage()
        {
            InitializeComponent();
            Title = string.Empty;           
            FriendspageVM = new FriendsViewModel(Navigation);
            BindingContext = FriendspageVM;
          
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // The reload runs on the main thread so the bound property is set there; if
            // GetFriendMessagesList throws, the property is not assigned.
            MessagingCenter.Subscribe<string>(this, "UpdateFriendsMessageList", (sender) =>
            {
                Device.BeginInvokeOnMainThread(async() =>
                {
                    try
                    {

                        FriendspageVM.ShowFriendMessagesList = await FriendspageVM.GetFriendMessagesList();
                    }
                    catch (Exception)
                    {
                       
                    }
                });
            });
        }
        /// <summary>
        /// Unlike the parameterless constructor, this keeps no view model field, subscribes to no
        /// message and sets no iOS safe area.
        /// </summary>
        public FriendsPage(string cityName, string icon)
        {
            InitializeComponent();
            this.Title = cityName;
            this.Icon = icon;
            this.BindingContext = new FriendsViewModel(Navigation);
        }
    }
}
