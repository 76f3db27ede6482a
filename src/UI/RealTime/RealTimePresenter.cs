/*
 * Drives the real-time dialog by building a RealTimeModel from the device manager's MV500T
 * transmitters, MV500R receivers and groups. It reacts to the model's events to recompute which
 * receivers and groups appear checked. It sends a RealTimeON or RealTimeOFF command through a
 * command dialog. After the dialog renders, it selects the first transmitter and starts
 * monitoring: a master node list update triggers a node list request for the matching transmitter,
 * and the response sets that transmitter's broadcasting flag. Monitoring is unsubscribed while a
 * command runs and when the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using MvdsRpc;
using MvdsRpc.SxRpc;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;
using lordaTra.UI.Common;
using lordaTra.UI.RpcCommandDialog;
using Garlatix;

namespace lordaTra.UI.RealTime
{
    public class RealTimePresenter
    {
        const int ProgressWaitTime = 3000; // 進捗表示画面の待機時間(ミリ秒)

        RealTimeDialog _dialog;

        public RealTimeModel ViewModel { get; private set; }

        public RealTimePresenter(RealTimeDialog dlg)
        {
            _dialog = dlg;
            _dialog.ContentRendered += Dialog_ContentRendered;
            _dialog.Closing += Dialog_Closing;

            ViewModel = new RealTimeModel();

            IEnumerable<Device> rxDevices = DeviceManager.Instance.GetAllDevices().Where(dev => dev.Model == DeviceModel.MV500R);
            IEnumerable<Device> txDevices = DeviceManager.Instance.GetAllDevices().Where(dev => dev.Model == DeviceModel.MV500T);
            // Groups are ordered by SortIndex and the default group is inserted at index 0, so it
            // heads the list.
            List<GroupViewModel> groupList = DeviceManager.Instance.GetAllGroups().OrderBy(group => group.SortIndex).Select(group => new GroupViewModel(group)).ToList();
            groupList.Insert(0, GroupViewModel.GetDefaultGroup());

            ViewModel.RxList = rxDevices == null ? null : rxDevices.Select(dev => new DeviceViewModel(dev)).ToList();
            ViewModel.TxList = txDevices == null ? null : txDevices.Select(dev => new DeviceViewModel(dev)).ToList();
            ViewModel.GroupList = groupList;

            ViewModel.TxSelectionChanged += OnTxSelectionChanged;
            ViewModel.SelectedTxStatusChanged += OnSelectedTxStatusChanged;
            ViewModel.RxStatusChanged += OnRxStatusChnaged;
            // Enabled only for an online selected transmitter. While it broadcasts nothing else is
            // needed; otherwise at least one receiver must be checked. For example, an online,
            // idle transmitter with no receiver checked leaves the button disabled.
            ViewModel.ControlCommand = new RelayCommand(
                o => SendCommand(),
                o =>
                {
                    if (ViewModel.SelectedTx == null || ViewModel.SelectedTx.IsOnline == false)
                    {
                        return false;
                    }

                    if (ViewModel.SelectedTxBroadcasting)
                    {
                        return true;
                    }

                    return ViewModel.RxList.Any(rx => rx.IsSelected);
                });
        }

        // 先頭の送信機を選択状態にする。
        private void InitializaSelect()
        {
            if (ViewModel.TxList != null && ViewModel.TxList.Count > 0)
            {
                // Selects the first transmitter by force. UpdateDisplay below also runs when the
                // list is empty, so the buttons still reflect having no selection.
                ViewModel.TxList[0].ChangeSelectState(true, DeviceViewModel.SelectRoot.Force);
            }

            UpdateDisplay();
        }

        /// <summary>
        /// 選択状態によりボタンの表示状態を更新する
        /// </summary>
        private void UpdateDisplay()
        {
            bool online = ViewModel.SelectedTx?.IsOnline ?? false;
            bool broadcasting = ViewModel.SelectedTxBroadcasting;

            // Clear and group controls are usable only while the selected transmitter is online
            // and not broadcasting; with no selection both are off and Status is Stop.
            ViewModel.ClearButtonEnabled = online && !broadcasting;
            ViewModel.GroupCtrlEnabled = online && !broadcasting;
            ViewModel.Status = online ? (broadcasting ? PlayStatus.Play : PlayStatus.Stop) : PlayStatus.Stop;

            foreach (GroupViewModel group in ViewModel.GroupList)
            {
                group.IsSelected = false;
            }

            // ここで情報を表示することは無いが、内部的に必要な処理としてここに記述する
            foreach (DeviceViewModel rx in ViewModel.RxList)
            {
                // The first pass recomputes each receiver's group status and clears every check,
                // so an offline transmitter leaves nothing checked.
                UpdateGroupStatus(rx);
                rx.ChangeSelectState(false, DeviceViewModel.SelectRoot.Self);
            }

            if (online == true)
            {
                // When online, a second pass checks exactly the receivers in the selected
                // transmitter's group, and the group check boxes are then derived from them.
                foreach (DeviceViewModel rx in ViewModel.RxList)
                {
                    UpdateGroupStatus(rx);
                    rx.ChangeSelectState(rx.GroupStatus == GroupStatus.CurrentTX, DeviceViewModel.SelectRoot.Self);
                }

                AfterRxStatusUpdated();
            }

            // Asks WPF to re-query CanExecute so ControlCommand's enabled state follows the new
            // selection.
            CommandManager.InvalidateRequerySuggested();
        }

        private void AfterRxStatusUpdated()
        {
            // Group check boxes are derived only while the selected transmitter broadcasts;
            // otherwise they are left unchanged.
            if (ViewModel.SelectedTx != null && ViewModel.SelectedTx.TxBroadcasting == true)
            {
                IEnumerable<DeviceViewModel> currentRxDevices = ViewModel.RxList.Where(rx => rx.GroupStatus == GroupStatus.CurrentTX);

                foreach (GroupViewModel group in ViewModel.GroupList)
                {
                    if (group.Source.Id == DeviceGroup.DefaultGroupID)
                    {
                        // Checked when every receiver is in the current transmitter's group; for
                        // example, 3 receivers with 3 current gives true, while 2 of 3 gives
                        // false.
                        group.IsSelected = (ViewModel.RxList.Count == currentRxDevices.Count());
                    }
                    else
                    {
                        // Another group is checked when it has devices and each of its device ids
                        // belongs to a current receiver; for example, ids {A,B} with current A,B,C
                        // is checked, but {A,D} is not.
                        bool isGroupChecked = group.DeviceList.Count() != 0
                            && !group.Source.DeviceList.Any(id => currentRxDevices.Any(rx => rx.Source.Id == id) == false);

                        group.IsSelected = isGroupChecked;
                    }
                }
            }
        }

        private void SendCommand()
        {
            // The transmitter comes from the list's IsSelected flag, not from SelectedTx.
            DeviceViewModel selectedTx = ViewModel.TxList.FirstOrDefault(dev => dev.IsSelected);
            if (selectedTx == null)
            {
                // ここを通ることは想定されないが一応チェックする
                return;
            }

            // Monitoring is paused while the command dialog runs and resumed afterwards; the
            // progress wait is shown only if the command executed.
            StopCheckTxDevice();

            bool executed = false;
            // A broadcasting transmitter is stopped and an idle one is started.
            if (selectedTx.TxBroadcasting)
            {
                executed = DeleteNode(selectedTx.Source);
            }
            else
            {
                executed = SetNode(selectedTx.Source);
            }

            StartCheckTxDevice(executed);
        }

        private bool SetNode(Device txDevice)
        {
            IEnumerable<DeviceViewModel> selectedRxs = ViewModel.RxList.Where(dev => dev.IsSelected);
            // Without a checked receiver no dialog opens and false is returned.
            if (selectedRxs == null || selectedRxs.Count() == 0)
            {
                return false;
            }

            // The transmitter comes first in the target list, followed by the checked receivers.
            List<Device> targets = new List<Device>() { txDevice };
            targets.AddRange(selectedRxs.Select(dev => dev.Source));

            RpcCommandDialog.RpcCommandDialog dlg = new RpcCommandDialog.RpcCommandDialog(targets, Command.RealTimeON);
            dlg.ShowDialog(_dialog);

            return dlg.CommandExecuted;
        }

        private bool DeleteNode(Device txDevice)
        {
            // Stopping targets the receivers grouped with this transmitter, regardless of whether
            // they are checked.
            IEnumerable<DeviceViewModel> currentRxDevices = ViewModel.RxList.Where(dev => dev.GroupStatus == GroupStatus.CurrentTX);
            if (currentRxDevices == null || currentRxDevices.Count() == 0)
            {
                return false;
            }

            List<Device> targets = new List<Device>() { txDevice };
            targets.AddRange(currentRxDevices.Select(dev => dev.Source));

            RpcCommandDialog.RpcCommandDialog dlg = new RpcCommandDialog.RpcCommandDialog(targets, Command.RealTimeOFF);
            dlg.ShowDialog(_dialog);

            return dlg.CommandExecuted;
        }

        private void UpdateGroupStatus(DeviceViewModel rxDevice)
        {
            // For example, with the selected transmitter in group 3, an online receiver in group 3
            // becomes CurrentTX, one in group 5 becomes OtherTX, and one that is offline or in
            // group 0 becomes NoGroup. With no selection the number is 0, so no receiver becomes
            // CurrentTX.
            uint txGroupNumber = ViewModel?.SelectedTx?.GroupNumber ?? 0u;

            if (!rxDevice.IsOnline || rxDevice.GroupNumber == 0)
            {
                rxDevice.GroupStatus = GroupStatus.NoGroup;
            }
            else if (rxDevice.GroupNumber == txGroupNumber)
            {
                rxDevice.GroupStatus = GroupStatus.CurrentTX;
            }
            else
            {
                rxDevice.GroupStatus = GroupStatus.OtherTX;
            }
        }

        // 送信機の状態の監視を開始する
        private void StartCheckTxDevice(bool needWait)
        {
            // Subscribing again without StopCheckTxDevice would register duplicate handlers, so
            // callers stop before starting again, as SendCommand does.
            DeviceManager.Instance.MasterNodeListDeviceUpdated += OnMasterNodeListDeviceUpdated;
            TransferManager.Instance.GetNodeListResponse += OnGetNodeListResponse;

            // After the first render or an executed command, a progress dialog is shown for
            // ProgressWaitTime while the subscriptions above stay active, provided there are
            // transmitters.
            if (needWait && ViewModel?.TxList?.Count > 0)
            {
                ProgressDialog dlg = new ProgressDialog(Resources.AppName, Resources.Msg_UpdateTxDevice, ProgressWaitTime);
                dlg.ShowDialog(_dialog);
            }
        }

        private void StopCheckTxDevice()
        {
            DeviceManager.Instance.MasterNodeListDeviceUpdated -= OnMasterNodeListDeviceUpdated;
            TransferManager.Instance.GetNodeListResponse -= OnGetNodeListResponse;
        }

        private void RequestNodeList(NodeInfo node)
        {
            // Only nodes whose MAC matches a listed transmitter lead to a node list request;
            // others are ignored.
            DeviceViewModel tx = ViewModel.TxList.FirstOrDefault(dev => string.Compare(dev.Source.MACAddress, node.MacAddr.ToString()) == 0);
            if (tx != null)
            {
                TransferManager.Instance.GetNodeList_for_RealTime(tx.Source);
            }
        }

        private void UpdateTxBroadcasting(NodeInfo txNode, NodeInfo[] groupDevices)
        {
            DeviceViewModel tx = ViewModel.TxList.FirstOrDefault(dev => string.Compare(dev.Source.MACAddress, txNode.MacAddr.ToString()) == 0);
            if (tx != null)
            {
                // Broadcasting means the node list has more than one entry: for example, 2 entries
                // sets true and 1 sets false. The flag is assigned only when it differs.
                bool broadcasting = groupDevices.Count() > 1;
                if (tx.TxBroadcasting != broadcasting)
                {
                    tx.TxBroadcasting = broadcasting;
                }
            }
        }

        private void Dialog_ContentRendered(object sender, EventArgs e)
        {
            // Selection and display are set up before monitoring starts, and this first start
            // waits on the progress dialog.
            InitializaSelect();
            StartCheckTxDevice(true);
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribing from the singleton managers stops callbacks into this presenter once
            // the dialog closes.
            StopCheckTxDevice();
        }

        private void OnTxSelectionChanged(object sender, object data)
        {
            DeviceViewModel tx = data as DeviceViewModel;
            // Only a transmitter becoming selected resets the groups and becomes SelectedTx;
            // deselection events are ignored.
            if (tx != null && tx.IsSelected)
            {
                foreach (GroupViewModel group in ViewModel.GroupList)
                {
                    group.IsSelected = false;
                }
                ViewModel.SelectedTx = tx;
                UpdateDisplay();
            }
        }

        private void OnRxStatusChnaged(object sender, object data)
        {
            DeviceViewModel rxDevice = data as DeviceViewModel;
            if (rxDevice == null)
            {
                return;
            }

            // Runs synchronously on the dialog's UI thread, recomputing only this receiver's group
            // status and check state before refreshing the group check boxes.
            _dialog.Dispatcher.Invoke(() =>
            {
                UpdateGroupStatus(rxDevice);
                rxDevice.ChangeSelectState(rxDevice.GroupStatus == GroupStatus.CurrentTX, DeviceViewModel.SelectRoot.Self);

                AfterRxStatusUpdated();
            });
        }

        private void OnSelectedTxStatusChanged(object sender, EventArgs e)
        {
            // Dispatched synchronously onto the UI thread before the full display refresh.
            _dialog.Dispatcher.Invoke(() =>
            {
                UpdateDisplay();
            });
        }

        private void OnMasterNodeListDeviceUpdated(object sender, object data)
        {
            NodeInfo node = data as NodeInfo;
            // Data that is not a NodeInfo is ignored.
            if (node != null)
            {
                RequestNodeList(node);
            }
        }

        private void OnGetNodeListResponse(object sender, UpdateNodeInformationEventArgs e)
        {
            UpdateTxBroadcasting(e.ParentNodeInfo, e.NodeInfoArr);
        }
    }
}
