using System.Windows;

namespace Intel.OBRORIO.Library.Views
{
    /// <summary>
    /// The dialog window an item's content is shown in: no minimise or maximise buttons, and the
    /// content is stopped when it closes.
    /// </summary>
    public class ContentWindow : Window
    {
        public ContentWindow(IContentView view, string title)
        {
            Title = title;
            Content = view;
            Width = 900;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SourceInitialized += (s, e) => this.HideMinimizeAndMaximizeButtons();
            Closed += (s, e) => view.KillContent();
        }
    }
}
