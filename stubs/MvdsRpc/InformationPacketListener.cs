// Replacement for the device library MvdsRpc (no registry serves it): receives the devices'
// information packets on the information port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MvdsRpc
{
    public enum InformationPacketListenerResult
    {
        Success,
        PortInUse,
        Failed
    }

    public static class InformationPacketListenerFactory
    {
        /// <summary>
        /// The listener comes back even on failure, unstarted, so callers can still subscribe.
        /// </summary>
        public static InformationPacketListenerResult CreateStartedListener(out InformationPacketListener listener)
        {
            listener = new InformationPacketListener();
            try
            {
                listener.Start();
                return InformationPacketListenerResult.Success;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                return InformationPacketListenerResult.PortInUse;
            }
            catch (Exception)
            {
                return InformationPacketListenerResult.Failed;
            }
        }
    }

    public class InformationPacketListener
    {
        /// <summary>
        /// Raised on the listener's thread for each valid packet; invalid datagrams are dropped.
        /// </summary>
        public event EventHandler<InformationPacketEventArgs> informationPacketReceiveEvent;

        private UdpClient _client;

        internal InformationPacketListener()
        {
        }

        /// <summary>
        /// Binds the information port (no address reuse) and starts the receive thread.
        /// </summary>
        internal void Start()
        {
            if (_client != null) return;

            // Address reuse is switched off explicitly: Mono turns it on for every new socket,
            // and two sockets bound to one UDP port would split the packets between them.
            var client = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) client.ExclusiveAddressUse = true;
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                client.Client.Bind(new IPEndPoint(IPAddress.Any, Wire.InformationPort));
            }
            catch
            {
                client.Close();
                throw;
            }

            _client = client;
            var thread = new Thread(ReceiveLoop) { IsBackground = true, Name = "InformationPacketListener" };
            thread.Start(_client);
        }

        private void ReceiveLoop(object state)
        {
            var client = (UdpClient)state;
            while (true)
            {
                byte[] data;
                try
                {
                    IPEndPoint remote = null;
                    data = client.Receive(ref remote);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                try
                {
                    var packet = InformationPacket.Parse(Encoding.UTF8.GetString(data));
                    if (packet != null)
                    {
                        informationPacketReceiveEvent?.Invoke(this, new InformationPacketEventArgs(packet));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("InformationPacketListener: " + e.Message);
                }
            }
        }
    }
}
