/*
 * Keeps the application to one running instance per session and then starts it. OnStartup routes
 * UI-thread exceptions to an error box and takes a named local mutex without waiting. If another
 * process holds that mutex, it shuts down; otherwise it starts the information packet listener,
 * hands it to TransferManager and shows the main window. Both mutex handles stay in static fields
 * from startup until OnExit closes them, so holding the local one for the process lifetime is what
 * blocks later launches.
 */
using MvdsRpc;
using lordaTra.Data;
using lordaTra.UI.MainWindow;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace lordaTra
{
    public partial class App : Application
    {
        // 製品名.
        public const string CompanyDir = "garlatix";
        public const string ProductDir = "garlatix Media Transporter E model";
        //--プロセス間通信名--
        private const string GlobalName = @"Global\ZALLAVAN_PELMEVIO_2_MUTEX";
        private const string LocalName = @"Local\ZALLAVAN_PELMEVIO_2_MUTEX";
        //----------------------------------------
        private static Mutex _mutex = null;
        private static Mutex _localMutex = null;
        
        protected override void OnStartup(StartupEventArgs e)
        {
            // Hooked first so that failures during the rest of startup reach the error handler.
            Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

            // Grants full control to the Everyone group so that processes running under other
            // accounts can open the same named mutexes.
            MutexAccessRule rule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow
                );

            MutexSecurity security = new MutexSecurity();
            security.AddAccessRule(rule);
            bool created;

            _mutex = new Mutex(false, GlobalName, out created, security);
            _localMutex = new Mutex(false, LocalName, out created, security);
            // A zero timeout returns at once; false means another instance owns the local mutex,
            // so this one closes both handles and exits.
            if ((_localMutex.WaitOne(0, false) == false))
            {
                _mutex.Close();
                _mutex = null;

                _localMutex.Close();
                _localMutex = null;

                // 終了.
                Shutdown();
                return;
            }

            //--------------
            // Mvdsからの情報パケット受信用Listener
            InformationPacketListener listener;
            var result = InformationPacketListenerFactory.CreateStartedListener(out listener);
            // A failed start is only reported; startup continues and the listener from the out
            // parameter is still passed on.
            if (result != InformationPacketListenerResult.Success)
            {
                MessageBox.Show("Information Packet Listener Initialize failed: " + result.ToString(),"Error" , MessageBoxButton.OK, MessageBoxImage.Error);
            }
            TransferManager.Instance.InfoPacketListener = listener;

            //--------------

            MainWindowPresenter presenter = new MainWindowPresenter();
            presenter.ShowWindow();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                _mutex?.Close();
            }
            catch { }

            _mutex = null;

            try
            {
                _localMutex?.Close();
            }
            catch { }

            _localMutex = null;

            base.OnExit(e);
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = string.Format("An unhandled exception occurred: {0}\r\n{1}", e.Exception.Message, e.Exception.StackTrace);

            System.Console.WriteLine(e.Exception.Message);
            MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            // Marking the exception handled stops the default crash behaviour, and Shutdown(-1)
            // then ends the app with exit code -1.
            e.Handled = true;
            Shutdown(-1);
        }
    }
}
