/*
 * Wraps a few user32 calls for WPF windows behind static helpers. WakeupWindow first restores a
 * minimized window and then brings it to the foreground, while SetCloseable greys out or
 * re-enables Close in the window's system menu. The position helpers read and write Left and Top
 * directly. The native declarations and constants stay private inside NativeMethods, so callers
 * only see the IntPtr or Window based methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Garlatix
{
    public static class WindowHelper
    {
        // ウインドウのメッセージ監視を開始していないWPFではコールできない.
        public static void WakeupWindow(IntPtr hWnd)
        {
            // ウィンドウが最小化されていたら、ウィンドウを元の状態に戻す.
            NativeMethods.RestoreWindow(hWnd);
            // ウィンドウをアクティベートもしくは最前面に配置
            NativeMethods.ActivateWindow(hWnd);
        }
        //--------------------------------------------------------------
        public static void SetCloseable(this Window window, bool isCloseable)
        {
            // Handle stays IntPtr.Zero until the native window has been created, so the menu
            // change needs a window that already exists.
            WindowInteropHelper helper = new WindowInteropHelper(window);
            NativeMethods.SetWindowCloseable(helper.Handle, isCloseable);
        }
        //--------------------------------------------------------------
        /// <summary>
        /// The window's top-left corner in WPF units.
        /// </summary>
        public static Point GetPosition(this Window window)
        {
            return new Point(window.Left, window.Top);
        }
        //--------------------------------------------------------------
        public static void SetPosition(this Window window, Point position)
        {
            // Left and Top are in device-independent units, and setting them one after the other
            // moves the window in two steps.
            window.Left = position.X;
            window.Top = position.Y;
        }
        //--------------------------------------------------------------
        private static class NativeMethods
        {
            //WinUser.h	ShowWindow() のコマンド.
            private const int SW_RESTORE = 9;
            //ウインドウメニューの閉じるボタン.
            private const uint SC_CLOSE = 0xF060;
            private const uint MF_BYCOMMAND = 0;
            private const uint MF_GRAYED = 0x00000001;
            private const uint MF_ENABLED = 0x0;

            [DllImport("user32.dll")]
            private static extern bool SetForegroundWindow(IntPtr hWnd);
            [DllImport("user32.dll")]
            private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
            [DllImport("user32.dll")]
            private static extern bool IsIconic(IntPtr hWnd);
            [DllImport("user32.dll")]
            private static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
            [DllImport("user32.dll")]
            private static extern IntPtr GetForegroundWindow();
            [DllImport("user32.dll")]
            private static extern bool AttachThreadInput(Int32 idAttach, Int32 idAttachTo, bool fAttach);
            [DllImport("user32.dll")]
            private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
            [DllImport("user32.dll")]
            private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
            public static void RestoreWindow(IntPtr hWnd)
            {
                // ウィンドウが最小化されていたら、ウィンドウを元の状態に戻す.
                if (IsIconic(hWnd))
                {
                    // Only a minimized window is restored; ShowWindowAsync posts the command
                    // instead of waiting for the window's thread, and a window that is merely
                    // behind others is left to ActivateWindow.
                    ShowWindowAsync(hWnd, SW_RESTORE);
                }
            }
            /// <summary>
            /// Briefly attaches the input state of the target window's thread to that of the
            /// current foreground window's thread, so SetForegroundWindow is made as if from the
            /// thread holding the foreground, then detaches using the same two thread IDs.
            /// </summary>
            public static void ActivateWindow(IntPtr hWnd)
            {
                // 現在アクティブなウィンドウは？
                int nForeThreadID = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
                // 指定されたウィンドウはどっち？
                int nTargetThreadID = GetWindowThreadProcessId(hWnd, IntPtr.Zero);
                // アクティブなウィンドウのスレッドに接続
                AttachThreadInput(nTargetThreadID, nForeThreadID, true);
                // 指定されたウィンドウを最前面に配置する
                SetForegroundWindow(hWnd);
                // 接続を解除
                AttachThreadInput(nTargetThreadID, nForeThreadID, false);
            }
            /// <summary>
            /// Changes only the enabled state of the Close command in the system menu; MF_BYCOMMAND
            /// is zero, so both flag values treat SC_CLOSE as a command ID rather than a menu
            /// position. A zero menu handle is skipped.
            /// </summary>
            public static void SetWindowCloseable(IntPtr hWnd, bool isCloseable)
            {
                IntPtr cmenu = GetSystemMenu(hWnd, false);
                if (cmenu != IntPtr.Zero)
                {
                    if (isCloseable)
                    {
                        EnableMenuItem(cmenu, SC_CLOSE, MF_ENABLED);
                    }
                    else
                    {
                        EnableMenuItem(cmenu, SC_CLOSE, MF_GRAYED);
                    }
                }
            }
        }
    }
}
