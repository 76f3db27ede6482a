using Garlatix;
using System;
using lordaTra.Data;

namespace lordaTra.UI
{
    /// <summary>
    /// グループ編集画面 - デバイス一覧表示用モデル
    /// </summary>
    public class DeviceListItemModel : ViewModel
    {
        /// <summary>
        /// デバイスデータ
        /// </summary>
        public Device Source { get; private set; }

        /// <summary>
        /// デバイスの名前
        /// </summary>
        public String Name { get => Source.Name; set => Source.Name = value; }

        /// <summary>
        /// モデル名
        /// </summary>
        public String ModelName => (Source != null) ? Device.GetModelString(Source.Model) : String.Empty;

        /// <summary>
        /// グループに含まれるかどうかのフラグ値
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// 画面上の表示チェックの値
        /// </summary>
        public bool IsSelected { get => _isSelected; set => SetValue(ref _isSelected, value); }

        /// <summary>
        /// デバイスのモデル名
        /// </summary>
        public string Model { get => (Source != null) ? Device.GetModelString(Source.Model) : String.Empty; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="device"></param>
        public DeviceListItemModel(Device device)
        {
            // The device must not be null: Name reads and writes Source directly, unlike ModelName
            // and Model.
            Source = device;
            // Items start outside the group; IsSelected must be set afterwards for devices already
            // in it.
            IsSelected = false;
        }
    }
}
