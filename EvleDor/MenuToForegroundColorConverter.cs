/*
 * Gives a menu entry its text colour: white when the entry number in the parameter string equals
 * the selected index in value, grey otherwise. Works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleDor
{
	public class MenuToForegroundColorConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            var param = int.Parse(parameter as string);
            if (param == (int)value)
                return Color.White;

            return Color.FromRgb(157, 159, 161);
        }

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException ();
		}
	}
}
