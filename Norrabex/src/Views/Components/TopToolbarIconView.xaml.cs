/*
 * A tappable toolbar item that switches between two icons and recolours its label when IsActive
 * changes. Each bindable property has a CLR wrapper, and the change callbacks for Text,
 * InactiveIcon, ActiveIcon and IsActive write the new value straight into the XAML elements
 * TextLabel, ImageIconInactive and ImageIconActive. The tap handler runs TappedCommand with Tag as
 * its parameter, so several items can share one command and be told apart by their Tag.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Views.Components
{
    /// <summary>
    ///     Toolbar Button View
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopToolbarIconView : ContentView
    {
        #region Bindable Properties

        /// <summary>
        ///     Tag : string
        /// </summary>
        public static readonly BindableProperty TagProperty = BindableProperty.Create("Tag", typeof (string), typeof (TopToolbarIconView));

        /// <summary>
        ///     Command : ICommand
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create("TappedCommand", typeof (ICommand), typeof (TopToolbarIconView));

        /// <summary>
        ///  IsActive
        /// </summary>
        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create("IsActive", typeof (bool), typeof (TopToolbarIconView), false, propertyChanged: OnIsActiveChanged);

        /// <summary>
        ///     Text : string
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof (string), typeof (TopToolbarIconView), propertyChanged: OnTextChanged);

        /// <summary>
        ///     InactiveIcon : ImageSource
        /// </summary>
        public static readonly BindableProperty InactiveIconProperty = BindableProperty.Create("InactiveIcon", typeof (ImageSource), typeof (TopToolbarIconView), propertyChanged: OnInactiveIconChanged);

        /// <summary>
        ///     ActiveIcon : ImageSource
        /// </summary>
        public static readonly BindableProperty ActiveIconProperty = BindableProperty.Create("ActiveIcon", typeof (ImageSource), typeof (TopToolbarIconView), propertyChanged: OnActiveIconChanged);

        /// <summary>
        /// IsActive Changed
        /// </summary>
        /// <param name="bindable">BindableObject</param>
        /// <param name="oldvalue">Old BindabledVaue</param>
        /// <param name="newvalue">New BindableValue</param>
        private static void OnIsActiveChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The callback is static and shared by every instance, so the view being changed is
            // recovered from bindable.
            var view = (TopToolbarIconView) bindable;

            var active = (bool) newvalue;
            // Leaves the visuals untouched when the state is the same as before, for example false
            // set over false.
            if (oldvalue is bool && (bool) oldvalue == active)
                return;

            // One of the two images is visible at a time: true shows ImageIconActive and hides
            // ImageIconInactive, false does the reverse.
            view.ImageIconInactive.IsVisible = !active;
            view.ImageIconActive.IsVisible = active;
            // The colours are read from application resources under these two keys each time the
            // state changes; a missing key or a value that is not a Color makes this line throw.
            view.TextLabel.TextColor = active ? (Color) Application.Current.Resources["SelectedToolbarTextColor"] : (Color) Application.Current.Resources["UnselectedToolbarTextColor"];
        }

        /// <summary>
        /// Text Changed
        /// </summary>
        /// <param name="bindable">BindableObject</param>
        /// <param name="oldvalue">Old BindabledVaue</param>
        /// <param name="newvalue">New BindableValue</param>
        private static void OnTextChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var view = (TopToolbarIconView) bindable;
            // Text must not be set to null, because ToString is called on the new value without a
            // check.
            view.TextLabel.Text = newvalue.ToString();
        }

        /// <summary>
        /// InactiveIcon Changed
        /// </summary>
        /// <param name="bindable">BindableObject</param>
        /// <param name="oldvalue">Old BindabledVaue</param>
        /// <param name="newvalue">New BindableValue</param>
        private static void OnInactiveIconChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var view = (TopToolbarIconView) bindable;
            // Only the image source is set here; whether this image is shown is decided by
            // OnIsActiveChanged.
            view.ImageIconInactive.Source = (ImageSource) newvalue;
        }

        /// <summary>
        /// ActiveIcon Changed
        /// </summary>
        /// <param name="bindable">BindableObject</param>
        /// <param name="oldvalue">Old BindabledVaue</param>
        /// <param name="newvalue">New BindableValue</param>
        private static void OnActiveIconChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var view = (TopToolbarIconView) bindable;
            // Only the image source is set here; whether this image is shown is decided by
            // OnIsActiveChanged.
            view.ImageIconActive.Source = (ImageSource) newvalue;
        }

        #endregion Bindable Properties

        #region Properties

        /// <summary>
        /// IsActive
        /// </summary>
        public bool IsActive
        {
            // The wrappers go through GetValue and SetValue, so setting a property from code runs
            // the same change callback as setting it through a binding.
            get { return (bool) GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        ///     Command
        /// </summary>
        public ICommand TappedCommand
        {
            get { return (ICommand) GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        /// <summary>
        ///     Text
        /// </summary>
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        ///     Tag
        /// </summary>
        public string Tag
        {
            get { return (string) GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        /// <summary>
        ///     InactiveIcon
        /// </summary>
        public ImageSource InactiveIcon
        {
            get { return (ImageSource) GetValue(InactiveIconProperty); }
            set { SetValue(InactiveIconProperty, value); }
        }

        /// <summary>
        ///     ActiveIcon
        /// </summary>
        public ImageSource ActiveIcon
        {
            get { return (ImageSource) GetValue(ActiveIconProperty); }
            set { SetValue(ActiveIconProperty, value); }
        }

        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        public TopToolbarIconView()
        {
            // Builds the XAML tree and assigns TextLabel, ImageIconInactive and ImageIconActive,
            // which every change callback dereferences.
            InitializeComponent();
        }

        /// <summary>
        ///     TapGestureRecognizer_OnTapped function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Tag is handed to the command as its parameter, and a tap does nothing when no
            // command is set; CanExecute is not checked before Execute.
            TappedCommand?.Execute(Tag);
        }
    }
}
