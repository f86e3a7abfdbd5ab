using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Intel.OBRORIO.DAL;
using Intel.OBRORIO.DAL.DTO;
using Intel.OBRORIO.DTO;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Infrastructure.Services;
using Intel.OBRORIO.LocalData.Model;
using Intel.OBRORIO.LocalData.Repositories;
using AutoMapper;
using Microsoft.Practices.Prism.Logging;
using Category = Microsoft.Practices.Prism.Logging.Category;

namespace Intel.OBRORIO.Services
{
    /// <summary>
    /// Keeps the user's library in the local repositories and merges downloaded copies into it.
    /// Every query is keyed by item id plus msisdn, so one machine can hold libraries for several
    /// users.
    /// </summary>
    public class LibraryService : ILibraryService
    {
        #region Fields

        private readonly IZentarioAPI _api;
        private readonly ILibraryRepository _libraryRepository;
        private readonly IDownloadRepository _downloadRepository;
        private readonly ILoggerFacade _logger;
        /// <summary>
        /// Static, so the count is shared by every instance, and each new instance resets it to
        /// zero. It batches thumbnail writes into one library Commit.
        /// </summary>
        private static int _pendingWrites;

        #endregion

        #region Constructor

        public LibraryService(IZentarioAPI api, ILibraryRepository libraryRepository, IDownloadRepository downloadRepository, ILoggerFacade logger)
        {
            _api = api;
            _libraryRepository = libraryRepository;
            _downloadRepository = downloadRepository;
            _logger = logger;
            _pendingWrites = 0;
        }

        #endregion

        #region ILibraryService implementation

        /// <summary>
        /// Gets the library from the OBRORIO onboard server and merges it with the locally stored library (if any) for this user.
        /// </summary>
        /// <param name="callback"></param>
        public void GetLibraryAsync(EventHandler<ServiceResult<IList<ItemDto>>> callback, int storeId, string msisdn, bool fromServer = false)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object o, DoWorkEventArgs ea)
            {
                // fromServer refreshes the local tables from the server first. Either way, the
                // result is built from the local library merged with local downloads.
                ea.Result = fromServer ? GetFromServer(storeId, msisdn) : GetLocal(msisdn);
            };
            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                // Result is read only when DoWork succeeded (reading it would rethrow), so a
                // failed fetch reaches the callback as a null list.
                callback(this, new ServiceResult<IList<ItemDto>>(ea.Error == null ? (IList<ItemDto>) ea.Result : null));
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Downloads an item asnychronously; the progressCallback gets 100 once the item has been
        /// fetched, as the API call reports no partial progress
        /// </summary>
        /// <param name="callback">callback to be fired on completion</param>
        /// <param name="itemUrl">url of the item</param>
        /// <param name="progressCallback">callback to be fired to update progress</param>
        public void DownloadItemAsync(EventHandler<ServiceResult<byte[]>> callback, string itemUrl, EventHandler<int> progressCallback = null)
        {
            BackgroundWorker worker = new BackgroundWorker {WorkerReportsProgress = true};
            worker.DoWork += delegate(object o, DoWorkEventArgs ea)
                {
                    ea.Result = _api.DownloadItem(itemUrl);
                    worker.ReportProgress(100);
                };
            if (progressCallback != null)
            {
                worker.ProgressChanged += delegate(object o, ProgressChangedEventArgs ea)
                    {
                        progressCallback(this, ea.ProgressPercentage);
                    };
            }
            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
                {
                    // Reading Result rethrows any exception raised in DoWork. Otherwise the
                    // callback receives the downloaded bytes.
                    callback(this, new ServiceResult<byte[]>((byte[]) ea.Result));
                };
            worker.RunWorkerAsync();            
        }

        /// <summary>
        /// Downloads the item synchronously
        /// </summary>
        /// <param name="itemUrl">url of the item</param>
        public byte[] DownloadItem(string itemUrl)
        {
            return _api.DownloadItem(itemUrl);
        }

