/*
 * Flips a bound bool in both directions, so it suits two-way bindings; a null or non-bool value
 * makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// Negates a bool, both ways.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
