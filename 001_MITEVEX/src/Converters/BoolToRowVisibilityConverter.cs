using System;
using System.Globalization;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// Row height from a visibility flag: Auto when true, zero height when false.
    /// </summary>
    public class BoolToRowVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? GridLength.Auto : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
