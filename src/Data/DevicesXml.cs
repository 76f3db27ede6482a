/*
 * XML-serializable model of the saved device registry: devices, groups and the next Id to hand out
 * for each, both counters starting at 1. A device's password is never written in plain text: the
 * Password property converts through the Garlatix helper's Encrypt/Decrypt, and only
 * EncryptedPassword goes to the "Password" attribute. A group's member device Ids are flattened
 * into one comma-separated attribute and rebuilt into a list of longs on load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace lordaTra.Data
{
    public class DevicesXml
    {
        [XmlAttribute]
        public long NextDeviceId { get; set; } = 1;

        [XmlArray]
        [XmlArrayItem("Device")]
        public List<DeviceTag> DeviceList { get; set; } = new List<DeviceTag>();

        [XmlAttribute]
        public long NextGroupId { get; set; } = 1;

        [XmlArray]
        [XmlArrayItem("Group")]
        public List<DeviceGroupTag> GroupList { get; set; } = new List<DeviceGroupTag>();
    }

    public class DeviceTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute("MACAddress")]
        public string MACAddress { get; set; }

        [XmlAttribute("Model")]
        public DeviceModel Model { get; set; }

        /// <summary>
        /// Serialized form of Password; XmlSerializer writes and reads this one, so it must hold
        /// the encrypted text.
        /// </summary>
        [XmlAttribute("Password")]
        public string EncryptedPassword { get; set; }

        [XmlIgnore]
        public string Password
        {
            get
            {
                var password = EncryptedPassword;
                // A missing attribute stays null instead of being passed to Decrypt.
                if (password == null) return null;
                return Garlatix.StringObfuscationHelper.Decrypt(password);
            }

            // Setting null clears the stored value; any other value is encrypted before storing.
            set => EncryptedPassword = value != null
                ? Garlatix.StringObfuscationHelper.Encrypt(value)
                : null;
        }
    }

    public class DeviceGroupTag
    {
        [XmlAttribute]
        public long Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public long SortIndex { get; set; }

        [XmlAttribute("DeviceList")]
        public string DeviceListString
        {
            // Ids [3, 7] become "3,7"; an empty list becomes an empty string.
            get => DeviceList != null
                ? string.Join(",", DeviceList.Select(id => $"{id}"))
                : null;
            set
            {
                // Every assignment replaces the list, so a null or empty attribute leaves an empty
                // list, not the previous members.
                DeviceList = new List<long>();
                // Tokens that do not parse as long are dropped: "3,x,7" gives [3, 7]; duplicates
                // are kept.
                if (value?.Length > 0)
                {
                    var listId = value
                        .Split(',')
                        ?.Where(c => long.TryParse(c, out _))
                        ?.Select(c => long.Parse(c));

                    // No valid Id at all leaves the fresh empty list.
                    if (listId == null || listId.Count() <= 0) return;

                    DeviceList.AddRange(listId);
                }
            }
        }

        /// <summary>
        /// Not serialized directly; it reaches XML only through DeviceListString.
        /// </summary>
        [XmlIgnore]
        public List<long> DeviceList { get; set; } = new List<long>();
    }
}
