/*
 * Code-behind for a receiver list control, exposing a bindable DeviceList that its XAML displays.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.Common
{
    /// <summary>
    /// RxListControl.xaml の相互作用ロジック
    /// </summary>
    public partial class RxListControl : UserControl
    {
        /// <summary>
        /// No change callback is registered, and List&lt;T&gt; raises no change notifications, so
        /// items added to the same list do not show until a new list is assigned.
        /// </summary>
        public List<DeviceViewModel> DeviceList
        {
            get { return (List<DeviceViewModel>)GetValue(DeviceListProperty); }
            set { SetValue(DeviceListProperty, value); }
        }

        //Dependency propertyを公開しています
        public static readonly DependencyProperty DeviceListProperty =
            DependencyProperty.Register("DeviceList", typeof(List<DeviceViewModel>), typeof(RxListControl),
                new FrameworkPropertyMetadata(null));
        public RxListControl()
        {
            this.InitializeComponent();
        }
    }
}
