/*
 * Turns a property row's raw key into its display header. The keys Video and Audio, compared
 * exactly against PropertyDialog's constants, map to localized headers. Any other key passes
 * through unchanged, and null becomes an empty string. ConvertBack throws, so this converter
 * supports one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using lordaTra.Properties;


namespace lordaTra.UI.DeviceManagement.Property
{
    public class KeyTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value?.ToString() ?? string.Empty;
            string text = key;
            if (string.Compare(key, PropertyDialog.KEY_VIDEO) == 0)
            {
                text = Resources.Header_Video;
            }
            if (string.Compare(key, PropertyDialog.KEY_AUDIO) == 0)
            {
                text = Resources.Header_Audio;
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
