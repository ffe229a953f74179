// Stand-in for the XamU.Infrastructure library (not served here): the converter that negates a bool.
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XamarinUniversity.Converters
{
	public class NotBooleanConverter : IValueConverter, IMarkupExtension
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

		public object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
