/*
 * Checks and repairs page-to-page links during a storage scan, runs the in-memory page cache and
 * the cached-object list, and supplies thin public wrappers, search cleanup, expression variables
 * and list comparers for the engine. TStorageCheckPage validates one link against an in-memory
 * array of page headers. TStorageCheckDirectoryEntry and TStorageMarkIndexPage work on the same
 * arrays to clear broken entries and to queue pages for a later pass. Page holders join a
 * most-recent/least-recent chain through TStorageAddPageToCache, and TStoragePageDataLoaded
 * unloads from the least-recent end while CachedPagesCount exceeds CachedPagesLimit. Objects
 * handed back go through TStorageReturnObject to TStorageAddObjectToCache, which expects the
 * object's RWLock to be held and leaves it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;


internal partial class SolFSEngine
{
    /// <summary>
    /// C runtime allocator; blocks released in this file with free are expected to come from this
    /// malloc, not from the managed heap.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void* malloc(uint p0);

    [DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static void free(void* p0);

    /// <summary>
    /// Atomically decrements the int at p0 and returns the new value; TStorageReturnObject uses it
    /// on OpenRecursive.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe extern static int InterlockedDecrement(int* p0);

    /// <summary>
    /// Confirms that page CheckPageNumber is a real, correctly typed page linked from PageNumber,
    /// using PageHeaders indexed by page number. The header must carry its own number. Except for
    /// page 1, it must also match NeedObjectID (uint.MaxValue matches any) and NeedPageType (65535
    /// matches any), with a nonzero type. LinkPosition then picks the link to confirm: 1 the
    /// header's PageIndex, 2 PreviousPage, 3 NextPage, 4 a count of references inside the page's
    /// data. Any other value keeps the header result.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TStorageCheckPage(StorageStruct* Self, AnyPageHeaderStruct* PageHeaders, byte* PageFlags, uint* PageLinksCount, uint CheckPageNumber, uint PageNumber, uint PagesCount, ushort LinkPosition, ushort NeedPageType, uint NeedObjectID, uint NeedPageIndex, ushort NeedTagID, uint* UncheckedCount, ushort* PageData)
    {
        uint Result;

        // A page number at or past PagesCount fails at once, before PageHeaders is indexed.
        bool retval = CheckPageNumber < PagesCount;

        if (retval)
        {
            AnyPageHeaderStruct* PageHeader = PageHeaders + CheckPageNumber;

            retval = PageHeader->PageNumber == CheckPageNumber && ((CheckPageNumber == 1) ||
            ((PageHeader->ObjectID == NeedObjectID || NeedObjectID == uint.MaxValue) &&
            (PageHeader->ObjectType == NeedPageType || NeedPageType == 65535) && PageHeader->ObjectType != 0));

            if (retval)
            {
                // Page 2 reached from page 1 is accepted even when its PageIndex differs, and each
                // accepted link adds one to that page's entry in PageLinksCount, so the array
                // counts accepted parent links per page.
                if (LinkPosition == 1)
                {
                    retval = PageHeader->PageIndex == PageNumber ||
                    (CheckPageNumber == 2 && PageNumber == 1);

                    if (retval)
                    {
                        PageLinksCount[CheckPageNumber]++;
                    }
                }
                else if (LinkPosition == 2)
                {
                    retval = PageHeader->PreviousPage == PageNumber;
                }
                else if (LinkPosition == 3)
                {
                    retval = PageHeader->NextPage == PageNumber;
                }
                else if (LinkPosition == 4)
                {
                    // Result starts at 1 when page 1 is checked as linked from page 2, so that
                    // pair passes only when the data holds no reference back; every other pair
                    // needs exactly one reference.
                    if (PageNumber == 2 && CheckPageNumber == 1) Result = 1; else Result = 0;

                    // The page's contents are read into the PageData scratch buffer, which must be
                    // large enough for one page.
                    if (TStorageReadFilePage(Self, (NormalPageHeaderStruct*)PageData, CheckPageNumber) == 0)
                    {
                        switch (PageHeader->ObjectType)
                        {
                            case 32:
                            {
                                uint DataEnd, DataSize;

                                // Type 32 pages keep a used-data length as a ushort at byte 32 and
                                // variable-length entries from byte 36; each entry's length is the
                                // ushort at entry+2 and its target page is the uint at entry+8.
                                DataSize = *(ushort*)((byte*)PageData + 32);

                                // Clamping to PageSize keeps a corrupt length from walking past
                                // one page. Example: DataSize 100 with 20-byte entries visits
                                // cursors 36, 56, 76 and 96, then stops at 116.
                                DataEnd = Math.Min((uint)DataSize, (uint)Self->PageSize);

                                for (uint DataCursor = 36; DataCursor < DataEnd; DataCursor += *(ushort*)((byte*)PageData + DataCursor + 2))
                                {
                                    // A zero length would never advance the cursor, so it ends the
                                    // walk.
                                    if (*(ushort*)((byte*)PageData + DataCursor + 2) == 0) break;

                                    if (*(uint*)((byte*)PageData + DataCursor + 8) == PageNumber)
                                    {
                                        Result++;
                                    }
                                }
                            }
                            break;

                            case 33:
                            {
                                // Type 33 pages hold fixed 64-byte entries from byte 36. An entry
                                // counts only when the uint just before it is nonzero, and both
                                // its first uint and the uint 12 bytes in are compared with
                                // PageNumber.
                                byte* Entry = (byte*)PageData + 36;

                                // The entry count is PageDataSize / 64, e.g. 4032 bytes gives 63
                                // entries.
                                for (uint Index = (uint)Self->PageDataSize >> 6; Index > 0; Index--)
                                {
                                    if (*(uint*)(Entry - 4) != 0)
                                    {
                                        if (*(uint*)Entry == PageNumber)
                                        {
                                            Result++;
                                        }

                                        if (*(uint*)(Entry + 12) == PageNumber)
                                        {
                                            Result++;
                                        }
                                    }

                                    Entry += 64;
                                }
                            }
                            break;

                            case 43:
                            {
                                // Type 43 pages are an array of PageDataSize / 4 uint page numbers
                                // from byte 32; the ushort pointer steps by 2, i.e. 4 bytes, per
                                // slot. Example: 4064 bytes gives 1016 slots.
                                uint Index = (uint)Self->PageDataSize >> 2;

                                if (Index > 0)
                                {
                                    ushort* NodePageNumbers = (ushort*)((byte*)PageData + 32);

                                    for (; Index > 0; Index--)
                                    {
                                        if (*(uint*)NodePageNumbers == PageNumber) Result++;

                                        NodePageNumbers += 2;
                                    }
                                }
                            }
                            break;
                        }

                        // Exactly one reference passes; zero or several both fail. Other object
                        // types leave Result at its start value, so they pass only for the page 1
                        // from page 2 pair.
                        retval = Result == 1;
                    }
                }
            }
        }

        return retval;
    }

    /// <summary>
    /// Checks one directory entry stored on page PageNumber and repairs it in place. A zero
    /// ObjectID marks an unused entry, which is accepted untouched. Otherwise the entry's file page
    /// must link back to PageNumber as type 32 with the entry's ObjectID. A nonzero journal file
    /// page must do the same as type 31. A failure zeroes the affected fields, sets bit 2 in
    /// PageFlags[PageNumber] and returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TStorageCheckDirectoryEntry(StorageStruct* Self, DirectoryEntryStruct* Entry, AnyPageHeaderStruct* PageHeaders, byte* PageFlags, uint* PageLinksCount, uint PageNumber, uint PagesCount, uint* UncheckedCount, ushort* PageData)
    {
        uint LinkPage, EntryObjectID;

        bool retval = true;
        EntryObjectID = (*Entry).ObjectID;
        if (EntryObjectID != 0)
        {
            LinkPage = (*Entry).FilePage;
            // An entry with an ID but no file page is dropped by clearing its ObjectID only.
            if (LinkPage == 0)
            {
                retval = false;
                (*Entry).ObjectID = 0;
                PageFlags[PageNumber] |= 2;
            }
            else if (!TStorageCheckPage(Self, PageHeaders, PageFlags, PageLinksCount, LinkPage, PageNumber, PagesCount, 1, 32, EntryObjectID, 0, 65535, UncheckedCount, PageData))
            {
                retval = false;
                (*Entry).ObjectID = 0;
                (*Entry).FilePage = 0;
                PageFlags[PageNumber] |= 2;
            }

            // The journal page is checked after the file page and, on failure, clears all four
            // link fields of the entry.
            LinkPage = (*Entry).JournalFilePage;
            if (LinkPage != 0 && !TStorageCheckPage(Self, PageHeaders, PageFlags, PageLinksCount, LinkPage, PageNumber, PagesCount, 1, 31, (*Entry).ObjectID, 0, 65535, UncheckedCount, PageData))
            {
                retval = false;
                (*Entry).ObjectID = 0;
                (*Entry).FilePage = 0;
                (*Entry).JournalFilePage = 0;
                (*Entry).JournalIndexPage = 0;
                PageFlags[PageNumber] |= 2;
            }
        }
        return retval;
    }

    /// <summary>
    /// For an index page of type 43, sets its header type to 0 and sets bit 2 in its flags, then
    /// queues every page it references for another look. A referenced page is queued only when it
    /// is in range, has a nonzero header type and still has bit 1 set. Queuing clears bit 1 and
    /// adds one to *UncheckedCount, so each page is counted at most once until bit 1 is set again.
    /// </summary>
    internal static unsafe void TStorageMarkIndexPage(StorageStruct* Self, AnyPageHeaderStruct* PageHeaders, byte* PageFlags, uint CheckPageNumber, uint PagesCount, uint* UncheckedCount, ushort* PageData)
    {
        uint Page, Count, Result;

        if (CheckPageNumber != 0 && CheckPageNumber < PagesCount)
        {
            AnyPageHeaderStruct* PageHeader = PageHeaders + CheckPageNumber;

            if (PageHeader->ObjectType == 43 && TStorageReadFilePage(Self, (NormalPageHeaderStruct*)PageData, CheckPageNumber) == 0)
            {
                // Zeroing the type means a second call for the same page fails the type 43 test
                // and does nothing.
                PageHeader->ObjectType = 0;
                PageFlags[CheckPageNumber] |= 2;

                // The uints at bytes 12 and 16 of the page are two further page links, queued
                // under the same test as the slots.
                Page = *((uint*)PageData + 3);
                if (Page != 0)
                {
                    if (Page < PagesCount && PageHeaders[Page].ObjectType != 0 && (PageFlags[Page] & 1) != 0)
                    {
                        (*UncheckedCount)++;
                        PageFlags[Page] &= 254;
                    }
                }

                Page = *((uint*)PageData + 4);
                if (Page != 0)
                {
                    if (Page < PagesCount && PageHeaders[Page].ObjectType != 0 && (PageFlags[Page] & 1) != 0)
                    {
                        (*UncheckedCount)++;
                        PageFlags[Page] &= 254;
                    }
                }

                // Slots start at byte 32 (uint index 8) and advance 4 bytes each because PageData
                // itself moves by two ushorts; PageDataSize / 4 slots are visited, e.g. 1016 for
                // 4064 bytes.
                Count = (uint)Self->PageDataSize >> 2;

                for (Result = Count; Result > 0; Result--)
                {
                    Page = *((uint*)PageData + 8);

                    if (Page != 0)
                    {
                        if (Page < PagesCount && PageHeaders[Page].ObjectType != 0 && (PageFlags[Page] & 1) != 0)
                        {
                            (*UncheckedCount)++;
                            PageFlags[Page] &= 254;
                        }
                    }

                    PageData += 2;
                }
            }
        }
    }

    /// <summary>
    /// Returns -15 without writing *ReadOnly when the storage is not loaded, otherwise 0.
    /// </summary>
    internal static unsafe int TStorageIsReadOnly(StorageStruct* Self, bool* ReadOnly)
    {
        int Result = 0;

        if (Self->IsLoaded == 0)
        {
            Result = -15;
        }
        else
        {
            *ReadOnly = Self->ReadOnly != 0;
        }

        return Result;
    }

    /// <summary>
    /// Stores the value as given; no range check is done here.
    /// </summary>
    internal static unsafe void TStorageSetAutoCompact(StorageStruct* Self, uint Percent)
    {
        Self->CompactThreshold = Percent;
    }

    /// <summary>
    /// Looks up PageNumber in the cached-page list under CacheLock; the answer reflects the moment
    /// of the lookup and can change once the lock is released.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TStorageIsPageOpen(StorageStruct* Self, uint PageNumber)
    {
        PageHolderStruct* Page;

        StoreEnterCriticalSection(Self->CacheLock);
        Page = TPagesListGet(Self->CachedPages, PageNumber, 0);
        StoreLeaveCriticalSection(Self->CacheLock);

        int result;
        if (Page == null) result = 0; else result = 1;

        return result != 0;
    }

    /// <summary>
    /// Writes PageData as a log page, allocating a new page when *LogPageNumber is 0 and
    /// overwriting that page otherwise. When no WorkPageData is passed, a PageSize scratch buffer
    /// comes from malloc and is freed before returning; -19 is returned if that malloc fails.
    /// ObjectType is first copied into MetaPageType, so the written header carries both.
    /// </summary>
    internal static unsafe int TStorageWriteLogPage(StorageStruct* Self, NormalPageHeaderStruct* PageData, NormalPageHeaderStruct* WorkPageData, uint* LogPageNumber)
    {
        NormalPageHeaderStruct* Data;
        int Result;

        if (WorkPageData == null)
        {
            Data = (NormalPageHeaderStruct*)malloc((uint)Self->PageSize);
            if (Data == null)
            {
                return -19;
            }
            WorkPageData = Data;
        }
        else
        {
            Data = null;
        }

        ushort ObjectType;
        uint PageNumber;

        ObjectType = PageData->ObjectType;
        PageData->MetaPageType = ObjectType;

        PageNumber = *LogPageNumber;
        if (PageNumber == 0)
        {
            Result = TStorageInternalAllocPage(Self, ObjectType, LogPageNumber, PageData, WorkPageData, true);
        }
        else
        {
            Result = TStorageWriteFilePage(Self, PageData, PageNumber);
        }

        /* Free temporary WorkPage */
        if (Data != null) free((void*)Data);

        return Result;
    }

    /// <summary>
    /// Sets *PageNumber to a free page, or leaves it at 0. The free list is used when it has
    /// entries. When the list is empty and FirstEmptyPage still holds 0xFFFFFFFF, the index pages
    /// are retrieved and the test repeats, stopping on any nonzero result. Any other FirstEmptyPage
    /// value ends with 0 and *PageNumber still 0.
    /// </summary>
    internal static unsafe int TStorageFindEmptyPage(StorageStruct* Self, uint* PageNumber, NormalPageHeaderStruct* PageData)
    {
        int Result = 0;
        *PageNumber = 0;

        do
        {
            if (Self->EmptyPageListCount > 0)
            {
                Result = TStorageFindFirstEmptyPage(Self, PageNumber);
                break;
            }
            else if (Self->FirstEmptyPage == 0xFFFFFFFF)
            {
                Result = TStorageRetriveIndexPages(Self, false, 0);
                continue;
            }
            break;
        }
        while (Result == 0);

        return Result;
    }


    /// <summary>
    /// Retrieves index pages with the true flag only while FirstEmptyPage is 0xFFFFFFFF; otherwise
    /// returns 0 without work.
    /// </summary>
    internal static unsafe int TStorageRetriveFirstUsedPagesCount(StorageStruct* Self)
    {
        int Result = 0;

        if (Self->FirstEmptyPage == 0xFFFFFFFF)
        {
            Result = TStorageRetriveIndexPages(Self, true, 0);
        }

        return Result;
    }

    /// <summary>
    /// Evicts least-recently-used page holders under CacheLock until CachedPagesCount is within
    /// CachedPagesLimit. PageDataLoadedCritical makes a nested call during a pass return 0 at once.
    /// Each holder is detached from the front of the chain, has bit 128 cleared and is unloaded
    /// with true; the count itself is not changed in this method. If unloading fails, the holder
    /// goes back to the front with bit 128 restored, and the error is returned.
    /// </summary>
    internal static unsafe int TStoragePageDataLoaded(StorageStruct* Self)
    {
        PageHolderStruct* pPage, cPage;
        int Result = 0;

        StoreEnterCriticalSection(Self->CacheLock);
        if (Self->PageDataLoadedCritical == 0)
        {
            Self->PageDataLoadedCritical = 1;

            while (true)
            {
                // The pass also stops when the least-recent pointer equals the address 159 uints
                // into the storage struct, the same address TStorageAddPageToCache stores as a new
                // holder's next link.
                if (Self->CachedPagesCount <= Self->CachedPagesLimit ||
                Self->CachedPagesLeastRecent == (PageHolderStruct*)((uint*)Self + 159))
                {
                    break;
                }

                cPage = (PageHolderStruct*)Self->CachedPagesLeastRecent;
                pPage = (PageHolderStruct*)cPage->MRUNextPageHolder;

                pPage->MRUPreviousPageHolder = (PageHolderStruct*)((uint*)Self + 149);
                Self->CachedPagesLeastRecent = pPage;
                cPage->MRUNextPageHolder = null;
                cPage->MRUPreviousPageHolder = null;
                // The mask 0xFF7F clears only bit 128, the in-chain flag tested by
                // TStorageAddPageToCache.
                cPage->PageHolderFlags &= Convert.ToUInt16(Convert.ToInt32(unchecked((short)0xFF7F)) & 0xFFFF);
                Result = TStorageUnloadPageData(Self, cPage, true);
                // The holder is relinked where it was removed, and the pass stops instead of
                // retrying the same holder.
                if (!(Result == 0))
                {
                    pPage->MRUPreviousPageHolder = cPage;
                    cPage->MRUPreviousPageHolder = (PageHolderStruct*)((uint*)Self + 149);
                    cPage->MRUNextPageHolder = pPage;
                    Self->CachedPagesLeastRecent = cPage;
                    cPage->PageHolderFlags |= 128;
                    break;
                }
            }

            Self->PageDataLoadedCritical = 0;
        }
        StoreLeaveCriticalSection(Self->CacheLock);

        return Result;
    }

    /// <summary>
    /// Appends a holder at the most-recent end unless bit 128 shows it is already chained, then
    /// evicts if the count is over the limit. A holder already chained keeps its place and is not
    /// moved to the recent end. The address 159 uints into the storage struct becomes the new
    /// holder's next link.
    /// </summary>
    internal static unsafe void TStorageAddPageToCache(StorageStruct* Self, PageHolderStruct* Page)
    {
        if ((Page->PageHolderFlags & 128) == 0)
        {
            PageHolderStruct* pPage = (PageHolderStruct*)Self->CachedPagesMostRecent;
            Page->MRUPreviousPageHolder = pPage;
            Page->MRUNextPageHolder = (PageHolderStruct*)((uint*)Self + 159);
            Self->CachedPagesMostRecent = Page;
            pPage->MRUNextPageHolder = Page;
            Page->PageHolderFlags |= 128;

            if (Self->CachedPagesCount > Self->CachedPagesLimit)
            {
                TStoragePageDataLoaded(Self);
            }
        }
    }

    /// <summary>
    /// Drops every holder it can by running the eviction pass with a limit of 0, then restores the
    /// previous limit even if unloading failed. Holding CacheLock across the swap keeps the zero
    /// limit from being seen by other threads that take that lock.
    /// </summary>
    internal static unsafe int TStorageEmptyCache(StorageStruct* Self)
    {
        StoreEnterCriticalSection(Self->CacheLock);

        int Limit = Self->CachedPagesLimit;
        Self->CachedPagesLimit = 0;
        int Result = TStoragePageDataLoaded(Self);
        Self->CachedPagesLimit = Limit;

        StoreLeaveCriticalSection(Self->CacheLock);

        return Result;
    }

    /// <summary>
    /// Reports the cache size in bytes, e.g. a limit of 256 pages of 4096 bytes gives 1048576;
    /// always returns 0.
    /// </summary>
    internal static unsafe int TStorageGetPageCacheSize(StorageStruct* Self, uint* CacheSize)
    {
        *CacheSize = (uint)(Self->CachedPagesLimit * Self->PageSize);
        return 0;
    }

    /// <summary>
    /// Converts bytes to whole pages, rounding down, with a floor of 4 pages, then evicts at once
    /// down to the new limit. Example: 10000 bytes with 4096-byte pages gives 2, raised to 4.
    /// </summary>
    internal static unsafe int TStorageSetPageCacheSize(StorageStruct* Self, uint CacheSize)
    {
        uint Pages = CacheSize / (uint)Self->PageSize;

        Self->CachedPagesLimit = (int)Pages;
        if ((int)Pages < 4) Self->CachedPagesLimit = 4;

        return TStoragePageDataLoaded(Self);
    }

    /// <summary>
    /// Does nothing and reports success.
    /// </summary>
    internal static unsafe int TStorageUpdatePageHolder(StorageStruct* Self, PageHolderStruct* Page)
    {
        return 0;
    }

    /// <summary>
    /// For a page whose type is neither 0 nor the journal page type, asks TStorageCheckPageLink to
    /// confirm the previous link and the next link. The previous link uses mode 1 and is checked
    /// only when the page has tag data; the next link uses mode 2. Their results are ignored and 0
    /// is returned.
    /// </summary>
    internal static unsafe int TStorageCheckPageLinks(StorageStruct* Self, PageHolderStruct* Page, TransactionStruct* Transaction)
    {
        uint LinkedPage;
        FilePageHeaderStruct* PageData = (FilePageHeaderStruct*)Page->PageData;

        ushort ObjectType = PageData->ObjectType;
        if (ObjectType != 0 && ObjectType != (ushort)Self->JournalPageType)
        {
            LinkedPage = PageData->PreviousPage;
            if (LinkedPage != 0 && PageData->TagDataLength > 0)
            {
                TStorageCheckPageLink(Self, LinkedPage, Page->PageNumber, 1, Transaction);
            }

            LinkedPage = PageData->NextPage;
            if (LinkedPage != 0)
            {
                TStorageCheckPageLink(Self, LinkedPage, Page->PageNumber, 2, Transaction);
            }
        }

        return 0;
    }

    /// <summary>
    /// Writes no data; it only marks the holder with bits 2 and 64, or returns -17 on a read-only
    /// storage with the flags unchanged.
    /// </summary>
    internal static unsafe int TStorageWritePage(StorageStruct* Self, PageHolderStruct* Page, TransactionStruct* Transaction)
    {
        int Result = 0;

        if (Self->ReadOnly != 0)
        {
            Result = -17;
        }
        else
        {
            Page->PageHolderFlags |= 2 | 64;
        }

        return Result;
    }

    /// <summary>
    /// Hands the page to the internal return with both of its trailing flags set to true.
    /// </summary>
    internal static unsafe void TStorageReturnPage(StorageStruct* Self, PageHolderStruct* Page, int* Result)
    {
        TStorageInternalReturnPage(Self, Page, Result, true, true);
    }

    /// <summary>
    /// Does nothing and reports success.
    /// </summary>
    internal static unsafe int TStorageCleanLog(StorageStruct* Self)
    {
        return 0;
    }

    /// <summary>
    /// Releases an object and every object chained after it through NextInterposer, decrementing
    /// OpenRecursive and offering each to the object cache. TStorageAddObjectToCache always leaves
    /// the object's RWLock, so each lock is entered here first. The exception is the first object
    /// when UnLock is true, whose lock the caller must already hold.
    /// </summary>
    internal static unsafe void TStorageReturnObject(StorageStruct* Self, StorageObjectStruct* Object, [MarshalAs(UnmanagedType.U1)] bool UnLock)
    {
        StorageObjectStruct* nObject;
        StorageObjectStruct* Current = Object;

        if (Object != null)
        {
            do
            {
                // The next link is read before the object can be placed in the cache.
                nObject = Object->NextInterposer;

                if (UnLock == false || Object != Current)
                {
                    StoreEnterCriticalSection(Object->RWLock);
                }

                InterlockedDecrement((int*)(&Object->OpenRecursive));

                // Object->Storage is used rather than Self, so each interposer goes to its own
                // storage's cache.
                TStorageAddObjectToCache(Object->Storage, Object);

                Object = nObject;
            }
            while (Object != null);
        }
    }

    /// <summary>
    /// Under ObjectsCachingLock, appends the object to the least-used list only when OpenRecursive
    /// and RefCount are both 0 and bit 512 shows it is not already listed; bit 512 then stays set.
    /// The address 78 uints into the storage struct becomes its next link. The caller must hold
    /// Object-&gt;RWLock, which is left at the end whether or not the object was listed.
    /// </summary>
    internal static unsafe void TStorageAddObjectToCache(StorageStruct* Self, StorageObjectStruct* Object)
    {
        StoreEnterCriticalSection(Self->ObjectsCachingLock);

        if (Object->OpenRecursive == 0 && Object->RefCount == 0 && ((Object->Flags & 512) == 0))
        {
            StorageObjectStruct* PrevObject = (StorageObjectStruct*)Self->LeastUsedCachedStorageObject;
            Object->PrevLeastUsed = PrevObject;
            Object->NextLeastUsed = (StorageObjectStruct*)((uint*)Self + 78);
            Self->LeastUsedCachedStorageObject = Object;
            PrevObject->NextLeastUsed = Object;
            Object->Flags |= 512;
        }

        StoreLeaveCriticalSection(Self->ObjectsCachingLock);

        StoreLeaveCriticalSection(Object->RWLock);
    }

    /// <summary>
    /// Returns -15 when the storage is not loaded; otherwise calls the internal lookup with zero
    /// for the two numeric arguments and false for the flag before FollowLastLink.
    /// </summary>
    internal static unsafe int TStorageGetObject(StorageStruct* Self, char* FileName, StorageObjectStruct** Object, [MarshalAs(UnmanagedType.U1)] bool FollowLastLink, TransactionStruct* Transaction)
    {
        int Result;

        if (Self->IsLoaded == 0)
        {
            Result = -15;
            return Result;
        }

        Result = TStorageInternalGetObject(Self, FileName, Object, 0, 0, false, FollowLastLink, Transaction);

        return Result;
    }

    /// <summary>
    /// Calls the extended check with its flag set to false.
    /// </summary>
    internal static unsafe int TStorageFileExists(StorageStruct* Self, char* FileName, bool* Exists)
    {
        int Result;

        Result = TStorageFileExistsEx(Self, FileName, false, Exists);

        return Result;
    }

    /// <summary>
    /// Directories and files are removed by the same TStorageDeleteObject call, as in
    /// TStorageDeleteFile.
    /// </summary>
    internal static unsafe int TStorageDeleteDirectory(StorageStruct* Self, char* Directory)
    {
        int Result;

        Result = TStorageDeleteObject(Self, Directory);

        return Result;
    }

    internal static unsafe int TStorageDeleteFile(StorageStruct* Self, char* FileName)
    {
        int Result;

        Result = TStorageDeleteObject(Self, FileName);

        return Result;
    }

    /// <summary>
    /// The last argument of the internal time calls is a mask choosing the times: 1 creation, 2
    /// modification, 4 last access, 7 all three. Unused outputs are passed as null and unused
    /// inputs as 0.
    /// </summary>
    internal static unsafe int TStorageGetCreationTime(StorageStruct* Self, char* FileName, double* Time)
    {
        int Result;

        Result = TStorageInternalGetFileTimes(Self, FileName, Time, null, null, 1);

        return Result;
    }

    internal static unsafe int TStorageSetCreationTime(StorageStruct* Self, char* FileName, double NewTime)
    {
        int Result;

        Result = TStorageInternalSetFileTimes(Self, FileName, NewTime, 0, 0, 1);

        return Result;
    }

    internal static unsafe int TStorageGetModificationTime(StorageStruct* Self, char* FileName, double* Time)
    {
        int Result;

        Result = TStorageInternalGetFileTimes(Self, FileName, null, Time, null, 2);

        return Result;
    }

    internal static unsafe int TStorageSetModificationTime(StorageStruct* Self, char* FileName, double NewTime)
    {
        int Result;

        Result = TStorageInternalSetFileTimes(Self, FileName, 0, NewTime, 0, 2);

        return Result;
    }

    internal static unsafe int TStorageGetLastAccessTime(StorageStruct* Self, char* FileName, double* Time)
    {
        int Result;

        Result = TStorageInternalGetFileTimes(Self, FileName, null, null, Time, 4);

        return Result;
    }

    internal static unsafe int TStorageSetLastAccessTime(StorageStruct* Self, char* FileName, double NewTime)
    {
        int Result;

        Result = TStorageInternalSetFileTimes(Self, FileName, 0, 0, NewTime, 4);

        return Result;
    }

    internal static unsafe int TStorageGetFileTimes(StorageStruct* Self, char* FileName, double* Creation, double* Modification, double* LastAccess)
    {
        int Result;

        Result = TStorageInternalGetFileTimes(Self, FileName, Creation, Modification, LastAccess, 7);

        return Result;
    }

    internal static unsafe int TStorageSetFileTimes(StorageStruct* Self, char* FileName, double Creation, double Modification, double LastAccess)
    {
        int Result;

        Result = TStorageInternalSetFileTimes(Self, FileName, Creation, Modification, LastAccess, 7);

        return Result;
    }

    /// <summary>
    /// Returns -24 unless TagID lies in 32768..53247 and TagDataSize fits in PageSize - 48 bytes.
    /// Adding 32768 in 16 bits maps 32768 to 0 and 53247 to 20479, while IDs below 32768 land at
    /// 32768 or more. With 4096-byte pages the largest size is 4048.
    /// </summary>
    internal static unsafe int TStorageCheckFileTag(StorageStruct* Self, ushort TagID, uint TagDataSize)
    {
        int Result = 0;

        if ((ushort)(TagID + 32768) > 20479 || TagDataSize > (uint)(Self->PageSize - 48)) Result = -24;

        return Result;
    }

    /// <summary>
    /// Expression variable callbacks read the evaluation context as uints: the file name from index
    /// 4, the path from index 3 and the attribute bits from index 7. Each stores its result into
    /// the node's value.
    /// </summary>
    internal static unsafe int _VarFileName(void* EvaluationContext, ExprNodeStruct* Node)
    {
        return TExprValueAssignString(&Node->Value, *((int*)EvaluationContext + 4), true);
    }

    internal static unsafe int _VarPath(void* EvaluationContext, ExprNodeStruct* Node)
    {
        return TExprValueAssignString(&Node->Value, *((int*)EvaluationContext + 3), true);
    }

    /// <summary>
    /// Tests bit 1 of the attribute word; the other flag callbacks test bits 2, 32, 16 and 8 the
    /// same way and always return 0.
    /// </summary>
    internal static unsafe int _VarIsFile(void* EvaluationContext, ExprNodeStruct* Node)
    {
        if ((*((uint*)EvaluationContext + 7) & 1) != 0)
        {
            TExprValueAssignTrue(&Node->Value);
        }
        else
        {
            TExprValueAssignFalse(&Node->Value);
        }

        return 0;
    }

    internal static unsafe int _VarIsDirectory(void* EvaluationContext, ExprNodeStruct* Node)
    {
        if ((*((uint*)EvaluationContext + 7) & 2) != 0)
        {
            TExprValueAssignTrue(&Node->Value);
        }
        else
        {
            TExprValueAssignFalse(&Node->Value);
        }

        return 0;
    }

    internal static unsafe int _VarIsLink(void* EvaluationContext, ExprNodeStruct* Node)
    {
        if ((*((uint*)EvaluationContext + 7) & 32) != 0)
        {
            TExprValueAssignTrue(&Node->Value);
        }
        else
        {
            TExprValueAssignFalse(&Node->Value);
        }

        return 0;
    }

    /// <summary>
    /// Clears the value, then sets its type word to 4 and stores the attribute word, zero-extended
    /// to 64 bits, 24 bytes into the node.
    /// </summary>
    internal static unsafe int _VarAttributes(void* EvaluationContext, ExprNodeStruct* Node)
    {
        ExprValueStruct* Value;

        Value = &Node->Value;
        TExprValueClear(Value);
        *(uint*)Value = 4;
        *(ulong*)((uint*)Node + 6) = (ulong)(*((uint*)EvaluationContext + 7));

        return 0;
    }

    internal static unsafe int _VarIsEncrypted(void* EvaluationContext, ExprNodeStruct* Node)
    {
        if ((*((uint*)EvaluationContext + 7) & 16) != 0)
        {
            TExprValueAssignTrue(&Node->Value);
        }
        else
        {
            TExprValueAssignFalse(&Node->Value);
        }

        return 0;
    }

    internal static unsafe int _VarIsCompressed(void* EvaluationContext, ExprNodeStruct* Node)
    {
        if ((*((uint*)EvaluationContext + 7) & 8) != 0)
        {
            TExprValueAssignTrue(&Node->Value);
        }
        else
        {
            TExprValueAssignFalse(&Node->Value);
        }

        return 0;
    }

    /// <summary>
    /// Same layout with type word 3 and a double from StoreNow; _VarToday uses StoreToday.
    /// </summary>
    internal static unsafe int _VarNow(void* EvaluationContext, ExprNodeStruct* Node)
    {
        ExprValueStruct* Value;

        Value = &Node->Value;
        TExprValueClear(Value);
        *(uint*)Value = 3;
        *(double*)((uint*)Node + 6) = StoreNow();

        return 0;
    }

    internal static unsafe int _VarToday(void* EvaluationContext, ExprNodeStruct* Node)
    {
        ExprValueStruct* Value;

        Value = &Node->Value;
        TExprValueClear(Value);
        *(uint*)Value = 3;
        *(double*)((uint*)Node + 6) = StoreToday();

        return 0;
    }

    /// <summary>
    /// Properties mask 3 sets user and group; TStorageSetFileMode uses mask 4 for the mode alone.
    /// </summary>
    internal static unsafe int TStorageSetFileUserGroup(StorageStruct* Self, char* FileName, uint UserID, uint GroupID)
    {
        int Result;

        Result = TStorageInternalSetFileProperties(Self, FileName, UserID, GroupID, 0, 3);

        return Result;
    }

    internal static unsafe int TStorageSetFileMode(StorageStruct* Self, char* FileName, uint FileMode)
    {
        int Result;

        Result = TStorageInternalSetFileProperties(Self, FileName, 0, 0, FileMode, 4);

        return Result;
    }

    /// <summary>
    /// Returns the next match. A missing enumerator gives -12, and any -12 closes the search, so
    /// its state is released as soon as the end is reached.
    /// </summary>
    internal static unsafe int TStorageFindNext(StorageStruct* Self, StorageSearchStruct* Search)
    {
        int Result;

        StorageEnumeratorStruct* Enumerator = Search->Enumerator;

        if (Enumerator != null)
        {
            Result = TStorageEnumeratorGetNext(Enumerator, Search);
        }
        else
        {
            Result = -12;
        }

        if (Result == -12) TStorageFindClose(Self, Search);

        return Result;
    }

    /// <summary>
    /// Destroys the enumerator and frees both masks, nulling each pointer, so a second call finds
    /// nothing left and still returns 0.
    /// </summary>
    internal static unsafe int TStorageFindClose(StorageStruct* Self, StorageSearchStruct* Search)
    {
        void* Value;
        StorageEnumeratorStruct* Enumerator;

        Enumerator = Search->Enumerator;
        if (Enumerator != null)
        {
            TStorageEnumeratorClose(Enumerator);
            TStorageEnumeratorDestroy(Enumerator);
        }

        Search->Enumerator = null;

        Value = (void*)Search->MaskSpec;
        if (Value != null)
        {
            free(Value);
            Search->MaskSpec = null;
        }

        Value = (void*)Search->MaskName;
        if (Value != null)
        {
            free(Value);
            Search->MaskName = null;
        }

        return 0;
    }

    /// <summary>
    /// Behaves like TStorageFindNext, including closing the search on -12.
    /// </summary>
    internal static unsafe int TStorageFindByQueryNext(StorageStruct* Self, StorageSearchStruct* Search)
    {
        int Result;
        StorageEnumeratorStruct* Enumerator;

        Enumerator = Search->Enumerator;

        if (Enumerator != null)
        {
            Result = TStorageEnumeratorGetNext(Enumerator, Search);
        }
        else
        {
            Result = -12;
        }

        if (Result == -12) TStorageFindClose(Self, Search);

        return Result;
    }

    internal static unsafe int TStorageFindByQueryClose(StorageStruct* Self, StorageSearchStruct* Search)
    {
        return TStorageFindClose(Self, Search);
    }

    /// <summary>
    /// Orders change records by ChangeID (second uint) and then ObjectID (first uint). Example:
    /// ObjectID 9 with ChangeID 2 sorts before ObjectID 1 with ChangeID 3.
    /// </summary>
    internal static unsafe int TChangeNotificationsListCompareItems(void* Item1, void* Item2)
    {
        uint ObjectID2, ObjectID1, ChangeID2, ChangeID1;

        ChangeID1 = *((uint*)Item1 + 1);
        ChangeID2 = *((uint*)Item2 + 1);
        ObjectID1 = *(uint*)Item1;
        ObjectID2 = *(uint*)Item2;

        if (ChangeID1 < ChangeID2) return -1; else if (ChangeID1 > ChangeID2) return 1;
        if (ObjectID1 < ObjectID2) return -1; else if (ObjectID1 > ObjectID2) return 1;

        return 0;
    }

    /// <summary>
    /// Clears and frees the notifier list, frees both path strings when set, then frees the record
    /// itself, so Change must not be used afterwards.
    /// </summary>
    internal static unsafe void TStorageFreeChange(StorageChangeStruct* Change)
    {
        void* Value;
        ListStruct* ObjectNotifiers;

        ObjectNotifiers = Change->ObjectNotifiers;

        if (ObjectNotifiers != null)
        {
            TListClear(ObjectNotifiers);
            free((void*)ObjectNotifiers);
        }

        Value = (void*)Change->FilePath;
        if (Value != null)
        {
            free(Value);
        }

        Value = (void*)Change->UpdatedFilePath;
        if (Value != null)
        {
            free(Value);
        }

        free((void*)Change);
    }

    /// <summary>
    /// Only tag IDs 1, 2 and 5 are detachable.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TStorageIsTagDetachable(ushort TagID)
    {
        bool retval = false;

        switch (TagID)
        {
            case 1:
            case 2:
            case 5:
            retval = true;

            break;

            default:
            break;
        }

        return retval;
    }

    /// <summary>
    /// Frees the blob when present and then the tag itself.
    /// </summary>
    internal static unsafe void TNamedTagDestroy(NamedTagStruct* Self)
    {
        void* Value = (void*)Self->Blob;
        if (Value != null)
        {
            free(Value);
        }

        free((void*)Self);
    }

    /// <summary>
    /// Orders named tags by the ushort 4 bytes into each item; equal IDs compare as 0.
    /// </summary>
    internal static unsafe int TNamedTagsListCompareItems(void* Item1, void* Item2)
    {
        ushort TagID2, TagID1;

        TagID1 = *(ushort*)((uint*)Item1 + 1);
        TagID2 = *(ushort*)((uint*)Item2 + 1);

        if ((uint)TagID1 < (uint)TagID2) return -1; else if ((uint)TagID1 > (uint)TagID2) return 1;

        return 0;
    }

    /// <summary>
    /// Under the transaction lock, sets RefCount to 0, frees the object's path and its Dir holder
    /// along with the block that holder's first field points to. It then removes the object from
    /// the list at int index 4 of the transaction; only the first occurrence is removed.
    /// </summary>
    internal static unsafe void TTransactionDeleteObject(TransactionStruct* Self, StorageObjectStruct* Object)
    {
        void* Value;
        ObjectHolderStruct* _Object;

        StoreEnterCriticalSection(Self->Lock);

        Object->RefCount = 0;

        Value = (void*)Object->Path;
        if (Value != null)
        {
            free(Value);
            Object->Path = null;
        }

        _Object = (ObjectHolderStruct*)Object->Dir;
        if (_Object != null)
        {
            Value = *(void**)_Object;
            if (Value != null)
            {
                free(Value);
            }
            free((void*)_Object);
            Object->Dir = null;
        }

        int Index = TListIndexOf(*((int*)Self + 4), (void*)Object);
        if (Index >= 0)
        {
            TListDelete(*((int*)Self + 4), Index);
        }

        StoreLeaveCriticalSection(Self->Lock);
    }

    /// <summary>
    /// Adds each page number to the list at int index 16 of the transaction, stopping at the first
    /// nonzero error, which is returned. The counter at int index 17 is raised by the full
    /// PageCount in either case. A PageCount of 0 or less adds nothing and returns 0.
    /// </summary>
    internal static unsafe int TTransactionAddAllocatedPages(TransactionStruct* Self, uint* PageNumbers, int PageCount)
    {
        int i;

        int e = 0;

        i = 0;
        if (0 < PageCount)
        {
            while (e == 0)
            {
                e = TListAdd(*((int*)Self + 16), (int)PageNumbers[i], 0);

                i = i + 1;

                if (i >= PageCount) break;
            }
        }

        *((int*)Self + 17) = *((int*)Self + 17) + PageCount;

        return e;
    }
}
