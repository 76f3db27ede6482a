/*
 * Exercises the device registry through the DeviceManager singleton. It covers registering devices
 * with name and limit checks, removing a device and pruning it from its groups, and renaming,
 * ordering and deleting groups. It also covers writing and reading the device file. Each test adds
 * devices built by TestEnvironment.NewDevice and checks what GetDevice, GetAllDevices and GetGroup
 * return. The file test saves, resets and loads one instance in turn, so its steps only pass in
 * that order.
 */
using System.IO;
using System.Linq;
using lordaTra.Data;
using Xunit;

namespace lordaTra.Tests
{
    /// <summary>
    /// Registration, groups and the device file, through DeviceManager as the presenters use it.
    /// </summary>
    public class DeviceManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this reset runs before every
        /// test and no test sees devices left by another.
        /// </summary>
        private readonly DeviceManager _dm = TestEnvironment.ResetDeviceManager();

        [Fact]
        public void RegisteringRefusesTakenNamesAndTheLimit()
        {
            var first = TestEnvironment.NewDevice("Rx-1", 1);
            Assert.True(_dm.CanSetName(first.Name, null));
            Assert.True(_dm.CheckDeviceLimit(1));
            Assert.True(_dm.AddDevice(first));

            var stored = _dm.GetDevice(first.MACAddress);
            Assert.Equal("Rx-1", stored.Name);
            Assert.True(stored.Id > 0);
            // A second device built from the same number 1 is refused even though its name
            // differs.
            Assert.False(_dm.AddDevice(TestEnvironment.NewDevice("Other", 1)));

            // The add-device dialog refuses a second device under a name already taken, while a
            // device may keep its own name.
            Assert.False(_dm.CanSetName("Rx-1", null));
            Assert.True(_dm.CanSetName("Rx-1", stored));

            // With one device stored, MaxDeviceNum - 1 still passes and MaxDeviceNum fails, which
            // pins the boundary for the count passed in.
            Assert.True(_dm.CheckDeviceLimit(DeviceManager.MaxDeviceNum - 1));
            Assert.False(_dm.CheckDeviceLimit(DeviceManager.MaxDeviceNum));
        }

        [Fact]
        public void RemovingADeviceTakesItOutOfItsGroups()
        {
            _dm.AddDevice(TestEnvironment.NewDevice("Rx-1", 1));
            _dm.AddDevice(TestEnvironment.NewDevice("Rx-2", 2));
            var rx1 = _dm.GetAllDevices().First(d => d.Name == "Rx-1");
            var rx2 = _dm.GetAllDevices().First(d => d.Name == "Rx-2");
            var group = new DeviceGroup("Hall");
            group.DeviceList.AddRange(new[] { rx1.Id, rx2.Id });
            Assert.True(_dm.AddDeviceGroup(group));

            // Removal is keyed by MAC address, and the checks below show it also strips rx1.Id
            // from the Hall group while rx2.Id stays.
            Assert.True(_dm.RemoveDevice(rx1.MACAddress));

            Assert.Null(_dm.GetDevice(rx1.MACAddress));
            Assert.Equal(new[] { rx2.Id }, _dm.GetGroup("Hall").DeviceList);
        }

