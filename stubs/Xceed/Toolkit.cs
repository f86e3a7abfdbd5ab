// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): the window state of its child window,
// a child window that shows itself while Open, and MessageBox.Show, written from the program's calls.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public enum WindowState
    {
        Closed,
        Open
    }

    /// <summary>A window inside the page: visible while its WindowState is Open.</summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(ChildWindow),
                new FrameworkPropertyMetadata(WindowState.Closed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((ChildWindow)d).Visibility = (WindowState)e.NewValue == WindowState.Open ? Visibility.Visible : Visibility.Collapsed));

        public ChildWindow()
        {
            Visibility = Visibility.Collapsed;
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }
    }
}
