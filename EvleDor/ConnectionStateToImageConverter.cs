/*
 * Maps a connection flag or state to the toolbar's connected or disconnected machine icon, for
 * one-way bindings only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// The toolbar's machine icon: connected for true or ConnectionState.Connected, else
    /// disconnected.
    /// </summary>
    public class ConnectionStateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bool is used as given; null or any other type counts as disconnected.
            var connected = value is bool b ? b : value is ConnectionState state && state == ConnectionState.Connected;
            return ImageSource.FromFile(connected ? "ic_machine_connected.png" : "ic_machine_disconnected.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An icon cannot be turned back into a state, so binding in reverse throws.
            throw new NotSupportedException();
        }
    }
}
