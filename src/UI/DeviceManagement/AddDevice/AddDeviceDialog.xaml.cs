/*
 * A modal dialog for choosing devices to add. Its constructor creates the presenter and binds to
 * the presenter's view model, and GetDeviceList returns the Device behind every checked row.
 */
namespace lordaTra.UI.DeviceManagement.AddDevice
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Garlatix;
    using lordaTra.Data;

    /// <summary>
    /// AddDeviceDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AddDeviceDialog : Dialog
    {
        /// <summary>
        /// presenter
        /// Handle threads for Master Node List
        /// </summary>
        private AddDevicePresenter _presenter = null;

        //----------------------------------------------------------------------
        //  Constructor
        //----------------------------------------------------------------------
        public AddDeviceDialog()
        {
            _presenter = new AddDevicePresenter(this);
            // Set before InitializeComponent so the bindings created while loading the markup
            // already find the model.
            DataContext = _presenter.ViewModel;
            
            InitializeComponent();
        }


        //----------------------------------------------------------------------
        //  Public method
        //----------------------------------------------------------------------
        /// <summary>
        /// Open dialog
        /// </summary>
        public bool? ShowDialog(System.Windows.Window owner)
        {
            // The owner is assigned before showing, so the dialog belongs to the given window.
            this.Owner = owner;
            return base.ShowDialog();
        }


        public List<Device> GetDeviceList()
        {
            List<Device> list = null;

            if (this.DataContext is AddDeviceModel model)
            {
                // Null when the DataContext is not an AddDeviceModel or its list is null; an empty
                // list when nothing is checked.
                list = model.DeviceList?.Where(item => item.IsSelected)
                                         .Select(item => item.Source)
                                         .ToList();
            }

            return list;
        }


    }
}
