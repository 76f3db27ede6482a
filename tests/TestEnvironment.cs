using System;
using System.IO;
using System.Linq;
using lordaTra.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lordaTra.Tests
{
    /// <summary>
    /// The program keeps its files under ApplicationData (Server.dat, AppSettings.dat,
    /// OptionSettings.dat). Under Mono that folder follows XDG_CONFIG_HOME, which is pointed at a
    /// temporary folder before any test reaches the program, never at the user's real one.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "lordaTra-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(ConfigHome);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(ConfigHome, true);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            if (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) != ConfigHome)
            {
                throw new InvalidOperationException("ApplicationData does not follow XDG_CONFIG_HOME; refusing to touch the real settings folder.");
            }
        }

        public static string ProductDirectory => Path.Combine(ConfigHome, "garlatix", "garlatix Media Transporter E model");

        /// <summary>
        /// Empties the shared DeviceManager of devices and groups through its own API.
        /// </summary>
        public static DeviceManager ResetDeviceManager()
        {
            var dm = DeviceManager.Instance;
            foreach (var device in dm.GetAllDevices().ToList())
            {
                dm.RemoveDevice(device.MACAddress);
            }
            foreach (var group in dm.GetAllGroups().ToList())
            {
                dm.RemoveDeviceGroup(group.Name);
            }
            return dm;
        }

        public static Device NewDevice(string name, int number, DeviceModel model = DeviceModel.MV500R)
        {
            return new Device
            {
                Name = name,
                MACAddress = string.Format("0A:00:00:00:{0:X2}:{1:X2}", number / 256, number % 256),
                IPAddress = "127.0.0.1",
                Model = model
            };
        }
    }
}
