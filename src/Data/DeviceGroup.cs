/*
 * Defines a named group of device Ids and the XML-serialisable collection that holds such groups.
 * The Id list itself is ignored by the serialiser, and DeviceListString stands in for it as
 * comma-separated text, so loading rebuilds DeviceList through that setter.
 */
using Garlatix;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace lordaTra.Data
{
	/// <summary>
	/// DeviceGroupCollection：Deviceのリスト
	/// </summary>
	[System.Serializable()]
	[XmlRoot]
	public class DeviceGroupCollection : AutoIncrementCollection<DeviceGroup>
	{
		[XmlAttribute]
		public override long NextId { get; set; }

		[XmlElement("DeviceGroup")]
		public override System.Collections.ObjectModel.KeyedCollection<long, DeviceGroup> Collection { get; set; }
	}

	/// <summary>
	/// DeviceGroup:Deviceのグループを表します
	/// </summary>
	[System.Serializable()]
	[XmlRoot]
	public class DeviceGroup : IIdentifiable, IDeepCopieable
	{
		/// 初期値として設定しているグループID
		public const int DefaultGroupID = 255;

		[XmlAttribute("Id")]
		public long Id { get; set; }

		/// <summary>
		/// Device Group名
		/// </summary>
		[XmlElement("Name")]
		public string Name { get; set; }

		/// <summary>
		/// 本クラスが所持するDevice一覧
		/// </summary>
		[XmlIgnore()]
		public List<long> DeviceList { get; set; }

		/// <summary>
		/// Device一覧をカンマ区切りテキストで返却します
		/// </summary>
		[XmlElement("DeviceList")]
		public string DeviceListString
		{
			// For example, Ids 3, 7 and 12 serialise as "3,7,12", and an empty list gives an empty
			// string.
			get { return string.Join(",", DeviceList.Select(id => string.Format("{0}", id))); }
			set {
					// Clearing first makes the setter replace the list rather than append to it.
					// An empty value leaves the list empty, while any non-numeric part makes
					// long.Parse throw.
					DeviceList.Clear();
					if(!string.IsNullOrEmpty(value))
					{
						DeviceList.AddRange(value.Split(',').Select(c => long.Parse(c)));
					}
				}
		}

		/// <summary>
		/// 並び順
		/// </summary>
		[XmlElement("SortIndex")]
		public long SortIndex { get; set; }

		public DeviceGroup(string name) : this()
		{
			Name = name;
		}

		/// <summary>
		///	コンストラクタ
		/// </summary>
		public DeviceGroup()
		{
			Id = -1L;
			Name = string.Empty;
			DeviceList = new List<long>();
			// SortIndex stays -1 until DeviceManager.AddDeviceGroup places the group at the end of
			// the order.
			SortIndex = -1L;
		}

		/// <summary>
		///	指定したDeviceのIDがこのグループに登録されているかどうかを調べます
		/// </summary>
		/// <param name="deviceID">Device ID</param>
		/// <returns>true（登録されている）／false（登録されていない）</returns>
		public bool HasDevice(long deviceID)
		{
			return (DeviceList?.Contains(deviceID) ?? false);
		}
	}
}
