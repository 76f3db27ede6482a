/*
 * Modal dialog that shows a device's name, IP address and Ethernet address and asks for a
 * password. The caller sets the three display properties before showing it. Password is filled
 * from the password box only when OK is pressed, and the ShowDialog result tells the caller
 * whether to read it. Password binds two-way by default, so a binding on it receives the entered
 * value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garlatix;

namespace lordaTra.UI
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Dialog
    {
        /// <summary>
        /// パスワード
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(String), typeof(PasswordDialog),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        /// <summary>
        /// ダイアログ用のデバイス名プロパティ
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(String), typeof(PasswordDialog), new FrameworkPropertyMetadata(null));

        public string DeviceName { get => (string)GetValue(DeviceNameProperty); set => SetValue(DeviceNameProperty, value); }

        /// <summary>
        /// ダイアログ用のIPアドレスプロパティ
        /// </summary>
        public static readonly DependencyProperty IpAddressProperty =
            DependencyProperty.Register("IpAddress", typeof(String), typeof(PasswordDialog), new FrameworkPropertyMetadata(null));

        public string IpAddress { get => (string)GetValue(IpAddressProperty); set => SetValue(IpAddressProperty, value); }

        /// <summary>
        /// ダイアログ用のEthernetアドレスプロパティ
        /// </summary>
        public static readonly DependencyProperty EthernetAddressProperty =
            DependencyProperty.Register("EthernetAddress", typeof(String), typeof(PasswordDialog), new FrameworkPropertyMetadata(null));

        public string EthernetAddress { get => (string)GetValue(EthernetAddressProperty); set => SetValue(EthernetAddressProperty, value); }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ダイアログを表示
        /// </summary>
        /// <returns></returns>
        public Boolean? ShowDialog(Window owner)
        {
            // Owner is set before showing so the modal dialog stays above the owner window.
            Owner = owner;
            return ShowDialog();
        }

        /// <summary>
        /// 変更を確定するボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // WPF's PasswordBox.Password is not a dependency property and cannot be bound, so the
            // value is copied here by hand; without this step Password keeps whatever value it had
            // before the dialog was shown.
            Password = _passwordBox.Password;
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタンが押されたときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns false and Password is left unchanged.
            DialogResult = false;
        }
    }
}
