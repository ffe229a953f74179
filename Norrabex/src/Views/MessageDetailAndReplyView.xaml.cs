/*
 * Shows one message for reading and replying: the constructor creates a view model tied to this
 * page's navigation, binds the page to it, then hands it the message to load.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Norrabex.Models;
using Norrabex.ViewModels;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDetailAndReplyView : ContentPage
    {
        MessageDetailsAndReplyViewModel msgVM;
        public MessageDetailAndReplyView(service messagedetails)
        {
            InitializeComponent();

            msgVM = new MessageDetailsAndReplyViewModel(Navigation);

            BindingContext = msgVM;

            msgVM.GetMessage(messagedetails);

            // Keeps the page content inside the iOS safe area; other platforms ignore this
            // setting.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
