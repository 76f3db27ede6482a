/*
 * Wraps a device group for the group list, copying its sort index and building a comma-separated
 * text of its member device names when constructed. The name text is built once from the devices
 * DeviceManager knows at that moment, so later changes to the group or to the devices do not show
 * until a new model is made. GetDefaultGroup builds a new group, not taken from stored groups,
 * that holds the ID of every known device.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using lordaTra.Data;

namespace lordaTra.UI
{
    /// <summary>
    /// グループ一覧用モデル
    /// </summary>
    public class GroupViewModel : ViewModel
    {
        /// <summary>
        /// モデル元となるグループデータ
        /// </summary>
        public DeviceGroup Source { get; private set; }

        /// <summary>
        /// グループ名
        /// </summary>
        public String Name => Source?.Name;

        /// <summary>
        /// グループ内デバイス一覧
        /// </summary>
        public String DeviceList { get; set; }

        /// <summary>
        /// このグループの情報ソート用
        /// </summary>
        public Int64 SortIndex { get; set; }

        /// <summary>
        /// 内部管理用フラグ値
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// 選択中か
        /// </summary>
        public bool IsSelected { get => _isSelected; set => SetValue(ref _isSelected, value); }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="group"></param>
        public GroupViewModel(DeviceGroup group)
        {
            Source = group;
            IsSelected = false;
            // SortIndex is copied rather than read through Source, so it can be changed on this
            // model without touching the group data.
            SortIndex = group.SortIndex;

            DeviceList = GetDeviceListText(group.DeviceList);
        }

        /// <summary>
        /// デフォルトのグループ（全デバイス）を取得
        /// </summary>
        /// <returns></returns>
        public static GroupViewModel GetDefaultGroup()
        {
            IEnumerable<Device> devices = DeviceManager.Instance.GetAllDevices();

            // The default group takes DeviceGroup.DefaultGroupID as its ID and lists every
            // device's ID, so its text names all devices.
            return new GroupViewModel(new DeviceGroup
            {
                Name = Properties.Resources.DefaultGroup,
                Id = DeviceGroup.DefaultGroupID,
                DeviceList = devices.Select(dev => dev.Id).ToList(),
            });
        }

        /// <summary>
        /// IDリストから表示用文字列を生成
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        private string GetDeviceListText(List<long> idList)
        {
            StringBuilder sb = new StringBuilder();
            // Only devices known to DeviceManager whose ID is in idList appear, so IDs with no
            // device are dropped; the filter runs over devices, so an ID listed twice still gives
            // one name. For example, IDs {5, 2} for devices "B" and "A" give "A, B".
            IEnumerable<Device> devices = DeviceManager.Instance.GetAllDevices().Where(device => idList.Contains(device.Id)).OrderBy(device => device.Name);

            foreach (Device device in devices)
            {
                // The separator goes only before the second and later names, so an empty list
                // gives an empty string.
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(device.Name);
            }

            return sb.ToString();
        }
    }
}
