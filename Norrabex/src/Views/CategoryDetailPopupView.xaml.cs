/*
 * A popup page whose dialog slides up from the bottom over a background that fades to half
 * opacity. The constructor binds a new CategoryDetailPopupViewModel and makes taps on the
 * background close the dialog. ShowDialog starts the show animations. HideDialog sends a
 * "ClosePinView" message, starts the reverse animations and pops all popups. Lifecycle events are
 * raised along the way, and a tap handler asks for confirmation before opening the view model's
 * Website address.
 */
using System;
using Acr.UserDialogs;
using Norrabex.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Contracts;
using Norrabex.UserControls;
using Xamarin.Forms;

namespace Norrabex.Views
{
    public partial class CategoryDetailPopupView : PopupPage
    {

        #region Fields

        /// <summary>
        /// Kept in a field as well as BindingContext so popupTapped can read Website from it.
        /// </summary>
        CategoryDetailPopupViewModel _CategorryVM;

        #endregion



        #region Constructors

        public CategoryDetailPopupView()
        {
            InitializeComponent();

            _CategorryVM = new CategoryDetailPopupViewModel();
            // Set after InitializeComponent; the XAML bindings resolve against this view model.
            BindingContext = _CategorryVM;

            // popUpBg Tapgesture instance
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Command = new Command(HideDialog);
            PopUpBgLayout.GestureRecognizers.Add(tapGestureRecognizer);

        }
        #endregion
        #region Methods

        public void ShowDialog()
        {
            ShowDialogAnimation(PopUpDialogLayout, PopUpBgLayout);
        }

        public void HideDialog()
        {
             // Sent with an empty-string sender before the hide animation starts, so subscribers
             // hear of the close right away.
             MessagingCenter.Send("", "ClosePinView");
            HideDialogAnimation(PopUpDialogLayout, PopUpBgLayout);
        }

        #endregion

        #region Events

        public event EventHandler DialogClosed;
        public event EventHandler DialogShow;
        public event EventHandler DialogClosing;
        public event EventHandler DialogShowing;
        /// <summary>
        /// Each raise helper does nothing when no handler is attached.
        /// </summary>
        protected virtual void OnDialogClosed(EventArgs e)
        {
            if (DialogClosed != null)
                DialogClosed(this, e);
        }
        protected virtual void OnDialogShow(EventArgs e)
        {
            if (DialogShow != null)
                DialogShow(this, e);
        }
        protected virtual void OnDialogClosing(EventArgs e)
        {
            if (DialogClosing != null)
                DialogClosing(this, e);
        }

        protected virtual void OnDialogShowing(EventArgs e)
        {
            if (DialogShowing != null)
                DialogShowing(this, e);
        }
        #endregion
        #region Animation

        private void ShowDialogAnimation(VisualElement dialog, VisualElement bg)
        {
            // The dialog starts one background height below its resting place. With a background
            // 800 high, it slides from 800 to 0.
            dialog.TranslationY = bg.Height;
            bg.IsVisible = true;
            dialog.IsVisible = true;

            // The background fades only to 0.5 opacity, so the page behind stays partly visible.
            var bgAnimation = OpacityAnimation(bg, 0, 0.5);
            var dialogAnimation = TransLateYAnimation(dialog, bg.Height, 0);

            // Animate the popupBg
            this.Animate("showBg", bgAnimation, 16, 200, Easing.Linear,
            (v, finshed) =>
            {

            });

            // Animate the popup content
            this.Animate("showMenu", dialogAnimation, 16, 200, Easing.Linear,
            (v, finshed) =>
            {
                // DialogShow fires only when the slide finishes, while DialogShowing fires as soon
                // as both animations are started, so Showing always comes first.
                OnDialogShow(new EventArgs());
            });
            OnDialogShowing(new EventArgs());
        }

        /// <summary>
        /// Declared async void, so callers cannot await the hide or observe its completion.
        /// </summary>
        private async void HideDialogAnimation(VisualElement dialog, VisualElement bg)
        {
             
            var bgAnimation = OpacityAnimation(bg, 0.5, 0);
            var dialogAnimation = TransLateYAnimation(dialog, 0, bg.Height);

            // Animate the popupBg
            this.Animate("hideBg", bgAnimation, 16, 200, Easing.Linear,
            (v, finshed) =>
            {

            });
            // Animate the popup content
            this.Animate("hideMenu",
            dialogAnimation,
            16, 200, Easing.Linear,
            (v, finshed) =>
            {
                // Resetting TranslationY to the background height puts the dialog back below,
                // ready for the next ShowDialog.
                bg.IsVisible = false;
                dialog.IsVisible = false;
                dialog.TranslationY = PopUpBgLayout.Height;
                OnDialogClosed(new EventArgs());
            });
            // The popup is popped right after the animations are started, not after they end.
            await Navigation.PopAllPopupAsync(true);
            // DialogClosing is raised once the popup is popped, and DialogClosed when the slide ends.
            OnDialogClosing(new EventArgs());
        }

        private static Animation TransLateYAnimation(VisualElement element, double from, double to)
        {
            // With a 16 ms rate and 200 ms length, this callback sets TranslationY about a dozen
            // times, moving linearly from 'from' to 'to'.
            return new Animation(v => element.TranslationY = v, from, to);
        }

        private static Animation TransLateXAnimation(VisualElement element, double from, double to)
        {
            return new Animation(v => element.TranslationX = v, from, to);
        }

        private static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            return new Animation(v => element.Opacity = v, from, to);
        }

        #endregion
        async void popupTapped(object sender, EventArgs e)
        {
           
            // ConfirmAsync resolves true when the user picks YES.
            var result = await UserDialogs.Instance.ConfirmAsync("Show me more!", null, okText: "YES", cancelText: "NO");
            var answer = result ? "YES" : "NO";
            if (answer != "NO")
            {
                // Website must be a well-formed absolute URI; the Uri constructor throws on null
                // or malformed text.
                Device.OpenUri(new Uri(_CategorryVM.Website));
            }
           
        }

    }
}
