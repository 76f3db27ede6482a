/*
 * Builds notification packets as a 12-byte header followed by an event-specific payload. GetBytes
 * gets the payload from the subclass through GetData. It then writes the magic, format version,
 * event id and payload length in the machine's byte order, using BitConverter.
 * DeviceListUpdatedNotification supplies an XML-serialised target path as its payload.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace lordaTra.Data
{
	/// <summary>
	/// 通知データ
	/// </summary>
	public abstract class Notification
	{
		public enum EventId : ushort
		{
			None = 0,								// Invalid
			DeviceListUpdated = 1,		// Device一覧更新通知
		}

		//! Number that indicates beginning of usdp data
		private const ushort MagicId = 0x4D54;		// 'M''T'
		//! Notification message format version
		private const ushort FormatVersion = 0x0100;
		//! Notification header size
		private const int HeaderSize = 12;

		public abstract EventId Event { get; }

		/// <summary>
		/// イベント情報を取得します
		/// </summary>
		/// <returns>byte配列</returns>
		protected abstract byte[] GetData();

		/// <summary>
		/// 通知データ（Notificationクラスの派生クラス）を生成します
		/// </summary>
		/// <returns>byte配列</returns>
		public byte[] GetBytes()
		{
			byte[] data = GetData();
			int dataSize = (null != data) ? data.Length : 0;

			// Header layout: bytes 0-1 hold the magic, 2-3 the version, 4-5 the event, 6-7 stay
			// zero, and 8-11 hold the payload length. For example, a 40-byte payload gives a
			// 52-byte array.
			byte[] notifyArray = new byte[HeaderSize + dataSize];
			Buffer.BlockCopy(BitConverter.GetBytes(MagicId), 0, notifyArray, 0, sizeof(ushort));
			Buffer.BlockCopy(BitConverter.GetBytes(FormatVersion), 0, notifyArray, 2, sizeof(ushort));
			Buffer.BlockCopy(BitConverter.GetBytes((ushort)Event), 0, notifyArray, 4, sizeof(ushort));
			Buffer.BlockCopy(BitConverter.GetBytes(dataSize), 0, notifyArray, 8, sizeof(int));
			if (0 < dataSize)
				Buffer.BlockCopy(data, 0, notifyArray, HeaderSize, dataSize);

			return notifyArray;
		}
	}

	public class DeviceListUpdatedNotification : Notification
	{
		[XmlRoot]
		public class DeviceListUpdateInfo
		{
			[XmlElement]
			public string TargetPath { get; set; }
		}

		private DeviceListUpdateInfo _info;

		public override EventId Event => EventId.DeviceListUpdated;

		public DeviceListUpdatedNotification(string path)
		{
			_info = new DeviceListUpdateInfo() { TargetPath = path };
		}

		protected override byte[] GetData()
		{
			// GetBytes treats a null array as an empty payload, which gives a header-only packet.
			Garlatix.XmlHelper.Serialize<DeviceListUpdateInfo>(_info, out byte[] data);
			return data;
		}

	}
}
