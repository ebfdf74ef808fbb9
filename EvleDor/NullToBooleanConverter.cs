using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// True when the bound value is set, so a view shows only once its source exists.
    /// </summary>
    public class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
