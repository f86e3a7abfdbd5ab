using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.Library.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;

namespace Intel.OBRORIO.Library.ViewModels
{
    /// <summary>
    /// One item of the library: its details, its thumbnail, and the commands that download, open,
    /// delete it or show more about it.
    /// </summary>
    public class ItemViewModel : ViewModelBase
    {
        /// <summary>
        /// This DTO is changed in place after a download (File, Url, BtnName), so the caller's
        /// object changes too.
        /// </summary>
        private readonly ItemDto _item;
        private readonly ILibraryService _service;
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerFacade _logger;

        public ItemViewModel(ItemDto item, ILibraryService service, ISettingsService settingsService,
                             IEventAggregator eventAggregator, ILoggerFacade logger)
        {
            _item = item;
            _service = service;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            // ItemImage reads _item in its constructor, so _item must be assigned before this
            // line.
            Image = new ItemImage(this);
            // In end-of-life mode only what is already on this computer can be opened.
            DownloadCommand = new DelegateCommand(Download, () => !_item.File && !_settingsService.IsEOL());
            // Open and Delete depend only on _item.File. Downloaded sets it and requeries all
            // three commands.
            OpenCommand = new DelegateCommand(Open, () => _item.File);
            DeleteCommand = new DelegateCommand(() => _eventAggregator.GetEvent<DeleteDownloadEvent>().Publish(Id), () => _item.File);
            MoreInformationCommand = new DelegateCommand(() => _eventAggregator.GetEvent<MoreInformationEvent>().Publish(Id));
            CloseCommand = new DelegateCommand(() => _eventAggregator.GetEvent<CloseDetailDialogEvent>().Publish(null));
        }

        public long Id { get { return _item.Id; } }
        public string Msisdn { get { return _item.Msisdn; } }
        public string Title { get { return _item.Title; } }
        public string Owner { get { return _item.Owner; } }
        public string Desc { get { return _item.Desc; } }
        public string Genre { get { return _item.Genre; } }
        public string Size { get { return _item.Size; } }
        /// <summary>
        /// Example: currency "USD" and price 4.5 give "USD 4.50".
        /// </summary>
        public string Price { get { return string.Format("{0} {1:0.00}", _item.Currency, _item.Price); } }
        /// <summary>
        /// Example: Minage 6 and Maxage 12 give "6-12".
        /// </summary>
        public string Ages { get { return string.Format("{0}-{1}", _item.Minage, _item.Maxage); } }
        public string BtnName { get { return _item.BtnName; } }

        public ItemImage Image { get; private set; }

        public DelegateCommand DownloadCommand { get; private set; }
        public DelegateCommand OpenCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand MoreInformationCommand { get; private set; }
        public DelegateCommand CloseCommand { get; private set; }

        /// <summary>
        /// Refused past the download limit; a file already on this computer (this or another
        /// user's download) is reused; otherwise it is fetched and written to the content folder
        /// as "item id/file name". The limit cannot be checked offline: that download fails.
        /// </summary>
        private void Download()
        {
            bool allowed;
            try
            {
                // Any exception from the limit check ends the download with the failure message,
                // and nothing is fetched.
                allowed = _service.CanDownload(Id);
            }
            catch (Exception ex)
            {
                DownloadFailed(ex);
                return;
            }
            if (!allowed)
            {
                MessageBox.Show("The download limit for this item has been reached.");
                return;
            }
            var folder = ApplicationGlobals.GetContentFolder();
            var existing = _service.ExistingDownload(Id, Msisdn);
            // A recorded download counts only if its file is still on disk; otherwise the item is
            // fetched again.
            if (existing != null && File.Exists(Path.Combine(folder, existing.Url)))
            {
                Downloaded(existing.Url, existing.Name);
                return;
            }
            // Returns before this line publish no busy state. From here on, the finally block
            // below always clears it.
            _eventAggregator.GetEvent<DownloadingEvent>().Publish(true);
            _service.DownloadItemAsync((sender, result) =>
            {
                try
                {
                    // An empty or missing payload shows the failure message but is not logged,
                    // unlike DownloadFailed.
                    if (result.Object == null || result.Object.Length == 0)
                    {
                        MessageBox.Show("The download failed.");
                        return;
                    }
                    // Example: a URL path ending in /files/book.pdf with id 42 gives
                    // "42/book.pdf".
                    var name = Path.GetFileName(new Uri(_item.Url).AbsolutePath);
                    // The same '/'-separated path is written to disk and recorded; Windows accepts
                    // it once it is combined with the folder.
                    var relativePath = Id + "/" + name;
                    Directory.CreateDirectory(Path.Combine(folder, Id.ToString()));
                    // Overwrites any earlier file at the same path.
                    File.WriteAllBytes(Path.Combine(folder, relativePath), result.Object);
                    Downloaded(relativePath, name);
                }
                catch (Exception ex)
                {
                    DownloadFailed(ex);
                }
                finally
                {
                    _eventAggregator.GetEvent<DownloadingEvent>().Publish(false);
                }
            }, _item.Url);
        }

