/*
 * Checks view-model rules without a network. It covers selection roots on DeviceViewModel and how
 * RealTimeModel turns property changes of its Tx and Rx lists into its three events. It also
 * covers the login button rule and the default group built from the registered devices. The view
 * models wrap devices from TestEnvironment.NewDevice. The last test fills the emptied
 * DeviceManager first, because the default group is read from it.
 */
using System.Collections.Generic;
using System.Linq;
using lordaTra.Data;
using lordaTra.UI;
using lordaTra.UI.MainWindow;
using lordaTra.UI.RealTime;
using Xunit;

namespace lordaTra.Tests
{
    /// <summary>
    /// The view-model rules the views rest on.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void AGroupSelectionIsKeptAgainstTheDeviceButtonButNotAgainstForce()
        {
            var vm = new DeviceViewModel(TestEnvironment.NewDevice("Rx-1", 1));
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // A deselect from the device itself does not undo a selection that came from the
            // group, so IsSelected and Root both keep the group's state.
            vm.ChangeSelectState(true, DeviceViewModel.SelectRoot.Group);
            vm.ChangeSelectState(false, DeviceViewModel.SelectRoot.Self);
            Assert.True(vm.IsSelected);
            Assert.Equal(DeviceViewModel.SelectRoot.Group, vm.Root);

            // Force clears the selection whatever its root and resets Root to None.
            vm.ChangeSelectState(false, DeviceViewModel.SelectRoot.Force);
            Assert.False(vm.IsSelected);
            Assert.Equal(DeviceViewModel.SelectRoot.None, vm.Root);
            // IsSelected changed twice, on the group select and on the forced clear, and the
            // refused deselect raised nothing.
            Assert.Equal(2, raised.Count(name => name == nameof(DeviceViewModel.IsSelected)));
        }

        [Fact]
        public void RealTimeModelTurnsDeviceChangesIntoItsThreeEvents()
        {
            var tx1 = new DeviceViewModel(TestEnvironment.NewDevice("Tx-1", 1, DeviceModel.MV500T));
            var tx2 = new DeviceViewModel(TestEnvironment.NewDevice("Tx-2", 2, DeviceModel.MV500T));
            var rx = new DeviceViewModel(TestEnvironment.NewDevice("Rx-1", 3));
            var model = new RealTimeModel
            {
                TxList = new List<DeviceViewModel> { tx1, tx2 },
                RxList = new List<DeviceViewModel> { rx }
            };
            var selections = new List<object>();
            var rxChanges = new List<object>();
            int txStatusChanges = 0;
            model.TxSelectionChanged += (s, d) => selections.Add(d);
            model.SelectedTxStatusChanged += (s, e) => txStatusChanges++;
            model.RxStatusChanged += (s, d) => rxChanges.Add(d);

            // Selecting a transmitter raises TxSelectionChanged with that view model as the
            // argument.
            tx2.ChangeSelectState(true, DeviceViewModel.SelectRoot.Self);
            Assert.Equal(new object[] { tx2 }, selections);

            model.SelectedTx = tx2;
            Assert.Equal(1, txStatusChanges);
            // Changes on a transmitter other than SelectedTx are ignored.
            tx1.TxBroadcasting = true;
            Assert.Equal(1, txStatusChanges);
            tx2.TxBroadcasting = true;
            tx2.OnPropertyChanged(nameof(DeviceViewModel.IsOnline));
            tx2.OnPropertyChanged(nameof(DeviceViewModel.IPAddress));
            // Of the three changes on tx2, only two raise the event, taking the count from 1 to 3.
            Assert.Equal(3, txStatusChanges);

            // A device update reaches the view model as the list of changed properties.
            rx.Source.UpdateDeviceStatus(rx.Source, new List<NodeProperty> { NodeProperty.IPAddress });
            // An IP address change alone is not an Rx status change, while group number and online
            // changes each raise the event once with rx.
            Assert.Empty(rxChanges);
            rx.Source.UpdateDeviceStatus(rx.Source, new List<NodeProperty> { NodeProperty.GroupNumber });
            rx.Source.UpdateDeviceStatus(rx.Source, new List<NodeProperty> { NodeProperty.IsOnline });
            Assert.Equal(new object[] { rx, rx }, rxChanges);

            // Once replaced, the old list raises nothing.
            model.RxList = new List<DeviceViewModel>();
            rx.Source.UpdateDeviceStatus(rx.Source, new List<NodeProperty> { NodeProperty.IsOnline });
            Assert.Equal(2, rxChanges.Count);
        }

        [Fact]
        public void LoginIsEnabledOnlyForANonEmptyPassword()
        {
            var model = new LoginModeModel();
            Assert.False(model.IsOkButtonEnabled);
            model.Password = "a";
            Assert.True(model.IsOkButtonEnabled);
            model.Password = string.Empty;
            Assert.False(model.IsOkButtonEnabled);
        }

        [Fact]
        public void TheDefaultGroupHoldsEveryRegisteredDevice()
        {
            var dm = TestEnvironment.ResetDeviceManager();
            dm.AddDevice(TestEnvironment.NewDevice("Rx-2", 2));
            dm.AddDevice(TestEnvironment.NewDevice("Tx-1", 1, DeviceModel.MV500T));
            dm.AddDevice(TestEnvironment.NewDevice("Rx-1", 3));

            var group = GroupViewModel.GetDefaultGroup();

            Assert.Equal(DeviceGroup.DefaultGroupID, group.Source.Id);
            Assert.Equal(dm.GetAllDevices().Select(d => d.Id).OrderBy(id => id), group.Source.DeviceList.OrderBy(id => id));
            // The names are joined with a comma and a space, and they do not come back in the
            // order the devices were added.
            Assert.Equal("Rx-1, Rx-2, Tx-1", group.DeviceList);
        }
    }
}