        public bool CanDownload(long itemId)
        {
            CheckUserDownloadResponse response = _api.CheckUserDownloadsCount(new CheckUserDownloadRequest
                                                                                  {
                                                                                      client_id = ApplicationGlobals.
                                                                                          ClientId,
                                                                                      msisdn =
                                                                                          ApplicationGlobals.
                                                                                          CurrentUserMsisdn,
                                                                                      storeId = ApplicationGlobals.
                                                                                          StoreId,
                                                                                      itemId = itemId.ToString()
                                                                                  });
            if (null != response)
            {
                // A count equal to the limit is still allowed. A null response denies the
                // download.
                return response.downloadCount <= ApplicationGlobals.DownloadLimit;
            }
            _logger.Log("Response from API is null", Category.Exception, Priority.High);
            return false;
        }

        /// <summary>
        /// Retrieves the locally stored downloaded version of the item if it exists for this user
        /// </summary>
        /// <param name="itemId">item id of the original item</param>
        /// <param name="msisdn">msisdn for this user</param>
        /// <returns>item with locally stored download object references</returns>
        public ItemDto ExistingDownload(long itemId, string msisdn)
        {
            var matchingItems = _downloadRepository.GetAll().Where(d => d.Id == itemId);
            if (matchingItems.Count() > 0)
            {
                DownloadItem exists = matchingItems.FirstOrDefault(d => d.Msisdn == msisdn);
                // Prefers this user's own download. If none exists, it reuses another user's
                // record of the same item, since the file on disk is shared, and stamps it with
                // the requested msisdn.
                ItemDto itemDto = Mapper.Map<ItemDto>(exists ?? matchingItems.First());
                itemDto.Msisdn = msisdn;
                return itemDto;
            }
            return null;
        }

        /// <summary>
        /// Adds the specified download item to the local store of download items for this user
        /// </summary>
        /// <param name="newItem">the item to be added (ideally always a DownloadItem, but may be a baseItem if not yet downloaded)</param>
        /// <returns>a new item containing references to the downloaded content</returns>
        public ItemDto AddDownload(ItemDto newItem)
        {
            // A download can only be recorded for an item already in this user's local library.
            LibraryItem original = _libraryRepository.Get(newItem.Id, newItem.Msisdn);
            if (null == original)
            {
                //indicates the original item hasn't been persisted to the client database yet, so saving the download
                //would make no sense
                return null;
            }
            DownloadItem downloadItem = _downloadRepository.Get(newItem.Id, newItem.Msisdn);
            if (null == downloadItem) //only stores this once, so that the original download date is retained
            {
                downloadItem = Mapper.Map<DownloadItem>(original);
                downloadItem.Url = newItem.Url;
                downloadItem.Image = newItem.Image;
                downloadItem.Name = newItem.Name;
                _downloadRepository.SaveOrUpdate(downloadItem);
                _downloadRepository.Commit();
            }
            // Returns the stored record, which may be an earlier download. In that case the Url,
            // Image and Name passed in are not applied.
            return Mapper.Map<ItemDto>(downloadItem);
        }

