using System;
using System.Collections.Generic;
using Intel.OBRORIO.DTO;

namespace Intel.OBRORIO.Infrastructure.Services
{
    public interface ILibraryService
    {
        /// <summary>
        /// fromServer forces a server fetch. LibraryViewModel treats a null result payload as a
        /// failed fetch.
        /// </summary>
        void GetLibraryAsync(EventHandler<ServiceResult<IList<ItemDto>>> callback, int storeId, string msisdn, bool fromServer = false);
        void DownloadItemAsync(EventHandler<ServiceResult<byte[]>> callback, string itemUrl, EventHandler<int> progressCallback = null);
        byte[] DownloadItem(string itemUrl);
        bool CanDownload(long itemId);
        ItemDto ExistingDownload(long itemId, string msisdn);
        ItemDto AddDownload(ItemDto newItem);
        bool DeleteDownload(long itemId, string msisdn);
        /// <summary>
        /// LibraryViewModel sets this to the number of items without a local thumbnail, and each
        /// failed thumbnail load decrements it.
        /// </summary>
        void SetPendingWrites(int numToWrite);
        void DecrementPendingWrites();
        void StoreCachedImage(long itemId, string relativeImagePath);
        void StoreCachedImages(List<ItemDto> items);
    }
}
