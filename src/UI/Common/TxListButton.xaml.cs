/*
 * Code-behind for a transmitter radio button bound to a DeviceViewModel. Changing DeviceModel
 * moves the PropertyChanged subscription from the old model to the new one, so the model's
 * IsSelected drives the button's checked state. Checking or unchecking the button reports back
 * through ChangeSelectState.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.Common
{
    /// <summary>
    /// TxListButton.xaml の相互作用ロジック
    /// </summary>
    public partial class TxListButton : UserControl
    {
        public DeviceViewModel DeviceModel
        {
            get { return (DeviceViewModel)GetValue(DeviceModelProperty); }
            set
            {
                SetValue(DeviceModelProperty, value);
            }
        }

        //Dependency propertyを公開しています
        public static readonly DependencyProperty DeviceModelProperty =
            DependencyProperty.Register("DeviceModel", typeof(DeviceViewModel), typeof(TxListButton),
                new FrameworkPropertyMetadata(null, OnDeviceChanged));

        #region Public Methods

        public TxListButton()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Deviceの更新を反映する
        /// </summary>
        private void UpdateDevice()
        {
            if (DeviceModel != null)
            {
                // Subscribes to the current model so later IsSelected changes reach RootButton.
                // The current state is not copied to the button here.
                DeviceModel.PropertyChanged += DeviceModel_PropertyChanged;
            }
        }

        #endregion

        #region Callback

        /// <summary>
        /// Runs on every DeviceModel change, whether set from code or through a binding.
        /// </summary>
        private static void OnDeviceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var btn = obj as TxListButton;
            if (btn != null)
            {
                var oldModel = e.OldValue as DeviceViewModel;
                if (oldModel != null)
                {
                    // Unsubscribing the old model stops a replaced model from updating this button
                    // and keeps the old model from holding a handler on it.
                    oldModel.PropertyChanged -= btn.DeviceModel_PropertyChanged;
                }

                btn.UpdateDevice();
            }
        }

        private void RootButton_CheckChanged(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            if (button != null)
            {
                // A null IsChecked counts as unchecked.
                var isChecked = button.IsChecked.HasValue && button.IsChecked.Value;
                // The selection is reported as coming from the button itself, which
                // DeviceImageConverter tells apart from a group selection.
                DeviceModel.ChangeSelectState(isChecked, DeviceViewModel.SelectRoot.Self);
            }
        }

        /// <summary>
        ///     プロパティ変更イベントをハンドルする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var device = sender as DeviceViewModel;
            // Only IsSelected changes are mirrored; other property changes are ignored.
            if (device != null && string.Compare(e.PropertyName, "IsSelected") == 0)
            {
                RootButton.IsChecked = device.IsSelected;
            }
        }

        #endregion
    }
}
