/*
 * An options dialog hosting login and transfer setting pages, plus a converter that formats a
 * Version for display. Settings load when the content is rendered, which leaves Apply disabled,
 * and any change reported by either page enables Apply again. Saving asks each page in turn and
 * stops at the first one that refuses, leaving Updated as it was and the dialog open. OK closes
 * only after a full save, Apply saves without closing, and Updated tells the caller that at least
 * one full save succeeded.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace lordaTra.UI.Option
{
    /// <summary>
    /// OptionDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OptionDialog : Garlatix.Dialog
    {
        public bool Updated { get; private set; }

        public OptionDialog()
        {
            InitializeComponent();

            LoginPage.UpdateEvent += RecvUpdateEvent;
            TransferPage.UpdateEvent += RecvUpdateEvent;
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void LoadSettings()
        {
            LoginPage.LoadSettings();
            TransferPage.LoadSettings();
            ApplyButton.IsEnabled = false;
        }

        private bool SaveSettings()
        {
            if (!LoginPage.SaveSettings(this))
            {
                return false;
            }

            // The login page's save has already run by this point, so if the transfer page
            // refuses, its changes stay in place while Updated is not set.
            if (!TransferPage.SaveSettings(this))
            {
                return false;
            }

            Updated = true;
            ApplyButton.IsEnabled = false;
            return true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!SaveSettings())
            {
                return;
            }
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void Dialog_ContentRendered(object sender, EventArgs e)
        {
            LoadSettings();
        }

        private void RecvUpdateEvent(object sender, EventArgs e)
        {
            ApplyButton.IsEnabled = true;
        }
    }

    public class VersionConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 第一引数でバージョンを受け取る
            var version = value as Version;
            if (version == null)
            {
                return null;
            }

            if (version.Revision == 0)
            {                
                return string.Format("Version {0}", version.ToString(3));
            }

            if (version.MinorRevision <= 128)
            {
                // Alpha
                return string.Format("Version {0} a{1}", version.ToString(3), version.MinorRevision);
            }
            else if (version.MinorRevision > 128)
            {
                // Beta
                return string.Format("Version {0} b{1}", version.ToString(3), version.MinorRevision - 128);
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion works one way only, so a binding using this converter must not write
            // back.
            throw new NotSupportedException();
        }
    }

}
