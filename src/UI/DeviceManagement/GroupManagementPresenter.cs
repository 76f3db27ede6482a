/*
 * Presenter for the group tab. It builds the view model and wires a single command whose
 * GroupCommandParam selects add, edit, remove, move up or move down. DeviceManager holds the real
 * group data. GroupList starts null and is filled only when the control raises Loaded. Each
 * operation changes DeviceManager first, through the edit dialog or direct calls, and then mirrors
 * the result into GroupList. Ordering changes are rebuilt from DeviceManager's SortIndex values,
 * and any change sets ViewModel.Updated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Garlatix;
using lordaTra.Data;

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// GroupTab用のProseenter
    /// </summary>
    public class GroupManagementPresenter
    {
        private GroupManagementControl _control;

        //===== Properties
        public GroupManagementModel ViewModel { get; private set; }

        //===== Constructor
        public GroupManagementPresenter(GroupManagementControl control)
        {
            _control = control;
            _control.Loaded += this._control_Loaded;
            _control.Unloaded += this._control_Unloaded;

            // Create a viewmodel
            this.ViewModel = new GroupManagementModel();
            // CanControlButtonClick decides per parameter whether a button is enabled, and
            // OnControlButtonClicked dispatches the same parameter to an operation.
            this.ViewModel.ControlCommand = new RelayCommand<GroupCommandParam>(this.OnControlButtonClicked, this.CanControlButtonClick);
        }

        private Window GetOwner()
        {
            return Utilities.GetParentWindow(_control);
        }

        #region Initializing device list

        private void AfterLoaded()
        {
            CreateGroupList();
        }

        private void CreateGroupList()
        {
            // sort
            var rowList = DeviceManager.Instance.GetAllGroups().OrderBy(group => group.SortIndex).Select(group => new GroupViewModel(group));
            // The whole collection is replaced rather than filled in place, so the bound property
            // setter runs.
            this.ViewModel.GroupList = new System.Collections.ObjectModel.ObservableCollection<GroupViewModel>(rowList);
        }

        #endregion

        #region Device edit commands

        private void AddGroup()
        {
            Window owner = GetOwner();
            if (owner == null) return;

            // When the limit is reached, an error is shown and the dialog never opens.
            if (!DeviceManager.Instance.CheckGroupLimit())
            {
                // The number in the message is DeviceManager.MaxGroupNum, the same limit that
                // CheckGroupLimit applies.
                MessageBoxHelper.ShowError(owner, string.Format(Properties.Resources.Msg_MaxGroupNum, DeviceManager.MaxGroupNum));
                return;
            }

            // Show dialog
            var dialog = new GroupEditDialog(string.Empty);
            // The presenter does not add the group itself. It looks up the name that the dialog
            // returns, so a row appears only if DeviceManager already holds a group with that
            // name.
            if (dialog.ShowDialog(owner) == true && dialog.Group != null)
            {
                // 編集完了
                string newGroupName = dialog.Group.Name;
                DeviceGroup addGroup = DeviceManager.Instance.GetGroup(newGroupName);
                if (addGroup != null)
                {
                    var addRow = new GroupViewModel(addGroup);
                    // The new row is appended at the end of the list without re-sorting.
                    this.ViewModel.GroupList.Add(addRow);

                    this.ViewModel.Updated = true;
                }
            }
        }

        private void EditGroup()
        {
            // selected group
            var selection = GetSelectedGroup();
            if (selection == null) return;

            // Only the first selected row is used. CanControlButtonClick enables Edit only when
            // exactly one row is selected.
            GroupViewModel selectedRow = selection[0];
            DeviceGroup selectedGroup = DeviceManager.Instance.GetGroup(selectedRow.Name);
            // The index is captured before the dialog opens, so the replacement row goes back into
            // the same position.
            int index = this.ViewModel.GroupList.IndexOf(selectedRow);

            Window owner = GetOwner();
            // Nothing happens if there is no owner window or if the selected name is no longer
            // known to DeviceManager.
            if (owner == null || selectedGroup == null) return;

            // Show dialog
            var dialog = new GroupEditDialog(selectedGroup.Name);
            if (dialog.ShowDialog(owner) == true && dialog.Group != null)
            {
                // replace group
                string replaceGroupName = dialog.Group.Name;
                DeviceGroup replaceGroup = DeviceManager.Instance.GetGroup(replaceGroupName);
                if (replaceGroup != null) 
                {
                    // The row is replaced with a new object rather than updated in place. For
                    // example, with rows A, B, C and B at index 1, removing B leaves A, C, and
                    // inserting at 1 gives A, B', C.
                    this.ViewModel.GroupList.Remove(selectedRow);
                    var replaceRow = new GroupViewModel(replaceGroup);
                    this.ViewModel.GroupList.Insert(index, replaceRow);

                    this.ViewModel.Updated = true;
                }
            }
        }

        private void RemoveGroup()
        {
            // selected group
            var selection = GetSelectedGroup();
            if (selection == null) return;

            Window owner = GetOwner();
            // The confirmation is asked only when an owner window is found. Without one, removal
            // proceeds without asking.
            if (owner != null && !MessageBoxHelper.ConfirmWarning(owner, Properties.Resources.Msg_ConfirmDeleteGroup))
            {
                return;
            }

            bool updated = false;
            DeviceManager manager = DeviceManager.Instance;
            // The selection is a separate list built by ToList, so removing rows from GroupList
            // inside this loop does not disturb the enumeration.
            foreach (var item in selection)
            {
                // A row leaves the list only if DeviceManager reports that it removed the group.
                if (manager.RemoveDeviceGroup(item.Source.Name))
                {
                    this.ViewModel.GroupList.Remove(item);
                    updated = true;
                }
            }

            if (updated)
            {
                this.ViewModel.Updated = true;
            }

            // Sort indexes are re-read even when nothing was removed, because the remaining groups
            // may have been renumbered.
            ReloadSortIndex();
        }

        private void GroupSortUp()
        {
            var selection = GetSelectedGroup();
            if (selection == null) return;

            GroupViewModel selectedRow = selection[0];
            // The manager changes the order. Updated is set without checking whether anything
            // actually moved.
            DeviceManager.Instance.SortUp(selectedRow.Name);
            this.ViewModel.Updated = true;

            ReloadSortIndex();
        }

        private void GroupSortDown()
        {
            var selection = GetSelectedGroup();
            if (selection == null) return;

            GroupViewModel selectedRow = selection[0];
            DeviceManager.Instance.SortDown(selectedRow.Name);
            this.ViewModel.Updated = true;

            ReloadSortIndex();
        }

        /// <summary>
        /// Sort変更時にModelの表示を変更する
        /// </summary>
        private void ReloadSortIndex()
        {
            // DeviceManager.GroupListの順番で入れ替え
            foreach (var group in DeviceManager.Instance.GetAllGroups())
            {
                // Rows are matched by name using string.Compare, which is case-sensitive and
                // culture-aware. A row with no matching group keeps its old SortIndex.
                GroupViewModel model = this.ViewModel.GroupList.FirstOrDefault(g => string.Compare(g.Name, group.Name) == 0);
                if (model != null)
                {
                    model.SortIndex = group.SortIndex;
                }
            }

            // SortIndexでSort
            var sorted = this.ViewModel.GroupList.OrderBy(g => g.SortIndex).ToList();
            // The sorted rows are the same objects as before, so their IsSelected flags carry over
            // into the new collection. For example, if DeviceManager now reports B=0, A=1, C=2,
            // the rows become B, A, C.
            this.ViewModel.GroupList = new System.Collections.ObjectModel.ObservableCollection<GroupViewModel>(sorted);
        }

        /// <summary>
        /// This returns null only while GroupList is null. Otherwise it returns a possibly empty
        /// list of selected rows, and callers that index [0] rely on the enable rules to guarantee
        /// at least one entry.
        /// </summary>
        private List<GroupViewModel> GetSelectedGroup()
        {
            var groupList = this.ViewModel.GroupList;
            if (groupList == null) return null;

            return groupList.Where(g => g.IsSelected).ToList();
        }

        #endregion


        #region Event handlers

        private void _control_Loaded(object sender, RoutedEventArgs e)
        {
            AfterLoaded();
        }

        private void _control_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region ICommand handler

        /// <summary>
        /// Group登録用のコマンドをハンドル
        /// </summary>
        /// <param name="param"></param>
        private void OnControlButtonClicked(GroupCommandParam param)
        {
            // Any parameter value that is not listed here does nothing.
            switch (param)
            {
                case GroupCommandParam.Add:
                    AddGroup();
                    break;

                case GroupCommandParam.Edit:
                    EditGroup();
                    break;

                case GroupCommandParam.Remove:
                    RemoveGroup();
                    break;

                case GroupCommandParam.Up:
                    GroupSortUp();
                    break;

                case GroupCommandParam.Down:
                    GroupSortDown();
                    break;
            }
        }

        private bool CanControlButtonClick(GroupCommandParam param)
        {
            var selection = GetSelectedGroup();
            // A null list, before Loaded runs, counts as zero selected rows, so only Add is
            // enabled.
            int selectionNum = selection?.Count ?? 0;

            switch (param)
            {
                case GroupCommandParam.Add:
                    return true;

                case GroupCommandParam.Edit:
                    return selectionNum == 1;

                case GroupCommandParam.Up:
                    // Up is disabled for the row whose SortIndex is 0, which is the first
                    // position.
                    return (selectionNum == 1 && selection[0].SortIndex != 0);

                case GroupCommandParam.Down:
                    // This assumes SortIndex runs from 0 to Count-1. With 3 rows, Down is disabled
                    // for the row with SortIndex 2.
                    return (selectionNum == 1 && selection[0].SortIndex != this.ViewModel.GroupList.Count - 1);

                case GroupCommandParam.Remove:
                    return selectionNum > 0;
            }
            // Parameters that are not handled above stay disabled.
            return false;
        }

        #endregion
    }
}
