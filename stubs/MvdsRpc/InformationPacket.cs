// Replacement for the device library MvdsRpc (no registry serves it): the information packet a
// device sends every second, and its Key=Value text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace MvdsRpc
{
    public class InformationPacket
    {
        internal MacAddress MacAddr { get; private set; }
        internal IPAddress IpAddress { get; private set; }
        internal string HostName { get; private set; }
        internal string Model { get; private set; }
        internal uint GroupNumber { get; private set; }
        internal string FirmwareVersion { get; private set; }
        internal TimeSpan Uptime { get; private set; }

        private InformationPacket()
        {
        }

        /// <summary>
        /// Null when Mac or Ip is missing or invalid. A missing or bad Group or Uptime counts as 0.
        /// </summary>
        internal static InformationPacket Parse(string text)
        {
            var values = KeyValueText.Parse(text);

            MacAddress mac;
            IPAddress ip;
            if (!MacAddress.TryParse(KeyValueText.Get(values, "Mac"), out mac)) return null;
            if (!IPAddress.TryParse(KeyValueText.Get(values, "Ip") ?? string.Empty, out ip)) return null;

            uint group;
            uint.TryParse(KeyValueText.Get(values, "Group"), NumberStyles.None, CultureInfo.InvariantCulture, out group);
            long uptime;
            long.TryParse(KeyValueText.Get(values, "Uptime"), NumberStyles.None, CultureInfo.InvariantCulture, out uptime);

            return new InformationPacket
            {
                MacAddr = mac,
                IpAddress = ip,
                HostName = KeyValueText.Get(values, "HostName"),
                Model = KeyValueText.Get(values, "Model"),
                GroupNumber = group,
                FirmwareVersion = KeyValueText.Get(values, "Firmware"),
                Uptime = TimeSpan.FromSeconds(uptime)
            };
        }
    }

    /// <summary>
    /// "Key=Value" lines: keys and values trimmed, lines without '=' ignored, the first of a
    /// repeated key kept.
    /// </summary>
    internal static class KeyValueText
    {
        internal static Dictionary<string, string> Parse(string text)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (text == null) return values;

            foreach (var rawLine in text.Split('\n'))
            {
                int eq = rawLine.IndexOf('=');
                if (eq <= 0) continue;
                var key = rawLine.Substring(0, eq).Trim();
                if (key.Length == 0 || values.ContainsKey(key)) continue;
                values[key] = rawLine.Substring(eq + 1).Trim();
            }

            return values;
        }

        internal static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }
    }

    public class InformationPacketEventArgs : EventArgs
    {
        public InformationPacket InformationPacketData { get; }

        internal InformationPacketEventArgs(InformationPacket packet)
        {
            InformationPacketData = packet;
        }
    }
}
