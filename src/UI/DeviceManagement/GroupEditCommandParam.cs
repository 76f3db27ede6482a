

namespace lordaTra.UI.DeviceManagement
{
    /// <summary>
    /// GroupEditControl 内ボタン押下時に View から Control へ伝える命令の値定義
    /// </summary>
    public enum GroupEditCommandParam
    {
        /// <summary>
        /// Values are implicit, 0 to 3; reordering changes each name's number.
        /// </summary>
        Add,
        Remove,
        OK,
        Cancel,
    };
}
