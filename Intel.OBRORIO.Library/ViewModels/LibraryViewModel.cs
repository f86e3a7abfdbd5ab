/*
 * Backs the library screen. It fetches the user's items through the library service, can filter
 * them by keyword, wraps each one in an ItemViewModel and publishes the whole list at once, which
 * starts thumbnail loading. Aggregator events drive the rest: a download toggles the busy text, a
 * details request selects an item and opens the detail window, and a delete request asks the view
 * for confirmation and reloads the list after a successful delete. SelectedItem and WindowState
 * are kept in step, so selecting an item opens the window and closing the window clears the
 * selection.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.Infrastructure.Properties;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Logging;

using Microsoft.Practices.Prism.Regions;
using Xceed.Wpf.Toolkit;
using WindowState = Xceed.Wpf.Toolkit.WindowState;
using MessageBox = System.Windows.MessageBox;



namespace Intel.OBRORIO.Library.ViewModels
{
    public class LibraryViewModel : ViewModelBase, ILibraryViewModel, INavigationAware
    {
        #region Private Variables

        private readonly ILibraryService _service;
        private readonly ISettingsService _settingService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerFacade _logger;
        private InteractionRequest<Confirmation> _confirmationInteractionRequest;

        #endregion

        #region Properties

        private string _busyMessage;

        private ObservableCollection<ItemViewModel> _items;

        /// <summary>
        /// Assigning replaces the whole list and at once starts loading its thumbnails, so it
        /// expects a populated collection; LoadData assigns it once per fetch.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
                Loadthumbnails(); //Load Image thumbnails
            }
        }

        private ItemViewModel _selectedItem;

        /// <summary>
        /// A non-null selection opens the detail window, while clearing it leaves the window state
        /// alone, so the two setters never call each other back and forth.
        /// </summary>
        public ItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                if (value != null)
                    WindowState = WindowState.Open;
            }
        }

        public string UserId { get; set; }

        private WindowState _windowState;

        /// <summary>
        /// Setting Closed also clears the selection, which is how each close path (delete, the
        /// close event) drops the current item.
        /// </summary>
        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                SetProperty(ref _windowState, value);
                if (value == WindowState.Closed)
                    SelectedItem = null;
            }
        }

        /// <summary>
        /// Half the space left after taking 667 from the main window's width; a 1280-wide window
        /// gives 306.5. It is worked out on each read and raises no change notice.
        /// </summary>
        public double WindowLeftPosition
        {
            get { return (Application.Current.MainWindow.Width - 667)/2; }
        }

        #endregion

        #region Constructor

       

        public LibraryViewModel(
           ILibraryService service,
           ISettingsService settingService,
           IEventAggregator eventAggregator,
           ILoggerFacade logger)
        {
            _service = service;
            _settingService = settingService;
            _eventAggregator = eventAggregator;
            _logger = logger;
            // These subscriptions let other parts of the app reach this view model through the
            // aggregator without holding a reference to it.
            _eventAggregator.GetEvent<DeleteDownloadEvent>().Subscribe(DeleteDownloadedItem);
            _eventAggregator.GetEvent<MoreInformationEvent>().Subscribe(MoreInformation);
            _eventAggregator.GetEvent<CloseDetailDialogEvent>().Subscribe(CloseDetailDialog);
            _eventAggregator.GetEvent<DownloadingEvent>().Subscribe(Downloading);
            _confirmationInteractionRequest = new InteractionRequest<Confirmation>();
            UserId = string.Empty;
            BusyMessage = Resources.LoadingLibrary;
        }

        #endregion

        #region Busy Indicator

        /// <summary>
        /// The message is set before IsBusy so the indicator shows the matching text when it turns
        /// on; ending a download restores the loading text for the next LoadData.
        /// </summary>
        private void Downloading(bool isDownloading)
        {

            if (isDownloading)
            {
                BusyMessage = Resources.Downloading;
            }
            else
            {
                BusyMessage = Resources.LoadingLibrary;
            }
            IsBusy = isDownloading;
        }

        #endregion

        #region Delete content event

        /* InteractionRequest to raise the confirmation from the view model 
         * so the VM does not need to know the existence of the view
         */
        public IInteractionRequest ConfirmationInteractionRequest
        {
            get { return _confirmationInteractionRequest; }
        }

        /* Handles deletion of contents
         * id: ID of the item to delete
         */

        private void DeleteDownloadedItem(long id)
        {
            // Closing runs the WindowState setter, which nulls SelectedItem, so from here on the
            // item is always looked up again by id.
            WindowState = WindowState.Closed; // handle delete from library view.

            if ((SelectedItem == null) || (SelectedItem.Id != id))
                _selectedItem = Items.FirstOrDefault(i => i.Id == id);

            // An id that is not found in Items ends here without any prompt.
            if (SelectedItem == null || id != SelectedItem.Id) return;
            //Confirmation Dialog
            _confirmationInteractionRequest.Raise(
                new Confirmation { Title = Resources.Confirm, Content = Resources.ConfirmDeleteMessage }, OnDialogClosed);
        }

        private void MoreInformation(long id)
        {
            // An unknown id gives null, which clears the selection but leaves the window as it
            // was.
            SelectedItem = Items.FirstOrDefault(i => i.Id == id);
        }

        /// <summary>
        /// Runs as the confirmation callback and reads the item stored by DeleteDownloadedItem; a
        /// declined dialog changes nothing.
        /// </summary>
        private void OnDialogClosed(Confirmation confirmation)
        {
            if (!confirmation.Confirmed) return;
            if (_service.DeleteDownload(SelectedItem.Id, SelectedItem.Msisdn))
            {
                MessageBox.Show(Resources.DownloadDeleted, string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                SelectedItem = null;
                // Reloads with the defaults, so no server fetch is forced and no keyword is used,
                // and any earlier filter is dropped.
                LoadData();
            }
            else
            {
                MessageBox.Show(Resources.DeleteFailed, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Get Library Items

        private void Loadthumbnails()
        {
          // Counts the items whose local image path is blank and passes that count to the service
          // before any load starts; 5 items with 2 blank paths gives SetPendingWrites(2).
          _service.SetPendingWrites(_items.Count(i => string.IsNullOrWhiteSpace(i.Image.LocalPath)));

            foreach (var item in _items)
            {
                item.Image.Load();
            }
        }

        /// <summary>
        /// Load library items
        /// </summary>
        /// <param name="fromServer">Flag to trigger API call regardless of age of items from disk</param>
        /// <param name="keyword">Will return contents with title, owner, description or genre that contains keyword</param>
        public void LoadData(bool fromServer = false, string keyword = "")
        {
            // Busy is switched off only inside the callback, on both the empty path and the filled
            // one.
            IsBusy = true;
            // Items are gathered in a fresh collection and assigned once, so the view sees a
            // single change and thumbnails load once.
            var tempItems = new ObservableCollection<ItemViewModel>();

            _service.GetLibraryAsync((sender, result) =>
            {
                IList<Intel.OBRORIO.DTO.ItemDto> itemsDto;

                // A failed fetch keeps the items already shown.
                if (result.Object == null)
                {
                    IsBusy = false;
                    return;
                }

                if (string.IsNullOrWhiteSpace(keyword))
                {
                    itemsDto = result.Object;
                }
                else
                {
                    // Lowering the keyword and each of title, owner, description and genre makes
                    // the match case-insensitive, so "Jazz" matches a genre of "jazz fusion".
                    keyword = keyword.ToLower();
                    itemsDto =
                        result.Object.Where(
                            item =>
                                item.Title.ToLower().Contains(keyword) || item.Owner.ToLower().Contains(keyword) ||
                                item.Desc.ToLower().Contains(keyword) || item.Genre.ToLower().Contains(keyword)).ToList();
                }

                foreach (var i in itemsDto)
                {
                    try
                    {
                        tempItems.Add(new ItemViewModel(i, _service, _settingService, _eventAggregator, _logger));
                    }
                    catch (Exception ex)
                    {
                        // A DTO that fails to wrap is logged and skipped, so the list can hold
                        // fewer items than the service returned.
                        _logger.Log("item: " + i.Id + ex.Message, Category.Exception, Priority.Low);
                    }
                }

                Items = tempItems;
                IsBusy = false;

            }, ApplicationGlobals.StoreId, ApplicationGlobals.CurrentUserMsisdn, fromServer);

        }


      

        #endregion

        #region navigation

        /// <summary>
        /// Prism reuses this instance only when the user recorded on the last navigation away
        /// matches the current user; UserId starts empty.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return UserId == ApplicationGlobals.CurrentUserMsisdn;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            UserId = ApplicationGlobals.CurrentUserMsisdn;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the presence of LoadFromServer matters: any non-null value, even "false",
            // forces a server fetch.
            var loadFromServer = navigationContext.Parameters["LoadFromServer"];
            // A missing Keyword arrives as null, which LoadData treats like an empty keyword, so
            // everything is shown.
            var keyword = navigationContext.Parameters["Keyword"];

            LoadData(loadFromServer != null, keyword);
        }

        #endregion

        #region Close detail popup

        public void CloseDetailDialog(CloseDetailDialogEvent obj)
        {
            // Closing through the WindowState setter also clears the selected item.
            WindowState = WindowState.Closed;
        }

        #endregion

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }
       
    }
}
