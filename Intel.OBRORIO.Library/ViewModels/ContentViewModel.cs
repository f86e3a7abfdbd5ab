using Intel.OBRORIO.Infrastructure;

namespace Intel.OBRORIO.Library.ViewModels
{
    /// <summary>
    /// The document a content view shows, as an absolute URI; set it before the view is built,
    /// as MediaView reads it in its constructor.
    /// </summary>
    public class ContentViewModel : ViewModelBase, IContentViewModel
    {
        private string _contentSource;

        public string ContentSource
        {
            get { return _contentSource; }
            set { SetProperty(ref _contentSource, value); }
        }
    }
}