        private void DownloadFailed(Exception ex)
        {
            _logger.Log("Download of item " + Id + " failed: " + ex.Message, Category.Exception, Priority.Medium);
            MessageBox.Show("The download failed.");
        }

        private void Downloaded(string relativePath, string name)
        {
            // Records the thumbnail's current relative path, which is still null or empty if the
            // thumbnail has not been stored yet.
            var download = _service.AddDownload(new ItemDto { Id = Id, Msisdn = Msisdn, Url = relativePath, Image = Image.LocalPath, Name = name });
            _item.File = true;
            // If the service returns no record, the just-written relative path and the old button
            // label are kept.
            _item.Url = download != null ? download.Url : relativePath;
            _item.BtnName = download != null ? download.BtnName : _item.BtnName;
            OnPropertyChanged(nameof(BtnName));
            // Commands do not watch _item.File, so each one is requeried by hand.
            DownloadCommand.RaiseCanExecuteChanged();
            OpenCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Shows the downloaded file in the viewer for its type, in a dialog window that stops the
        /// content when it closes.
        /// </summary>
        private void Open()
        {
            // new Uri needs an absolute path here, so the content folder must be absolute.
            // AbsoluteUri percent-escapes characters such as spaces.
            var viewModel = new ContentViewModel
            {
                ContentSource = new Uri(Path.Combine(ApplicationGlobals.GetContentFolder(), _item.Url)).AbsoluteUri
            };
            // A missing MIME type becomes empty, which selects the web content view.
            var mime = (_item.Mime ?? string.Empty).ToLowerInvariant();
            // The lowercasing above makes this case-insensitive. PDF goes to the PDF viewer, any
            // audio/ or video/ type to the media view, and everything else to the web view.
            IContentView view = mime == "application/pdf" ? new PDFContentView(viewModel)
                : mime.StartsWith("audio/") || mime.StartsWith("video/") ? new MediaView(viewModel)
                : new WPFWebContentView(viewModel);
            // Modal: this call blocks until the window closes. Owning it by the main window keeps
            // it above that window.
            new ContentWindow(view, Title) { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        /// <summary>
        /// The item's thumbnail: kept in the content folder, fetched once from the item's image
        /// URL and recorded with the library service.
        /// </summary>
        public class ItemImage : ViewModelBase
        {
            private readonly ItemViewModel _owner;
            private string _localPath;

            public ItemImage(ItemViewModel owner)
            {
                _owner = owner;
                var thumbnail = owner._item.Thumbnail;
                // A thumbnail counts only if its file still exists. Otherwise _localPath stays
                // null and Load fetches it.
                if (!string.IsNullOrWhiteSpace(thumbnail) && File.Exists(Path.Combine(ApplicationGlobals.GetContentFolder(), thumbnail)))
                {
                    _localPath = thumbnail;
                }
            }

            /// <summary>The thumbnail's path relative to the content folder; empty until it is stored.</summary>
            public string LocalPath
            {
                get { return _localPath; }
                private set
                {
                    SetProperty(ref _localPath, value);
                    // Source is derived from _localPath, so it is announced as well, even when
                    // SetProperty saw no change.
                    OnPropertyChanged(nameof(Source));
                }
            }

            /// <summary>The full path the view shows.</summary>
            public string Source
            {
                get { return string.IsNullOrWhiteSpace(_localPath) ? null : Path.Combine(ApplicationGlobals.GetContentFolder(), _localPath); }
            }

            public void Load()
            {
                // Items with a local thumbnail were not counted in SetPendingWrites, so returning
                // here keeps that count consistent.
                if (!string.IsNullOrWhiteSpace(LocalPath))
                {
                    return;
                }
                var service = _owner._service;
                var url = _owner._item.Image;
                var id = _owner.Id;
                // A missing or relative image URL yields null without a request, and the
                // continuation treats it as a failed download. Load must run where a
                // synchronization context exists, or FromCurrentSynchronizationContext throws.
                Task.Run(() => Uri.IsWellFormedUriString(url, UriKind.Absolute) ? service.DownloadItem(url) : null)
                    .ContinueWith(t =>
                    {
                        // IsFaulted is tested first, because reading Result of a faulted task
                        // throws.
                        if (t.IsFaulted || t.Result == null || t.Result.Length == 0)
                        {
                            _owner._logger.Log("No thumbnail for item " + id, Category.Warn, Priority.Low);
                            // Only the failure path decrements here; the success path calls
                            // StoreCachedImage instead.
                            service.DecrementPendingWrites();
                            return;
                        }
                        var folder = ApplicationGlobals.GetContentFolder();
                        // Example: id 42 with an image path ending in /img/cover.jpg gives
                        // "thumbnails/42.jpg". A path without an extension gives "thumbnails/42".
                        var relativePath = "thumbnails/" + id + Path.GetExtension(new Uri(url).AbsolutePath);
                        Directory.CreateDirectory(Path.Combine(folder, "thumbnails"));
                        File.WriteAllBytes(Path.Combine(folder, relativePath), t.Result);
                        service.StoreCachedImage(id, relativePath);
                        // Runs on the scheduler current when Load was called, so PropertyChanged
                        // is raised on that thread.
                        LocalPath = relativePath;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }
}
