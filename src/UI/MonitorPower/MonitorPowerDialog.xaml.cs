/*
 * A modal dialog for monitor power control whose view model comes from a presenter created before
 * InitializeComponent, so XAML bindings see the DataContext as soon as they are built. Shown
 * through the owner overload, it restores the saved window size and the group control's pane sizes
 * from application settings. Closing writes the current sizes back. The Clear button removes every
 * check in the group control.
 */
using lordaTra.Data;
using lordaTra.Setting;
using lordaTra.UI.Common;
using System.Windows;
using System.Windows.Controls;

using RpcCmdDlg = lordaTra.UI.RpcCommandDialog;

namespace lordaTra.UI.MonitorPower
{
    /// <summary>
    /// MonitorPowerDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class MonitorPowerDialog : Garlatix.Dialog
    {
        private MonitorPowerPresenter _presenter;

        public MonitorPowerDialog()
        {
            _presenter = new MonitorPowerPresenter(this);
            DataContext = _presenter.ViewModel;

            InitializeComponent();
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;

            // Sizes are applied before ShowDialog so the window opens at the restored size;
            // calling the parameterless ShowDialog skips this step.
            LoadWindowSize();

            return ShowDialog();
        }

        private void LoadWindowSize()
        {
            var setting = SettingsManager.Instance.AppSettings;

            var windowSize = setting.MonitorWindowSize;
            if (windowSize != null)
            {
                Width = windowSize.Value.Width;
                Height = windowSize.Value.Height;
            }
            // Pane sizes are restored only in pairs: if either value of a pair is missing, both
            // keep their XAML defaults.
            if (setting.MO_ChildTopAreaHeight != null &&
                setting.MO_ChildBottomAreaHeight != null)
            {
                GroupControl.TopAreaHeight = setting.MO_ChildTopAreaHeight.Value;
                GroupControl.BottomAreaHeight = setting.MO_ChildBottomAreaHeight.Value;
            }
            if (setting.MO_ChildLeftAreaWidth != null &&
                setting.MO_ChildRightAreaWidth != null)
            {
                GroupControl.LeftAreaWidth = setting.MO_ChildLeftAreaWidth.Value;
                GroupControl.RightAreaWidth = setting.MO_ChildRightAreaWidth.Value;
            }
        }

        private void SaveWindowSize()
        {
            var setting = SettingsManager.Instance.AppSettings;
            // Every value is written on each close, so after the first close all the nullable
            // settings that LoadWindowSize checks hold values.
            setting.MonitorWindowSize = new Size(Width, Height);
            setting.MO_ChildTopAreaHeight = GroupControl.TopAreaHeight;
            setting.MO_ChildBottomAreaHeight = GroupControl.BottomAreaHeight;
            setting.MO_ChildLeftAreaWidth = GroupControl.LeftAreaWidth;
            setting.MO_ChildRightAreaWidth = GroupControl.RightAreaWidth;
        }

        private void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveWindowSize();
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            GroupControl.RemoveAllCheck();
        }
    }
}
