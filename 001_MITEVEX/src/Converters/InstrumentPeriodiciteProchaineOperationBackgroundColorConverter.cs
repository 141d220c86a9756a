using System;
using System.Collections.Generic;
using System.Globalization;
using MITEVEX.Constants;
using MITEVEX.Models;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// Text colour of the next operation: flagged when the instrument is past its verification
    /// date, default otherwise.
    /// </summary>
    public class InstrumentPeriodiciteProchaineOperationBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<InstrumentColorEnum> instrumentColors && instrumentColors.Contains(InstrumentColorEnum.HORS_DATE_VERIF))
            {
                return Color.FromHex(BusinessConstants.InstrumentColor.HORS_DATE_VERIF);
            }
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
