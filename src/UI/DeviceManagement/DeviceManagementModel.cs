/*
 * View model for device management that holds two observable device lists, a command slot filled
 * by the presenter, and two flags. Replacing either list raises change notification through
 * SetValue. IsAdmin is copied from the application settings once, at construction.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using lordaTra.Setting;
using Garlatix;

namespace lordaTra.UI.DeviceManagement
{
    public class DeviceManagementModel : ViewModel
    {
        private ObservableCollection<DeviceViewModel> _txList;
        private ObservableCollection<DeviceViewModel> _rxList;

        public ICommand ControlCommand { get; set; }

        /// <summary>
        /// 管理者権限があるか
        /// </summary>
        public bool IsAdmin { get; set; }

        public ObservableCollection<DeviceViewModel> TxList
        {
            get
            {
                return _txList;
            }

            set
            {
                SetValue(ref _txList, value);
            }
        }

        public ObservableCollection<DeviceViewModel> RxList
        {
            get
            {
                return _rxList;
            }

            set
            {
                SetValue(ref _rxList, value);
            }
        }

        /// <summary>
        /// Plain flag without notification; the presenter sets it after devices are added, removed
        /// or changed.
        /// </summary>
        public bool Updated { get; set; }

        public DeviceManagementModel()
        {
            IsAdmin = SettingsManager.Instance.AppSettings.IsAdmin;
        }
    }
}
