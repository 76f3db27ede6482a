/*
 * Models for the main window's two modes, each implementing the interface that its page control
 * binds to. LoginModeModel holds the password, the error text and the OK-button state, and it
 * revalidates whenever the password actually changes. MainModeModel only carries its command. Both
 * derive from an empty MainWindowModel base, so one reference of that type can hold either mode.
 */
using System.Windows.Input;
using Garlatix;

namespace lordaTra.UI.MainWindow
{
    /// <summary>
    /// メインパネルModelクラス
    /// </summary>
    public class MainWindowModel : ViewModel
    {

    }

    /// <summary>
    /// ログインモード用Modelクラス
    /// </summary>
    public class LoginModeModel : MainWindowModel, ILoginControlModel
    {
        // ログインボタンを押下したときに制御するコマンド
        public ICommand LoginCommand { get; set; }

        // 入力されたパスワード
        private string _password;
        public string Password
        {
            get { return _password; }
            set 
            {
                // Validation runs only when SetValue returns true, so validation does not run
                // again when the same value is assigned.
                if (SetValue(ref _password, value))
                {
                    // パスワード入力値の検証処理
                    ValidatePassword();
                }
            }
        }
        
        // エラーメッセージ
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetValue(ref _errorMessage, value); }
        }

        // OKボタンの有効/無効状態
        private bool _isOkButtonEnabled;
        public bool IsOkButtonEnabled
        {
            get { return _isOkButtonEnabled; }
            set { SetValue(ref _isOkButtonEnabled, value); }
        }

        /// <summary>
        /// パスワード入力値の検証処理
        /// </summary>
        private void ValidatePassword()
        {
            // A null or empty password disables OK: "" gives false and "a" gives true.
            IsOkButtonEnabled = !string.IsNullOrEmpty(Password);
            OnPropertyChanged("IsOkButtonEnabled");
        }
    }

    /// <summary>
    /// メインモード用Modelクラス
    /// </summary>
    public class MainModeModel : MainWindowModel, IMainControlModel
    {
        // OKボタンを押下したときに制御するコマンド
        public ICommand MainCommand { get; set; }
    }
}
