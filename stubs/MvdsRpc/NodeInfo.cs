// Replacement for the device library MvdsRpc (no registry serves it): what is known of one device.
using System;
using System.Net;

namespace MvdsRpc
{
    public enum AuthStatus
    {
        Unknown,
        /// <summary>The device has a password and the one sent was accepted.</summary>
        Enable,
        /// <summary>The device has no password.</summary>
        Disable
    }

    public enum AvStatusId
    {
        Unknown,
        Active
    }

    public class NodeRouting
    {
        public bool IsOnline { get; internal set; }
    }

    public class NodeInfo
    {
        public MacAddress MacAddr { get; internal set; }
        public IPAddress IpAddress { get; internal set; }
        public string HostName { get; internal set; }
        public string Model { get; internal set; }
        public uint GroupNumber { get; internal set; }
        public string FirmwareVersion { get; internal set; }
        public TimeSpan Uptime { get; internal set; }
        public NodeRouting Routing { get; internal set; }

        public AuthStatus AuthStatus { get; set; }
        public string AuthPassword { get; set; }

        internal NodeInfo(InformationPacket packet)
        {
            Routing = new NodeRouting();
            AuthStatus = AuthStatus.Unknown;
            UpdateFrom(packet);
        }

        /// <summary>
        /// Takes the packet's fields; AuthStatus, AuthPassword and Routing are kept.
        /// </summary>
        internal void UpdateFrom(InformationPacket packet)
        {
            MacAddr = packet.MacAddr;
            IpAddress = packet.IpAddress;
            HostName = packet.HostName;
            Model = packet.Model;
            GroupNumber = packet.GroupNumber;
            FirmwareVersion = packet.FirmwareVersion;
            Uptime = packet.Uptime;
        }
    }
}
