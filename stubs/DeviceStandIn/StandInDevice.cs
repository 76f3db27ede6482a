// Device stand-in: one played device, its state and its minimal HTTP/1.0 server.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MvdsRpc;

namespace DeviceStandIn
{
    public sealed class StandInDevice
    {
        internal const string TransmitterModel = "MV-500T";

        private readonly StandIn _owner;
        private readonly Stopwatch _uptime = Stopwatch.StartNew();
        private TimeSpan _clockOffset;
        private uint _group;
        private bool _monitorOn;
        private string _firmware = "1.6.0";
        private TcpListener _listener;
        private Thread _acceptThread;

        public string Model { get; }
        public string Name { get; }
        public string Password { get; }
        public bool HasMonitor { get; }
        public IPAddress Address { get; }
        public string Mac { get; }

        public uint Group
        {
            get { lock (_owner.Lock) return _group; }
            internal set { lock (_owner.Lock) _group = value; }
        }

        public bool MonitorOn
        {
            get { lock (_owner.Lock) return _monitorOn; }
            internal set { lock (_owner.Lock) _monitorOn = value; }
        }

        /// <summary>
        /// The device clock: starts at 2000-01-01 00:00:00 local and runs in real time until set.
        /// </summary>
        public DateTime Clock
        {
            get { lock (_owner.Lock) return DateTime.Now + _clockOffset; }
            internal set { lock (_owner.Lock) _clockOffset = value - DateTime.Now; }
        }

        public string Firmware
        {
            get { lock (_owner.Lock) return _firmware; }
            set { lock (_owner.Lock) _firmware = value; }
        }

        internal bool IsTransmitter => Model == TransmitterModel;

        internal StandInDevice(StandIn owner, int position, string model, string name, string password, bool hasMonitor)
        {
            _owner = owner;
            Model = model;
            Name = name;
            Password = password;
            HasMonitor = hasMonitor;
            Address = new IPAddress(new byte[] { 127, 0, 0, (byte)(position + 1) });
            Mac = "02:00:00:00:00:" + position.ToString("X2");
            _group = IsTransmitter ? (uint)(100 + position) : 0u;
            _clockOffset = new DateTime(2000, 1, 1) - DateTime.Now;
        }

        /// <summary>
        /// The information packet text, also one block of a GetNodeList answer.
        /// </summary>
        internal string PacketText()
        {
            return "Mac=" + Mac + "\n"
                + "Ip=" + Address + "\n"
                + "HostName=" + Name + "\n"
                + "Model=" + Model + "\n"
                + "Group=" + _group + "\n"
                + "Firmware=" + _firmware + "\n"
                + "Uptime=" + (long)_uptime.Elapsed.TotalSeconds;
        }

        internal void StartServer()
        {
            var listener = new TcpListener(Address, Wire.RpcPort);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listener = listener;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandIn " + Name };
            _acceptThread.Start(listener);
        }

        internal void StopServer()
        {
            _listener?.Stop();
            _acceptThread?.Join(2000);
            _listener = null;
            _acceptThread = null;
        }

        private void AcceptLoop(object state)
        {
            var listener = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                try
                {
                    Serve(client);
                }
                catch (Exception e)
                {
                    Console.WriteLine(Name + " request failed: " + e.Message);
                }
                finally
                {
                    client.Close();
                }
            }
        }

        private void Serve(TcpClient client)
        {
            client.ReceiveTimeout = 5000;
            client.SendTimeout = 5000;
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);

            // Request line and headers; a GET has no body.
            var requestLine = reader.ReadLine();
            if (requestLine == null) return;
            string authorization = null;
            string header;
            while (!string.IsNullOrEmpty(header = reader.ReadLine()))
            {
                int colon = header.IndexOf(':');
                if (colon > 0 && string.Equals(header.Substring(0, colon).Trim(), "Authorization", StringComparison.OrdinalIgnoreCase))
                {
                    authorization = header.Substring(colon + 1).Trim();
                }
            }

            int status;
            string body = string.Empty;
            string command;
            var parts = requestLine.Split(' ');
            if (parts.Length < 2)
            {
                command = "?";
                status = 400;
            }
            else
            {
                var target = parts[1];
                int q = target.IndexOf('?');
                var path = q < 0 ? target : target.Substring(0, q);
                var query = ParseQuery(q < 0 ? string.Empty : target.Substring(q + 1));
                const string prefix = "/sxrpc/";
                if (path.StartsWith(prefix, StringComparison.Ordinal))
                {
                    command = Uri.UnescapeDataString(path.Substring(prefix.Length));
                    status = _owner.Handle(this, command, query, authorization, out body);
                }
                else
                {
                    command = path;
                    status = 404;
                }
            }

            var content = Encoding.UTF8.GetBytes(body);
            var head = Encoding.ASCII.GetBytes(
                "HTTP/1.0 " + status + " " + Reason(status) + "\r\n"
                + "Content-Type: text/plain; charset=utf-8\r\n"
                + "Content-Length: " + content.Length + "\r\n"
                + (status == 401 ? "WWW-Authenticate: Basic realm=\"" + Model + "\"\r\n" : string.Empty)
                + "Connection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
            Console.WriteLine(Name + " " + command + " -> " + status);

            // Let the client close first, so the closed connection waits on its side.
            try
            {
                client.Client.Shutdown(SocketShutdown.Send);
                client.ReceiveTimeout = 1000;
                var scratch = new byte[256];
                while (stream.Read(scratch, 0, scratch.Length) > 0)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                var key = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                var value = eq < 0 ? string.Empty : Unescape(pair.Substring(eq + 1));
                if (!values.ContainsKey(key)) values.Add(key, value);
            }
            return values;
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 409: return "Conflict";
                default: return "Error";
            }
        }
    }
}
