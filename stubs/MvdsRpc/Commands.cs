// Replacement for the device library MvdsRpc (no registry serves it): request command ids and
// request result codes.
namespace MvdsRpc
{
    public enum SxRpcCommand
    {
        BasicAuthorization,
        CECControl,
        GetMonitorControlStatus,
        GetNodeStatus,
        GetNodeList,
        SetNodeSource,
        DeleteNode,
        SetSystemTime,
        SetTimeInfoPacket,
        MonitorPowerSet,
        MonitorControl
    }

    public enum SxRpcResultCode
    {
        Success,
        /// <summary>Refused or unreachable.</summary>
        ConnectionFailed,
        Timeout,
        /// <summary>HTTP 401.</summary>
        AuthFailed,
        /// <summary>HTTP 409: the device cannot carry the command out.</summary>
        Rejected,
        /// <summary>Any other status, or a body that could not be read.</summary>
        InvalidResponse
    }
}
