/*
 * Builds the icon file name for a menu entry. The parameter string picks a base name, "_on" is
 * added when it equals the selected index in value, and ".png" always follows. Example: parameter
 * "5" with value 5 gives "ic_sidebar_settings_on.png".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleDor
{
	public class MenuToImageConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Indices without a case, such as 8, keep this empty base and give just ".png" or
			// "_on.png".
			string path = "";
			int index = int.Parse (parameter as string);
			switch (index) {
			case 0:
				path = "ic_sidebar_home";
				break;
			case 1:
				path = "ic_control_panel";
				break;
			case 2:
				path = "ic_sidebar_recipe";
				break;
			case 3:
				path = "ic_sidebar_mysolreren";
				break;
			case 4:
				path = "ic_sidebar_myaccount";
				break;
			case 5:
				path = "ic_sidebar_settings";
				break;
				case 6:
				path = "ic_sidebar_blog";
				break;
			case 7:
				path = "ic_sidebar_about";
				break;
            // Entry 9 reuses the recipe icon name.
            case 9:
                path = "ic_sidebar_recipe";
                break;
			}
			if (index == (int)value) {
				path += "_on";
			}
			path += ".png";
			return path;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException ();
		}
	}
}
