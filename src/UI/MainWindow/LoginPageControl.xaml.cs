/*
 * A WPF password-entry control that exposes the login command, password, error message and
 * OK-button state as dependency properties, so a model implementing the same interface can bind to
 * each of them. Text typed into the PasswordBox is copied into Password, and that property's
 * two-way binding carries it to the model. When the control loads, focus moves to the password
 * box. Three of the properties bind two-way by default, but IsOkButtonEnabled does not.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lordaTra.UI.MainWindow
{
    /// <summary>
    /// LoginPage.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginPageControl : UserControl, ILoginControlModel
    {
        // ログインボタンを押下したときに制御するコマンド
        public static readonly DependencyProperty LoginCommandProperty =
            DependencyProperty.Register("LoginCommand", typeof(ICommand),
                typeof(LoginPageControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ICommand LoginCommand
        {
            get { return (ICommand)GetValue(LoginCommandProperty); }
            set { SetValue(LoginCommandProperty, value); }
        }

        // 入力されたパスワード
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string),
                typeof(LoginPageControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        // エラーメッセージ
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string),
                typeof(LoginPageControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        // OKボタンの有効/無効状態
        public static readonly DependencyProperty IsOkButtonEnabledProperty =
            DependencyProperty.Register("IsOkButtonEnabled", typeof(bool),
                typeof(LoginPageControl),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Registered without BindsTwoWayByDefault, so a binding flows only from source to control
        /// unless the XAML sets a mode; the default of false keeps OK disabled until a value
        /// arrives.
        /// </summary>
        public bool IsOkButtonEnabled
        {
            get { return (bool)GetValue(IsOkButtonEnabledProperty); }
            set { SetValue(IsOkButtonEnabledProperty, value); }
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginPageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UserControlロード時の処理
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is requested in Loaded rather than in the constructor because a WPF element
            // can only take keyboard focus once it is part of a loaded visual tree.
            PassBox.Focus();
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property, so the typed text is copied into
        /// Password, whose binding hands it to the model.
        /// </summary>
        private void PassBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each change overwrites Password with the box's full current text, so clearing the
            // box sends an empty string.
            Password = PassBox.Password;
        }
    }
}