        /// <summary>
        /// Deletes the specified item from the local download db table
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="msisdn"></param>
        /// <returns></returns>
        public bool DeleteDownload(long itemId, string msisdn)
        {
            try
            {
                DownloadItem item = _downloadRepository.Get(itemId, msisdn);
                if (null == item)
                {
                    return false;
                }
                // The same item id may be downloaded by several users, one row per msisdn. Files
                // on disk are removed only when this row is the last one for the item.
                int numReferences = _downloadRepository.GetAll().Where(i => i.Id == itemId).Count();
                if (1 == numReferences)
                {
                    String folder = ApplicationGlobals.GetContentFolder();
                    // Removing the file name leaves the folder part of the relative Url. For
                    // "abc/song.mp3" this gives "abc/" and the whole "abc" folder under the
                    // content folder is deleted. For "song.mp3" it is empty, and only that file is
                    // deleted.
                    var firstChildFolder = item.Url.Replace(Path.GetFileName(item.Url), string.Empty);//just the first child folder
                    if (string.IsNullOrWhiteSpace(firstChildFolder))
                    {
                        //delete downloaded file if this is the last reference to it in the db
                        try
                        {
                            if (File.Exists(Path.Combine(folder, item.Url)))
                            {
                                File.Delete(Path.Combine(folder, item.Url));
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            var path = Path.Combine(folder, firstChildFolder);
                            if (Directory.Exists(path))
                            {
                                Directory.Delete(path, true);
                            }
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    }
                }
                // The row is removed only after the file or folder deletion succeeded. Any failure
                // returns false and keeps the row, so the reference count stays correct.
                _downloadRepository.Delete(item);
                _downloadRepository.Commit();                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetPendingWrites(int numToWrite)
        {
            // Adds to a batch already in progress. Otherwise it starts a new count, so a stale
            // zero or negative value never carries over.
            _pendingWrites = _pendingWrites > 0 ? _pendingWrites + numToWrite : numToWrite;
        }

        public void DecrementPendingWrites()
        {
            // Commits only when the last pending write is done. The counter is then clamped to
            // zero, so extra decrements cannot leave it negative for the next batch.
            if (--_pendingWrites <= 0)
            {
                _libraryRepository.Commit();
                _pendingWrites = 0;
            }
        }

        /// <summary>
        /// stores the (relative) image of an item we have cached locally to image store
        /// </summary>
        /// <param name="itemId">item id</param>
        /// <param name="relativeImagePath">path to the (relative) image</param>
        public void StoreCachedImage(long itemId, string relativeImagePath)
        {
            string msisdn = ApplicationGlobals.CurrentUserMsisdn;
            // Without a current user, no library row can be looked up, so nothing is stored.
            if (string.IsNullOrWhiteSpace(msisdn))
            {
                return;
            }
            LibraryItem existing = _libraryRepository.Get(itemId, msisdn);
            if (null == existing)
            {
                return;
            }
            existing.Thumbnail = relativeImagePath;
            _libraryRepository.SaveOrUpdate(existing);
            // Saves without committing. The commit happens when the pending-write count set
            // through SetPendingWrites reaches zero.
            DecrementPendingWrites();
        }

        /// <summary>
        /// Stores an array of items to be stored (as a bulk write)
        /// </summary>
        /// <param name="items">items whose cached images are stored</param>
        public void StoreCachedImages(List<ItemDto> items)
        {
            // An empty list does nothing, not even a Commit.
            if (items.Count == 0)
            {
                return;
            }
            string msisdn = ApplicationGlobals.CurrentUserMsisdn;
            var path = ApplicationGlobals.GetContentFolder() + @"\";
            if (string.IsNullOrWhiteSpace(msisdn))
            {
                return;
            }
            foreach (var item in items)
            {
                // Thumbnails are matched by item id for the current user only.
                var existing = _libraryRepository.Get(item.Id, msisdn);
                if (null == existing)
                {
                    continue;
                }
                existing.Thumbnail = item.Thumbnail;
                _libraryRepository.SaveOrUpdate(existing);
            }
            // Unlike StoreCachedImage, this commits directly and does not use the pending-write
            // counter.
            _libraryRepository.Commit();
        }
        #endregion

        #region Utility

        private List<ItemDto> GetFromServer(int storeId, string msisdn)
        {
            if (InternetAvailability.IsInternetAvailable())
            {
                LibraryResponse response = _api.GetLibrary(new LibraryRequest
                                                               {
                                                                   msisdn = msisdn,
                                                                   storeId = storeId,
                                                                   client_id = ApplicationGlobals.ClientId
                                                               });

                UpdateLocalLibrary(msisdn, response.items);
            }
            // When offline, the server is skipped and the last stored library is returned.
            return GetLocal(msisdn).ToList();
        }

        private List<ItemDto> GetLocal(string msisdn)
        {
            return MergeLists(_libraryRepository.GetByMsisdn(msisdn).ToList(),
                              _downloadRepository.GetByMsisdn(msisdn).ToList());
        }

        /// <summary>
        /// Merges a list of downloaded items with a list of Server items
        /// </summary>
        /// <param name="libraryItems"></param>
        /// <param name="downloadItems"></param>
        /// <returns></returns>
        private List<ItemDto> MergeLists(List<LibraryItem> libraryItems, List<DownloadItem> downloadItems)
        {
            List<ItemDto> items = Mapper.Map<List<ItemDto>>(libraryItems);
            foreach (var download in downloadItems)
            {
                ItemDto itemDto = items.FirstOrDefault(i => i.Id == download.Id);
                if (null != itemDto)
                {
                    itemDto.File = true;
                    itemDto.Url = download.Url;
                    itemDto.Image = download.Image;
                    // Downloaded items show the downloaded image as their thumbnail as well.
                    itemDto.Thumbnail = download.Image;
                    itemDto.BtnName = download.BtnName;
                    itemDto.Name = download.Name;
                }
            }
            // Ordering by the bool puts downloaded items (File == true) first. OrderByDescending
            // is stable, so repository order is kept within each group.
            return items.OrderByDescending(i => i.File).ToList();
        }

        /// <summary>
        /// Updates the locally stored downloaded items in Library table with the latest data from server/onboard
        /// </summary>
        /// <param name="items">latest items</param>
        /// <returns></returns>
        private void UpdateLocalLibrary(string msisdn, List<item> items)
        {
            IQueryable<LibraryItem> localItems = _libraryRepository.GetByMsisdn(msisdn);
            foreach (var item in items)
            {
                // Items not yet stored locally are created. Existing ones are overwritten field by
                // field, except Thumbnail, which keeps the locally cached image path.
                LibraryItem localItem = localItems.FirstOrDefault(i => i.Id == item.item_id);
                if (null == localItem)
                {
                    localItem = new LibraryItem {Id = item.item_id, Msisdn = msisdn};
                }
                localItem.ClaimCode = item.claim_code;
                DateTime dt;
                // An unparsable date leaves the previously stored completion date untouched.
                if (DateTime.TryParse(item.date_completed, out dt))
                {
                    localItem.Date_completed = dt;
                }
                localItem.Currency = item.currency;
                localItem.Price = item.price;

                localItem.Desc = item.description;
                localItem.Type = item.item_type;
                localItem.Title = item.name;
                localItem.Tags = item.item_tags;
                localItem.Thumbnail_mime_type = item.image.thumbnail_mime_type;
                localItem.Image = item.image.big;
                localItem.Url = item.url;
                localItem.Genre = item.item_category.Trim();
                localItem.Owner = item.owner;
                localItem.Size = item.file_size;
                // age_range is expected as "min-max", for example "3-12", which gives Minage 3 and
                // Maxage 12. A missing bound, as in "" or "3-", leaves the stored value untouched.
                var ageRange = item.age_range.Split("-".ToCharArray());
                long age;
                if (long.TryParse(ageRange[0], out age))
                {
                    localItem.Minage = age;
                }
                if (ageRange.Length > 1 && long.TryParse(ageRange[1], out age))
                {
                    localItem.Maxage = age;
                }
                localItem.BtnName = "DOWNLOAD";
                localItem.Download = true;
                localItem.Mime = item.item_mime_type;
                // "%2b" is the URL-encoded '+', so msisdn 123 is sent as +123. The claim code is
                // appended with '&' when the Url already has a query string. For example,
                // "a/b?x=1" becomes "a/b?x=1&claimCode=C&msisdn=%2b123".
                var claimCodeStr = "claimCode=" + item.claim_code + "&msisdn=%2b" + msisdn;
                if (localItem.Url.IndexOf("?") != -1)
                {
                    localItem.Url = localItem.Url + "&" + claimCodeStr;
                }
                else
                {
                    localItem.Url = localItem.Url + "?" + claimCodeStr;
                }

                _libraryRepository.SaveOrUpdate(localItem);
            }
            // One commit covers the whole server batch, so items are written together after the
            // loop.
            _libraryRepository.Commit();
        }

        #endregion
    }
}
