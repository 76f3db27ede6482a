/*
 * Shows details of the assembly containing this code, set as the DataContext before
 * InitializeComponent so XAML bindings find it when they are first built.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows;
using System.Windows.Controls;

namespace lordaTra.UI.Option
{
    /// <summary>
    /// VersionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionControl : UserControl
    {
        public VersionControl()
        {
            this.DataContext = new AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly());
            InitializeComponent();
        }
    }

}
