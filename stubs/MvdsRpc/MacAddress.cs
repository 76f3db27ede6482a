// Replacement for the device library MvdsRpc (no registry serves it): a parsed MAC address.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MvdsRpc
{
    public class MacAddress
    {
        // The same forms Utilities.CheckMACAddrStringFormat accepts.
        private static readonly Regex Format = new Regex("^([0-9A-F]{2}[:\\-\\s]?){6}$", RegexOptions.IgnoreCase);

        private readonly byte[] _bytes;

        internal MacAddress(byte[] bytes)
        {
            if (bytes == null || bytes.Length != 6) throw new ArgumentException("A MAC address has six bytes.", nameof(bytes));
            _bytes = (byte[])bytes.Clone();
        }

        public static bool TryParse(string s, out MacAddress mac)
        {
            mac = null;
            if (s == null) return false;

            var match = Format.Match(s);
            if (!match.Success) return false;

            var pairs = match.Groups[1].Captures;
            var bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                bytes[i] = Convert.ToByte(pairs[i].Value.Substring(0, 2), 16);
            }

            mac = new MacAddress(bytes);
            return true;
        }

        /// <summary>
        /// Always the form "00:1A:2B:3C:4D:5E".
        /// </summary>
        public override string ToString()
        {
            return string.Join(":", _bytes.Select(b => b.ToString("X2")));
        }
    }
}
