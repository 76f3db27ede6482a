using System.Windows;

namespace Garlatix
{
    /// <summary>
    /// Base and XAML root of the program's dialogs. Each dialog adds its own ShowDialog(Window
    /// owner); everything else is Window's own.
    /// </summary>
    public class Dialog : Window
    {
    }
}
