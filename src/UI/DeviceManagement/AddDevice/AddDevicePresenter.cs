/*
 * Drives the add-device dialog. It builds the view model and its control command, fills the list
 * from node batches that DeviceManager.Instance reports, and checks the selection before closing.
 * The node event is subscribed once the dialog has rendered and removed when it closes; clearing
 * the list also clears the manager's node list. Each batch is filtered on the dialog's thread to
 * target nodes whose MAC address is neither registered nor listed yet. OK checks names and the
 * device limit in turn, and sets DialogResult to true only when all of them pass.
 */
namespace lordaTra.UI.DeviceManagement.AddDevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using lordaTra.Data;
    using lordaTra.Properties;
    using Garlatix;

    public class AddDevicePresenter
    {
        private AddDeviceDialog _dialog = null;


        //----------------------------------------------------------------------
        //  Constructor
        //----------------------------------------------------------------------
        public AddDevicePresenter(AddDeviceDialog dialog)
        {
            // Runs inside the dialog's constructor, before its InitializeComponent, so ViewModel
            // is ready when the dialog reads it as its DataContext.
            _dialog = dialog;
            _dialog.ContentRendered += _dialog_ContentRendered;
            _dialog.Closing += _dialog_Closing;

            ViewModel = new AddDeviceModel();
            // CanControlButtonClick decides when OK is enabled; OnControlButtonClicked handles the
            // Update, OK and Cancel buttons.
            ViewModel.ControlCommand =
               new RelayCommand<ControlCommandParam>(OnControlButtonClicked, CanControlButtonClick);
        }

        //----------------------------------------------------------------------
        //  Property
        //----------------------------------------------------------------------

        /// <summary>
        ///  ViewModel
        /// </summary>
        public AddDeviceModel ViewModel { get; private set; }


        /// <summary>
        /// Returns selected devices in devicelist
        /// </summary>
        private IEnumerable<DeviceListItemModel> GetSelectedDevices()
        {
            // Returns null when ViewModel or its list is null. The query is deferred, so each Any,
            // GroupBy or Count re-reads the current IsSelected flags.
            return
                ViewModel?.DeviceList?.Where(device => device.IsSelected);
        }


        /// <summary>
        ///  Clear Device List
        /// </summary>
        private void ClearDeviceList()
        {
            ViewModel.DeviceList.Clear();
            // The rows shown and the manager's node list are emptied together.
            DeviceManager.Instance.ClearNodeList();
        }


        /// <summary>
        ///  Add new nodes to the list
        /// </summary>
        /// <param name="nodes"></param>
        private void AddNewDevice(MvdsRpc.NodeInfo[] nodes)
        {
            // Registered devices are read once per batch, before the loop.
            IEnumerable<Device> devices = DeviceManager.Instance.GetAllDevices();
            foreach (MvdsRpc.NodeInfo node in nodes)
            {
                // Invoke runs the check and the add on the dialog's thread, which also clears the
                // list, and waits for it. Later nodes in the same batch therefore see this row in
                // the duplicate check.
                _dialog.Dispatcher.Invoke(
                    () =>
                    {
                        // A node is added only if DeviceManager accepts it as a target and its MAC
                        // address, compared as text, matches no registered device and no row
                        // already listed.
                        if (DeviceManager.Instance.IsTargetNode(node)
                                && (false == devices.Any(dev => string.Compare(node.MacAddr.ToString(), dev.MACAddress.ToString()) == 0))
                                && (false == ViewModel.DeviceList.Any(dev => string.Compare(node.MacAddr.ToString(), dev.Source.MACAddress.ToString()) == 0)))
                        {
                            ViewModel.DeviceList.Add(
                                new DeviceListItemModel(new Device(node)));
                        }
                    });
            }
        }


        //----------------------------------------------------------------------
        //  Event
        //----------------------------------------------------------------------
        /// <summary>
        ///  ContentRendered dialog event handler
        /// </summary>
        private void _dialog_ContentRendered(object sender, EventArgs e)
        {
            // Subscribing here rather than in the constructor means batches arrive only once the
            // dialog is on screen, and the list is cleared right after.
            DeviceManager.Instance.MasterNodeListAddedNewNode += OnAddedNewNode;
            ClearDeviceList();
        }


        /// <summary>
        ///  Closing dialog event handler
        /// </summary>
        private void _dialog_Closing(object sender, CancelEventArgs e)
        {
            // Detaches from the singleton manager so a closed dialog stops receiving node batches.
            DeviceManager.Instance.MasterNodeListAddedNewNode -= OnAddedNewNode;
        }


        /// <summary>
        /// Control button event handler
        /// </summary>
        private void OnControlButtonClicked(ControlCommandParam param)
        {
            switch (param)
            {
                case ControlCommandParam.Update:
                    // Update only empties the list; rows come back as later node batches arrive.
                    ClearDeviceList();
                    break;

                case ControlCommandParam.OK:
                    // The checks run in order, and the first failure shows its message and
                    // returns, leaving the dialog open.
                    IEnumerable<DeviceListItemModel> selectedDevices = GetSelectedDevices();

                    //Check if there is empty device name
                    if (selectedDevices.Any(device => string.IsNullOrEmpty(device.Name)))
                    {
                        MessageBoxHelper.ShowWarning(_dialog, Resources.Msg_EmptyDeviceName_AddDevice);
                        return;
                    }

                    //Check if there is duplicate device names
                    bool dupNames = selectedDevices.GroupBy(d => d.Name).Any(g => g.Count() > 1);
                    if (dupNames)
                    {
                        MessageBoxHelper.ShowWarning(_dialog, Resources.Msg_DuplicateDeviceName_AddDevice);
                        return;
                    }

                    DeviceManager deviceManager = DeviceManager.Instance;
                    foreach (DeviceListItemModel item in selectedDevices)
                    {
                        // Each selected name is also checked against the manager, and the first
                        // rejected name is shown in the warning.
                        if (!deviceManager.CanSetName(item.Name, null))
                        {
                            MessageBoxHelper.ShowWarning(
                                _dialog,
                                string.Format(Resources.Msg_DuplicateDeviceName, item.Name));
                            return;
                        }
                    }
                    //Check num limit
                    if (!DeviceManager.Instance.CheckDeviceLimit(selectedDevices.Count()))
                    {
                        string message = 
                            string.Format(
                                Resources.Msg_MaxDeviceNum,
                                DeviceManager.MaxDeviceNum, DeviceManager.Instance.GetDeviceNum);
                        MessageBoxHelper.ShowError(_dialog, message);
                        return;
                    }

                    _dialog.DialogResult = true;
                    break;

                case ControlCommandParam.Cancel:
                    _dialog.DialogResult = false;
                    break;
            }
        }


        /// <summary>
        /// Returns whether the control button can be clicked
        /// </summary>
        private bool CanControlButtonClick(ControlCommandParam param)
        {
            IEnumerable<DeviceListItemModel> selectedDevices = GetSelectedDevices();

            switch (param)
            {
                case ControlCommandParam.OK:
                    // OK is enabled only while at least one row is selected; a null list keeps it
                    // disabled.
                    return (selectedDevices != null) && (selectedDevices.Count() > 0);

                case ControlCommandParam.Update:
                case ControlCommandParam.Cancel:
                    return true;
            }

            // Any other parameter value disables the button.
            return false;
        }


        /// <summary>
        ///  Event handler of DeviceManager.MasterNodeListAddedNewNode
        /// </summary>
        private void OnAddedNewNode(object sender, object data)
        {
            // Payloads that are not NodeInfo arrays are ignored.
            if (data is MvdsRpc.NodeInfo[] nodes)
            {
                AddNewDevice(nodes);
            }
        }
    }
}
