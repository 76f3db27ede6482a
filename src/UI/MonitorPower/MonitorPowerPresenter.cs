/*
 * Builds and drives the monitor power dialog's view model. The constructor fills the device list
 * with MV500R devices only, and the group list with every group ordered by SortIndex, preceded by
 * a default group. One relay command serves both control buttons: its ON or OFF parameter chooses
 * the action, and it is enabled only while a device is selected. Each action passes the selected
 * devices' sources to an RPC command dialog shown modally over the monitor dialog.
 */
using lordaTra.Data;
using System;
using System.Linq;
using RpcCmdDlg = lordaTra.UI.RpcCommandDialog;

namespace lordaTra.UI.MonitorPower
{
    /// <summary>
    /// モニタ電源オフパネルのPresenter
    /// </summary>
    public class MonitorPowerPresenter
    {
        private MonitorPowerDialog _dialog;
        public MonitorPowerModel ViewModel { get; private set; }
        
        /// <summary>
        ///  コンストラクタ
        /// </summary>
        public MonitorPowerPresenter(MonitorPowerDialog dlg)
        {
            _dialog = dlg;
            ViewModel = new MonitorPowerModel();

            ViewModel.ControlCommand = new Garlatix.RelayCommand<ControlCommandParam>(OnControlButtonClicked, CanControlButtonClick);

            var rxDevices = DeviceManager.Instance.GetAllDevices().Where(dev => dev.Model == DeviceModel.MV500R);
            var groups = DeviceManager.Instance.GetAllGroups().OrderBy(group => group.SortIndex)
                .Select(group => new GroupViewModel(group)).ToList();
            // The default group sits at index 0, so the sorted groups start at index 1.
            groups.Insert(0, GroupViewModel.GetDefaultGroup());

            ViewModel.DeviceList = rxDevices?.Select(dev => new DeviceViewModel(dev)).ToList();
            ViewModel.GroupList = groups;
        }

        private void PowerON()
        {
            var devices = ViewModel.DeviceList.Where(model => model.IsSelected);
            // Nothing is sent when no device is selected, matching CanControlButtonClick, which
            // reports the command as unavailable in that case.
            if (devices == null || devices.Count() == 0)
            {
                return;
            }

            var dlg = new RpcCmdDlg.RpcCommandDialog(devices.Select(model => model.Source).ToList(), RpcCmdDlg.Command.MonitorPowerON);
            dlg.ShowDialog(_dialog);
        }

        private void PowerOFF()
        {
            var devices = ViewModel.DeviceList.Where(model => model.IsSelected);
            if (devices == null || devices.Count() == 0)
            {
                return;
            }

            var dlg = new RpcCmdDlg.RpcCommandDialog(devices.Select(model => model.Source).ToList(), RpcCmdDlg.Command.MonitorPowerOFF);
            dlg.ShowDialog(_dialog);
        }

        private void OnControlButtonClicked(ControlCommandParam param)
        {
            switch (param)
            {
                case ControlCommandParam.ON:            // ON
                    PowerON();
                    break;
                case ControlCommandParam.OFF:           // OFF
                    PowerOFF();
                    break;
            }
        }

        private bool CanControlButtonClick(ControlCommandParam param)
        {
            // For ON or OFF the command is enabled only while at least one device is selected; for
            // example, two devices with one selected gives true. Any other value gives false.
            if (param == ControlCommandParam.ON || param == ControlCommandParam.OFF)
            {
                return ViewModel.DeviceList.Any(dev => dev.IsSelected);
            }
            return false;
        }
    }
}
