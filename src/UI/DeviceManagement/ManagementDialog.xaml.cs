/*
 * Hosts the device, group and management controls in one dialog. ShowDialog(owner) restores the
 * stored window size and the device control's row heights before showing the dialog. On closing it
 * stores those sizes, saves the device data through DeviceManager and reports a failed save, then
 * sends an update notice when the save succeeded.
 */
using Garlatix;
using lordaTra.Data;
using lordaTra.Setting;
using System.ComponentModel;
using System.Windows;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// ManagementDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ManagementDialog : Dialog
    {
        private ManagementPresenter _presenter;

        public ManagementDialog()
        {
            _presenter = new ManagementPresenter(this);
            DataContext = _presenter.ViewModel;

            InitializeComponent();
        }

        private void LoadWindowSize()
        {
            var size = SettingsManager.Instance.AppSettings.ManagementWindowSize;
            if (size != null)
            {
                this.Width = size.Value.Width;
                this.Height = size.Value.Height;
            }

            // The device control's row heights are restored together with the window size, before
            // the dialog is shown.
            DeviceCtrl.LoadSettings();
        }

        private void SaveWindowSize()
        {
            // The window's Width and Height are stored, together with the device control's row
            // heights.
            var size = new System.Windows.Size(this.Width, this.Height);

            SettingsManager.Instance.AppSettings.ManagementWindowSize = size;

            DeviceCtrl.SaveSettings();
        }

        public bool? ShowDialog(System.Windows.Window owner)
        {
            this.Owner = owner;

            LoadWindowSize();

            return this.ShowDialog();
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowSize();

            var devMgr = DeviceManager.Instance;

            // Save runs on every close, whether or not any control reports a change.
            bool saved = devMgr.Save(null);
            if (!saved)
            {
                // Closing goes on after the error because the event is not cancelled.
                MessageBoxHelper.ShowError(this, Properties.Resources.Msg_ExportFailed);
            }

            // The service is told only if the file was saved and at least one tab reports a
            // change. It receives the path from GetSavePath.
            if (saved && (DeviceCtrl.Updated || GroupCtrl.Updated || MgrCtrl.Updated))
            {
                // A client is created for this one notification and disposed right after it.
                using (NotificationClient notificationClient = new NotificationClient())
                {
                    notificationClient.NotifyDeviceListUpdated(devMgr.GetSavePath());
                }
            }
        }
    }
}
