using System;
using System.Globalization;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// True when the bound text is neither null nor empty.
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
