// Device stand-in: a set of played devices, their information packets and the commands they
// carry out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MvdsRpc;

namespace DeviceStandIn
{
    public sealed class StandIn : IDisposable
    {
        private readonly List<StandInDevice> _devices = new List<StandInDevice>();
        private readonly UdpClient _udp = new UdpClient();
        private Timer _timer;
        private bool _disposed;

        /// <summary>
        /// Guards every device's state; the devices' own accessors take it too (it is
        /// re-entrant).
        /// </summary>
        internal object Lock { get; } = new object();

        public IReadOnlyList<StandInDevice> Devices { get; }

        private StandIn()
        {
            Devices = _devices.AsReadOnly();
        }

        /// <summary>
        /// Starts one device per spec "MODEL:NAME[:PASSWORD[:nomonitor]]" at positions
        /// firstPosition, firstPosition + 1, ...: address 127.0.0.(p+1), MAC 02:00:00:00:00:(p).
        /// </summary>
        public static StandIn Start(int firstPosition, params string[] devices)
        {
            if (devices == null || devices.Length == 0) throw new ArgumentException("No device given.", nameof(devices));
            if (firstPosition < 0 || firstPosition + devices.Length - 1 > 253)
            {
                throw new ArgumentOutOfRangeException(nameof(firstPosition), "Positions must lie within 0..253.");
            }

            var standIn = new StandIn();
            for (int i = 0; i < devices.Length; i++)
            {
                standIn._devices.Add(ParseSpec(standIn, firstPosition + i, devices[i]));
            }

            try
            {
                foreach (var device in standIn._devices)
                {
                    device.StartServer();
                }
            }
            catch
            {
                standIn.Dispose();
                throw;
            }

            standIn._timer = new Timer(_ => standIn.SendPackets(), null, 0, 1000);
            return standIn;
        }

        public void Dispose()
        {
            lock (Lock)
            {
                if (_disposed) return;
                _disposed = true;
            }

            using (var done = new ManualResetEvent(false))
            {
                if (_timer != null && _timer.Dispose(done)) done.WaitOne(2000);
            }
            _udp.Close();
            foreach (var device in _devices)
            {
                device.StopServer();
            }
        }

        private static StandInDevice ParseSpec(StandIn owner, int position, string spec)
        {
            var parts = (spec ?? string.Empty).Split(':');
            if (parts.Length < 2 || parts.Length > 4 || parts[0].Length == 0 || parts[1].Length == 0)
            {
                throw new ArgumentException("Bad device \"" + spec + "\"; expected MODEL:NAME[:PASSWORD[:nomonitor]].");
            }

            bool hasMonitor = true;
            if (parts.Length == 4)
            {
                if (string.Equals(parts[3], "nomonitor", StringComparison.OrdinalIgnoreCase)) hasMonitor = false;
                else if (parts[3].Length != 0) throw new ArgumentException("Bad device \"" + spec + "\"; the fourth part can only be \"nomonitor\".");
            }

            var password = parts.Length >= 3 ? parts[2] : string.Empty;
            return new StandInDevice(owner, position, parts[0], parts[1], password, hasMonitor);
        }

        private void SendPackets()
        {
            string[] texts;
            lock (Lock)
            {
                if (_disposed) return;
                texts = _devices.Select(d => d.PacketText()).ToArray();
            }

            var target = new IPEndPoint(IPAddress.Loopback, Wire.InformationPort);
            foreach (var text in texts)
            {
                try
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    _udp.Send(data, data.Length, target);
                }
                catch (Exception)
                {
                    // Nobody listening, or closing down.
                }
            }
        }

        /// <summary>
        /// Carries out one request for the device; returns the HTTP status.
        /// </summary>
        internal int Handle(StandInDevice device, string command, Dictionary<string, string> query, string authorization, out string body)
        {
            body = string.Empty;
            lock (Lock)
            {
                bool hasPassword = !string.IsNullOrEmpty(device.Password);
                if (hasPassword && SentPassword(authorization) != device.Password) return 401;

                string value;
                switch (command)
                {
                    case nameof(SxRpcCommand.BasicAuthorization):
                        body = hasPassword ? "Auth=Enable" : "Auth=Disable";
                        return 200;

                    case nameof(SxRpcCommand.GetNodeStatus):
                    case nameof(SxRpcCommand.GetMonitorControlStatus):
                        body = StatusText(device);
                        return 200;

                    case nameof(SxRpcCommand.GetNodeList):
                        var members = new List<StandInDevice> { device };
                        if (device.Group != 0)
                        {
                            members.AddRange(_devices.Where(d => d != device && d.Group == device.Group));
                        }
                        body = string.Join("\n\n", members.Select(d => d.PacketText()));
                        return 200;

                    case nameof(SxRpcCommand.CECControl):
                        if (!query.TryGetValue("cmd", out value) || (value != "ON" && value != "OFF")) return 400;
                        if (!device.HasMonitor) return 409;
                        device.MonitorOn = value == "ON";
                        return 200;

                    case nameof(SxRpcCommand.SetNodeSource):
                        MacAddress mac;
                        if (!query.TryGetValue("tx", out value) || !MacAddress.TryParse(value, out mac)) return 400;
                        var tx = _devices.FirstOrDefault(d => d.IsTransmitter && d.Mac == mac.ToString());
                        if (tx == null || device.IsTransmitter) return 409;
                        device.Group = tx.Group;
                        return 200;

                    case nameof(SxRpcCommand.DeleteNode):
                        if (device.IsTransmitter) return 409;
                        device.Group = 0;
                        return 200;

                    case nameof(SxRpcCommand.SetSystemTime):
                        DateTime time;
                        if (!query.TryGetValue("time", out value)
                            || !DateTime.TryParseExact(value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                        {
                            return 400;
                        }
                        device.Clock = time;
                        return 200;

                    case nameof(SxRpcCommand.SetTimeInfoPacket):
                        string utcText, tzText;
                        long utc;
                        int tz;
                        if (!query.TryGetValue("utc", out utcText) || !query.TryGetValue("tz", out tzText)
                            || !long.TryParse(utcText, NumberStyles.None, CultureInfo.InvariantCulture, out utc)
                            || !int.TryParse(tzText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out tz)
                            || utc > 253402300799L || Math.Abs(tz) > 24 * 60)
                        {
                            return 400;
                        }
                        var wall = DateTimeOffset.FromUnixTimeSeconds(utc).UtcDateTime.AddMinutes(tz);
                        device.Clock = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);
                        return 200;

                    default:
                        return 404;
                }
            }
        }

        private static string StatusText(StandInDevice device)
        {
            bool video = device.IsTransmitter || device.Group != 0;
            return "[Monitor Status]\n"
                + "Link Status=" + (device.HasMonitor ? "Connected" : "Disconnected") + "\n"
                + "Power=" + (device.MonitorOn ? "On" : "Off") + "\n"
                + "[Service Status]\n"
                + "Video=" + (video ? "Active" : "Stopped") + "\n"
                + "Audio=" + (video ? "Active" : "Stopped") + "\n"
                + "[System]\n"
                + "Time=" + device.Clock.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\n"
                + "Firmware=" + device.Firmware + "\n";
        }

        /// <summary>
        /// The password of an "Authorization: Basic ..." header, or null.
        /// </summary>
        private static string SentPassword(string authorization)
        {
            const string scheme = "Basic ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return null;
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(scheme.Length).Trim()));
                int colon = text.IndexOf(':');
                return colon < 0 ? null : text.Substring(colon + 1);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
