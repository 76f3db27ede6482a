/*
 * Holds the real-time dialog's bindable state: transmitter and receiver device lists, the group
 * list, the selected transmitter, button enablement and play status. It watches PropertyChanged on
 * every device in the current Tx and Rx lists and turns relevant changes into three coarser events
 * for the presenter. These are a transmitter selection change, a status change of the selected
 * transmitter, and an online or group change of a receiver. Tx events are raised only for MV500T
 * devices and Rx events only for MV500R devices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using lordaTra.Data;
using Garlatix;

namespace lordaTra.UI.RealTime
{
    public class RealTimeModel : ViewModel
    {
        List<DeviceViewModel> _txList;

        List<DeviceViewModel> _rxList;

        List<GroupViewModel> _groupList;

        DeviceViewModel _selectedTx;

        bool _groupCtrlEnabled;

        bool _clearButtonEnabled;
        
        PlayStatus _status;

        /// <summary>
        /// Raised with the transmitter whose IsSelected changed, whether it became selected or
        /// deselected.
        /// </summary>
        public event EventHandler<object> TxSelectionChanged;

        /// <summary>
        /// Raised with null arguments on every SelectedTx assignment, and when the selected
        /// transmitter's online or broadcasting state changes.
        /// </summary>
        public event EventHandler<EventArgs> SelectedTxStatusChanged;

        public event EventHandler<object> RxStatusChanged;

        public ICommand ControlCommand { get; set; }

        public List<DeviceViewModel> TxList
        {
            get
            {
                return _txList;
            }
            set
            {
                // Handlers are removed from the outgoing list before it is replaced and added to
                // the new one afterwards, so discarded devices no longer notify this model; items
                // later added to or removed from the list object itself are not tracked.
                if (_txList != null)
                {
                    foreach (DeviceViewModel dev in _txList)
                    {
                        dev.PropertyChanged -= Tx_PropertyChanged;
                    }
                }

                SetValue(ref _txList, value, nameof(TxList));

                if (_txList != null)
                {
                    foreach (DeviceViewModel dev in _txList)
                    {
                        dev.PropertyChanged += Tx_PropertyChanged;
                    }
                }
            }
        }

        public List<DeviceViewModel> RxList
        {
            get
            {
                return _rxList;
            }
            set
            {
                // Same handler swap as TxList, using Rx_PropertyChanged.
                if (_rxList != null)
                {
                    foreach (DeviceViewModel dev in _rxList)
                    {
                        dev.PropertyChanged -= Rx_PropertyChanged;
                    }
                }

                SetValue(ref _rxList, value, nameof(RxList));

                if (_rxList != null)
                {
                    foreach (DeviceViewModel dev in _rxList)
                    {
                        dev.PropertyChanged += Rx_PropertyChanged;
                    }
                }
            }
        }

        public DeviceViewModel SelectedTx
        {
            get
            {
                return _selectedTx;
            }
            set
            {
                // Stored directly and the status event is raised on every set, even for the same
                // value; no PropertyChanged is raised for SelectedTx here.
                _selectedTx = value;
                SelectedTxStatusChanged?.Invoke(this, null);
            }
        }

        public bool SelectedTxBroadcasting
        {
            get
            {
                // False when no transmitter is selected.
                return SelectedTx?.TxBroadcasting ?? false;
            }
        }

        public List<GroupViewModel> GroupList
        {
            get
            {
                return _groupList;
            }
            set
            {
                SetValue(ref _groupList, value, nameof(GroupList));
            }
        }

        public bool GroupCtrlEnabled
        {
            get
            {
                return _groupCtrlEnabled;
            }
            set
            {
                SetValue(ref _groupCtrlEnabled, value, nameof(GroupCtrlEnabled));
            }
        }

        public bool ClearButtonEnabled
        {
            get
            {
                return _clearButtonEnabled;
            }
            set
            {
                SetValue(ref _clearButtonEnabled, value, nameof(ClearButtonEnabled));
            }
        }

        public PlayStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetValue(ref _status, value, nameof(Status));
            }
        }

        /// <summary>
        /// Starts with group controls enabled and Status at Stop, so the converters show the play
        /// image and label.
        /// </summary>
        public RealTimeModel()
        {
            GroupCtrlEnabled = true;
            Status = PlayStatus.Stop;
        }

        private void Tx_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DeviceViewModel dev = sender as DeviceViewModel;
            if (dev == null)
            {
                return;
            }

            if (dev.Source.Model != DeviceModel.MV500T)
            {
                return;
            }

            // Selection changes are forwarded for every MV500T device, before the check below that
            // limits the rest to the selected transmitter.
            if (string.Compare(e.PropertyName, "IsSelected") == 0)
            {
                TxSelectionChanged?.Invoke(this, dev);
            }

            // ★アップデートされたデバイスが、選択中のデバイスでない時以下の処理を行わない
            string mac = SelectedTx?.Source.MACAddress ?? string.Empty;
            // Devices are matched by MAC address string, not by object reference.
            if (string.Compare(dev.Source.MACAddress, mac) != 0)
            {
                return;
            }

            // Only IsOnline and TxBroadcasting of the selected transmitter raise a status event;
            // for example, its IsSelected change was handled above and ends here.
            if (string.Compare(e.PropertyName,nameof(DeviceViewModel.IsOnline))==0 || string.Compare(e.PropertyName,nameof(DeviceViewModel.TxBroadcasting)) ==0)
            {
                SelectedTxStatusChanged?.Invoke(this, null);
            }
        }

        private void Rx_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DeviceViewModel dev = sender as DeviceViewModel;
            if (dev == null)
            {
                return;
            }

            // Receivers of any other model are ignored, mirroring the MV500T filter for
            // transmitters.
            if (dev.Source.Model != DeviceModel.MV500R)
            {
                return;
            }

            // Only online state and group number changes matter, and the device itself is passed
            // so the presenter can recompute just that receiver.
            if((string.Compare(e.PropertyName,nameof(DeviceViewModel.IsOnline))==0)
                || (string.Compare(e.PropertyName,nameof(DeviceViewModel.GroupNumber))==0))
            {
                RxStatusChanged?.Invoke(this, dev);
            }
        }
    }
}
