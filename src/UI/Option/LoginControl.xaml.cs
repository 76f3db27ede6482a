/*
 * Edits the option password: LoadSettings copies the stored value into the password box,
 * SaveSettings validates the box and writes it back into the shared option settings, and every
 * edit in the box raises UpdateEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;
using Garlatix;

namespace lordaTra.UI.Option
{
    /// <summary>
    /// LoginControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginControl : UserControl
    {
        const int PasswordMinLen = 6;

        Window _owner;

        public event EventHandler<EventArgs> UpdateEvent;

        public LoginControl()
        {
            InitializeComponent();
        }

        public void LoadSettings()
        {
            OptionSettings opt = SettingsManager.Instance.OptionSettings;
            PasswordText.Password = opt.Password;
        }

        public bool SaveSettings(Dialog dialog)
        {
            // The owner window is looked up on the first save and cached, then reused as the owner
            // of every later error box.
            if (_owner == null)
            {
                _owner = Utilities.GetParentWindow(this);

            }
            string currentPass = PasswordText.Password;

            // An empty password passes. A non-empty one that fails the alphanumeric check shows an
            // error and returns false without storing anything.
            if (!string.IsNullOrEmpty(currentPass) && !Utilities.IsAlphaNumber(currentPass))
            {
                MessageBoxHelper.ShowError(_owner, lordaTra.Properties.Resources.Msg_InvalidPassword);
                return false;
            }
            SettingsManager.Instance.OptionSettings.Password = PasswordText.Password;
            return true;
        }

        private void PasswordText_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateEvent?.Invoke(this, null);
        }
    }
}
