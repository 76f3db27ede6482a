// Replacement for the device library MvdsRpc (no registry serves it): INI text parsed into
// sections of key/value pairs, both in file order.
using System.Collections.Generic;

namespace MvdsRpc
{
    public class IniSectionCollection : List<KeyValuePair<string, List<KeyValuePair<string, string>>>>
    {
        internal IniSectionCollection()
        {
        }

        /// <summary>
        /// The section's keys, or null when there is no such section.
        /// </summary>
        public List<KeyValuePair<string, string>> this[string name]
        {
            get
            {
                foreach (var section in this)
                {
                    if (section.Key == name) return section.Value;
                }
                return null;
            }
        }
    }

    public class IniReader
    {
        public IniSectionCollection Sections { get; }

        /// <summary>
        /// "[Section]" and "Key=Value" lines, trimmed. Blank lines, lines starting with ';', lines
        /// without '=' and keys before the first section are skipped. A repeated section adds to
        /// the first one.
        /// </summary>
        internal IniReader(string text)
        {
            Sections = new IniSectionCollection();
            List<KeyValuePair<string, string>> current = null;

            foreach (var rawLine in (text ?? string.Empty).Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    current = Sections[name];
                    if (current == null)
                    {
                        current = new List<KeyValuePair<string, string>>();
                        Sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, current));
                    }
                    continue;
                }

                int eq = line.IndexOf('=');
                if (current == null || eq <= 0) continue;
                current.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
        }
    }
}
