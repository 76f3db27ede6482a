/*
 * Shows WPF message boxes whose caption is always the application name from the resources. Each
 * public helper fixes the buttons and icon and passes the call to the private Show. Only
 * ConfirmWarning reads back the user's answer; the others discard it.
 */
using System.Windows;

namespace Garlatix
{
    /// <summary>
    /// Message boxes owned by a window, titled with the application name.
    /// </summary>
    public static class MessageBoxHelper
    {
        public static void ShowWarning(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowError(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInformation(Window owner, string message)
        {
            Show(owner, message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        public static bool ConfirmWarning(Window owner, string message)
        {
            return Show(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        private static MessageBoxResult Show(Window owner, string message, MessageBoxButton button, MessageBoxImage image)
        {
            string title = lordaTra.Properties.Resources.AppName;
            // A null owner uses the overload without an owner, so callers that have no window
            // still get a box, just not owned by any window.
            return owner != null
                ? MessageBox.Show(owner, message, title, button, image)
                : MessageBox.Show(message, title, button, image);
        }
    }
}
