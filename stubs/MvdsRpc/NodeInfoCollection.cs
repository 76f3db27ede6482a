// Replacement for the device library MvdsRpc (no registry serves it): the nodes heard from, kept
// up to date from their information packets and marked offline when they fall silent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace MvdsRpc
{
    public class NodeInfoUpdateEventArgs : EventArgs
    {
        public NodeInfo[] Nodes { get; }

        internal NodeInfoUpdateEventArgs(NodeInfo[] nodes)
        {
            Nodes = nodes;
        }
    }

    public class NodeOnlineStateChangedEventArgs : EventArgs
    {
        public NodeInfo[] Nodes { get; }

        internal NodeOnlineStateChangedEventArgs(NodeInfo[] nodes)
        {
            Nodes = nodes;
        }
    }

    public class NodeInfoCollection : IEnumerable<NodeInfo>
    {
        private sealed class Entry
        {
            public NodeInfo Node;
            public long LastHeardMs;
        }

        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        private readonly object _lock = new object();
        private readonly List<Entry> _entries = new List<Entry>();
        private readonly Dictionary<string, Entry> _byMac = new Dictionary<string, Entry>();
        private ManualResetEvent _stopService;

        public event EventHandler<NodeInfoUpdateEventArgs> NodeInfoAddedEvent;
        public event EventHandler<NodeOnlineStateChangedEventArgs> NodeOnlineStatusChangedEvent;

        /// <summary>
        /// Adds or updates the node with the packet's MAC and marks it online. Null for a null
        /// packet.
        /// </summary>
        public NodeInfo UpdateItem(InformationPacket packet)
        {
            if (packet == null) return null;

            NodeInfo node;
            bool added = false;
            bool backOnline = false;
            lock (_lock)
            {
                var key = packet.MacAddr.ToString();
                Entry entry;
                if (_byMac.TryGetValue(key, out entry))
                {
                    node = entry.Node;
                    node.UpdateFrom(packet);
                    backOnline = !node.Routing.IsOnline;
                }
                else
                {
                    node = new NodeInfo(packet);
                    entry = new Entry { Node = node };
                    _entries.Add(entry);
                    _byMac.Add(key, entry);
                    added = true;
                }

                node.Routing.IsOnline = true;
                entry.LastHeardMs = Clock.ElapsedMilliseconds;
            }

            if (added)
            {
                NodeInfoAddedEvent?.Invoke(this, new NodeInfoUpdateEventArgs(new[] { node }));
            }
            if (backOnline)
            {
                NodeOnlineStatusChangedEvent?.Invoke(this, new NodeOnlineStateChangedEventArgs(new[] { node }));
            }

            return node;
        }

        /// <summary>
        /// Every intervalMs, marks offline the nodes not heard for more than three intervals.
        /// </summary>
        public void StartBackgroundService(int intervalMs)
        {
            if (intervalMs <= 0) throw new ArgumentOutOfRangeException(nameof(intervalMs));

            ManualResetEvent stop;
            lock (_lock)
            {
                if (_stopService != null) return;
                stop = _stopService = new ManualResetEvent(false);
            }

            var thread = new Thread(() =>
            {
                while (!stop.WaitOne(intervalMs))
                {
                    CheckOffline(3L * intervalMs);
                }
                stop.Close();
            })
            { IsBackground = true, Name = "NodeInfoCollection" };
            thread.Start();
        }

        public void ShutdownBackgroundService()
        {
            lock (_lock)
            {
                _stopService?.Set();
                _stopService = null;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _entries.Clear();
                _byMac.Clear();
            }
        }

        public IEnumerator<NodeInfo> GetEnumerator()
        {
            NodeInfo[] snapshot;
            lock (_lock)
            {
                snapshot = _entries.Select(e => e.Node).ToArray();
            }
            return ((IEnumerable<NodeInfo>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void CheckOffline(long silenceMs)
        {
            var changed = new List<NodeInfo>();
            lock (_lock)
            {
                long now = Clock.ElapsedMilliseconds;
                foreach (var entry in _entries)
                {
                    if (entry.Node.Routing.IsOnline && now - entry.LastHeardMs > silenceMs)
                    {
                        entry.Node.Routing.IsOnline = false;
                        changed.Add(entry.Node);
                    }
                }
            }

            if (changed.Count == 0) return;
            try
            {
                NodeOnlineStatusChangedEvent?.Invoke(this, new NodeOnlineStateChangedEventArgs(changed.ToArray()));
            }
            catch (Exception e)
            {
                Console.WriteLine("NodeInfoCollection: " + e.Message);
            }
        }
    }
}
