/*
 * Turns a PlayStatus into the localized button label, offering Play while stopped and Stop
 * otherwise; any value that is not a PlayStatus yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using lordaTra.Properties;


namespace lordaTra.UI.RealTime
{
	public class ButtonTextConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string buttonText = string.Empty;
            if (value is PlayStatus)
            {
                PlayStatus status = (PlayStatus)value;
                // Only Stop gets the Play label; every other PlayStatus value gets the Stop label,
                // matching the image chosen by ButtonImageConverter.
                if (status == PlayStatus.Stop)
                {
                    buttonText = Resources.Button_Play;
                }
                else
                {
                    buttonText = Resources.Button_Stop;
                }
            }

            return buttonText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
