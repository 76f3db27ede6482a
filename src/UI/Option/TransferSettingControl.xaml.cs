/*
 * A settings page that copies the communication timeout, retry interval and retry count between
 * the option settings and three numeric inputs, and notifies its host whenever any input changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using lordaTra.Setting;

namespace lordaTra.UI.Option
{
    /// <summary>
    /// TransferSettingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TransferSettingControl : UserControl
    {
        /// <summary>
        /// A public delegate field that the host subscribes to with +=; it stays null until then,
        /// hence the null-conditional invoke below.
        /// </summary>
        public EventHandler<EventArgs> UpdateEvent;
        
        public TransferSettingControl()
        {
            InitializeComponent();
        }

        public void LoadSettings()
        {
            var setting = SettingsManager.Instance.OptionSettings;

            // Any ValueChanged raised by these assignments fires UpdateEvent, but
            // OptionDialog.LoadSettings disables Apply after both pages have loaded.
            TimeoutNumeric.Value = setting.CommunicationTimeout;
            RetryIntervalNumeric.Value = setting.CommunicationRetryInterval;
            RetryCountNumeric.Value = setting.CommunicationRetryCount;
        }

        public bool SaveSettings(Garlatix.Dialog dialog)
        {
            var setting = SettingsManager.Instance.OptionSettings;
            setting.CommunicationTimeout = TimeoutNumeric.Value;
            setting.CommunicationRetryInterval = RetryIntervalNumeric.Value;
            setting.CommunicationRetryCount = RetryCountNumeric.Value;
            
            return true;
        }

        private void NumericUpDown_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateEvent?.Invoke(this, null);
        }
    }
}
