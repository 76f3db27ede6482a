/*
 * Main window shell that only loads its XAML; MainWindowPresenter creates it, shows it and sets
 * its data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.MainWindow
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
