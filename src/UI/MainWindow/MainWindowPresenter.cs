/*
 * Creates and runs the main window. It starts on the login view model when an option password is
 * set and on the main menu view model otherwise, and swaps the window's DataContext after a
 * matching password is entered. Menu buttons open modal dialogs or launch an external editor
 * executable from the plugin folder, passing the device save path. Communication timeout and retry
 * options are pushed to TransferManager at construction and again when the option dialog reports
 * changes. The window position is restored and clamped to the screen's working area before
 * showing, and it is saved together with the device data on close.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using lordaTra.Data;
using lordaTra.Properties;
using lordaTra.Setting;
using lordaTra.UI.DeviceManagement;
using lordaTra.UI.MonitorPower;
using lordaTra.UI.Option;
using lordaTra.UI.RealTime;
using Garlatix;

namespace lordaTra.UI.MainWindow
{
    public class MainWindowPresenter
    {
        #region Private Constants

        /// <summary>プラグインを格納するフォルダ名</summary>
        private const string PluginFolder = "plugin";

        /// <summary>Emodel2.5を格納するフォルダ名</summary>
        private const string ProgramEditorFolder = "ProgramEditor";

        /// <summary>Emodel2.5の実行ファイル名</summary>
        private const string EmodelFileName = "silexmediatransporter-emodel.exe";

        #endregion Private Constants

        #region Private Fields

        /// <summary>メインウインドウ</summary>
        private MainWindow _window;

        /// <summary>
        /// Data context while a password is required; Login replaces it with _mainModel on a match.
        /// </summary>
        private LoginModeModel _loginModel;

        /// <summary>
        /// Data context that carries the main menu command.
        /// </summary>
        private MainModeModel _mainModel;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindowPresenter()
        {
            _loginModel = new LoginModeModel();
            _loginModel.LoginCommand = new RelayCommand((o) =>
            {
                Login();
            });

            _mainModel = new MainModeModel();
            _mainModel.MainCommand = new RelayCommand<MainButtonType>(OnMainButtonClicked);

            _window = new MainWindow();
            _window.Closing += _window_Closing;
            // An empty or null password skips the login view entirely.
            if (string.IsNullOrEmpty(SettingsManager.Instance.OptionSettings.Password))
            {
                _window.DataContext = _mainModel;
            }
            else
            {
                _window.DataContext = _loginModel;
            }

            SetCommunicationSetting();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// ウインドウ表示
        /// </summary>
        public void ShowWindow()
        {
            // The position is applied before Show because WindowStartupLocation only affects the
            // first time the window opens.
            LoadWindowSetting();
            _window.Show();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// ログイン
        /// </summary>
        private void Login()
        {
            // Clears the previous error first, so a retry after a failure starts with no message.
            _loginModel.ErrorMessage = string.Empty;
            var passwd = _loginModel.Password;
            // string.Compare returns 0 only for equal strings. On a match the main view replaces
            // the login view; otherwise the error text is set and the login view stays.
            if (string.Compare(SettingsManager.Instance.OptionSettings.Password, passwd) == 0)
            {
                _window.DataContext = _mainModel;
            }
            else
            {
                _loginModel.ErrorMessage = Resources.Err_LoginFailed;
            }
        }

        /// <summary>
        /// 通信にタイムアウトなどの設定を反映する
        /// </summary>
        private void SetCommunicationSetting()
        {
            var os = SettingsManager.Instance.OptionSettings;
            // Passes timeout, retry interval and retry count, in that order.
            TransferManager.Instance.UpdateSettings(
                os.CommunicationTimeout,
                os.CommunicationRetryInterval,
                os.CommunicationRetryCount);
        }

        private void OnMainButtonClicked(MainButtonType type)
        {
            switch (type)
            {
                case MainButtonType.RealTime:
                    {
                        var dlg = new RealTimeDialog();
                        dlg.ShowDialog(_window);
                    }
                    break;
                case MainButtonType.Program:
                    {
                        StartOldEmodel();
                    }
                    break;
                case MainButtonType.MonitorPower:
                    {
                        var dlg = new MonitorPowerDialog();
                        dlg.ShowDialog(_window);
                    }
                    break;
                case MainButtonType.DeviceManagement:
                    {
                        var dlg = new ManagementDialog();
                        dlg.ShowDialog(_window);
                    }
                    break;
                case MainButtonType.Option:
                    {
                        var dlg = new OptionDialog();
                        dlg.ShowDialog(_window);
                        // Settings are only sent again when the dialog reports a change.
                        if (dlg.Updated)
                        {
                            SetCommunicationSetting();
                        }
                    }
                    break;
                case MainButtonType.Exit:
                    // Close raises Closing, whose handler saves the position and devices and
                    // disposes the managers.
                    _window.Close();
                    break;
            }
        }

        /// <summary>
        /// ウインドウ・位置を読み込みます
        /// </summary>
        private void LoadWindowSetting()
        {
            var sm = SettingsManager.Instance;
            Point? savedPosition = sm.AppSettings.WindowPosition;
            bool posSet = false;
            // With no saved position, the window is centered on the screen instead.
            if (savedPosition.HasValue)
            {
                double dx = savedPosition.Value.X;
                double dy = savedPosition.Value.Y;
                var wp = new Point(dx, dy);
                ScreenHelper.ScreenInfo screen = ScreenHelper.GetScreenFrom(_window);
                // The working-area pixel bounds are divided by the DPI scale to get window units;
                // if no screen is found, the scale falls back to 1.0.
                var dpi = screen?.GetDpi() ?? new Point(1.0, 1.0);
                double workLeft = screen.WorkingArea.Left / dpi.X;
                double workRight = screen.WorkingArea.Right / dpi.X;
                double workTop = screen.WorkingArea.Top / dpi.Y;
                double workBottom = screen.WorkingArea.Bottom / dpi.Y;
                // Each edge is clamped separately against the saved position. For example, with a
                // working area from 0 to 1920 and a window 400 wide, a saved X of 1700 fails the
                // right check (2100 > 1920) and becomes 1520, while a saved X of -50 becomes 0.
                // The right check runs after the left one, so it wins if both apply.
                if (workLeft > wp.X)
                {
                    dx = workLeft;
                }

                if (workRight < wp.X + _window.Width)
                {
                    dx = workRight - _window.Width;
                }

                if (workTop > wp.Y)
                {
                    dy = workTop;
                }

                // Vertically the top edge wins: if moving the window up to fit the bottom would
                // place it above workTop, it is pinned to workTop.
                if (workBottom < wp.Y + _window.Height)
                {
                    dy = workBottom - _window.Height;
                    if (workTop > dy)
                    {
                        dy = workTop;
                    }
                }

                _window.WindowStartupLocation = WindowStartupLocation.Manual;
                _window.SetPosition(new Point(dx, dy));

                posSet = true;
            }

            if (!posSet)
            {
                _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void SaveWindowSetting()
        {
            var sm = SettingsManager.Instance;
            double dx, dy;
            // Reads the window's Canvas.Left and Canvas.Top values as the position to store.
            dx = (double)_window.GetValue(Canvas.LeftProperty);
            dy = (double)_window.GetValue(Canvas.TopProperty);
            sm.AppSettings.WindowPosition = new Point(dx, dy);
            sm.SaveSettings();
        }

        private void StartOldEmodel()
        {
            // Builds the path under the entry assembly's folder: the plugin folder, then the
            // program editor folder, then the executable name.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), PluginFolder, ProgramEditorFolder, EmodelFileName);
            if (File.Exists(path))
            {
                try
                {
                    // Emodel2.5起動に失敗しても保存はしておく
                    DeviceManager.Instance.Save(null);
                    // The save path is wrapped in double quotes, so a path containing spaces
                    // reaches the process as one argument.
                    Process.Start(path, '"' + DeviceManager.Instance.GetSavePath() + '"');
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(_window, Resources.Msg_StartOldEmodelFailed);
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                MessageBoxHelper.ShowError(_window, Resources.Msg_EmodelNotFound);
            }
        }

        #endregion Private Methods

        #region Private EventHandler

        private void _window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The position and device data are saved before the managers are disposed, so both
            // saves run while the managers are still alive.
            SaveWindowSetting();
            DeviceManager.Instance.Save(null);
            TransferManager.Instance.Dispose();
            DeviceManager.Instance.Dispose();
        }

        #endregion Private EventHandler
    }
}
