/*
 * Hosts the group management view. The constructor creates the presenter, which hooks this
 * control's Loaded and Unloaded events and builds the view model. It then sets that view model as
 * DataContext before InitializeComponent runs, so the XAML bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// GroupManagementControl.xaml の相互作用ロジック
    /// </summary>
    public partial class GroupManagementControl : UserControl
    {
        private GroupManagementPresenter _presenter;
        //===== Constructor
        public GroupManagementControl()
        {
            _presenter = new GroupManagementPresenter(this);
            this.DataContext = _presenter.ViewModel;

            this.InitializeComponent();
        }

        public bool Updated
        {
            get
            {
                // If DataContext has been replaced by something other than a GroupManagementModel,
                // this reports false. Assignments to this property are ignored.
                GroupManagementModel model = this.DataContext as GroupManagementModel;
                if (model == null) return false;
                return model.Updated;
            }
            set { }
        }
    }
}
