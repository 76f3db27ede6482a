using System.Windows.Input;


namespace lordaTra.UI.MainWindow {
    /// <summary>
    /// Main ボタンidリスト
    /// </summary>
    public enum MainButtonType {
        /// <summary>
        /// Implicit values run 0 to 5 in this order; inserting a button shifts every later value.
        /// </summary>
        RealTime,           // RealTime ボタン
        Program,            // Program ボタン
        MonitorPower,       // Monitor Power ボタン
        DeviceManagement,   // Device Management ボタン
        Option,             // Option ボタン
        Exit,               // Exit ボタン
    }

    /// <summary>
    /// PasswordWindow コントロールの ViewModel Interface 定義
    /// </summary>
    public interface ILoginControlModel {

        /// <summary>
        /// Settable so the view can write the typed text into the model.
        /// </summary>
        string Password { get; set; }               // Password

        string ErrorMessage { get; }                // ErrorMessage

        ICommand LoginCommand { get; }              // LoginCommand

        /// <summary>
        /// Read-only here; only the model decides when OK is enabled.
        /// </summary>
        bool IsOkButtonEnabled { get; }             // OK ボタン可否
    }


    /// <summary>
    /// Main コントロールの ViewModel Interface 定義
    /// </summary>
    public interface IMainControlModel {

        ICommand MainCommand { get; }               // Main コマンド（ボタン押下で イベント発生）

    }
}
