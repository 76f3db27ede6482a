/*
 * View model for the group tab. The UI binds to the command and to the list of group rows. The
 * presenter sets Updated after any change, and the control reads it back. IsAdmin is copied from
 * application settings once, at construction, so later changes to the settings do not reach an
 * existing instance.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace lordaTra.UI.DeviceManagement
{
    public class GroupManagementModel : Garlatix.ViewModel
    {
        //===== Properties(Binding to UI)
        public ICommand ControlCommand
        {
            get; set;
        }

        private ObservableCollection<GroupViewModel> _groupList;
        public ObservableCollection<GroupViewModel> GroupList
        {
            get { return _groupList; }
            set { SetValue(ref _groupList, value, "GroupList"); }
        }

        public bool IsAdmin { get; set; }

        //===== Properties for Presenter
        public bool Updated { get; set; }


        //===== Constructor
        public GroupManagementModel()
        {
            var appSettings = Setting.SettingsManager.Instance.AppSettings;
            this.IsAdmin = appSettings.IsAdmin;
        }
    }
}
