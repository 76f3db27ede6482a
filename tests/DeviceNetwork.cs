using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using lordaTra.Data;
using MvdsRpc;
using Xunit;

namespace lordaTra.Tests
{
    /// <summary>
    /// Joins the program's parts as App.OnStartup does (the information packet listener handed to
    /// TransferManager, then DeviceManager) and starts stand-in devices in-process on loopback
    /// addresses, each test on positions of its own.
    /// </summary>
    internal static class DeviceNetwork
    {
        private static int _nextPosition = 1;

        static DeviceNetwork()
        {
            TestEnvironment.ResetDeviceManager();
            InformationPacketListener listener;
            var result = InformationPacketListenerFactory.CreateStartedListener(out listener);
            Assert.Equal(InformationPacketListenerResult.Success, result);
            TransferManager.Instance.InfoPacketListener = listener;
            UseSettings(2, 1, 1);
        }

        /// <summary>
        /// Timeout and retry interval in seconds, as the option dialog sets them.
        /// </summary>
        public static void UseSettings(int timeout, int retryInterval, int retryCount)
        {
            TransferManager.Instance.UpdateSettings(timeout, retryInterval, retryCount);
        }

        public static int TakePositions(int count)
        {
            return Interlocked.Add(ref _nextPosition, count) - count;
        }

        public static StandIn Start(params string[] devices)
        {
            return StandIn.Start(TakePositions(devices.Length), devices);
        }

        /// <summary>
        /// Registers a discovered stand-in device as the add-device dialog and the device
        /// management page do: a Device made from its node, added to DeviceManager.
        /// </summary>
        public static Device Register(StandInDevice standInDevice)
        {
            var dm = DeviceManager.Instance;
            NodeInfo node = null;
            WaitUntil(() => (node = dm.GetNodeInfo(standInDevice.Mac)) != null, "node " + standInDevice.Mac + " discovered");
            Assert.True(dm.AddDevice(new Device(node)));
            var device = dm.GetDevice(standInDevice.Mac);
            WaitUntil(() => device.Version == standInDevice.Firmware, "device updated from its packets");
            return device;
        }

        public static void WaitUntil(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    throw new TimeoutException("Timed out waiting for " + what);
                }
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Collects TransferManager.CommandResponse notifications while a test runs.
    /// </summary>
    internal sealed class Responses : IDisposable
    {
        private readonly BlockingCollection<CommandResponseEventArgs> _received = new BlockingCollection<CommandResponseEventArgs>();

        public Responses()
        {
            TransferManager.Instance.CommandResponse += OnResponse;
        }

        private void OnResponse(object sender, CommandResponseEventArgs e)
        {
            _received.Add(e);
        }

        /// <summary>
        /// The next notification of that command for that device, of type T; others are skipped.
        /// </summary>
        public T Next<T>(SxRpcCommand command, Device device, int timeoutMs = 20000) where T : CommandResponseEventArgs
        {
            var watch = Stopwatch.StartNew();
            CommandResponseEventArgs e;
            while (_received.TryTake(out e, Math.Max(0, timeoutMs - (int)watch.ElapsedMilliseconds)))
            {
                if (e.Command == command && e.Node.MacAddr.ToString() == device.MACAddress && e is T found)
                {
                    return found;
                }
            }
            throw new TimeoutException("No " + command + " response for " + device.Name);
        }

        public CommandResponseEventArgs Next(SxRpcCommand command, Device device, int timeoutMs = 20000)
        {
            return Next<CommandResponseEventArgs>(command, device, timeoutMs);
        }

        public void Dispose()
        {
            TransferManager.Instance.CommandResponse -= OnResponse;
        }
    }
}
