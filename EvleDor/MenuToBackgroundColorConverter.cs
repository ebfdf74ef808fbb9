/*
 * Gives a menu entry its background: when the entry number in the parameter string equals the
 * selected index in value, the entry is darker. Works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleDor
{
	public class MenuToBackgroundColorConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
           var param = int.Parse(parameter as string);
			if(param == (int)value)
				return Color.FromRgb(52, 49, 49);
			
			return Color.FromRgb(68, 64, 65);
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException ();
		}
	}
}
