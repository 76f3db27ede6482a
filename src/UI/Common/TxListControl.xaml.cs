/*
 * Code-behind for a transmitter list control, exposing a bindable DeviceList that its XAML
 * displays.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.Common
{
    /// <summary>
    /// TxListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TxListControl : UserControl
    {
        /// <summary>
        /// No change callback is registered, and List&lt;T&gt; raises no change notifications, so
        /// only assigning a new list updates the control.
        /// </summary>
        public List<DeviceViewModel> DeviceList
        {
            get { return (List<DeviceViewModel>)GetValue(DeviceListProperty); }
            set { SetValue(DeviceListProperty, value); }
        }

        //Dependency propertyを公開しています
        public static readonly DependencyProperty DeviceListProperty =
            DependencyProperty.Register("DeviceList", typeof(List<DeviceViewModel>), typeof(TxListControl),
                new FrameworkPropertyMetadata(null));

        public TxListControl()
        {
            this.InitializeComponent();
        }
    }
}
