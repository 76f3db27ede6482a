/*
 * Hosts the device management view: the constructor builds a presenter and sets its view model as
 * the DataContext before the XAML is loaded, and the Updated flag is read back from that model.
 * LoadSettings and SaveSettings move the star heights of the top and bottom grid rows to and from
 * the shared app settings. A converter turns a boolean into Visible or Collapsed.
 */
using Garlatix;
using lordaTra.Data;
using lordaTra.Setting;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// DeviceManagementControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceManagementControl : UserControl
    {
        private DeviceManagementPresenter _presenter;

        /// <summary>
        /// Reads false whenever the DataContext is not a DeviceManagementModel; the setter discards
        /// any value, so the flag always comes from the model.
        /// </summary>
        public bool Updated
        {
            get
            {
                DeviceManagementModel model = DataContext as DeviceManagementModel;
                return model != null && model.Updated;
            }
            set { }
        }

        public DeviceManagementControl()
        {
            // The presenter and DataContext exist before InitializeComponent, so the bindings
            // resolve against the view model as the XAML loads.
            _presenter = new DeviceManagementPresenter(this);
            DataContext = _presenter.ViewModel;

            InitializeComponent();
        }

        public void LoadSettings()
        {
            var settings = SettingsManager.Instance.AppSettings;

            // Both heights must be stored; if either is missing, the rows keep their XAML sizes.
            // Stored values 2 and 1 give the top row two thirds of the height.
            if (settings.MA_DEV_TopAreaHeight.HasValue && settings.MA_DEV_BottomAreaHeight.HasValue)
            {
                TopAreaRow.Height = new GridLength(settings.MA_DEV_TopAreaHeight.Value, GridUnitType.Star);
                BottomAreaRow.Height = new GridLength(settings.MA_DEV_BottomAreaHeight.Value, GridUnitType.Star);
            }
        }
        public void SaveSettings()
        {
            var settings = SettingsManager.Instance.AppSettings;

            // Only the numeric part of each height is saved, and LoadSettings reapplies it as a
            // star value, so it round-trips as a ratio only while both rows are star-sized.
            settings.MA_DEV_TopAreaHeight = TopAreaRow.Height.Value;
            settings.MA_DEV_BottomAreaHeight = BottomAreaRow.Height.Value;
        }
    }

    public class ButtonVisibilityConverter : IValueConverter
    {
        #region IValueConverter メンバ

        /// <summary>
        /// Returns Visible only for a boxed true; false, null and any non-bool value give
        /// Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility rtn = Visibility.Collapsed;

            if (value is bool)
            {
                bool isGrpMode = (bool)value;
                if (isGrpMode)
                {
                    rtn = Visibility.Visible;
                }
            }

            return rtn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}
