/*
 * Modal message dialog that closes itself after dispTime milliseconds. The wait starts in
 * Dialog_ContentRendered, so it is counted from when the content has been drawn.
 */
using Garlatix;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lordaTra.UI
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Dialog
    {
        public ProgressDialog(string title, string message, int dispTime)
        {
            InitializeComponent();

            Title = title;
            MessageText.Text = message;
            _displayTime = dispTime;
        }

        private int _displayTime;

        public Boolean? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }

        private void Dialog_ContentRendered(object sender, EventArgs e)
        {
            Task.Run(() => {
                // The wait runs on a pool thread so the UI stays responsive. The window can only
                // be closed on its UI thread, so Close goes through the Dispatcher.
                System.Threading.Thread.Sleep(_displayTime);

                Dispatcher.Invoke(() => {
                    this.Close();
                });
            });
        }
    }
}
