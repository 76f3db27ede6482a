/*
 * Imports and exports the device data as .dat files through DeviceManager. Import opens a file
 * dialog, loads the chosen file, reports the result and sets Updated when the load succeeds.
 * Export rejects paths over the length limit before saving, and the export area is shown only to
 * admin users.
 */
using Microsoft.Win32;
using Garlatix;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// ManagementControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ManagementControl : UserControl
    {
        #region Consts

        /// <summary>
        /// Export rejects any chosen path longer than 256 characters and names this limit in the
        /// error message.
        /// </summary>
        private const int MAX_PATH_LEN = 256;
        /// <summary>
        /// One filter entry: the resource text followed by the *.dat pattern.
        /// </summary>
        private static string DatFileFilter = Properties.Resources.DatFilterText + "|*.dat";

        #endregion

        /// <summary>
        /// Set only by a successful import; ManagementDialog reads it on close to decide whether to
        /// notify.
        /// </summary>
        public bool Updated
        {
            get;
            set;
        }

        public ManagementControl()
        {
            InitializeComponent();
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            var owner = Utilities.GetParentWindow(this);
            // Without a parent window to own the message boxes, the click does nothing.
            if (owner == null) return;

            OpenFileDialog dlg = new OpenFileDialog()
            {
                Filter = DatFileFilter,
            };

            if (dlg.ShowDialog() == true)
            {
                // The bool from Load picks the message; a failed load leaves Updated unchanged.
                if (DeviceManager.Instance.Load(dlg.FileName))
                {
                    MessageBoxHelper.ShowInformation(owner, Properties.Resources.Msg_ImportComplete);
                    Updated = true;
                }
                else
                {
                    MessageBoxHelper.ShowError(owner, Properties.Resources.Msg_ImportFailed);
                }
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            var owner = Utilities.GetParentWindow(this);
            if (owner == null) return;

            SaveFileDialog dlg = new SaveFileDialog()
            {
                Filter = DatFileFilter,
            };

            if (dlg.ShowDialog() == true)
            {
                // Checked before Save, so a 300-character path shows the error with 256 and never
                // reaches Save.
                if (dlg.FileName.Length > MAX_PATH_LEN)
                {
                    MessageBoxHelper.ShowError(owner, string.Format(Properties.Resources.Msg_ExportPathLengthError, MAX_PATH_LEN));
                    return;
                }

                if (DeviceManager.Instance.Save(dlg.FileName))
                {
                    MessageBoxHelper.ShowInformation(owner, Properties.Resources.Msg_ExportComplete);
                }
                else
                {
                    MessageBoxHelper.ShowError(owner, Properties.Resources.Msg_ExportFailed);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var isAdmin = SettingsManager.Instance.AppSettings.IsAdmin;

            // Recomputed on each Loaded from the current admin setting; non-admins do not see the
            // export area.
            ExportBorder.Visibility = isAdmin ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
