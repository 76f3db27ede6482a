/*
 * Dialog that runs an RPC command on a list of devices. A presenter built from the dialog, the
 * devices and the command supplies the view model used as DataContext. CommandExecuted reports
 * whether that presenter's job reached Completed.
 */
using lordaTra.Data;
using Garlatix;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lordaTra.UI.RpcCommandDialog
{
    /// <summary>
    /// Interaction logic for RpcCommandDialog.xaml
    /// </summary>
    public partial class RpcCommandDialog : Dialog
    {
        RpcCommandPresenter _presenter;

        public Boolean CommandExecuted
        {
            // Any status other than Completed gives false.
            get => (_presenter != null) ? _presenter.JobStatus == JobStatus.Completed : false;
        }

        public RpcCommandDialog(List<Device> deviceList, Command command)
        {
            _presenter = new RpcCommandPresenter(this, deviceList, command);
            // DataContext is set before InitializeComponent, so the XAML content inherits the view
            // model as soon as it is created.
            DataContext = _presenter.ViewModel;

            InitializeComponent();
        }

        public Boolean? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                Console.WriteLine( grid.ActualWidth );
            }
        }
    }
}