        [Fact]
        public void GroupsAreAddedRenamedSortedAndRemoved()
        {
            foreach (var name in new[] { "A", "B", "C" })
            {
                Assert.True(_dm.AddDeviceGroup(new DeviceGroup(name)));
            }
            Assert.False(_dm.AddDeviceGroup(new DeviceGroup("B")));

            // The group edit dialog hands a copy under the new name to UpdateDeviceGroup.
            var copy = Garlatix.SerializationHelper.DeepCopy(_dm.GetGroup("B"));
            copy.Name = "B2";
            copy.DeviceList.Add(42);
            // The old name is the key: the group stored as B is replaced, so B no longer resolves
            // and B2 carries the added Id 42.
            Assert.True(_dm.UpdateDeviceGroup(copy, "B"));
            Assert.Null(_dm.GetGroup("B"));
            Assert.Equal(new long[] { 42 }, _dm.GetGroup("B2").DeviceList);

            // Groups start in the order added, A, B2, C. A is already first, so SortUp fails. B2
            // moves above A, giving B2, A, C. C is already last. A moves below C, giving B2, C, A.
            Assert.False(_dm.SortUp("A"));
            Assert.True(_dm.SortUp("B2"));
            Assert.False(_dm.SortDown("C"));
            Assert.True(_dm.SortDown("A"));
            Assert.Equal(new[] { "B2", "C", "A" }, Ordered());

            Assert.True(_dm.RemoveDeviceGroup("C"));
            Assert.Equal(new[] { "B2", "A" }, Ordered());
            // After C is removed, the remaining SortIndex values are renumbered to 0 and 1 with no
            // gap.
            Assert.Equal(new long[] { 0, 1 }, _dm.GetAllGroups().Select(g => g.SortIndex).OrderBy(i => i));

            // A group that keeps its own Id moves the next Id past it, so a new group gets a free key.
            var groups = new DeviceGroupCollection();
            groups.Add(new DeviceGroup("restored") { Id = 1 });
            groups.Add(new DeviceGroup("new"));
            Assert.Equal(2, groups.Collection.Single(g => g.Name == "new").Id);
        }

        [Fact]
        public void TheDeviceFileIsSavedLoadedExportedAndImported()
        {
            _dm.AddDevice(TestEnvironment.NewDevice("Tx-1", 1, DeviceModel.MV500T));
            _dm.AddDevice(TestEnvironment.NewDevice("Rx-1", 2));
            var rx = _dm.GetAllDevices().First(d => d.Name == "Rx-1");
            rx.Password = "secret";
            var group = new DeviceGroup("Hall");
            group.DeviceList.Add(rx.Id);
            _dm.AddDeviceGroup(group);

            // Save with null writes to GetSavePath, and the password set on rx must not appear as
            // plain text in that file.
            Assert.True(_dm.Save(null));
            Assert.True(File.Exists(_dm.GetSavePath()));
            Assert.DoesNotContain("secret", File.ReadAllText(_dm.GetSavePath()));
            var exported = Path.Combine(TestEnvironment.ConfigHome, "export", "devices.dat");
            Assert.True(_dm.Save(exported));

            // The returned manager is ignored because the reset clears the same instance _dm
            // refers to, as the empty list after the refused load confirms.
            TestEnvironment.ResetDeviceManager();
            Assert.True(_dm.Load(null));
            AssertRestored();

            TestEnvironment.ResetDeviceManager();
            var wrongExtension = Path.ChangeExtension(exported, ".xml");
            File.Copy(exported, wrongExtension);
            // A copy of the exported file with an .xml extension is refused on its extension alone
            // and loads nothing.
            Assert.False(_dm.Load(wrongExtension));
            Assert.Empty(_dm.GetAllDevices());
            Assert.True(_dm.Load(exported));
            AssertRestored();
        }

        private void AssertRestored()
        {
            var devices = _dm.GetAllDevices().ToList();
            // Devices come back with Rx-1 first, not in the order they were added. The group still
            // holds Rx-1's Id, so Ids survive the save and load.
            Assert.Equal(new[] { "Rx-1", "Tx-1" }, devices.Select(d => d.Name));
            Assert.Equal(DeviceModel.MV500R, devices[0].Model);
            Assert.Equal(DeviceModel.MV500T, devices[1].Model);
            Assert.Equal("secret", devices[0].Password);
            Assert.Equal(new[] { devices[0].Id }, _dm.GetGroup("Hall").DeviceList);
        }

        private string[] Ordered()
        {
            return _dm.GetAllGroups().OrderBy(g => g.SortIndex).Select(g => g.Name).ToArray();
        }
    }
}
