/*
 * View model and presenter for the group edit dialog. The presenter loads every MV500R device
 * sorted by name into DeviceList, then either starts a new group or loads the stored one and
 * builds RegDeviceList from its id list. Add and Remove change only Group.DeviceList, then rebuild
 * RegDeviceList and clear all selections, while the Loaded handler marks devices that already
 * belong to the group. OK validates the name and the device count, then updates or adds the group
 * through DeviceManager; the dialog closes with true only if that succeeds.
 */
using Garlatix;
using lordaTra.Data;
using lordaTra.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace lordaTra.UI.DeviceManagement
{
    // ViewModel
    public class GroupEditModel : ViewModel
    {
        /// <summary>
        /// Group.DeviceList of ids is the membership record; RegDeviceList is rebuilt from it after
        /// every change.
        /// </summary>
        private DeviceGroup _group;
        private List<DeviceViewModel> _regDeviceList;
        private List<DeviceViewModel> _deviceList;

        /// <summary>
        /// Kept apart from Group.Name so SaveGroup still knows the previous name when it calls
        /// UpdateDeviceGroup.
        /// </summary>
        private string _groupName;

        // Command
        public ICommand ControlCommand { get; set; }

        public DeviceGroup Group
        {
            get { return _group; }
            set { SetValue(ref _group, value, () => Group); }
        }
        public List<DeviceViewModel> RegDeviceList
        {
            get { return _regDeviceList; }
            set { SetValue(ref _regDeviceList, value, () => RegDeviceList); }
        }
        public List<DeviceViewModel> DeviceList
        {
            get { return _deviceList; }
            set { SetValue(ref _deviceList, value, () => DeviceList); }
        }

        public string GroupName
        {
            get { return _groupName; }
            set { SetValue(ref _groupName, value, () => GroupName); }
        }
    }

    // Presenter
    public class GroupEditPresenter
    {
        public GroupEditModel ViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// Used to subscribe to Loaded, as the owner of error boxes and to close the dialog through
        /// DialogResult.
        /// </summary>
        GroupEditDialog _dialog;

        #region Constructor
        public GroupEditPresenter(GroupEditDialog dialog, string groupName)
        {
            // Event Handler
            _dialog = dialog;
            _dialog.Loaded += Dialog_Loaded;

            // Create Model
            ViewModel = new GroupEditModel();
            // One command serves all four buttons; the parameter picks the action, and
            // CanControlButtonClick enables or disables each button.
            ViewModel.ControlCommand = new RelayCommand<GroupEditCommandParam>(
                OnControlButtonClicked,
                CanControlButtonClick
                );

            // Load Data
            LoadDeviceList();
            LoadGroup(groupName);
        }
        #endregion

        #region Load
        private void LoadGroup(string groupName)
        {
            DeviceManager mgr = DeviceManager.Instance;

            // グループ名が空の場合は、新規追加モードになります。
            DeviceGroup group = String.IsNullOrEmpty(groupName) ? null : mgr.GetGroup(groupName);

            // When no group came back, a new DeviceGroup is used; GroupName and RegDeviceList stay
            // null in that case.
            if (group == null)
            {
                ViewModel.Group = new DeviceGroup();
            }
            else
            {
                // Edits go to the copy from SerializationHelper.DeepCopy, not to the object from
                // GetGroup, so Cancel leaves the manager's group as it was.
                ViewModel.Group = SerializationHelper.DeepCopy(group);
                ViewModel.GroupName = group.Name;

                LoadRegDeviceList();
            }
        }

        private void LoadDeviceList()
        {
            DeviceManager mgr = DeviceManager.Instance;

            // Find MV500R Devices and sort by Name.
            var devices = from device in mgr.GetAllDevices()
                          where device.Model == DeviceModel.MV500R
                          orderby device.Name
                          select device;

            // Each device gets a new DeviceViewModel, so selection and joined state start empty.
            ViewModel.DeviceList = (from device in devices
                                    select new DeviceViewModel(device)).ToList();
        }

        /// <summary>
        /// The result follows the order of GetAllDevices, not the order of the id list; an id that
        /// matches no MV500R device stays in the group but gets no row.
        /// </summary>
        private void LoadRegDeviceList()
        {
            DeviceManager mgr = DeviceManager.Instance;

            // Device List of group
            var idList = ViewModel.Group.DeviceList;

            // Find by id and device.Model
            var devices = from dev in mgr.GetAllDevices()
                          where dev.Model == DeviceModel.MV500R
                          where idList.Contains(dev.Id)
                          select dev;

            ViewModel.RegDeviceList = (from device in devices
                                       select new DeviceViewModel(device)).ToList();
        }
        #endregion

        #region AddButton
        /// <summary>
        /// Only ids not yet in the group are added: checking ids 3 and 5 when 5 is already a member
        /// adds 3 alone.
        /// </summary>
        private void AddDevice()
        {
            var selIds = GetSelectedDevices();
            if (selIds.Count == 0) return;

            foreach (long deviceID in selIds)
            {
                // Copy Devices from Mgr.DeviceList to Group.DeviceList.
                if (!ViewModel.Group.DeviceList.Any(id => id == deviceID))
                {
                    ViewModel.Group.DeviceList.Add(deviceID);

                    // Selectedの解除処理が行われないので、先に２ペインのチェックマークは更新しておく。
                    // チェックマークが入っていないデバイスのみ、左側のチェックにチェックを入れる。
                    var dev = ViewModel.DeviceList.FirstOrDefault(r => r.Source.Id == deviceID);
                    // The id came from DeviceList, so the lookup finds a row; that row is marked
                    // joined and checked with the Group root.
                    dev.IsGroupJoined = true;
                    dev.ChangeSelectState(true, DeviceViewModel.SelectRoot.Group);
                }
            }

            // Rebuilding the list gives the new members fresh rows with no selection.
            LoadRegDeviceList();

            // Runs last so the selections cleared include the rows just rebuilt.
            UnselectDevices();
        }
        #endregion

        #region RemoveButton
        private void RemoveDevice()
        {
            var regIds = GetSelectedRegDevices();
            if (regIds.Count == 0) return;

            foreach (long deviceID in regIds)
            {
                if (ViewModel.Group.DeviceList.Contains(deviceID))
                {
                    // Only ids present in the group are removed; the matching left row is then
                    // unmarked and unchecked with the Force root.
                    ViewModel.Group.DeviceList.Remove(deviceID);

                    // Selectedの解除処理が行われないので、先に左側のチェックマークは戻しておく。
                    var dev = ViewModel.DeviceList.FirstOrDefault(r => r.Source.Id == deviceID);
                    dev.IsGroupJoined = false;
                    dev.ChangeSelectState(false, DeviceViewModel.SelectRoot.Force);
                }
            }

            LoadRegDeviceList();

            UnselectDevices();
        }
        #endregion

        #region Common

        /// <summary>
        /// Returns the Source.Id of every checked row in DeviceList; with nothing checked it is an
        /// empty list, which AddDevice tests by Count.
        /// </summary>
        private List<long> GetSelectedDevices()
        {
            var selected = from dev in ViewModel.DeviceList
                       where dev.IsSelected
                       select dev;

            if (selected == null) return null;

            return (from dev in selected
                    select dev.Source.Id).ToList();
        }

        private void UnselectDevices()
        {
            // Every row in both lists is unchecked with the Self root; RegDeviceList is set by
            // LoadRegDeviceList just before this runs.
            ViewModel.DeviceList.ForEach(device => device.ChangeSelectState(false, DeviceViewModel.SelectRoot.Self));
            ViewModel.RegDeviceList.ForEach(device => device.ChangeSelectState(false, DeviceViewModel.SelectRoot.Self));
        }

        private List<long> GetSelectedRegDevices()
        {
            var selected = from dev in ViewModel.RegDeviceList
                       where dev.IsSelected && !dev.IsGroupJoined
                       select dev;

            if (selected == null) return null;

            return (from dev in selected
                    select dev.Source.Id).ToList();
        }

        /// <summary>
        /// The checks run in order and stop at the first failure with an error box and false,
        /// before anything is stored.
        /// </summary>
        private bool SaveGroup()
        {
            var mgr = DeviceManager.Instance;

            // original name
            var orgName = ViewModel.Group.Name;

            // new name
            var newName = ViewModel.GroupName;

            // グループ名が空白の場合はエラー
            if (String.IsNullOrEmpty(newName))
            {
                MessageBoxHelper.ShowError(_dialog, Resources.Msg_GroupNameEmpty);
                return false;
            }

            // グループ名に同名が存在しないか確認する
            var group = (from g in DeviceManager.Instance.GetAllGroups()
                         where g.Id != ViewModel.Group.Id && (string.Compare(g.Name, newName) == 0)
                         select g).FirstOrDefault();
            if (group != null)
            {
                // 重複する場合はエラー
                MessageBoxHelper.ShowError(_dialog, string.Format(Resources.Msg_DuplicateGroupName, newName));
                return false;
            }

            // 最低１個はデバイスを保持する
            if (ViewModel.Group.DeviceList.Count == 0)
            {
                MessageBoxHelper.ShowError(_dialog, Resources.Msg_EmptyDevice);
                return false;
            }

            ViewModel.Group.Name = newName;

            // Add New record or Update ?
            if (ViewModel.Group.Id > 0)
            {
                mgr.UpdateDeviceGroup(ViewModel.Group, orgName);
            }
            else
            {
                mgr.AddDeviceGroup(ViewModel.Group);
            }

            return true;
        }
        #endregion

        #region EventHandler

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // RegDeviceList is null in add mode, so nothing is marked; in edit mode each member's
            // left row is marked joined and checked.
            if (ViewModel.RegDeviceList != null)
            {
                foreach (var device in ViewModel.RegDeviceList)
                {
                    var dev = ViewModel.DeviceList.FirstOrDefault(r => r.Source.Id == device.Source.Id);
                    dev.IsGroupJoined = true;
                    dev.ChangeSelectState(true, DeviceViewModel.SelectRoot.Group);
                }
            }
        }

        #endregion

        private void OnControlButtonClicked(GroupEditCommandParam param)
        {
            switch (param)
            {
                case GroupEditCommandParam.Add:
                    AddDevice();
                    break;

                case GroupEditCommandParam.Remove:
                    RemoveDevice();
                    break;

                case GroupEditCommandParam.OK:
                    // On a failed save DialogResult is not set and the dialog stays open for
                    // correction.
                    if (SaveGroup())
                    {
                        _dialog.DialogResult = true;
                    }
                    break;

                case GroupEditCommandParam.Cancel:
                    _dialog.DialogResult = false;
                    break;
            }
        }

        private bool CanControlButtonClick(GroupEditCommandParam param)
        {
            switch (param)
            {
                case GroupEditCommandParam.Add:
                    // Add is enabled only while some checked left row is not already in the group.
                    return (ViewModel.DeviceList == null) ? false : ViewModel.DeviceList.Any(dev => dev.IsSelected && !dev.IsGroupJoined);

                case GroupEditCommandParam.Remove:
                    return (ViewModel.RegDeviceList == null) ? false : ViewModel.RegDeviceList.Any(dev => dev.IsSelected);

                case GroupEditCommandParam.OK:
                case GroupEditCommandParam.Cancel:
                    return true;

                default:
                    break;
            }

            // A parameter value outside the four handled cases disables the button.
            return false;
        }
    }
}
