/*
 * Xamarin.Forms control subclasses. The four empty classes add nothing and serve as distinct types
 * that a renderer can be registered for. CustomListView runs a bound command when an item is
 * tapped, and BindablePicker applies its display binding only to items that are not strings.
 */
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Norrabex.UserControls
{
    public class CustomEntry : Entry
    {
    }

    public class CustomEditor : Editor
    {
    }

    public class CustomFontLabel : Label
    {
    }

    public class ScrollViewList : ListView
    {
    }

    /// <summary>
    /// A list that runs ItemClickCommand with the tapped item.
    /// </summary>
    public class CustomListView : ListView
    {
        public static readonly BindableProperty ItemClickCommandProperty =
            BindableProperty.Create(nameof(ItemClickCommand), typeof(ICommand), typeof(CustomListView));

        public CustomListView()
        {
            // The tapped item becomes the command parameter; with no command bound, a tap does
            // nothing.
            ItemTapped += (sender, e) => ItemClickCommand?.Execute(e.Item);
        }

        public ICommand ItemClickCommand
        {
            get { return (ICommand)GetValue(ItemClickCommandProperty); }
            set { SetValue(ItemClickCommandProperty, value); }
        }
    }

    /// <summary>
    /// A picker whose ItemDisplayBinding applies only to items that are not text, so a list of
    /// strings always shows the strings themselves.
    /// </summary>
    public class BindablePicker : Picker
    {
        BindingBase _itemDisplayBinding;

        public new BindingBase ItemDisplayBinding
        {
            get { return _itemDisplayBinding; }
            set { _itemDisplayBinding = value; ApplyDisplayBinding(); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A new source is re-checked, since its first item decides whether the binding
            // applies.
            if (propertyName == ItemsSourceProperty.PropertyName)
                ApplyDisplayBinding();
        }

        void ApplyDisplayBinding()
        {
            // Only the first item is tested. For ["Vet", "Cafe"] the binding becomes null; for a
            // list of models, or an empty list, the stored binding is used; a null source gives
            // null.
            var binding = ItemsSource == null || ItemsSource.Cast<object>().FirstOrDefault() is string ? null : _itemDisplayBinding;
            if (base.ItemDisplayBinding != binding)
                base.ItemDisplayBinding = binding;
        }
    }
}
