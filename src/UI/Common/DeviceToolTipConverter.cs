/*
 * Multi-binding converter for a device tooltip. It combines the separately bound name, IP address
 * and online flag with the MAC address and model name read from the DeviceViewModel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace lordaTra.UI.Common
{
    /// <summary>
    /// Builds a tooltip with name, MAC, IP address, model and status, one per line. It expects four
    /// values in that order.
    /// </summary>
    public class DeviceToolTipConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var sb = new StringBuilder();

            // Any other count, type or order gives an empty tooltip string.
            if ((values.Count() == 4) &&
                (values[0] is DeviceViewModel) &&
                (values[1] is string) &&
                (values[2] is string) &&
                (values[3] is bool))
            {
                var vm = (DeviceViewModel) values[0];
                var name = (string) values[1];
                var ipAddress = (string) values[2];
                var isOnline = (bool) values[3];

                // The name comes from the bound value rather than vm.Source, unlike
                // TxToolTipConverter.
                sb.AppendLine(name);
                sb.AppendLine(vm.Source.MACAddress);
                sb.AppendLine(ipAddress);
                sb.AppendLine(vm.ModelName);
                // The status ends the text without a trailing newline.
                sb.Append(isOnline
                    ? Properties.Resources.Status_Online
                    : Properties.Resources.Status_Offline);
            }
            return sb.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
