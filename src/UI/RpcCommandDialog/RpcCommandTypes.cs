
namespace lordaTra.UI.RpcCommandDialog
{
    /// <summary>
    /// command リスト
    /// </summary>
    public enum Command
    {
        /// <summary>
        /// Values follow declaration order, 0 to 4; adding at the end keeps existing numbers.
        /// </summary>
        MonitorPowerON,     // 2014.9.4 SUG:88:監視パワー機能対応

        MonitorPowerOFF,    // 2014.9.4 SUG:88:監視パワー機能対応

        RealTimeON,         // 2014.9.4 SUG:88:実時間機能対応

        RealTimeOFF,        // 2014.9.4 SUG:88:実時間機能対応

        SyncTime,           // 時間同期
    };

    /// <summary>
    /// CommandParam リスト
    /// </summary>
    public enum CommandParam
    {
        Run,                // 実行
        Cancel,             // キャンセル
    };

    /// <summary>
    /// 処理状態リスト
    /// </summary>
    public enum JobStatus
    {
        /// <summary>
        /// None is 0, so an unset status reads as None.
        /// </summary>
        None,               // 無し
        Canceled,           // キャンセル
        Running,            // 実行中
        Completed,          // 実行完了
    }
}
