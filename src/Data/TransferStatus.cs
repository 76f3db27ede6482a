namespace lordaTra.Data
{
    /// <summary>
    /// Idle is 0, so a default status reads Idle. The other members number on from 1.
    /// </summary>
    public enum TransferStatus
    {
        Idle = 0,
        WaitForTransfer,// データ転送待機状態
        Complete,       // データ転送終了状態
        Authorization,  // 認証中接続待機状態
        Canceled,       // データ転送中断状態
        AuthFailed,     // 認証失敗状態
        Unsupport,      // 非サポートバージョン
        Error,          // データ転送エラー状態
        Offline,        // ネットワーク未参加
        ControlMonitor, // モニタ制御中
        ErrMonitorUnconnected,  // モニタ未接続
        SetNode,        // ペアリング中
        CheckNodeList,  // node一覧の取得中
        WaitCheck,
        TimeSync
    }
}
