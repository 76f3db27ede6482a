// Replacement for the device library MvdsRpc (no registry serves it): the ports shared with the
// device stand-in, and who may see the library's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DeviceStandIn")]
[assembly: InternalsVisibleTo("lordaTra.Tests")]

namespace MvdsRpc
{
    internal static class Wire
    {
        /// <summary>
        /// UDP port the devices send their information packets to.
        /// </summary>
        internal const int InformationPort = 50011;

        /// <summary>
        /// TCP port of each device's HTTP request service.
        /// </summary>
        internal const int RpcPort = 50080;
    }
}
