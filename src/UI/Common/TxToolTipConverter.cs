/*
 * Multi-binding converter for a transmitter tooltip. It lists name, MAC address, IP address and
 * model from the DeviceViewModel, then a status derived from the bound broadcasting and online
 * flags.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace lordaTra.UI.Common
{
    public class TxToolTipConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var text = new StringBuilder();
            if (values.Count() == 3 &&
                values[0] is DeviceViewModel &&
                values[1] is bool &&
                values[2] is bool)
            {
                var vm = (DeviceViewModel) values[0];
                var isBroadCast = (bool) values[1];
                var isOnline = (bool) values[2];
                // Status follows the same rule as TxStatusConverter: offline first, then
                // broadcasting or not broadcasting.
                var status = isOnline
                    ? (isBroadCast ? Properties.Resources.Status_Broadcasting : Properties.Resources.Status_Unbroadcast)
                    : Properties.Resources.Status_Offline;

                // All device details come from the view model. The two bound flags only decide the
                // status line, and a change to either one re-runs the conversion.
                text.AppendLine(vm.Source.Name);
                text.AppendLine(vm.Source.MACAddress);
                text.AppendLine(vm.Source.IPAddress);
                text.AppendLine(vm.ModelName);
                text.Append(status);
            }
            // Inputs of the wrong count or type give an empty string.
            return text.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
