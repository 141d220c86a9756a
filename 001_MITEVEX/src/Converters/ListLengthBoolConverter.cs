using System;
using System.Globalization;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// True when the bound count is zero, to show what stands for an empty list.
    /// </summary>
    public class ListLengthBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
