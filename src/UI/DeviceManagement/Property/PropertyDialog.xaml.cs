/*
 * A device property window. When it first renders, it fills in the title and name and asks
 * TransferManager for the node's status. The reply arrives later through the CommandResponse
 * event, which is subscribed on Loaded and removed on Closing. Replies are filtered by MAC address
 * and handled on the UI thread. Every parsed INI entry is kept for CSV export, while the list
 * shows fixed summary rows plus chosen Service Status entries. Apply validates the name, renames
 * the device and sets Updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MvdsRpc;
using Garlatix;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;

namespace lordaTra.UI.DeviceManagement.Property
{
    /// <summary>
    /// PropertyDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PropertyDialog : Dialog
    {
        /// <summary>
        /// One displayed or exported entry, fixed at construction. Summary rows use an empty
        /// section.
        /// </summary>
        private class PropertyItem
        {
            public string Section { get; private set; }
            public string Key { get; private set; }
            public string Value { get; private set; }
            public PropertyItem(string section, string key, string value)
            {
                this.Section = section;
                this.Key = key;
                this.Value = value;
            }
        }

        //==================== Fields
        public bool Updated = false;
        public EventHandler<object> UpdateSettingEvent;

        private DeviceViewModel _deviceModel;
        public DeviceViewModel ViewModel { get { return _deviceModel; } }

        /// <summary>
        /// Holds every entry from the last status reply, in reading order. Export writes only this
        /// list, so summary rows never reach the CSV.
        /// </summary>
        List<PropertyItem> _internalItems;
        /// <summary>
        /// Bound to ItemListView in Dialog_ContentRendered. It is cleared and refilled in place so
        /// that binding stays attached.
        /// </summary>
        ObservableCollection<PropertyItem> _displayItems;


        /// <summary>
        /// Uses the SaveFileDialog filter format of a description, a bar, then a pattern.
        /// </summary>
        private static string CSVFileFilter = Properties.Resources.CSVFilterText + "|*.csv";

        //==================== INI keys
        private static string SECTION_SERVICE_STATUS = "Service Status";
        /// <summary>
        /// Public because KeyTextConverter compares display keys against these.
        /// </summary>
        public static string KEY_VIDEO = "Video";
        public static string KEY_AUDIO = "Audio";

        //==================== Constructor
        public PropertyDialog(DeviceViewModel deviceModel)
        {
            this._deviceModel = deviceModel;
            this._internalItems = new List<PropertyItem>();
            this._displayItems = new ObservableCollection<PropertyItem>();

            this.InitializeComponent();
        }

        //==================== Show
        public void Show(Window owner, int index)
        {
            // Owner must be set first because SetStartupPosition reads the owner's position.
            this.Owner = owner;
            SetStartupPosition(index);
            this.Show();
        }

        private void SetTitle()
        {
            this.Title = string.Format(Properties.Resources.Title_Property, _deviceModel.Name);
        }

        private void SetStartupPosition(int index)
        {
            // Cascades dialogs so they do not stack exactly. For example, with the owner at
            // (100,100) and index 2, the dialog starts at (140,160).
            double stepX = 20.0;
            double stepY = 30.0;

            // Step position based on index
            Point ownerPos = this.Owner.GetPosition();
            double left = ownerPos.X + stepX * index;
            double top = ownerPos.Y + stepY * index;

            // Move to current screen, if owner window is out of display.
            var screen = ScreenHelper.GetScreenFrom(this.Owner);
            var dpi = screen?.GetDpi() ?? new Point(1.0, 1.0);

            Point position = new Point(left, top);

            // The working area is divided by the GetDpi value so it can be compared with the
            // window's own coordinates.
            double screenLeft = screen.WorkingArea.Left / dpi.X;
            double screenRight = screen.WorkingArea.Right / dpi.X;
            double screenTop = screen.WorkingArea.Top / dpi.Y;
            double screenBottom = screen.WorkingArea.Bottom / dpi.Y;
            // Each test uses the unadjusted position. For example, with the right edge at 1920,
            // Width 400 and left 1700, left becomes 1520.
            if (screenLeft > position.X)
            {
                // 左端表示
                left = screenLeft;
            }
            if (screenRight < (position.X + this.Width))
            {
                left = screenRight - this.Width;
            }
            if (screenTop > position.Y)
            {
                top = screenTop;
            }

            Console.WriteLine($"{screenBottom} {position.Y + this.Height}");
            if (screenBottom < (position.Y + this.Height))
            {
                top = screenBottom - this.Height;
                // If the dialog is taller than the working area, the top edge wins and the bottom
                // overflows.
                if (screenTop > top)
                {
                    // 上端表示
                    top = screenTop;
                }
            }

            // Manual is required so that the position set here is used instead of an automatic
            // placement.
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.SetPosition(new Point(left, top));
        }

        private enum PropertyReloadStatus
        {
            None,
            IsProcessing,
            OK,
            Failed
        }

        /// <summary>
        /// IsProcessing disables both buttons until a reply arrives. Failed disables only Export,
        /// which leaves Reload available to retry. None clears the message and enables both
        /// buttons.
        /// </summary>
        private void SetStatus(PropertyReloadStatus status)
        {
            string message = string.Empty;

            bool saveEnabled = true;
            bool reloadEnabled = true;
            switch (status)
            {
                case PropertyReloadStatus.IsProcessing:
                    message = Properties.Resources.Property_GetStatusProcessing;
                    saveEnabled = false;
                    reloadEnabled = false;
                    break;

                case PropertyReloadStatus.OK:
                    message = string.Format(Properties.Resources.Property_GetStatusCompleted, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    break;

                case PropertyReloadStatus.Failed:
                    message = Properties.Resources.Property_GetStatusFailed;
                    saveEnabled = false;
                    break;
            }

            this.StatusText.Text = message;
            this.ExportButton.IsEnabled = saveEnabled;
            this.ReloadButton.IsEnabled = reloadEnabled;
        }

        #region 操作メソッド
        /// <summary>
        /// Only the name is applied. A false result leaves the dialog open, and OK closes the
        /// dialog only on true.
        /// </summary>
        private bool Apply()
        {
            //----- NodeName
            string nodeName = this.NameText.Text;
            if (string.IsNullOrEmpty(nodeName))
            {
                MessageBoxHelper.ShowWarning(this, Properties.Resources.Msg_EmptyDeviceName);
                return false;
            }
            // The device's own source is passed so the check can tell this device apart from
            // others that already use the name.
            if (!DeviceManager.Instance.CanSetName(nodeName, _deviceModel.Source))
            {
                MessageBoxHelper.ShowWarning(this, string.Format(Properties.Resources.Msg_DuplicateDeviceName, nodeName));
                return false;
            }

            _deviceModel.Name = nodeName;
            SetTitle();

            //----- NodeList
            this.Updated = true;

            // Apply stays disabled until NameText changes again, which re-enables it.
            this.ApplyButton.IsEnabled = false;

            return true;
        }
        #endregion

        #region ビーコン情報取得

        /// <summary>
        /// Old entries are cleared before the request so stale data is not shown. The result only
        /// tells whether the request was sent, and the data itself arrives in OnCommandResponse.
        /// </summary>
        private void Reload()
        {
            UpdateStatus(null);

            var result = TransferManager.Instance.GetNodeStatus_FromProperty(_deviceModel.Source);
            if (result)
            {
                //----- request success
                SetStatus(PropertyReloadStatus.IsProcessing);
            }
            else
            {
                //----- request failed
                SetStatus(PropertyReloadStatus.Failed);
            }
        }

        /// <summary>
        /// With a null reader, only the summary rows remain and the export list is empty.
        /// </summary>
        private void UpdateStatus(IniReader ir)
        {
            this._internalItems.Clear();
            this._displayItems.Clear();

            if (ir != null)
            {
                foreach (var section in ir.Sections)
                {
                    foreach (var kv in ir.Sections[section.Key])
                    {
                        this._internalItems.Add(new PropertyItem(section.Key, kv.Key, kv.Value));
                    }
                }
            }

            // Summary
            this._displayItems.Add(new PropertyItem(string.Empty, Properties.Resources.DeviceModel, _deviceModel.ModelName));
            this._displayItems.Add(new PropertyItem(string.Empty, Properties.Resources.Header_Version, _deviceModel.Source.Version));
            this._displayItems.Add(new PropertyItem(string.Empty, Properties.Resources.MACAddress, _deviceModel.Source.MACAddress));
            this._displayItems.Add(new PropertyItem(string.Empty, Properties.Resources.IPAddress, _deviceModel.Source.IPAddress));
            this._displayItems.Add(new PropertyItem(string.Empty, Properties.Resources.Header_HostName, _deviceModel.Source.HostName));
            this._displayItems.Add(new PropertyItem(string.Empty, Properties.Resources.Header_Uptime, _deviceModel.Source.Uptime.ToString()));

            // 抜粋アイテム
            foreach (var item in this._internalItems)
            {
                if (IsDisplayItem(item.Section, item.Key))
                {
                    this._displayItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Only the Video and Audio keys under the Service Status section pass, using exact
        /// case-sensitive comparisons.
        /// </summary>
        private bool IsDisplayItem(string section, string key)
        {
            if (string.Compare(section, SECTION_SERVICE_STATUS) == 0)
            {
                if (string.Compare(key, KEY_VIDEO) == 0 || string.Compare(key, KEY_AUDIO) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region CSV出力

        private void Export()
        {
            var dialog = new SaveFileDialog();
            dialog.Filter = CSVFileFilter;
            // Cancelling returns false, so nothing is written.
            if (dialog.ShowDialog() == false)
            {
                return;
            }

            string path = dialog.FileName;
            try
            {
                // Passing false makes the writer overwrite any existing file.
                using (var stream = new StreamWriter(path, false))
                {
                    string currentSection = string.Empty;
                    foreach (var item in this._internalItems)
                    {
                        // A section name line is written each time the section changes. For
                        // example, entries (S1,a,1), (S1,b,2), (S2,c,3) produce the lines S1, "a,
                        // 1", "b, 2", S2, "c, 3".
                        if (string.Compare(item.Section, currentSection) != 0)
                        {
                            currentSection = item.Section;
                            stream.WriteLine($"{item.Section}");
                        }
                        stream.WriteLine($"{item.Key}, {item.Value}");
                    }
                }
                MessageBoxHelper.ShowInformation(this, Properties.Resources.Msg_ExportComplete);
            }
            catch
            {
                // Any exception while writing shows the failure message instead of propagating.
                MessageBoxHelper.ShowInformation(this, Properties.Resources.Msg_ExportFailed);
            }
        }

        #endregion

        #region イベントハンドラ

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here and unsubscribing in Closing keeps the TransferManager singleton
            // from calling back into a closed dialog.
            TransferManager.Instance.CommandResponse += this.OnCommandResponse;
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            TransferManager.Instance.CommandResponse -= this.OnCommandResponse;
        }

        private void Dialog_ContentRendered(object sender, EventArgs e)
        {
            // title
            SetTitle();

            // Name
            this.NameText.Text = _deviceModel.Name;

            this.ItemListView.ItemsSource = this._displayItems;

            // Button
            this.ApplyButton.IsEnabled = false;

            // The first status request is sent only after the content has rendered, once the list
            // is already bound.
            Reload();
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            Export();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(this.ActualHeight);
            if (Apply())
            {
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }
        #endregion

        private void NameText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit re-enables Apply, even if the text ends up unchanged.
            this.ApplyButton.IsEnabled = true;
        }

        /// <summary>
        /// Every open dialog receives every response, so the MAC address check is what limits this
        /// one to its own device.
        /// </summary>
        private void OnCommandResponse(object sender, CommandResponseEventArgs e)
        {
            if (e.Command == SxRpcCommand.GetNodeStatus)
            {
                var args = e as GetNodeStatusResponseEventArgs;
                // Is this target device?
                if (args != null && _deviceModel != null && string.Compare(_deviceModel.Source.MACAddress, e.Node.MacAddr.ToString()) == 0)
                {
                    // The event may be raised off the UI thread. Invoke runs the update on the
                    // dialog's dispatcher and waits for it to finish.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (e.Result == TransferStatus.Complete)
                        {
                            SetStatus(PropertyReloadStatus.OK);

                            // The status is set before the rows are rebuilt, so Export is
                            // re-enabled at the same moment the data arrives.
                            UpdateStatus(args.Ini);
                        }
                        else
                        {
                            SetStatus(PropertyReloadStatus.Failed);
                        }
                    });
                }
            }
        }
    }
}
