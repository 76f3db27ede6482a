/*
 * Tells a binding whether a tooltip should be enabled: true when the bound value's text is
 * non-empty, false for null or empty text; conversion back is not supported.
 */
using System;
using System.Windows.Data;

namespace lordaTra
{
    /// <summary>
    /// ToolTipを表示するか判定
    /// </summary>
    public class ToolTipEnabledConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value?.ToString() ?? string.Empty;
            return !string.IsNullOrEmpty(str);
        }
        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
