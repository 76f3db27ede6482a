/*
 * Drives the device jobs of the TransferManager singleton against StandIn devices: discovery and
 * online tracking, authorization, monitor power over CEC, clock setting, pairing, node status, and
 * retries on a device that never answers. Each test starts StandIn devices and registers them with
 * DeviceNetwork.Register. It then queues a job on TransferManager and waits on Responses.Next for
 * the result of one command from one device. State that arrives later, such as online flags or
 * group numbers, is polled with DeviceNetwork.WaitUntil rather than read at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using DeviceStandIn;
using lordaTra.Data;
using MvdsRpc;
using Xunit;

namespace lordaTra.Tests
{
    /// <summary>
    /// The device jobs, through TransferManager and DeviceManager as the dialogs drive them,
    /// against stand-in devices.
    /// </summary>
    public class TransferManagerTests
    {
        private static TransferManager Transfer => TransferManager.Instance;

        public TransferManagerTests()
        {
            // This runs before each test, since xUnit makes a new instance per test, so a test
            // that changes these settings does not carry them into the next.
            DeviceNetwork.UseSettings(2, 1, 1);
        }

        [Fact]
        public void DiscoveredDevicesAreRegisteredAndFollowedOnlineAndOffline()
        {
            var added = new List<NodeInfo>();
            // The event may arrive on another thread, hence the lock around every access to added.
            EventHandler<object> onAdded = (s, nodes) => { lock (added) added.AddRange((NodeInfo[])nodes); };
            DeviceManager.Instance.MasterNodeListAddedNewNode += onAdded;
            // Holding the position lets the second Start below bring the device back where the
            // first one was, and the test then expects the same registered device to go online
            // again.
            int position = DeviceNetwork.TakePositions(1);
            var standIn = StandIn.Start(position, "MV-500R:Rx-Discovery");
            try
            {
                var mac = standIn.Devices[0].Mac;
                DeviceNetwork.WaitUntil(() => { lock (added) return added.Any(n => n.MacAddr.ToString() == mac); }, "MasterNodeListAddedNewNode");
                var device = DeviceNetwork.Register(standIn.Devices[0]);
                Assert.Equal(DeviceModel.MV500R, device.Model);
                Assert.Equal(standIn.Devices[0].Address.ToString(), device.IPAddress);
                Assert.True(device.IsOnline);

                standIn.Dispose();
                DeviceNetwork.WaitUntil(() => !device.IsOnline, "device offline", 20000);

                standIn = StandIn.Start(position, "MV-500R:Rx-Discovery");
                DeviceNetwork.WaitUntil(() => device.IsOnline, "device online again");
            }
            finally
            {
                // Unsubscribing keeps the singleton from calling into this finished test, and the
                // Dispose below stops whichever StandIn was started last.
                DeviceManager.Instance.MasterNodeListAddedNewNode -= onAdded;
                standIn.Dispose();
            }
        }

        [Fact]
        public void AuthorizationAsksForTheRightPassword()
        {
            // The third field of a spec is the device password, and Rx-Open has none.
            using (var standIn = DeviceNetwork.Start("MV-500R:Rx-Open", "MV-500R:Rx-Locked:secret"))
            using (var responses = new Responses())
            {
                var open = DeviceNetwork.Register(standIn.Devices[0]);
                var locked = DeviceNetwork.Register(standIn.Devices[1]);

                Transfer.Authorization(open, string.Empty);
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.BasicAuthorization, open).Result);
                Assert.Equal(AuthStatus.Disable, DeviceManager.Instance.GetNodeInfo(open.MACAddress).AuthStatus);

                Transfer.Authorization(locked, "wrong");
                // A wrong password gives AuthFailed, and a second attempt with the right one on
                // the same device then completes and sets AuthStatus to Enable.
                Assert.Equal(TransferStatus.AuthFailed, responses.Next(SxRpcCommand.BasicAuthorization, locked).Result);
                Transfer.Authorization(locked, "secret");
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.BasicAuthorization, locked).Result);
                Assert.Equal(AuthStatus.Enable, DeviceManager.Instance.GetNodeInfo(locked.MACAddress).AuthStatus);
            }
        }

        [Fact]
        public void MonitorPowerIsSwitchedOnlyWhereAMonitorIsLinked()
        {
            // The fourth field, nomonitor, makes the second device report no linked monitor, and
            // its password field is left empty.
            using (var standIn = DeviceNetwork.Start("MV-500R:Rx-Monitor", "MV-500R:Rx-NoMonitor::nomonitor"))
            using (var responses = new Responses())
            {
                var withMonitor = DeviceNetwork.Register(standIn.Devices[0]);
                var withoutMonitor = DeviceNetwork.Register(standIn.Devices[1]);

                Transfer.MonitorPowerON(withMonitor);
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.CECControl, withMonitor).Result);
                Assert.True(standIn.Devices[0].MonitorOn);
                Transfer.MonitorPowerOFF(withMonitor);
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.CECControl, withMonitor).Result);
                Assert.False(standIn.Devices[0].MonitorOn);

                Transfer.MonitorPowerON(withoutMonitor);
                // Without a monitor, the status check ends in ErrMonitorUnconnected and the
                // monitor power state stays unchanged.
                Assert.Equal(TransferStatus.ErrMonitorUnconnected, responses.Next(SxRpcCommand.CECControl, withoutMonitor).Result);
                // The CEC job chained after the status check is dropped.
                Thread.Sleep(500);
                // Any job still held by the scheduler for this MAC address would mean the chained
                // CEC job survived.
                Assert.DoesNotContain(Transfer.Scheduler.JobList, job => ((MvdsRpc.Scheduler.SxRpcJob)job).Request.Node.MacAddr.ToString() == withoutMonitor.MACAddress);
                Assert.False(standIn.Devices[1].MonitorOn);
            }
        }

        [Fact]
        public void TimeSyncSetsTheDeviceClockByFirmware()
        {
            using (var standIn = DeviceNetwork.Start("MV-500T:Tx-Clock", "MV-500R:Rx-OldFirmware"))
            using (var responses = new Responses())
            {
                // Firmware 1.5.0 makes the job use SetTimeInfoPacket instead of SetSystemTime, as
                // the two awaited commands show.
                standIn.Devices[1].Firmware = "1.5.0";
                var current = DeviceNetwork.Register(standIn.Devices[0]);
                var old = DeviceNetwork.Register(standIn.Devices[1]);
                // The clock starts before 2001, so a clock within five seconds of now afterwards
                // can only come from the sync.
                Assert.True(standIn.Devices[0].Clock.Year < 2001);

                Transfer.StartTimeSync(current);
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.SetSystemTime, current).Result);
                Transfer.StartTimeSync(old);
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.SetTimeInfoPacket, old).Result);

                foreach (var device in standIn.Devices)
                {
                    Assert.InRange(device.Clock, DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
                }
            }
        }

        [Fact]
        public void PairingPutsTheReceiverIntoTheTransmittersGroupAndBack()
        {
            using (var standIn = DeviceNetwork.Start("MV-500T:Tx-Pair", "MV-500R:Rx-Pair"))
            using (var responses = new Responses())
            {
                var tx = DeviceNetwork.Register(standIn.Devices[0]);
                var rx = DeviceNetwork.Register(standIn.Devices[1]);
                // A transmitter starts with a nonzero group number and a receiver with 0, which
                // lets the test see the receiver take the transmitter's number.
                Assert.NotEqual(0u, tx.GroupNumber);
                Assert.Equal(0u, rx.GroupNumber);

                Assert.True(Transfer.SetNode(rx, tx.MACAddress));
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.SetNodeSource, rx).Result);
                Assert.True(Transfer.GetNodeList(tx));
                var list = responses.Next<GetNodeListResponseArgs>(SxRpcCommand.GetNodeList, tx);
                Assert.Equal(TransferStatus.Complete, list.Result);
                Assert.Contains(list.NodeList, node => node.MacAddr.ToString() == rx.MACAddress);
                // The receiver's group number follows from later information packets rather than
                // from the pairing reply, so it is polled.
                DeviceNetwork.WaitUntil(() => rx.GroupNumber == tx.GroupNumber, "group number from the information packets");

                Assert.True(Transfer.DeleteNode(rx));
                Assert.Equal(TransferStatus.Complete, responses.Next(SxRpcCommand.DeleteNode, rx).Result);
                Assert.True(Transfer.GetNodeList(tx));
                list = responses.Next<GetNodeListResponseArgs>(SxRpcCommand.GetNodeList, tx);
                Assert.DoesNotContain(list.NodeList, node => node.MacAddr.ToString() == rx.MACAddress);
                // DeleteNode reverses the pairing: the receiver leaves the transmitter's node list
                // and its group number drops back to 0.
                DeviceNetwork.WaitUntil(() => rx.GroupNumber == 0, "group number cleared");
            }
        }

        [Fact]
        public void TheNodeStatusReachesThePropertyDialog()
        {
            using (var standIn = DeviceNetwork.Start("MV-500R:Rx-Status"))
            using (var responses = new Responses())
            {
                var device = DeviceNetwork.Register(standIn.Devices[0]);

                Assert.True(Transfer.GetNodeStatus_FromProperty(device));
                // The dialog takes the notification that carries the status.
                var status = responses.Next<GetNodeStatusResponseEventArgs>(SxRpcCommand.GetNodeStatus, device);
                Assert.Equal(TransferStatus.Complete, status.Result);
                // The status arrives parsed into sections, and Monitor Status holds Link Status
                // set to Connected for this device.
                var monitor = status.Ini.Sections["Monitor Status"];
                Assert.Equal("Connected", monitor.First(kv => kv.Key == "Link Status").Value);
            }
        }

        [Fact]
        public void ADeviceThatStopsAnsweringIsRetriedThenFails()
        {
            var standIn = DeviceNetwork.Start("MV-500R:Rx-Silent");
            var device = DeviceNetwork.Register(standIn.Devices[0]);
            // Disposing the StandIn frees its address and RPC port so the listener below can take
            // them over.
            standIn.Dispose();

            // In its place a device that takes each connection and never answers.
            var silent = new TcpListener(standIn.Devices[0].Address, Wire.RpcPort);
            silent.Start();
            int connections = 0;
            var accepting = new Thread(() =>
            {
                var held = new List<TcpClient>();
                try
                {
                    while (true)
                    {
                        // Accepted clients are kept in held and are never read or closed here, so
                        // each connection stays open without an answer until the listener stops.
                        held.Add(silent.AcceptTcpClient());
                        Interlocked.Increment(ref connections);
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                // Stop makes the blocked AcceptTcpClient throw, which ends the loop, and only then
                // are the held connections closed.
                held.ForEach(c => c.Close());
            }) { IsBackground = true };
            accepting.Start();

            try
            {
                using (var responses = new Responses())
                {
                    DeviceNetwork.UseSettings(1, 1, 2);
                    Assert.True(Transfer.GetNodeStatus(device));
                    // The wait is 30 seconds to cover every timeout and retry before the final
                    // Error.
                    var e = responses.Next(SxRpcCommand.GetNodeStatus, device, 30000);
                    Assert.Equal(TransferStatus.Error, e.Result);
                    // Three connections in all show that the job was attempted again after the
                    // first silent connection before it gave up.
                    Assert.Equal(3, Volatile.Read(ref connections));
                }
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
