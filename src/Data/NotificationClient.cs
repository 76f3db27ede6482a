/*
 * Sends device-list-updated notifications as UDP multicast datagrams through the loopback
 * interface. The constructor sets up one socket for this and applies the port-unreachable control
 * code. Each NotifyDeviceListUpdated call builds a fresh packet and sends it to the fixed group
 * endpoint and port.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace lordaTra.Data
{
	/// <summary>
	/// 通知クライアントクラス
	/// </summary>
	public class NotificationClient : IDisposable
	{
		/// <summary>
		/// サービスが指定したポートからのメッセージに応答する場合、サービスでは、既定では既存の UDP ソケットから送られてくる以前の ICMP ポート到達不能メッセージを処理することはできません。
		/// UDP 上でサービスがこのようなポートに接続するのを防ぐには、Winsock ユーザーが SIO_UDP_CONNRESET 入力制御コード (IOCTL) を使用して、
		/// このソケット上の UDP の動作を無効にする必要があります。関数 WSAIoctl を実行し、このメソッドを使用して、自分のソケットに接続されているすべての UDP ソケットの
		/// ポート到達不能エラー通知を無効化してください。
		/// </summary>
		private const int SIO_UDP_CONNRESET = -1744830452;

		private const string MulticastAddress = "239.21.6.28";
		private const ushort PortNumber = 50010;

		private UdpClient _client = null;
		private IPEndPoint _endPoint = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public NotificationClient()
		{
			_client = new UdpClient()
			{
				EnableBroadcast = true
			};
			_client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
			// Multicast leaves through the loopback interface, and MulticastLoopback lets
			// listeners on this same host receive it.
			_client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, System.Net.IPAddress.Loopback.GetAddressBytes());
			_client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
			_client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);
			// Applies the control code described above to this socket before any send.
			_client.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, new byte[4], null);

			_endPoint = new IPEndPoint(IPAddress.Parse(MulticastAddress), PortNumber);
		}

		public void Dispose()
		{
			_client?.Close();
			_client = null;
		}

		/// <summary>
		/// パスを含む、Device一覧更新通知を送信する
		/// </summary>
		/// <param name="targetPath"></param>
		/// <returns></returns>
		public bool NotifyDeviceListUpdated( string targetPath)
		{
			// Any exception is caught and reported as false, including use after Dispose, when
			// _client is null.
			try
			{
				var notification = new DeviceListUpdatedNotification(targetPath);
				var notificationArray = notification.GetBytes();

				_client.Send(notificationArray, notificationArray.Length, _endPoint);

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
