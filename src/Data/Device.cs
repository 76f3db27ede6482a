/*
 * Holds one networked device's identity, address, model and status, built from or refreshed by an
 * MvdsRpc NodeInfo. Update copies the node's values onto the object and raises UpdateDeviceStatus
 * with the list of NodeProperty values that changed. Only the IP address, online state and group
 * number are compared; model, host name, firmware version and uptime are overwritten without
 * notice. Model names map to DeviceModel through the resource strings, and any unrecognised name
 * becomes None.
 */
using MvdsRpc;
using lordaTra.Properties;
using System;

namespace lordaTra.Data
{
	public class Device : IIdentifiable
	{
		/// <summary>
		/// Identifier
		/// </summary>
		public long Id { get; set; }

		/// <summary>
		/// 名称
		/// </summary>
		public string Name { get; set; }
	
		/// <summary>
		/// HostName
		/// </summary>
		public string HostName { get; set; }

		/// <summary>
		/// ファームウェアバージョン
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// 連続稼働時間
		/// </summary>
		public TimeSpan Uptime { get; set; }

		/// <summary>
		/// MACアドレス
		/// </summary>
		public string MACAddress { get; set; }

		/// <summary>
		/// モデル種別
		/// </summary>
		public DeviceModel Model { get; set; }

		/// <summary>
		/// IPアドレス
		/// </summary>
		public string IPAddress { get; set; }

		/// <summary>
		/// Webパスワード
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// オンラインであるかどうか
		/// </summary>
		public bool IsOnline { get; set; }

		/// <summary>
		///	グループ番号
		/// </summary>
		public uint GroupNumber { get; set; }

		/// <summary>
		/// AVステータス
		/// </summary>
		public AvStatusId AVStatus { get; set; }

		/// <summary>
		/// Raised by Update only when at least one compared property changed, with this device as
		/// sender and a List&lt;NodeProperty&gt; as the argument.
		/// </summary>
		public EventHandler<object> UpdateDeviceStatus;

		public Device()
		{
			Id = -1L;
			Name = string.Empty;
			MACAddress = string.Empty;
			IPAddress = string.Empty;
			Model = DeviceModel.None;
		}

		public Device(NodeInfo node)
		{
			Id = -1L;
			Name = node.HostName;
			MACAddress = node.MacAddr.ToString();
			IPAddress = node.IpAddress.ToString();
			// Unlike Update, HostName, Version, Uptime and GroupNumber are not copied here, and
			// Name takes the node's host name.
			Model = GetModelFromString(node.Model);
			IsOnline = node.Routing.IsOnline;
		}

		public void Update(NodeInfo node)
		{
			var changedProperties = new System.Collections.Generic.List<NodeProperty>();
			if( string.Compare(IPAddress, node.IpAddress.ToString()) != 0 )
			{
				changedProperties.Add( NodeProperty.IPAddress );
				IPAddress = node.IpAddress.ToString();
			}

			if( IsOnline != node.Routing.IsOnline )
			{
				changedProperties.Add( NodeProperty.IsOnline );
				IsOnline = node.Routing.IsOnline;
			}

			if (GroupNumber != node.GroupNumber)
			{
				changedProperties.Add(NodeProperty.GroupNumber);
				GroupNumber = node.GroupNumber;
			}

			Model = GetModelFromString( node.Model );
			HostName = node.HostName;
			Version = node.FirmwareVersion;
			Uptime = node.Uptime;

			if( 0 < changedProperties.Count )
			{
				UpdateDeviceStatus?.Invoke(this, changedProperties);
			}
		}

		public static string GetModelString( DeviceModel model )
		{
			if( DeviceModel.MV500T == model )
				return Resources.MV_500T;
			else if( DeviceModel.MV500R == model )
				return Resources.MV_500R;
			return string.Empty;
		}

		public static DeviceModel GetModelFromString(string str)
		{
			// Uses a case-sensitive culture comparison against the resource names, the inverse of
			// GetModelString; a null or unknown string yields None.
			if (0 == string.Compare(str, Resources.MV_500T))
				return DeviceModel.MV500T;
			else if (0 == string.Compare(str, Resources.MV_500R))
				return DeviceModel.MV500R;
			return DeviceModel.None;
		}
	}

}
