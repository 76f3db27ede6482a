/*
 * Wraps a Device for data binding, exposing its name, address, model, online and receive state
 * alongside selection, transmit and group state held only in the view model. The constructor
 * subscribes to the device's UpdateDeviceStatus event, and OnDeviceUpdated turns a list of changed
 * NodeProperty values into property-change notifications. Selection is changed only through
 * ChangeSelectState, which also records what caused it.
 */
using System.Net;
using System.Windows;
using Garlatix;
using lordaTra.Data;
using lordaTra.Properties;

namespace lordaTra.UI
{
    public class DeviceViewModel : ViewModel
    {
        /// <summary>
        /// Records what caused the current selection; None whenever the device is not selected.
        /// </summary>
        public enum SelectRoot
        {
            None,
            Self,
            Group,
            Force,
        }

        private bool _isSelected;
        private bool _txBroadcasting;
        private GroupStatus _groupStatus;
        private TransferStatus _status;
        private SelectRoot _selectRoot;
        private bool _isGroupJoined;

        public Device Source { get; private set; }

        public string Name
        {
            get => Source.Name;
            set
            {
                Source.Name = value;
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Falls back to "--" when there is no source or its address is empty, so the view always
        /// has text to show.
        /// </summary>
        public string IPAddress
		{
			get
            {
                if ( ( Source != null ) && ( string.IsNullOrEmpty(Source.IPAddress) == false ) )
                {
                    return Source.IPAddress;
                }
                return "--";
            }
		}

		/// <summary>
		/// Read-only because ChangeSelectState sets the field and raises the IsSelected
		/// notification itself.
		/// </summary>
		public bool IsSelected
		{
			get => _isSelected;
        }

        public SelectRoot Root
        {
            get => _selectRoot;
            set => SetValue(ref _selectRoot, value);
        }

        public TransferStatus Status
        {
            get => _status;
            set => SetValue(ref _status, value);
        }

        public string ModelName
		{
			get => Device.GetModelString(Source?.Model ?? DeviceModel.None);
		}

		public bool IsOnline
		{
			get => ( Source?.IsOnline == true );
        }


        public bool TxBroadcasting
        {
            get => _txBroadcasting;
            set => SetValue(ref _txBroadcasting, value);
        }

        /// <summary>
        /// IsOnline is checked first, so Source is only dereferenced when it is non-null.
        /// </summary>
        public bool RxBroadcasting
        {
            get => IsOnline && ( Source.AVStatus == MvdsRpc.AvStatusId.Active );
        }

        public uint GroupNumber
        {
            get => Source?.GroupNumber ?? 0;
        }

        public GroupStatus GroupStatus
        {
            get => _groupStatus;
            set => SetValue(ref _groupStatus, value);
        }

        public bool IsGroupJoined
        {
            get => _isGroupJoined;
            set => SetValue(ref _isGroupJoined, value);
        }

        /// <summary>
        /// A null device throws here when the event handler is attached.
        /// </summary>
        public DeviceViewModel(Device device)
        {
            this.Source = device;
            this.GroupStatus = GroupStatus.NoGroup;
            device.UpdateDeviceStatus += this.OnDeviceUpdated;
        }

        public void ChangeSelectState(bool isSelected, SelectRoot root)
        {
            // A group selection cannot be overridden by the device itself: with Root at Group, a
            // call with (false, Self) returns and nothing changes.
            if ( ( this._selectRoot == SelectRoot.Group ) &&
                    ( root == SelectRoot.Self ) )
            {
                return;
            }

            _isSelected = isSelected;
            // Deselecting resets Root to None whatever root was passed.
            Root = ( isSelected ) ? root : SelectRoot.None;
            this.OnPropertyChanged("IsSelected");
        }

        private void OnDeviceUpdated(object sender, object data)
        {
            // Payloads other than a NodeProperty list are ignored.
            if (data is System.Collections.Generic.List<NodeProperty> list)
            {
                if (list.Contains(NodeProperty.IPAddress))
                {
                    OnPropertyChanged("IPAddress");
                }
                if (list.Contains(NodeProperty.IsOnline))
                {
                    OnPropertyChanged("IsOnline");
                }
                if (list.Contains(NodeProperty.GroupNumber))
                {
                    OnPropertyChanged("GroupNumber");
                }
            }
        }
    }
}
