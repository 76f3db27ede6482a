/*
 * Event argument types for TransferManager's CommandResponse event. The base class carries the
 * node, the command id and the TransferStatus result, all set only in the constructor. GetNodeList
 * and GetNodeStatus results are raised as these subclasses, which add a node array or the status
 * INI, so handlers tell them apart by testing the argument's type.
 */
using System;
using MvdsRpc;

namespace lordaTra.Data
{
    public class CommandResponseEventArgs : EventArgs
    {
        public NodeInfo Node { get; private set; }
        public SxRpcCommand Command { get; private set; }
        public TransferStatus Result { get; private set; }
        public CommandResponseEventArgs(NodeInfo node, SxRpcCommand command, TransferStatus result)
        {
            Node = node;
            Command = command;
            Result = result;
        }
    }

    public class GetNodeListResponseArgs : CommandResponseEventArgs
    {
        /// <summary>
        /// TransferManager passes null here when the list request failed.
        /// </summary>
        public NodeInfo[] NodeList { get; private set; }
        public GetNodeListResponseArgs(NodeInfo node, SxRpcCommand command, TransferStatus result, NodeInfo[] nodeList)
            : base(node, command, result)
        {
            NodeList = nodeList;
        }
    }

    public class GetNodeStatusResponseEventArgs : CommandResponseEventArgs
    {
        /// <summary>
        /// Null when a GetNodeStatus failure is reported without data.
        /// </summary>
        public IniReader Ini { get; private set; }

        public GetNodeStatusResponseEventArgs(NodeInfo node, SxRpcCommand command, TransferStatus result, IniReader ini)
            : base(node, command, result)
        {
            Ini = ini;
        }
    }
}
