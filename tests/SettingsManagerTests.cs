/*
 * Checks that SettingsManager writes option and window settings to files in
 * TestEnvironment.ProductDirectory and that a fresh instance reads them back. It also checks that
 * unreadable files fall back to defaults instead of failing. Each fresh instance is built through
 * the private constructor, which is where the files are read.
 */
using System;
using System.IO;
using System.Windows;
using lordaTra.Setting;
using Xunit;

namespace lordaTra.Tests
{
    public class SettingsManagerTests
    {
        private static SettingsManager NewSettingsManager()
        {
            // The program reads its settings once, in the singleton's private constructor; a new
            // instance reads the files again as the next start of the program would.
            return (SettingsManager)Activator.CreateInstance(typeof(SettingsManager), true);
        }

        [Fact]
        public void OptionAndWindowSettingsAreSavedAndReadBack()
        {
            var dir = TestEnvironment.ProductDirectory;
            var sm = NewSettingsManager();
            sm.OptionSettings.Password = "abc123";
            sm.OptionSettings.CommunicationTimeout = 5;
            sm.OptionSettings.CommunicationRetryInterval = 7;
            sm.OptionSettings.CommunicationRetryCount = 2;
            sm.AppSettings.WindowPosition = new Point(10, 20);
            sm.AppSettings.RealTimeWindowSize = new Size(800, 600);
            sm.AppSettings.RT_TopAreaHeight = 1.5;
            Assert.True(sm.SaveSettings());
            // The option file must not hold the password in plain text, yet the next instance
            // reads it back as abc123.
            Assert.DoesNotContain("abc123", File.ReadAllText(Path.Combine(dir, OptionSettings.FileName)));

            var read = NewSettingsManager();
            Assert.Equal("abc123", read.OptionSettings.Password);
            Assert.Equal(5, read.OptionSettings.CommunicationTimeout);
            Assert.Equal(7, read.OptionSettings.CommunicationRetryInterval);
            Assert.Equal(2, read.OptionSettings.CommunicationRetryCount);
            Assert.Equal(new Point(10, 20), read.AppSettings.WindowPosition);
            Assert.Equal(new Size(800, 600), read.AppSettings.RealTimeWindowSize);
            Assert.Equal(1.5, read.AppSettings.RT_TopAreaHeight);
            // A size that was never set stays null after the round trip rather than becoming an
            // empty size.
            Assert.Null(read.AppSettings.MonitorWindowSize);

            // Four arbitrary bytes and an unclosed XML element damage both files. The new instance
            // then holds an empty password, a timeout of 30, a retry count of 3 and no window
            // position.
            File.WriteAllBytes(Path.Combine(dir, OptionSettings.FileName), new byte[] { 1, 2, 3, 4 });
            File.WriteAllText(Path.Combine(dir, AppSettings.FileName), "<AppSettings>");
            var damaged = NewSettingsManager();
            Assert.Equal(string.Empty, damaged.OptionSettings.Password);
            Assert.Equal(30, damaged.OptionSettings.CommunicationTimeout);
            Assert.Equal(3, damaged.OptionSettings.CommunicationRetryCount);
            Assert.Null(damaged.AppSettings.WindowPosition);
        }
    }
}
