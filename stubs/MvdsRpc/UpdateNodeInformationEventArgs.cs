// Replacement for the device library MvdsRpc (no registry serves it): the nodes a GetNodeList
// request brought back.
using System;

namespace MvdsRpc
{
    public class UpdateNodeInformationEventArgs : EventArgs
    {
        public NodeInfo ParentNodeInfo { get; }
        public NodeInfo[] NodeInfoArr { get; }

        public UpdateNodeInformationEventArgs(NodeInfo parentNodeInfo, NodeInfo[] nodeInfoArr)
        {
            ParentNodeInfo = parentNodeInfo;
            NodeInfoArr = nodeInfoArr;
        }
    }
}
