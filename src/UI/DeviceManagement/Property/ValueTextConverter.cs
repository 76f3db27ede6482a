/*
 * Turns the raw audio and video state strings in property values into localized text. Active,
 * Stopped, No Signal and Sequence Error must match exactly, using string.Compare's case-sensitive,
 * culture-aware comparison. Out of Range is matched as a prefix, so any value that begins with it
 * maps to the same text whatever follows. Values that match nothing pass through unchanged, null
 * becomes an empty string, and ConvertBack throws, so this converter is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using lordaTra.Properties;


namespace lordaTra.UI.DeviceManagement.Property
{
    public class ValueTextConverter : IValueConverter
    {
        private static string AVSTATE_ACTIVE = "Active";
        private static string AVSTATE_STOPPED = "Stopped";
        private static string AVSTATE_NOSIGNAL = "No Signal";
        private static string AVSTATE_OOR = "Out of Range";
        private static string AVSTATE_SEQERROR = "Sequence Error";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = value?.ToString() ?? string.Empty;
            string text = val;

            if (string.Compare(val, AVSTATE_ACTIVE) == 0)
            {
                text = Resources.AVState_Active;
            }
            else if (string.Compare(val, AVSTATE_STOPPED) == 0)
            {
                text = Resources.AVState_Stopped;
            }
            else if (string.Compare(val, AVSTATE_NOSIGNAL) == 0)
            {
                text = Resources.AVState_NoSignal;
            }
            else if (val.StartsWith(AVSTATE_OOR))
            {
                text = Resources.AVState_OutOfRange;
            }
            else if (string.Compare(val, AVSTATE_SEQERROR) == 0)
            {
                text = Resources.AVState_SeqError;
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
