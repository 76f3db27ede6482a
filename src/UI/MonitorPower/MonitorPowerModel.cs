/*
 * View model for the monitor power dialog, holding the command for its control buttons and the
 * device and group lists; replacing a list goes through SetValue, while edits inside a list do not
 * pass through these setters.
 */
using lordaTra.Data;
using System.Collections.Generic;
using System.Windows.Input;

namespace lordaTra.UI.MonitorPower
{
    /// <summary>
    /// モニタ電源オフパネルのModel
    /// </summary>
    public class MonitorPowerModel : Garlatix.ViewModel
    {
        public ICommand ControlCommand { get; set; }

        private List<DeviceViewModel> _deviceList;
        public List<DeviceViewModel> DeviceList
        {
            get { return _deviceList; }
            set { SetValue(ref _deviceList, value); }
        }

        private List<GroupViewModel> _groupList;
        public List<GroupViewModel> GroupList
        {
            get { return _groupList; }
            set { SetValue(ref _groupList, value); }
        }
    }

}
