/*
 * Colours the planned rental end of an instrument from the list of InstrumentColorEnum flags bound
 * to it. Any other bound value, null included, or a list without FIN_LOCATION_PREVISIONNELLE gives
 * Color.Default, so the text keeps the colour its style sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MITEVEX.Constants;
using MITEVEX.Models;
using Xamarin.Forms;

namespace MITEVEX.Converters
{
    /// <summary>
    /// Text colour of the planned rental end: flagged when Instrument.InstrumentColor holds it,
    /// default otherwise.
    /// </summary>
    public class InstrumentFinPrevisionnelleLocationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<InstrumentColorEnum> instrumentColors && instrumentColors.Contains(InstrumentColorEnum.FIN_LOCATION_PREVISIONNELLE))
            {
                return Color.FromHex(BusinessConstants.InstrumentColor.FIN_LOCATION_PREVISIONNELLE);
            }
            return Color.Default;
        }

        /// <summary>
        /// One-way only: a binding that writes back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
