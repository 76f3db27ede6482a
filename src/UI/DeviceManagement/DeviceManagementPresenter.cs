/*
 * Drives the device management control. On Loaded it builds two view-model lists from
 * DeviceManager, split into DeviceModel.MV500T for TxList and MV500R for RxList, and routes every
 * button through one relay command keyed by DeviceCommandParam. The add, remove, property and
 * time-sync actions read the IsSelected flags of the list items, call DeviceManager, and then
 * rebuild or trim the lists. Property dialogs are modeless and tracked by device Id, so each
 * device has at most one open, and all of them are closed when the control unloads.
 * ViewModel.Updated is raised when a device was added, removed or changed through a dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using lordaTra.UI.DeviceManagement.AddDevice;
using lordaTra.Data;
using lordaTra.UI.DeviceManagement.Property;
using lordaTra.UI.RpcCommandDialog;
using System;
using System.ComponentModel;
using Garlatix;

namespace lordaTra.UI.DeviceManagement
{
    public class DeviceManagementPresenter
    {
        private DeviceManagementControl _control;
        /// <summary>
        /// Open property dialogs keyed by device Id; PropertyTargetDevice adds entries and
        /// Property_Closing removes them.
        /// </summary>
        private Dictionary<long, PropertyDialog> _propertyList;
        /// <summary>
        /// Owner for property dialogs, looked up the first time ShowProperty runs and reused after
        /// that.
        /// </summary>
        private Window _owner;

        public DeviceManagementModel ViewModel { get; private set; }

        public DeviceManagementPresenter(DeviceManagementControl control)
        {
            _control = control;
            _control.Loaded += _control_Loaded;
            _control.Unloaded += _control_Unloaded;
            this.ViewModel = new DeviceManagementModel();
            // Enablement is recomputed from the current selection by CanControlButtonClick.
            ViewModel.ControlCommand = new RelayCommand<DeviceCommandParam>(OnControlButtonClicked, CanControlButtonClick);
            _propertyList = new Dictionary<long, PropertyDialog>();
        }

        private Window GetOwner()
        {
            return Utilities.GetParentWindow(_control);
        }

        private void AfterLoaded()
        {
            CreateDeviceList();
        }

        private void SetTxList()
        {
            var dm = DeviceManager.Instance;
            // Each call creates new DeviceViewModel wrappers and a new collection, replacing the
            // previous items instead of updating them.
            var list = dm.GetAllDevices().Where(dev => dev.Model == DeviceModel.MV500T)?
                .Select(dev => new DeviceViewModel(dev))?.ToList();
            ViewModel.TxList = new System.Collections.ObjectModel.ObservableCollection<DeviceViewModel>(list);
        }

        private void SetRxList()
        {
            var dm = DeviceManager.Instance;
            // Same rebuild as SetTxList, filtered on DeviceModel.MV500R.
            var list = dm.GetAllDevices().Where(dev => dev.Model == DeviceModel.MV500R)?
                .Select(dev => new DeviceViewModel(dev))?.ToList();
            ViewModel.RxList = new System.Collections.ObjectModel.ObservableCollection<DeviceViewModel>(list);
        }

        /// <summary>
        /// デバイスのリストを生成します
        /// </summary>
        private void CreateDeviceList()
        {
            SetTxList();
            SetRxList();
        }

        private List<DeviceViewModel> GetSelectedTx()
        {
            // Returns null, not an empty list, while the lists have not yet been built on Loaded.
            if (ViewModel?.TxList == null)
            {
                return null;
            }

            var selected = ViewModel.TxList.Where(model => model.IsSelected);
            return selected.ToList();
        }

        private List<DeviceViewModel> GetSelectedRx()
        {
            if (ViewModel?.RxList == null)
            {
                return null;
            }

            var selected = ViewModel.RxList.Where(model => model.IsSelected);
            return selected.ToList();
        }

        private void AddNewDevice()
        {
            var win = GetOwner();
            if (win == null)
            {
                return;
            }

            // 追加するデバイスを取得する
            AddDeviceDialog dlg = new AddDeviceDialog();
            if (dlg.ShowDialog(win) == false)
            {
                return;
            }

            List<Data.Device> devices = dlg.GetDeviceList();
            if (devices == null)
            {
                return;
            }

            bool added = false;
            var dm = DeviceManager.Instance;
            // 追加に成功したデバイスの表示を更新する
            foreach (var d in devices)
            {
                // AddDevice reports whether the device was accepted, and only accepted devices
                // rebuild a list. Any model other than MV500T rebuilds RxList. A batch of several
                // devices can rebuild the same list several times.
                if (dm.AddDevice(d))
                {
                    // UIに追加する
                    if (d.Model == DeviceModel.MV500T)
                    {
                        SetTxList();
                    }
                    else
                    {
                        SetRxList();
                    }

                    added = true;
                }
            }

            if (added)
            {
                ViewModel.Updated = true;
            }
        }

        private void RemoveDevice()
        {
            var dm = DeviceManager.Instance;

            // 削除するデバイスを取得する
            var selectedTxs = this.GetSelectedTx();
            var selectedRxs = this.GetSelectedRx();

            // Without an owner window no confirmation is shown, and the removal goes ahead
            // directly.
            var win = GetOwner();
            if (win != null)
            {
                var groups = dm.GetAllGroups();

                // グループで参照されている機器があれば別の確認メッセージを表示する
                if (selectedRxs != null && groups.Any(group => { return selectedRxs.Any(model => group.HasDevice(model.Source.Id)); }))
                {
                    if (!MessageBoxHelper.ConfirmWarning(win, Properties.Resources.Msg_ConfirmRemoveDevice))
                    {
                        return;
                    }
                }
                else if (!MessageBoxHelper.ConfirmWarning(win, Properties.Resources.Msg_ConfirmDeleteDevice))
                {
                    return;
                }
            }

            bool removed = false;

            // 送信機の削除
            if (selectedTxs != null)
            {
                // DeviceManager removes by MAC address, while the view list removes by object
                // reference.
                foreach (var model in selectedTxs)
                {
                    dm.RemoveDevice(model.Source.MACAddress);
                    ViewModel.TxList.Remove(model);
                    removed = true;
                }
            }

            // 受信機の削除
            if (selectedRxs != null)
            {
                foreach (var model in selectedRxs)
                {
                    dm.RemoveDevice(model.Source.MACAddress);
                    ViewModel.RxList.Remove(model);
                    removed = true;
                }
            }

            if (removed)
            {
                ViewModel.Updated = true;
            }
        }

        private void ShowProperty()
        {
            // 選択中の機器のプロパティ表示
            var selectedtTxs = GetSelectedTx();
            var selectedRxs = GetSelectedRx();
            if (_owner == null)
            {
                _owner = Utilities.GetParentWindow(_control);
            }

            // Each selected device gets its own dialog, or focus if its dialog is already open;
            // TxList items are handled first.
            foreach (var d in selectedtTxs)
            {
                PropertyTargetDevice(d);
            }

            foreach (var d in selectedRxs)
            {
                PropertyTargetDevice(d);
            }
        }

        private void SyncTime()
        {
            var win = GetOwner();
            if (win == null)
            {
                return;
            }

            // Selected items from both lists are merged into one command dialog, TxList items
            // first.
            var selectedtTxs = GetSelectedTx();
            var selectedRxs = GetSelectedRx();
            List<Device> devices;
            devices = new List<Device>();
            devices.AddRange(selectedtTxs.Select(model => model.Source).ToList());
            devices.AddRange(selectedRxs.Select(model => model.Source).ToList());
            var dlg = new RpcCommandDialog.RpcCommandDialog(devices, RpcCommandDialog.Command.SyncTime);
            dlg.ShowDialog(win);
        }

        private void ClosePropertyDialog()
        {
            // Iterates over a copy because Property_Closing removes entries from _propertyList as
            // each dialog closes.
            foreach (var d in _propertyList.Values.ToList())
            {
                d.Close();
            }
        }

        #region EventHandler
        private void _control_Loaded(object sender, RoutedEventArgs e)
        {
            AfterLoaded();
        }

        private void _control_Unloaded(object sender, RoutedEventArgs e)
        {
            ClosePropertyDialog();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Renaming a device in a property dialog rebuilds the list for its model so the new
            // name appears; other property changes are ignored. Any model other than MV500R
            // rebuilds TxList.
            if (sender is DeviceViewModel viewModel)
            {
                if (e.PropertyName == nameof(viewModel.Name))
                {
                    if (viewModel.Source.Model == DeviceModel.MV500R)
                    {
                        SetRxList();
                    }
                    else
                    {
                        SetTxList();
                    }
                }
            }
        }

        private void Property_Closing(object sender, EventArgs e)
        {
            if (sender is PropertyDialog dialog)
            {
                if (dialog.Updated)
                {
                    ViewModel.Updated = true;
                }

                // Unhooks the Closing handler and the dialog view model's PropertyChanged handler
                // so neither calls back into this presenter after the dialog closes.
                dialog.Closing -= Property_Closing;
                dialog.ViewModel.PropertyChanged -= OnPropertyChanged;

                // Only the dialog is available in this handler, so its entry is found by matching
                // the dialog reference against the values.
                var kvp = _propertyList.FirstOrDefault(d => d.Value == dialog);
                if (_propertyList.ContainsKey(kvp.Key))
                {
                    _propertyList.Remove(kvp.Key);
                    // When the last open property dialog closes, the control's parent window is
                    // activated again.
                    if (_propertyList.Count == 0)
                    {
                        var win = Utilities.GetParentWindow(_control);
                        if (win != null)
                        {
                            win.Activate();
                        }
                    }
                }
            }
        }
        #endregion EventHandler

        /// <summary>
        /// Values not listed fall through to the default case and do nothing.
        /// </summary>
        private void OnControlButtonClicked(DeviceCommandParam param)
        {
            switch (param)
            {
                case DeviceCommandParam.Add:
                    AddNewDevice();
                    break;
                case DeviceCommandParam.Remove:
                    RemoveDevice();
                    break;
                case DeviceCommandParam.Property:
                    ShowProperty();
                    break;
                case DeviceCommandParam.Sync:
                    SyncTime();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Add is always enabled, while Remove, Property and Sync need at least one selected item
        /// in either list. The selection is read again on every call: for example, one selected
        /// RxList item and none in TxList enables all four.
        /// </summary>
        private bool CanControlButtonClick(DeviceCommandParam param)
        {
            var selectedTxs = GetSelectedTx();
            var selectedRxs = GetSelectedRx();
            switch (param)
            {
                case DeviceCommandParam.Add:
                    return true;
                case DeviceCommandParam.Remove:
                case DeviceCommandParam.Property:
                case DeviceCommandParam.Sync:
                    if (((selectedTxs?.Count > 0) || (selectedRxs?.Count > 0)))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        private void PropertyTargetDevice(DeviceViewModel device)
        {
            // A second request for a device whose dialog is already open only focuses that dialog.
            if (_propertyList.Keys.Contains(device.Source.Id))
            {
                _propertyList[device.Source.Id].Focus();
                return;
            }

            var dlg = new PropertyDialog(device);
            dlg.Closing += Property_Closing;
            device.PropertyChanged += OnPropertyChanged;
            // Passes the number of open dialogs plus one, so the first gets 1 and the second 2;
            // the dialog is registered after Show returns.
            dlg.Show(_owner, this._propertyList.Count + 1);
            _propertyList.Add(device.Source.Id, dlg);
        }
    }
}
