/*
 * Multi-binding converter that maps a transmitter's broadcasting and online flags to a localized
 * status string, or to an empty string when the inputs do not fit.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace lordaTra.UI.Common
{
    public class TxStatusConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() == 2 &&
                values[0] is bool &&
                values[1] is bool)
            {
                var isBroadcasting = (bool) values[0];
                var isOnline = (bool) values[1];

                // Offline takes precedence: an offline transmitter shows Offline even while its
                // broadcasting flag is true.
                if (isOnline)
                {
                    return
                        isBroadcasting
                            ? Properties.Resources.Status_Broadcasting
                            : Properties.Resources.Status_Unbroadcast;
                }
                return Properties.Resources.Status_Offline;
            }
            // The wrong count or types give an empty string.
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
