/*
 * Maps DeviceModel values to integer indexes for a selector and back: MV500T is 1, MV500R is 2,
 * and anything else, including null or a non-DeviceModel value, is 0.
 */
using System;
using System.Windows.Data;
using lordaTra.Data;

namespace lordaTra.UI.DeviceManagement
{
    public class DeviceListModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is DeviceModel model)
            {
                if (model == DeviceModel.MV500T)
                {
                    return 1;
                }
                else if (model == DeviceModel.MV500R)
                {
                    return 2;
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Reverse of Convert: any other integer, or a non-integer, becomes DeviceModel.None,
            // so for example 0 or 5 both give None.
            if (value is int val)
            {
                if (val == 1)
                {
                    return DeviceModel.MV500T;
                }
                else if (val == 2)
                {
                    return DeviceModel.MV500R;
                }
            }

            return DeviceModel.None;
        }
    }
}
