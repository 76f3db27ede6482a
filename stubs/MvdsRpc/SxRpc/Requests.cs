// Replacement for the device library MvdsRpc (no registry serves it): the requests the program
// sends to devices, one class per command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MvdsRpc.SxRpc
{
    /// <summary>
    /// Answer "Auth=Enable" (the device has a password, and it was accepted) or "Auth=Disable"
    /// (it has none); sets Node.AuthStatus.
    /// </summary>
    public class BasicAuthorization : SxRpcRequest
    {
        public BasicAuthorization(NodeInfo node)
            : base(node, SxRpcCommand.BasicAuthorization)
        {
        }

        internal override bool OnSuccess(string body)
        {
            var value = KeyValueText.Get(KeyValueText.Parse(body), "Auth");
            if (string.Equals(value, "Enable", StringComparison.OrdinalIgnoreCase))
            {
                Node.AuthStatus = AuthStatus.Enable;
                return true;
            }
            if (string.Equals(value, "Disable", StringComparison.OrdinalIgnoreCase))
            {
                Node.AuthStatus = AuthStatus.Disable;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The device's status text; NodeStatus stays null until a request succeeds.
    /// </summary>
    public class GetNodeStatus : SxRpcRequest
    {
        public IniReader NodeStatus { get; private set; }

        public GetNodeStatus(NodeInfo node)
            : base(node, SxRpcCommand.GetNodeStatus)
        {
        }

        internal override bool OnSuccess(string body)
        {
            NodeStatus = new IniReader(body);
            return true;
        }
    }

    /// <summary>
    /// The same status text as GetNodeStatus, asked for with the GetMonitorControlStatus command.
    /// </summary>
    public class GetLatestNodeStatus : SxRpcRequest
    {
        public IniReader NodeStatus { get; private set; }

        public GetLatestNodeStatus(NodeInfo node)
            : base(node, SxRpcCommand.GetMonitorControlStatus)
        {
        }

        internal override bool OnSuccess(string body)
        {
            NodeStatus = new IniReader(body);
            return true;
        }
    }

    /// <summary>
    /// The nodes of the device's group: one information-packet block per node, blocks separated
    /// by a blank line. UpdateNodeInformationEvent brings them on success.
    /// </summary>
    public class GetNodeList : SxRpcRequest
    {
        private NodeInfo[] _nodes = new NodeInfo[0];

        public event EventHandler<UpdateNodeInformationEventArgs> UpdateNodeInformationEvent;

        public GetNodeList(NodeInfo node)
            : base(node, SxRpcCommand.GetNodeList)
        {
        }

        internal override bool OnSuccess(string body)
        {
            var nodes = new List<NodeInfo>();
            var block = new List<string>();
            foreach (var line in body.Split('\n').Concat(new[] { string.Empty }))
            {
                if (line.Trim().Length > 0)
                {
                    block.Add(line);
                    continue;
                }
                if (block.Count == 0) continue;

                var packet = InformationPacket.Parse(string.Join("\n", block));
                if (packet == null) return false;
                var node = new NodeInfo(packet);
                node.Routing.IsOnline = true;
                nodes.Add(node);
                block.Clear();
            }

            _nodes = nodes.ToArray();
            return true;
        }

        internal override void OnCompleted()
        {
            UpdateNodeInformationEvent?.Invoke(this, new UpdateNodeInformationEventArgs(Node, _nodes));
        }
    }

    /// <summary>
    /// Switches the monitor linked to the device; 409 (Rejected) when none is linked.
    /// </summary>
    public class CECControl : SxRpcRequest
    {
        public enum Subcommand
        {
            ON,
            OFF
        }

        internal Subcommand Command { get; }

        public CECControl(NodeInfo node, Subcommand command)
            : base(node, SxRpcCommand.CECControl)
        {
            Command = command;
        }

        internal override string Query => "?cmd=" + Command;
    }

    /// <summary>
    /// The receiver joins the group of the transmitter with that MAC.
    /// </summary>
    public class SetNodeSource : SxRpcRequest
    {
        internal MacAddress TxMac { get; }

        public SetNodeSource(NodeInfo rxNode, MacAddress txMac)
            : base(rxNode, SxRpcCommand.SetNodeSource)
        {
            TxMac = txMac ?? throw new ArgumentNullException(nameof(txMac));
        }

        internal override string Query => "?tx=" + TxMac;
    }

    /// <summary>
    /// The receiver leaves its group (group 0).
    /// </summary>
    public class DeleteNode : SxRpcRequest
    {
        public DeleteNode(NodeInfo node)
            : base(node, SxRpcCommand.DeleteNode)
        {
        }
    }

    /// <summary>
    /// Sets the device clock to this PC's local time, taken when the request is sent.
    /// </summary>
    public class SetSystemTime : SxRpcRequest
    {
        private static readonly Version FirstSupported = new Version(1, 6, 0);

        public SetSystemTime(NodeInfo node)
            : base(node, SxRpcCommand.SetSystemTime)
        {
        }

        internal override string Query => "?time=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// True for firmware "major.minor.patch" of 1.6.0 or later; false for anything else.
        /// </summary>
        public static bool IsSupport(NodeInfo node)
        {
            var parts = node?.FirmwareVersion?.Split('.');
            if (parts == null || parts.Length != 3) return false;

            var numbers = new int[3];
            for (int i = 0; i < 3; i++)
            {
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i])) return false;
            }
            return new Version(numbers[0], numbers[1], numbers[2]) >= FirstSupported;
        }
    }

    /// <summary>
    /// Sets the device clock from this PC's UTC time and UTC offset, taken when the request is
    /// sent (for firmware without SetSystemTime).
    /// </summary>
    public class SetTimeInfoPacket : SxRpcRequest
    {
        public SetTimeInfoPacket(NodeInfo node)
            : base(node, SxRpcCommand.SetTimeInfoPacket)
        {
        }

        internal override string Query
        {
            get
            {
                var now = DateTimeOffset.Now;
                return "?utc=" + now.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)
                    + "&tz=" + ((int)now.Offset.TotalMinutes).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
