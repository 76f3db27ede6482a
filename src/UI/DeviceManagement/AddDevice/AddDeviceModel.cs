/*
 * Holds the bindable state for adding devices: a command slot that is assigned from outside and a
 * device list. The constructor creates the list empty, so bindings see a collection rather than
 * null until something replaces it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace lordaTra.UI.DeviceManagement.AddDevice
{
    public class AddDeviceModel : Garlatix.ViewModel
    {
        //===== Properties
        public ICommand ControlCommand
        {
            get; set;
        }

        private ObservableCollection<DeviceListItemModel> _deviceList;
        public ObservableCollection<DeviceListItemModel> DeviceList
        {
            get { return _deviceList; }
            set { SetValue(ref _deviceList, value, "DeviceList"); }
        }

        //===== Constructor
        public AddDeviceModel()
        {
            this.DeviceList = new ObservableCollection<DeviceListItemModel>();
        }
    }
}
