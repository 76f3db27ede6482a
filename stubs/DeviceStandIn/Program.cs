// Device stand-in: the command line. One argument per device, MODEL:NAME[:PASSWORD[:nomonitor]];
// the devices start at position 1 and run until the process is killed.
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: DeviceStandIn MODEL:NAME[:PASSWORD[:nomonitor]] ...   e.g. MV-500T:Tx-1 MV-500R:Rx-1:secret MV-500R:Rx-2::nomonitor");
                return 1;
            }

            StandIn standIn;
            try
            {
                standIn = StandIn.Start(1, args);
            }
            catch (Exception e)
            {
                Console.WriteLine("DeviceStandIn: " + e.Message);
                return 1;
            }

            foreach (var device in standIn.Devices)
            {
                Console.WriteLine("{0} {1} {2} {3} group {4}{5}", device.Name, device.Model, device.Address, device.Mac,
                    device.Group, device.HasMonitor ? string.Empty : " (no monitor)");
            }

            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(standIn);
            return 0;
        }
    }
}
