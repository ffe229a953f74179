/*
 * A pop-up lists dogs from the message view model and hands the chosen dog's user id, username and
 * name to the new-message view, then slides itself away. Selecting a dog or tapping the dimmed
 * background both go through HideDialog. ShowDialog and HideDialog run paired 200 ms animations:
 * the background fades between opacity 0 and 0.5 while the dialog slides vertically by the
 * background's height, raising the showing/show and closing/closed events around them.
 */
using System;
using Norrabex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.Internals;
using Norrabex.Models;

namespace Norrabex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDogPickerView
    {
		protected NewMessageViewModel newMsgVM;
		public CreateNewMessageView newMsgView;

        public event EventHandler DialogClosed;
        public event EventHandler DialogShow;
        public event EventHandler DialogClosing;
        public event EventHandler DialogShowing;

        /// <summary>
        /// The binding context is set first so that the "AllDogslist" path on the list resolves
        /// against the view model whose dogs GetAllDogs loads.
        /// </summary>
        public SelectDogPickerView(CreateNewMessageView _newMsgView,NewMessageViewModel _newMsgVM)
        {
			InitializeComponent();

			newMsgView = _newMsgView;
			newMsgVM = _newMsgVM;
			BindingContext = newMsgVM;

			newMsgVM.GetAllDogs();

			DogPickerList.SetBinding(ListView.ItemsSourceProperty, "AllDogslist");

			DogPickerList.ItemSelected += DogPickerList_ItemSelected;

        
			// Tapping outside the dialog closes it without a selection, so GetDogDetails is not
			// called.
			PopUpBgLayout.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(HideDialog)
			});
        }

		/// <summary>
		/// A selection that is not an Alldog, or has a null name, is ignored and the dialog stays
		/// open; a null newMsgView still lets it close.
		/// </summary>
		void DogPickerList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as Alldog;
			if (item != null && item.name != null)
			{
				if (newMsgView != null)
				{
					newMsgView.GetDogDetails(item.user_id,item.username,item.name);
				}
				HideDialog();
			}
		}

        public void ShowDialog()
        {
            ShowDialogAnimation(PopUpDialogLayout, PopUpBgLayout);
        }
        public void HideDialog()
        {
            HideDialogAnimation(PopUpDialogLayout, PopUpBgLayout);
        }


        #region Event handlers

        protected virtual void OnDialogClosed(EventArgs e)
        {
            DialogClosed?.Invoke(this, e);
        }

        protected virtual void OnDialogShow(EventArgs e)
        {
            DialogShow?.Invoke(this, e);
        }

        protected virtual void OnDialogClosing(EventArgs e)
        {
            DialogClosing?.Invoke(this, e);
        }

        protected virtual void OnDialogShowing(EventArgs e)
        {
            DialogShowing?.Invoke(this, e);
        }

        #endregion

        #region Animations

        /// <summary>
        /// The dialog starts one background height below its resting place and slides up. With a
        /// height of 800, TranslationY goes 800 to 0 in 16 ms steps over 200 ms, about 12 frames.
        /// DialogShowing fires as soon as both animations start, and DialogShow fires only when the
        /// slide finishes.
        /// </summary>
        void ShowDialogAnimation(VisualElement dialog, VisualElement bg)
        {
            dialog.TranslationY = bg.Height;

            bg.IsVisible = true;
            dialog.IsVisible = true;

            var bgAnimation = OpacityAnimation(bg, 0, 0.5);
            var menuAnimation = TransLateYAnimation(dialog, bg.Height, 0);

            this.Animate("showBg", bgAnimation, 16, 200, Xamarin.Forms.Easing.Linear, (d, f) => {});
            this.Animate("showMenu", menuAnimation, 16, 200, Xamarin.Forms.Easing.Linear, (d, f) =>
            {
                OnDialogShow(new EventArgs());
            });

            OnDialogShowing(new EventArgs());
        }
        /// <summary>
        /// Being async void, this returns to HideDialog at the await, so callers do not wait for
        /// the pop-up removal.
        /// </summary>
        async void HideDialogAnimation(VisualElement dialog, VisualElement bg)
        {
            var bgAnimation = OpacityAnimation(bg, 0.5, 0);
            var menuAnimation = TransLateYAnimation(dialog, 0, bg.Height);

            this.Animate("hideBg", bgAnimation, 16, 200, Xamarin.Forms.Easing.Linear, (d, f) => {});
            this.Animate("hideMenu", menuAnimation, 16, 200, Xamarin.Forms.Easing.Linear, (d, f) =>
            {
                bg.IsVisible = false;
                dialog.IsVisible = false;
                // This parks the dialog below view, matching the start position that
                // ShowDialogAnimation sets.
                dialog.TranslationY = PopUpBgLayout.Height;

                OnDialogClosed(new EventArgs());
            });

            // The pop-up is removed without waiting for the slide, so DialogClosing fires here and
            // DialogClosed when the animation ends.
            await Navigation.PopAllPopupAsync(true);
            OnDialogClosing(new EventArgs());
        }

        /// <summary>
        /// The Animation interpolates from the first value to the second and writes each step to
        /// the element's property.
        /// </summary>
        static Animation TransLateYAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) => element.TranslationY = d, from, to);
        }

        static Animation TransLateXAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) => element.TranslationX = d, from, to);
        }

        static Animation OpacityAnimation(VisualElement element, double from, double to)
        {
            return new Animation((d) => element.Opacity = d, from, to);
        }

        #endregion
    }
}
