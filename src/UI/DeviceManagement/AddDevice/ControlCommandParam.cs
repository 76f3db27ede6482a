

namespace lordaTra.UI.DeviceManagement.AddDevice
{
    /// <summary>
    /// ControlCommand クラスメソッドの Param 値
    /// </summary>
    public enum ControlCommandParam
    {
        /// <summary>
        /// Update is 0, so an unset value of this type means Update.
        /// </summary>
        Update,     // 更新
        OK,         // OK
        Cancel,     // Cancel
    };
}
