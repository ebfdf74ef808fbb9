// Stand-in for FormsToolkit.InvertedBooleanConverter: turns a bool into its opposite.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FormsToolkit
{
    public class InvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
