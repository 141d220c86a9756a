/*
 * Colours the instrument state from the bound list of InstrumentColorEnum flags; a value that is
 * not such a list, null included, falls through to Color.Default.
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
    /// Text colour of the instrument state from Instrument.InstrumentColor: lost first, then
    /// dormant, default otherwise.
    /// </summary>
    public class InstrumentStatusBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<InstrumentColorEnum> instrumentColors)
            {
                // The order sets priority: a list holding both flags, e.g. [DORMANT, INTROUVABLE],
                // gives the lost colour because INTROUVABLE is checked first.
                if (instrumentColors.Contains(InstrumentColorEnum.INTROUVABLE))
                {
                    return Color.FromHex(BusinessConstants.InstrumentColor.INTROUVABLE);
                }
                if (instrumentColors.Contains(InstrumentColorEnum.DORMANT))
                {
                    return Color.FromHex(BusinessConstants.InstrumentColor.DORMANT);
                }
            }
            // Reached by a list with neither flag, an empty list or any other value.
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
