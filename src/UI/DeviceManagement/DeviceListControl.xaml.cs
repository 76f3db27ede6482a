/*
 * Hosts a device grid whose visible columns depend on the ImportMode dependency property. When
 * ImportMode is false, the IP address and model text columns show and the model selector is
 * collapsed; when it is true, the reverse applies. The constructor applies the layout once after
 * InitializeComponent, and the property callback reapplies it on each later change. DeviceList
 * only carries the bound collection and has no callback.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using lordaTra.Data;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// DeviceListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceListControl : UserControl
    {
        /// <summary>
        /// Defaults to null, so the grid has no items until a collection is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty DeviceListProperty =
            DependencyProperty.Register(
                nameof(DeviceList),
                typeof(System.Collections.ObjectModel.ObservableCollection<DeviceListItemModel>),
                typeof(DeviceListControl),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Defaults to false; OnModeChanged reruns the column layout whenever the value changes.
        /// </summary>
        public static readonly DependencyProperty ImportModeProperty =
            DependencyProperty.Register(
                nameof(ImportMode),
                typeof(bool),
                typeof(DeviceListControl),
                new FrameworkPropertyMetadata(false, OnModeChanged));

        public System.Collections.ObjectModel.ObservableCollection<DeviceListItemModel> DeviceList
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<DeviceListItemModel>)GetValue(DeviceListProperty); }
            set { SetValue(DeviceListProperty, value); }
        }

        public bool ImportMode
        {
            get { return (bool)GetValue(ImportModeProperty); }
            set { SetValue(ImportModeProperty, value); }
        }

        public DeviceListControl()
        {
            InitializeComponent();
            // Needed because the property callback never fires for the default value, and the
            // named columns exist only after InitializeComponent.
            ModeChanged();
        }

        private void ModeChanged()
        {
            if (!ImportMode)
            {
                IPAddrTextColumn.Visibility = Visibility.Visible;
                ModelTextColumn.Visibility = Visibility.Visible;
                ModelSelectColumn.Visibility = Visibility.Collapsed;
            }
            else
            {
                IPAddrTextColumn.Visibility = Visibility.Collapsed;
                ModelTextColumn.Visibility = Visibility.Collapsed;
                ModelSelectColumn.Visibility = Visibility.Visible;
            }
        }

        private static void OnModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared, so the cast picks out the instance whose value
            // changed.
            var ctrl = obj as DeviceListControl;
            ctrl?.ModeChanged();
        }
    }
}
