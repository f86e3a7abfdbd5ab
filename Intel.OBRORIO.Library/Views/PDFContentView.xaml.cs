/*
 * Shows PDF content from the view model. It blocks the viewer's context menu and empties the
 * clipboard when a copy or cut shortcut is pressed in it, and killing the content blanks the view
 * model's source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Library.ViewModels;

namespace Intel.OBRORIO.Library.Views
{
    /// <summary>
    /// Interaction logic for PDFContentView.xaml
    /// </summary>
    public partial class PDFContentView : UserControl, IContentView, IView
    {

        public PDFContentView(IContentViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;

            // Marking the event handled stops the context menu, and with it its copy entry, from
            // opening.
            pdfViewer.ContextMenuOpening += (s, e) =>
            {
                e.Handled = true;
            };

            // Ctrl with C, X, Insert or Delete is caught here; those keys pressed without Ctrl
            // leave the clipboard alone.
            pdfViewer.KeyDown += (s, e) =>
            {
                // Clear clipboard when a C/X/Insert/Delete key is pressed together with modifier Ctrl 
                if (e.Key == Key.C || e.Key == Key.X || e.Key == Key.Insert || e.Key == Key.Delete)
                {
                    // Control modifier is pressed
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Clipboard.SetText(string.Empty);
                    }
                }
            };
        }

        public IViewModel ViewModel
        {
            get { return (IContentViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Needs the view model to be a ContentViewModel; its source is set to an empty string.
        /// </summary>
        public void KillContent()
        {
            ((ContentViewModel)ViewModel).ContentSource = string.Empty;
        }

        private void DisableContextMenu(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
