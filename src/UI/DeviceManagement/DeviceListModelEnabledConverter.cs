/*
 * One-way converter that yields true only when the value is an empty string; null or non-string
 * input gives false, and converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace lordaTra.UI.DeviceManagement
{
    public class DeviceListModelEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is string str)
            {
                return string.IsNullOrEmpty(str);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
