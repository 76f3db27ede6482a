/*
 * Runs one command (monitor power on or off, real-time on or off, or time sync) on a list of
 * devices, one device at a time, from a dialog. It walks the list by index and moves on only when
 * a response for the current device arrives through the shared TransferManager CommandResponse
 * event. Each device is authorized first: an empty password, then the device's stored password,
 * then the last password that worked, and finally a prompt to the user. For the real-time
 * commands, receivers are changed first and the single transmitter comes last, where its node list
 * is fetched with delayed retries to confirm each receiver's change. The dialog must load, which
 * subscribes to responses, before Run starts the job, and the subscription is dropped when the
 * list ends or the dialog closes while not running.
 */
using MvdsRpc;
using lordaTra.Data;
using lordaTra.Properties;
using Garlatix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace lordaTra.UI.RpcCommandDialog
{
    public class RpcCommandPresenter
    {
        private RpcCommandDialog _dialog;
        private Command _command;
        /// <summary>
        /// Tracks which step of the password fallback chain the current device's authorization has
        /// reached; StartNextDeviceJob resets it to None for every device.
        /// </summary>
        private PasswordStatus _passwordStatus;

        /// <summary>
        /// Node list from the transmitter's latest GetNodeList response, or null when no response
        /// has arrived yet or the latest one was not Complete.
        /// </summary>
        private NodeInfo[] _txGroupNodeList;
        /// <summary>
        /// Counts GetNodeList retries from construction and is never reset, so one run allows at
        /// most TxCheckRetryCount retries.
        /// </summary>
        private int _txCheckCount;
        /// <summary>
        /// Milliseconds before the first GetNodeList. With the interval and retry count below, the
        /// worst case sleeps 3000 + 5 × 2000 = 13000 ms over six GetNodeList calls.
        /// </summary>
        private const int TxWaitTime = 3000;
        private const int TxCheckInterval = 2000;
        private const int TxCheckRetryCount = 5;

        /// <summary>
        /// Last password that authorized any device in this dialog. Later devices try it before the
        /// user is prompted.
        /// </summary>
        private string _prevSuccessPasword = string.Empty;

        /// <summary>
        /// Starts at -1 so the first StartNextDeviceJob moves to index 0.
        /// </summary>
        private int _currentIndex = -1;
        /// <summary>
        /// Device whose response is awaited. It is null before Run and after the list ends, and the
        /// response handlers ignore events while it is null.
        /// </summary>
        private DeviceViewModel _currentDevice;

        /// <summary>
        /// Together with the minor value, gives the minimum receiver firmware for real-time, 1.6,
        /// which IsSupportRealtimeMethod checks.
        /// </summary>
        private const int SupportFW_Major = 1;
        private const int SupportFW_Minor = 6;

        /// <summary>
        /// First MV500T in the displayed list, or null when there is none. In real-time mode the
        /// list holds at most one transmitter.
        /// </summary>
        private DeviceViewModel TxDevice
        {
            get
            {
                var deviceList = ViewModel?.DeviceList;
                if (deviceList == null) return null;
                return deviceList.FirstOrDefault(model => model.Source.Model == DeviceModel.MV500T);
            }
        }

        private List<DeviceViewModel> DeviceList => ViewModel.DeviceList;

        public JobStatus JobStatus => ViewModel?.Status ?? JobStatus.None;

        public RpcCommandModel ViewModel { get; private set; }

        public RpcCommandPresenter(RpcCommandDialog dialog, List<Device> deviceList, Command command)
        {
            _command = command;
            _txGroupNodeList = null;

            _txCheckCount = 0;

            _dialog = dialog;
            _dialog.Loaded += Dialog_Loaded;
            _dialog.Closing += Dialog_Closing;

            ViewModel = new RpcCommandModel();
            // Run and Cancel both use this command; CanControlButtonClick enables Run only while
            // no job has started.
            ViewModel.ControlCommand = new RelayCommand<CommandParam>(OnControlButtonClicked, CanControlButtonClick);

            CreateDeviceListItems(deviceList);
        }

        private void CreateDeviceListItems(List<Device> deviceList)
        {
            List<DeviceViewModel> txList = deviceList.Where(device => device.Model == DeviceModel.MV500T)
                .Select(device => new DeviceViewModel(device))
                .ToList();

            List<DeviceViewModel> rxList = deviceList.Where(device => device.Model == DeviceModel.MV500R)
                .Select(device => new DeviceViewModel(device))
                .ToList();

            // In real-time mode, receivers come first and only the first transmitter is appended.
            // For example, transmitters T1 and T2 with receivers R1 and R2 give R1, R2, T1, so the
            // node-list check on T1 runs after every receiver was changed. Other commands give T1,
            // T2, R1, R2, and every device gets the command.
            if (_command == Command.RealTimeON || _command == Command.RealTimeOFF)
            {
                ViewModel.DeviceList = new List<DeviceViewModel>(rxList);
                if (txList.Count() > 0)
                {
                    ViewModel.DeviceList.Add(txList[0]);
                }

                ViewModel.RxList = ViewModel.DeviceList.Where(dev => dev.Source.Model == DeviceModel.MV500R).ToList();
                ViewModel.TxList = ViewModel.DeviceList.Where(dev => dev.Source.Model == DeviceModel.MV500T).ToList();
            }
            else
            {
                ViewModel.DeviceList = new List<DeviceViewModel>(txList);
                ViewModel.DeviceList.AddRange(rxList);
                ViewModel.RxList = ViewModel.DeviceList;
            }

            foreach (var device in ViewModel.DeviceList)
            {
                // Offline devices are later skipped by StartNextDeviceJob; all others wait for
                // their turn.
                device.Status = device.Source.IsOnline ? TransferStatus.WaitForTransfer : TransferStatus.Offline;
            }
        }

        private void SetTitle()
        {
            switch (_command)
            {
                case Command.MonitorPowerON:
                    ViewModel.Title = Resources.Title_MonitorON;
                    break;
                case Command.MonitorPowerOFF:
                    ViewModel.Title = Resources.Title_MonitorOFF;
                    break;
                case Command.RealTimeON:
                    ViewModel.Title = Resources.Title_RealTimeON;
                    break;
                case Command.RealTimeOFF:
                    ViewModel.Title = Resources.Title_RealTimeOFF;
                    break;
                case Command.SyncTime:
                    ViewModel.Title = Resources.Title_TimeSync;
                    break;
            }
        }

        private void SetCaption()
        {
            switch (_command)
            {
                case Command.MonitorPowerON:
                    ViewModel.Caption = Resources.Caption_MonitorPowerON;
                    break;
                case Command.MonitorPowerOFF:
                    ViewModel.Caption = Resources.Caption_MonitorPowerOFF;
                    break;
                case Command.RealTimeON:
                    // TxDevice is not null here because Dialog_Loaded closes the dialog before
                    // SetCaption when a real-time command has no transmitter.
                    ViewModel.Caption = string.Format(Resources.Caption_RealTimeON, TxDevice.Source.Name);
                    ViewModel.SubCaption = Resources.Caption_RealTimeTx;
                    break;
                case Command.RealTimeOFF:
                    ViewModel.Caption = string.Format(Resources.Caption_RealTimeOFF, TxDevice.Source.Name);
                    ViewModel.SubCaption = Resources.Caption_RealTimeTx;
                    break;
                case Command.SyncTime:
                    ViewModel.Caption = Resources.Caption_TimeSync;
                    break;
            }
        }

        /// <summary>
        /// Advances to the next device and either starts its authorization or finishes the job. It
        /// runs from the Run button and from response handlers, which may be on non-UI threads.
        /// </summary>
        private void StartNextDeviceJob()
        {
            _currentIndex++;
            if (DeviceList.Count <= _currentIndex)
            {
                _currentDevice = null;
                // The end of the list stops listening for responses before the final status is
                // set.
                TransferManager.Instance.CommandResponse -= OnCommandResponse;

                if (_command == Command.RealTimeOFF || _command == Command.RealTimeON)
                {
                    // Receivers still in WaitCheck get their final status from the transmitter
                    // node list fetched last.
                    UpdateRevieverStatus();
                }
                
                SetJobStatus(JobStatus.Completed);
            }
            else
            {
                _currentDevice = DeviceList[_currentIndex];
                if(_currentDevice.Status == TransferStatus.Offline || _currentDevice.Status == TransferStatus.Canceled)
                {
                    // Recurses to skip offline or canceled devices, so consecutive skipped devices
                    // deepen the call stack by one each.
                    StartNextDeviceJob();
                }
                else if (_currentDevice.Status == TransferStatus.WaitForTransfer)
                {
                    // Every device starts with an empty password and a fresh fallback chain; the
                    // response arrives later in AuthoResponseRecieved.
                    _passwordStatus = PasswordStatus.None;
                    Authorization(string.Empty);
                }
            }
        }
        private void SendCommand()
        {
            switch (_command)
            {
                case Command.MonitorPowerON:
                    MonitorPowerON();
                    break;
                case Command.MonitorPowerOFF:
                    MonitorPowerOFF();
                    break;
                case Command.RealTimeON:
                case Command.RealTimeOFF:
                    RealTime();
                    break;
                case Command.SyncTime:
                    TimeSync();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the status only when the MAC matches the current device, so responses from other
        /// devices leave the list unchanged.
        /// </summary>
        private void UpdateStatus(MacAddress addr, TransferStatus status)
        {
            if(_currentDevice == null)
            {
                Console.WriteLine("UpdateStatus device is null");
                return;
            }
            // Compares the MacAddress text with the stored MAC string as exact text, so both must
            // use the same format.
            if (string.Compare(_currentDevice.Source.MACAddress, addr.ToString()) == 0)
            {
                _currentDevice.Status = status;
            }
        }

        /// <summary>
        /// The device in flight keeps going. Waiting devices become Canceled, and
        /// StartNextDeviceJob skips them until the list ends and the job is marked Completed.
        /// </summary>
        private void Cancel()
        {
            SetJobStatus(JobStatus.Canceled);
            foreach (DeviceViewModel device in DeviceList)
            {
                // The transmitter stays pending in real-time mode so its node-list check still
                // settles the receivers that were already changed.
                if ((_command == Command.RealTimeON || _command == Command.RealTimeOFF) && device.Source.Model == DeviceModel.MV500T)
                {
                    continue;
                }

                if (device.Status == TransferStatus.WaitForTransfer)
                {
                    device.Status = TransferStatus.Canceled;
                }
            }
        }

        /// <summary>
        /// Maps Success to Complete and every other result code to Error.
        /// </summary>
        private TransferStatus ConvertTransferStatus(SxRpcResultCode result)
        {
            TransferStatus status = TransferStatus.Error;
            if (result == SxRpcResultCode.Success)
            {
                status = TransferStatus.Complete;
            }
            else
            {
                status = TransferStatus.Error;
            }
            return status;
        }

        /// <summary>
        /// Can be called from response threads, so the close-button change is run on the dialog's
        /// dispatcher before the view model status is set.
        /// </summary>
        private void SetJobStatus(JobStatus status)
        {
            if (_dialog.Dispatcher.CheckAccess())
            {
                ChangeCloseButtonStatus(status);
            }
            else
            {
                _dialog.Dispatcher.Invoke(() => ChangeCloseButtonStatus(status));
            }
            ViewModel.Status = status;
        }

        private void ChangeCloseButtonStatus(JobStatus status)
        {
            // Only None and Completed allow closing; Running and Canceled keep the window open
            // until the device list ends.
            if (status == JobStatus.None || status == JobStatus.Completed)
            {
                WindowHelper.SetCloseable(_dialog, true);
            }
            else
            {
                WindowHelper.SetCloseable(_dialog, false);
            }
        }

        private void Authorization(string password)
        {
            if(_currentDevice == null)
            {
                Console.WriteLine("Authorization device is null");
                return;
            }
            _currentDevice.Status = TransferStatus.Authorization;

            TransferManager.Instance.Authorization(_currentDevice.Source, password);
        }

        /// <summary>
        /// Runs on the dispatcher because it may show a modal PasswordDialog. Responses whose MAC
        /// differs from the current device are ignored.
        /// </summary>
        private void AuthoResponseRecieved(NodeInfo node, TransferStatus result)
        {
            if(_currentDevice == null)
            {
                Console.WriteLine("AuthoResponseRecieved device is null");
                return;
            }
            if (string.Compare(_currentDevice.Source.MACAddress, node.MacAddr.ToString()) == 0)
            {
                if (result == TransferStatus.Complete)
                {
                    // The accepted password is saved on the device and as the last successful
                    // password, then the command itself is sent.
                    _currentDevice.Source.Password = node.AuthPassword;
                    _prevSuccessPasword = node.AuthPassword;
                    SendCommand();
                }
                else if (result == TransferStatus.AuthFailed)
                {
                    // Fallback trace: if the device stores "a" and the last success was "b", the
                    // empty password fails, then "a" is tried, then "b", and only then is the user
                    // asked. An empty stored or previous password skips that step.
                    if (_passwordStatus == PasswordStatus.None)
                    {
                        _passwordStatus = PasswordStatus.Memory;
                        if (!string.IsNullOrEmpty(_currentDevice.Source.Password))
                        {
                            Authorization(_currentDevice.Source.Password);
                            return;
                        }
                    }
                    // Reached either right after the memory step found no stored password or after
                    // the stored password failed.
                    if (_passwordStatus == PasswordStatus.Memory)
                    {
                        _passwordStatus = PasswordStatus.Prev;
                        if (!string.IsNullOrEmpty(_prevSuccessPasword))
                        {
                            _passwordStatus = PasswordStatus.Prev;
                            Authorization(_prevSuccessPasword);
                            return;
                        }
                    }

                    // Both saved passwords failed or were absent, so the user is asked. If the
                    // typed password also fails, the status stays New and the prompt appears
                    // again.
                    _passwordStatus = PasswordStatus.New;

                    PasswordDialog dialog = new PasswordDialog()
                    {
                        DeviceName = _currentDevice.Source.Name,
                        EthernetAddress = _currentDevice.Source.MACAddress,
                        IpAddress = _currentDevice.Source.IPAddress
                    };
                    if (dialog.ShowDialog(_dialog) == true)
                    {
                        Authorization(dialog.Password);
                    }
                    else
                    {
                        // Closing the prompt without OK marks the device AuthFailed and moves on,
                        // so one device cannot stop the whole run.
                        _currentDevice.Status = TransferStatus.AuthFailed;
                        StartNextDeviceJob();
                    }
                }
                else
                {
                    // Any authorization result other than Complete or AuthFailed marks the device
                    // Error and moves on.
                    _currentDevice.Status = TransferStatus.Error;
                    StartNextDeviceJob();
                }
            }
        }
        
        /// <summary>
        /// The CECControl response for this call completes the device in OnCommandResponse.
        /// </summary>
        private void MonitorPowerON()
        {
            if (_currentDevice == null)
            {
                Console.WriteLine("MonitorPowerON device is null");
                return;
            }

            _currentDevice.Status = TransferStatus.ControlMonitor;

            TransferManager.Instance.MonitorPowerON(_currentDevice.Source);
        }

        private void MonitorPowerOFF()
        {
            if (_currentDevice == null)
            {
                Console.WriteLine("MonitorPowerOFF device is null");
                return;
            }

            _currentDevice.Status = TransferStatus.ControlMonitor;

            TransferManager.Instance.MonitorPowerOFF(_currentDevice.Source);
        }

        /// <summary>
        /// Only the first two of exactly three dot-separated parts are read. "1.6.0" and "2.0.9"
        /// pass, "1.5.9" fails, and "1.6" or "x.6.0" return false.
        /// </summary>
        private bool IsSupportRealtimeMethod(string version)
        {
            string[] parts = version.Split('.');
            if (parts.Count() != 3) { return false; }

            string major = parts[0];
            string minor = parts[1];
            int majorInt = 0;
            int minorInt = 0;
            if(!int.TryParse(major, out majorInt) || !int.TryParse(minor, out minorInt))
            {
                return false;
            }

            return majorInt > SupportFW_Major || (majorInt == SupportFW_Major && minorInt >= SupportFW_Minor);
        }

        /// <summary>
        /// The transmitter only has its node list checked; receivers get the node set or deleted
        /// after a firmware check.
        /// </summary>
        private void RealTime()
        {
            if (_currentDevice == null)
            {
                Console.WriteLine("RealTime device is null");
                return;
            }

            if (_currentDevice.Source.Model == DeviceModel.MV500T)
            {
                // After the wait, the continuation runs on a thread-pool thread, so GetNodeList is
                // issued off the UI thread.
                _currentDevice.Status = TransferStatus.CheckNodeList;

                // GetNodeList前の待ち時間
                Task.Run(() =>
                {
                    Thread.Sleep(TxWaitTime);
                }).ContinueWith((task) =>
                {
                    CheckTxNodeList(this._currentDevice);
                });
            }
            else
            {
                // Receivers below firmware 1.6 get no command; they are marked Unsupport and the
                // job moves on.
                if (!IsSupportRealtimeMethod(this._currentDevice.Source.Version))
                {
                    this._currentDevice.Status = TransferStatus.Unsupport;
                    StartNextDeviceJob();
                }
                else
                {
                    if (_command == Command.RealTimeON)
                    {
                        RealTimeON(this._currentDevice);
                    }
                    else
                    {
                        RealTimeOFF(this._currentDevice);
                    }
                }
            }
        }

        private void CheckTxNodeList(DeviceViewModel deviceModel)
        {
            TransferManager.Instance.GetNodeList(deviceModel.Source);
        }

        /// <summary>
        /// Points the receiver at the transmitter's MAC; a SetNodeSource response advances the job.
        /// </summary>
        private void RealTimeON(DeviceViewModel deviceModel)
        {
            deviceModel.Status = TransferStatus.SetNode;

            TransferManager.Instance.SetNode(deviceModel.Source, TxDevice.Source.MACAddress);
        }

        /// <summary>
        /// A DeleteNode response advances the job.
        /// </summary>
        private void RealTimeOFF(DeviceViewModel deviceModel)
        {
            deviceModel.Status = TransferStatus.SetNode;

            // ﾘｱﾙﾀｲﾑPOFF
            TransferManager.Instance.DeleteNode(deviceModel.Source);
        }

        /// <summary>
        /// Returns Complete when a receiver's membership in the transmitter node list matches the
        /// command: present for RealTimeON, absent for RealTimeOFF. A null list or any other
        /// command gives Error.
        /// </summary>
        private TransferStatus CheckDeviceGroupRegResult(Device rxDevice)
        {
            if(_txGroupNodeList == null)
            {
                return TransferStatus.Error;
            }

             if(_command == Command.RealTimeON)
            {
                if (_txGroupNodeList.Any(node => string.Compare(node.MacAddr.ToString(), rxDevice.MACAddress) == 0))
                {
                    return TransferStatus.Complete;
                }
            }
            else if(_command == Command.RealTimeOFF)
            {
                if (!_txGroupNodeList.Any(node => string.Compare(node.MacAddr.ToString(), rxDevice.MACAddress) == 0))
                {
                    return TransferStatus.Complete;
                }
            }


            return TransferStatus.Error;
        }

        /// <summary>
        /// True only when a node list exists and every receiver in WaitCheck passes. With no
        /// receivers in WaitCheck, a non-null list is enough.
        /// </summary>
        private bool CheckGetNodeListResult()
        {
            if(_txGroupNodeList == null)
            {
                return false;
            }

            foreach (DeviceViewModel  deviceModel in ViewModel.DeviceList.Where(dev => dev.Source.Model == DeviceModel.MV500R && dev.Status == TransferStatus.WaitCheck).ToArray())
            {
                if(CheckDeviceGroupRegResult(deviceModel.Source) != TransferStatus.Complete)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns each WaitCheck receiver into Complete or Error using the last node list; receivers
        /// in other states keep their status.
        /// </summary>
        private void UpdateRevieverStatus()
        {
            foreach (var device in ViewModel.DeviceList)
            {
                if (device.Source.Model != DeviceModel.MV500T && device.Status == TransferStatus.WaitCheck)
                {
                    device.Status = CheckDeviceGroupRegResult(device.Source);
                }
            }
        }

        /// <summary>
        /// A SetSystemTime or SetTimeInfoPacket response completes the device.
        /// </summary>
        private void TimeSync()
        {
            if (_currentDevice == null)
            {
                Console.WriteLine("TimeSync device is null");
                return;
            }

            _currentDevice.Status = TransferStatus.TimeSync;

           TransferManager.Instance.StartTimeSync(_currentDevice.Source);
        }

        /// <summary>
        /// A real-time command with no transmitter closes the dialog at once and never subscribes
        /// to responses.
        /// </summary>
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (_command == Command.RealTimeOFF || _command == Command.RealTimeON)
            {
                if (TxDevice == null)
                {
                    Console.WriteLine("TX not found");
                    _dialog.Close();
                    return;
                }
            }

            SetTitle();
            SetCaption();
            // Subscribing here, after the dialog loads, means responses are handled only while
            // this dialog exists.
            TransferManager.Instance.CommandResponse += OnCommandResponse;
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            // Closing is refused while the job is Running; in any other state the response handler
            // is removed.
            if (ViewModel != null && ViewModel.Status == JobStatus.Running)
            {
                e.Cancel = true;
            }
            else
            {
                TransferManager.Instance.CommandResponse -= OnCommandResponse;
            }
        }

        private void OnControlButtonClicked(CommandParam param)
        {
            switch (param)
            {
                case CommandParam.Run:
                    SetJobStatus(JobStatus.Running);
                    StartNextDeviceJob();
                    break;
                case CommandParam.Cancel:
                    // Cancel closes the dialog before a run or after completion; during a run it
                    // only cancels the waiting devices.
                    if (ViewModel.Status == JobStatus.None || ViewModel.Status == JobStatus.Completed)
                    {
                        _dialog.Close();
                    }
                    else
                    {
                        Cancel();
                    }
                    break;
            }
        }

        private bool CanControlButtonClick(CommandParam param)
        {
            switch (param)
            {
                case CommandParam.Run:
                    return ViewModel.Status == JobStatus.None;
                case CommandParam.Cancel:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each case first checks that the response belongs to the command this dialog is running,
        /// so responses meant for other commands are ignored.
        /// </summary>
        private void OnCommandResponse(object sender, CommandResponseEventArgs e)
        {
            if (_currentDevice == null) { return; }

            var status = e.Result;
            switch (e.Command)
            {
                case SxRpcCommand.GetNodeList:
                    if (_command != Command.RealTimeON && _command != Command.RealTimeOFF) { break; }

                    var nodeRes = e as GetNodeListResponseArgs;
                    // Only node lists reported by this dialog's transmitter are used; TxDevice is
                    // set here because this case only runs for real-time commands.
                    if (nodeRes != null && string.Compare(TxDevice.Source.MACAddress, nodeRes.Node.MacAddr.ToString()) == 0)
                    {
                        _txGroupNodeList = e.Result == TransferStatus.Complete ? nodeRes.NodeList : null;
                        // A failed fetch leaves a null list, so the check fails and triggers a
                        // retry. For example, after the fifth retry, _txCheckCount equals 5 and
                        // the next response falls through to the else branch whatever its content.
                        if (!CheckGetNodeListResult() && _txCheckCount < TxCheckRetryCount)
                        {
                            _txCheckCount++;
                            Console.WriteLine($"Retry GetNodeList {_txCheckCount}/{TxCheckRetryCount}");
                            Task.Run(() =>
                            {
                                Thread.Sleep(TxCheckInterval);
                            }).ContinueWith((task) =>
                            {
                                CheckTxNodeList(_currentDevice);
                            });
                        }
                        else
                        {
                            // The transmitter takes the GetNodeList result status even when the
                            // check never passed; each receiver's outcome is settled when the list
                            // ends.
                            UpdateStatus(e.Node.MacAddr, status);
                            StartNextDeviceJob();
                        }
                    }
                    break;
                case SxRpcCommand.BasicAuthorization:
                    // Invoke blocks this response thread until authorization handling, including
                    // any password prompt, finishes on the UI thread.
                    _dialog.Dispatcher.Invoke(() =>
                    {
                        AuthoResponseRecieved(e.Node, status);
                    });
                    break;
                // CECControl responses are handled for both the on and off commands.
                case SxRpcCommand.CECControl:
                    if (_command != Command.MonitorPowerON && _command != Command.MonitorPowerOFF) { break; }

                    UpdateStatus(e.Node.MacAddr, status);
                    StartNextDeviceJob();
                    break;
                case SxRpcCommand.SetNodeSource:
                    if (_command != Command.RealTimeON)  { break; }

                    // A successful change is only provisional; WaitCheck holds it until the
                    // transmitter node list confirms it.
                    if (e.Result == TransferStatus.Complete)
                    {
                        status = TransferStatus.WaitCheck;
                    }
                    UpdateStatus(e.Node.MacAddr, status);

                    // 送信先反映確認
                    StartNextDeviceJob();
                    break;
                case SxRpcCommand.DeleteNode:
                    if (_command != Command.RealTimeOFF) { break; }

                    if (e.Result == TransferStatus.Complete)
                    {
                        status = TransferStatus.WaitCheck;
                    }
                    UpdateStatus(e.Node.MacAddr, status);

                    // 送信先反映確認
                    StartNextDeviceJob();
                    break;
                case SxRpcCommand.SetSystemTime:
                case SxRpcCommand.SetTimeInfoPacket:
                    if (_command != Command.SyncTime) { break; }

                    UpdateStatus(e.Node.MacAddr, status);
                    StartNextDeviceJob();
                    break;
            }
        }

        /// <summary>
        /// Authorization fallback steps in the order they are tried: none yet, the device's stored
        /// password, the last successful password, and a password typed by the user.
        /// </summary>
        private enum PasswordStatus
        {
            None,
            Memory,
            Prev,
            New
        }
    }
}
