/*
 * Dialog for adding or editing one device group. The constructor hands the group name to a
 * presenter, binds its view model and picks add-mode or edit-mode texts from whether the name is
 * empty. ShowDialog(owner) restores the stored window size before showing the dialog modally, and
 * the Closing handler writes the current size back to the shared settings.
 */
using Garlatix;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// GroupEditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class GroupEditDialog : Dialog
    {
        private GroupEditPresenter _presenter;

        /// <summary>
        /// Exposes the presenter's working group, which holds the edited name and device ids after
        /// a successful OK; null if the DataContext is not a GroupEditModel.
        /// </summary>
        public DeviceGroup Group
        {
            get
            {
                var model = DataContext as GroupEditModel;
                if (model != null)
                {
                    return model.Group;
                }

                return null;
            }
        }

        public GroupEditDialog(string groupName)
        {
            _presenter = new GroupEditPresenter(this, groupName);
            DataContext = _presenter.ViewModel;

            InitializeComponent();

            // A null or empty name selects the add-mode texts, the same test LoadGroup uses to
            // start a new group.
            HeaderLabel.Content = string.IsNullOrEmpty(groupName) ? Properties.Resources.Label_AddGroup : Properties.Resources.Label_EditGroup;
            Title = string.IsNullOrEmpty(groupName) ? Properties.Resources.Title_AddGroup : Properties.Resources.Title_EditGroup;
        }

        private void LoadWindowSize()
        {
            var size = SettingsManager.Instance.AppSettings.AddGroupWindowSize;
            if (size != null)
            {
                this.Width = size.Value.Width;
                this.Height = size.Value.Height;
            }
        }
        private void SaveWindowSize()
        {
            // Records the rendered size; the one AddGroupWindowSize setting is shared by add and
            // edit mode.
            var size = new System.Windows.Size(this.ActualWidth, this.ActualHeight);

            SettingsManager.Instance.AppSettings.AddGroupWindowSize = size;
        }

        public bool? ShowDialog(System.Windows.Window owner)
        {
            this.Owner = owner;

            // The size is applied before the modal call so the window opens at the stored size.
            LoadWindowSize();

            return this.ShowDialog();
        }

        private void Dialog_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowSize();
        }
    }
}
