/*
 * Multi-binding converter that builds a device button's label text. In the management placement it
 * lists MAC address, name and model above the online or offline status; elsewhere it shows only
 * the status.
 */
using lordaTra.Data;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace lordaTra.UI.Common
{
    public class DeviceTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メンバ

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var sb = new StringBuilder();

            if ((values.Count() == 4) &&
                (values[0] is DeviceViewModel) &&
                (values[1] is string) &&
                (values[2] is bool) &&
                (values[3] is UI.Common.DeviceButtonPlace))
            {
                var vm = (DeviceViewModel) values[0];
                var name = (string) values[1];
                var isOnline = (bool) values[2];
                var place = (DeviceButtonPlace) values[3];
                // MAC address and model are read from the view model, while the name comes from
                // the separately bound value.
                if (place == DeviceButtonPlace.Management)
                {
                    sb.AppendLine(vm.Source.MACAddress);
                    sb.AppendLine(name);
                    sb.AppendLine(vm.ModelName);
                }

                // The status is always the last line, with no trailing newline.
                sb.Append(isOnline
                    ? Properties.Resources.Status_Online
                    : Properties.Resources.Status_Offline);
            }
            // Inputs of the wrong count or type give an empty string.
            return sb.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
