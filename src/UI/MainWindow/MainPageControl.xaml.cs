/*
 * A WPF control that exposes one MainCommand dependency property, two-way by default, so a model
 * implementing the same interface can supply the command that the page's OK button runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lordaTra.UI.MainWindow
{
    /// <summary>
    /// MainPage.xaml の相互作用ロジック
    /// </summary>
    public partial class MainPageControl : UserControl, IMainControlModel
    {
        // OKボタンを押下したときに制御するコマンド
        public static readonly DependencyProperty MainCommandProperty =
            DependencyProperty.Register("MainCommand", typeof(ICommand),
                typeof(MainPageControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Bindings read and write through GetValue and SetValue directly, so logic added to this
        /// wrapper would be skipped.
        /// </summary>
        public ICommand MainCommand
        {
            get { return (ICommand)GetValue(MainCommandProperty); }
            set { SetValue(MainCommandProperty, value); }
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainPageControl()
        {
            InitializeComponent();
        }
    }
}
