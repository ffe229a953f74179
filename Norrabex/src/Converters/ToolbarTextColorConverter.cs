/*
 * Turns a bound bool into a toolbar label colour by looking up one of two named colours in the
 * application's resources. As a markup extension it returns itself, so XAML can use it inline
 * without declaring a resource.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrabex.Converters
{
    /// <summary>
    /// Gives a toolbar label the selected colour when true and the unselected one otherwise.
    /// </summary>
    public class ToolbarTextColorConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boxed true, including null, picks the unselected colour.
            return Application.Current.Resources[value is bool selected && selected ? "SelectedToolbarTextColor" : "UnselectedToolbarTextColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
