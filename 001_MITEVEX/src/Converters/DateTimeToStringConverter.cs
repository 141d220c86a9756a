using System;
using System.Globalization;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// Date and time as dd/MM/yyyy HH:mm; DateTime.MinValue (never set) gives an empty text.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime date && date != DateTime.MinValue)
            {
                return date.ToString("dd/MM/yyyy HH:mm");
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
