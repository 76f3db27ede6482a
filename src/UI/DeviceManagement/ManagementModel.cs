/*
 * Builds the data a device-management dialog binds to. ManagementModel holds a device list and a
 * group list; each setter goes through the base class's SetValue with a lambda that names the
 * property. ManagementPresenter creates that model and keeps the dialog it serves. It fills the
 * groups once, while it is constructed, from the DeviceManager singleton, so a presenter must be
 * created again to see groups added later.
 */
using Garlatix;
using lordaTra.Data;
using System.Collections.Generic;
using System.Linq;

namespace lordaTra.UI.DeviceManagement
{
    // ViewModel
    public class ManagementModel : ViewModel
    {
        private List<Device> _deviceList;
        private List<DeviceGroup> _groupList;

        public List<Device> DeviceList
        {
            get { return _deviceList; }
            set { SetValue(ref _deviceList, value, () => DeviceList); }
        }
        public List<DeviceGroup> GroupList
        {
            get { return _groupList; }
            set { SetValue(ref _groupList, value, () => GroupList); }
        }
    }

    // Presenter
    public class ManagementPresenter
    {
        public ManagementModel ViewModel
        {
            get;
            private set;
        }

        ManagementDialog _dialog;

        #region Constructor
        /// <summary>
        /// GroupList is a snapshot of the manager's groups taken at construction. DeviceList is
        /// never filled here.
        /// </summary>
        public ManagementPresenter(ManagementDialog dlg)
        {
            _dialog = dlg;

            ViewModel = new ManagementModel();

            DeviceManager mgr = DeviceManager.Instance;

            // Groups
            ViewModel.GroupList = (from g in mgr.GetAllGroups()
                                   select g).ToList();
        }
        #endregion
    }
}
