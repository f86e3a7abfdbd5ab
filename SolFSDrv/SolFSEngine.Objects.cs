/*
 * Low-level helpers for the storage engine's in-memory records, which are all reached through raw
 * byte offsets rather than typed fields. Several list kinds (data clusters, object holders,
 * storage objects, pages) share the ListStruct prefix: the item array at +0, the count at +4, the
 * capacity at +8, a flag byte at +12 and a compare routine at +16. That shared prefix lets them be
 * cleared and freed through TListClear. Objects, page holders and data clusters use interlocked
 * use counters. Objects move out of the storage cache while in use and back in when released.
 * TStorageSwapData and TStorageSwapDirectoryEntry flip the byte order of whole on-disk pages in
 * place, and the setters guard storage options behind state bytes.
 */
using System;
using System.Runtime.InteropServices;

internal partial class SolFSEngine
{
/// <summary>
/// Atomically bumps the cluster's use count at +36; every call must be balanced by one
/// TDataClusterUnUse.
/// </summary>
internal static unsafe void TDataClusterUse(DataClusterStruct* Self)
{
InterlockedIncrement(((int*)((int)Self + 36)));
}

/// <summary>
/// Drops one use. When the count hits zero, a cluster whose flag bit 2 at +40 is set is saved
/// before it is destroyed. After that Self must not be touched. A nonzero *Result is kept, so the
/// first error seen by a chain of calls wins.
/// </summary>
internal static unsafe void TDataClusterUnUse(DataClusterStruct* Self, int* Result)
{
int LLocResult = 0;
if (InterlockedDecrement(((int*)((int)Self + 36))) == 0)
  {
  if ((*(((int*)((int)Self + 40))) & 2) != 0) LLocResult = TDataClusterSave(Self);
  TDataClusterDestroy(Self);
  }
if (*Result == 0) *Result = LLocResult;
}

/// <summary>
/// Allocates the 80-byte cluster list and zeroes the item pointer, count and capacity. The flag
/// byte at +12 starts at 1 here, while TListCreate starts it at 0.
/// </summary>
internal static unsafe DataClustersListStruct* TDataClustersListCreate()
{
DataClustersListStruct* Pointer;
Pointer = ((DataClustersListStruct*)malloc(80));
if (Pointer != null)
  {
  *((int*)Pointer) = 0;
  *((int*)((int)Pointer + 4)) = 0;
  *((int*)((int)Pointer + 8)) = 0;
  *((sbyte*)((int)Pointer + 12)) = 1;
  *((int*)((int)Pointer + 16)) = rw;
  }
return Pointer;
}

/// <summary>
/// The list frees only its item array via TListClear, not the clusters the items point to.
/// </summary>
internal static unsafe void TDataClustersListDestroy(DataClustersListStruct* Self)
{
TListClear(((ListStruct*)Self));
free(Self);
}

/// <summary>
/// Orders items by the unsigned 64-bit value at the start of each item. For example, a stored -1
/// reads as 2^64-1 and sorts after 5.
/// </summary>
internal static unsafe int TDataClustersListCompareItems(void* Item1, void* Item2)
{
ulong L1;
ulong L2;
L1 = ((ulong)(*((long*)Item1)));
L2 = ((ulong)(*((long*)Item2)));
if (L1 < L2)
  {
  return -1;
  }
else if (L1 > L2)
  {
  return 1;
  }
else return 0;
}

/// <summary>
/// Three cases. If Object is the enumerator's own embedded object at Self+40, only the critical
/// section whose handle is at +76 is left. If it equals the pointer kept at +8, nothing happens.
/// Otherwise its use count at +40 drops and it goes back into the cache of the storage at +0.
/// </summary>
internal static unsafe void TStorageEnumeratorUnlockObject(StorageEnumeratorStruct* Self, ObjectHolderStruct* Holder, StorageObjectStruct* Object)
{
if ((int)Object == ((int)Self + 40))
  {
  StoreLeaveCriticalSection(*(((int*)((int)Self + 76))));
  }
else if ((int)Object != *(((int*)((int)Self + 8))))
  {
  InterlockedDecrement(((int*)((int)Object + 40)));
  TStorageAddObjectToCache(*((int*)Self), Object);
  }
}

/// <summary>
/// Returns the 64-bit position held at +24 as unsigned.
/// </summary>
internal static unsafe ulong TStorageFileHandlerPosition(StorageFileHandlerStruct* Self)
{
return ((ulong)(*((long*)((int)Self + 24))));
}

/// <summary>
/// The time wrappers pass a mask bit (1 creation, 2 modification, 4 last access) selecting one of
/// three slots. The other slots get null or 0.
/// </summary>
internal static unsafe int TStorageFileHandlerGetCreationTime(StorageFileHandlerStruct* Self, double* Time)
{
return TStorageFileHandlerGetTimes(Self, (uint)(1u), Time, null, null);
}

internal static unsafe int TStorageFileHandlerSetCreationTime(StorageFileHandlerStruct* Self, double NewTime)
{
return TStorageFileHandlerSetTimes(Self, (uint)(1u), NewTime, ((double)(0)), ((double)(0)));
}

internal static unsafe int TStorageFileHandlerGetModificationTime(StorageFileHandlerStruct* Self, double* Time)
{
return TStorageFileHandlerGetTimes(Self, (uint)(2u), null, Time, null);
}

internal static unsafe int TStorageFileHandlerSetModificationTime(StorageFileHandlerStruct* Self, double NewTime)
{
return TStorageFileHandlerSetTimes(Self, (uint)(2u), ((double)(0)), NewTime, ((double)(0)));
}

internal static unsafe int TStorageFileHandlerGetLastAccessTime(StorageFileHandlerStruct* Self, double* Time)
{
return TStorageFileHandlerGetTimes(Self, (uint)(4u), null, null, Time);
}

internal static unsafe int TStorageFileHandlerSetLastAccessTime(StorageFileHandlerStruct* Self, double NewTime)
{
return TStorageFileHandlerSetTimes(Self, (uint)(4u), ((double)(0)), ((double)(0)), NewTime);
}

/// <summary>
/// Base 20-byte list: items, count and capacity zeroed, flag byte 0, and rx stored as the compare
/// routine at +16.
/// </summary>
internal static unsafe ListStruct* TListCreate()
{
ListStruct* Pointer;
Pointer = ((ListStruct*)malloc(20));
if (Pointer != null)
  {
  *((int*)Pointer) = 0;
  *((int*)((int)Pointer + 4)) = 0;
  *((int*)((int)Pointer + 8)) = 0;
  *((sbyte*)((int)Pointer + 12)) = 0;
  *((int*)((int)Pointer + 16)) = rx;
  }
return Pointer;
}

/// <summary>
/// Frees the item array and the list record but never the items themselves.
/// </summary>
internal static unsafe void TListDestroy(ListStruct* Self)
{
TListClear(Self);
free(Self);
}

/// <summary>
/// Growth step depends on the current capacity: above 64 it adds a quarter, above 8 it adds 16,
/// otherwise 4. Traced: 0→4→8→12→28, and 64→80→100.
/// </summary>
internal static unsafe int TListGrow(ListStruct* Self)
{
int Delta;
int LLocResult;
Delta = ((*((int*)((int)Self + 8)) > 64) ? (*((int*)((int)Self + 8)) / 4) : ((*((int*)((int)Self + 8)) > 8) ? 16 : 4));
LLocResult = TListSetCapacity(Self, *((int*)((int)Self + 8)) + Delta);
return LLocResult;
}

/// <summary>
/// Default ordering compares the item pointers themselves as unsigned addresses, not the data they
/// point to.
/// </summary>
internal static unsafe int TListCompareItems(void* Item1, void* Item2)
{
if ((uint)Item1 < (uint)Item2)
  return -1;
else if ((uint)Item1 > (uint)Item2)
  return 1;
return 0;
}

/// <summary>
/// After the count drops to zero, the array is freed only if capacity is nonzero. Pointer and
/// capacity are then both zeroed, so a second Clear is a no-op.
/// </summary>
internal static unsafe void TListClear(ListStruct* Self)
{
TListSetCount(Self, 0);
if (0 != *((int*)((int)Self + 8)))
  {
  free((void*)(*((int*)Self)));
  *((int*)Self) = 0;
  *((int*)((int)Self + 8)) = 0;
  }
}

/// <summary>
/// An out-of-range index is ignored silently. Otherwise later slots shift down one place. With
/// count 5 and index 1, count becomes 4 and 3 pointers (12 bytes) move from slot 2 into slot 1. The
/// removed item is not freed.
/// </summary>
internal static unsafe void TListDelete(ListStruct* Self, int Index)
{
int LLocIndex;
int Loc_Count;
if (Index >= 0)
  {
  Loc_Count = *((int*)((int)Self + 4));
  if (Index < Loc_Count)
    {
    LLocIndex = Loc_Count - 1;
    *((int*)((int)Self + 4)) = LLocIndex;
    memmove(((int*)(Index * 4 + *((int*)Self))), ((int*)((Index * 4 + *((int*)Self)) + 4)), ((uint)((LLocIndex - Index) << 2)));
    }
  }
}

/// <summary>
/// Links an object into the tree. The parent goes at +28 and the depth at +44, which is 1 for a
/// root and the parent's depth plus 1 otherwise. The holder goes at +24 with a back-pointer at
/// holder+16, and the base page number at +32.
/// </summary>
internal static unsafe void TStorageObjectSet(StorageObjectStruct* Self, StorageObjectStruct* Parent, ObjectHolderStruct* Holder, uint BasePageNumber)
{
*((int*)((int)Self + 28)) = (int)Parent;
if (Parent == null) *((int*)((int)Self + 44)) = 1; else *((int*)((int)Self + 44)) = *((int*)((int)Parent + 44)) + 1;
*((int*)((int)Self + 24)) = (int)Holder;
*((int*)((int)Holder + 16)) = (int)Self;
*((int*)((int)Self + 32)) = ((int)(BasePageNumber));
}

/// <summary>
/// Lock and UnLock enter and leave the critical section whose handle is stored at +36.
/// </summary>
internal static unsafe void TStorageObjectLock(StorageObjectStruct* Self)
{
StoreEnterCriticalSection(*(((int*)((int)Self + 36))));
}

internal static unsafe void TStorageObjectUnLock(StorageObjectStruct* Self)
{
StoreLeaveCriticalSection(*(((int*)((int)Self + 36))));
}

/// <summary>
/// Raising the use count at +40 also pulls the object out of the storage cache, so a cached object
/// is always one with no active users.
/// </summary>
internal static unsafe void TStorageObjectUse(StorageObjectStruct* Self)
{
InterlockedIncrement(((int*)((int)Self + 40)));
TStorageDeleteObjectFromCache(*((int*)Self), Self);
}

/// <summary>
/// Reverses TStorageObjectUse: decrements +40, returns the new count and puts the object back in
/// the cache. No critical section is released here.
/// </summary>
internal static unsafe int TStorageObjectUnUseAndUnLock(StorageObjectStruct* Self)
{
int LLocResult;
LLocResult = InterlockedDecrement(((int*)((int)Self + 40)));
TStorageAddObjectToCache(*((int*)Self), Self);
return LLocResult;
}

/// <summary>
/// The object's own transaction lives at +48. If one is already open, the call fails with -10.
/// Otherwise a transaction of kind 2 is started and this object is enlisted in it.
/// </summary>
internal static unsafe int TStorageObjectStartTransaction(StorageObjectStruct* Self)
{
int LLocResult;
TransactionStruct** TransactionPointer;
TransactionPointer = ((TransactionStruct**)((int)Self + 48));
if ((*((int*)TransactionPointer)) != 0)
  LLocResult = -10;
else
  {
  LLocResult = TStorageStartTransaction(*((int*)Self), TransactionPointer, (uint)(2u));
  if (LLocResult == 0)
    {
    LLocResult = TTransactionAddObject(*((int*)TransactionPointer), Self);
    }
  }
return LLocResult;
}

/// <summary>
/// Unlike StartTransaction, this reuses an open transaction. *OwnTransaction is set true only when
/// this call started one, so the caller can tell whether it must commit or roll back.
/// </summary>
internal static unsafe int TStorageObjectCheckTransaction(StorageObjectStruct* Self, bool* OwnTransaction)
{
int LLocResult = 0;
TransactionStruct** TransactionPointer;
TransactionPointer = ((TransactionStruct**)((int)Self + 48));
if ((*((int*)TransactionPointer)) != 0)
  *((bool*)OwnTransaction) = false;
else
  {
  *((bool*)OwnTransaction) = true;
  LLocResult = TStorageStartTransaction(*((int*)Self), TransactionPointer, (uint)(2u));
  if (LLocResult == 0)
    {
    LLocResult = TTransactionAddObject(*((int*)TransactionPointer), Self);
    }
  }
return LLocResult;
}

/// <summary>
/// Commits whatever transaction pointer is at +48, with no check for zero.
/// </summary>
internal static unsafe int TStorageObjectCommitTransaction(StorageObjectStruct* Self)
{
return TStorageCommitTransaction(*((int*)Self), *((int*)((int)Self + 48)), null, 0u);
}

/// <summary>
/// Rolls back only when a transaction is open.
/// </summary>
internal static unsafe void TStorageObjectRollbackTransaction(StorageObjectStruct* Self)
{
if ((*((int*)((int)Self + 48))) != 0)
TStorageRollbackTransaction(*((int*)Self), *((int*)((int)Self + 48)), null, 0u);
}

internal static unsafe int TStorageObjectAddEmptyTag(StorageObjectStruct* Self, ushort TagID, uint* TagPageNumber, TransactionStruct* Transaction)
{
return TStorageObjectAddTag(Self, TagID, null, 0u, TagPageNumber, Transaction);
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool TStorageObjectIsTagInheritable(ushort TagID)
{
// Tag 6 is the only tag reported as inheritable.
return TagID == 6;
}

/// <summary>
/// Builds a mode word from attribute bits. Attribute bit 2 gives type 16384 and default base 511.
/// Otherwise bit 32 is kept, 128 is added, and the result is shifted left 8, with default base 438.
/// A BaseFileMode of uint.MaxValue selects the default, and bits in 61440 are cleared from the base
/// before OR-ing. Example: Attributes 2 with default base gives (511 &amp; ~61440) | 16384 = 16895.
/// Attributes 0 with default base gives 438 | 32768 = 33206.
/// </summary>
internal static unsafe void TStorageObjectComposeFileMode(uint Attributes, uint BaseFileMode, uint* ResultFileMode)
{
uint LLocBaseFileMode;
uint LLocResultFileMode;
uint LLocAttributes;
LLocBaseFileMode = BaseFileMode;
LLocAttributes = Attributes & 2u;
if (LLocAttributes != 0u)
  LLocResultFileMode = 16384u;
else
  LLocResultFileMode = ((Attributes & 32u) | 128u) << 8;
if (LLocBaseFileMode == uint.MaxValue)
  LLocBaseFileMode = ((LLocAttributes == 0u) ? (438u) : (511u));
LLocResultFileMode = (LLocBaseFileMode & ~61440u) | LLocResultFileMode;
*ResultFileMode = LLocResultFileMode;
}

internal static unsafe int TStorageObjectGetCreationTime(StorageObjectStruct* Self, double* Time, TransactionStruct* Transaction)
{
return TStorageObjectGetTimes(Self, (uint)(1u), Time, null, null, Transaction);
}

internal static unsafe int TStorageObjectSetCreationTime(StorageObjectStruct* Self, double NewTime, TransactionStruct* Transaction)
{
return TStorageObjectSetTimes(Self, (uint)(1u), NewTime, ((double)(0)), ((double)(0)), Transaction);
}

internal static unsafe int TStorageObjectGetModificationTime(StorageObjectStruct* Self, double* Time, TransactionStruct* Transaction)
{
return TStorageObjectGetTimes(Self, (uint)(2u), null, Time, null, Transaction);
}

internal static unsafe int TStorageObjectSetModificationTime(StorageObjectStruct* Self, double NewTime, TransactionStruct* Transaction)
{
return TStorageObjectSetTimes(Self, (uint)(2u), ((double)(0)), NewTime, ((double)(0)), Transaction);
}

internal static unsafe int TStorageObjectGetLastAccessTime(StorageObjectStruct* Self, double* Time, TransactionStruct* Transaction)
{
return TStorageObjectGetTimes(Self, (uint)(4u), null, null, Time, Transaction);
}

internal static unsafe int TStorageObjectSetLastAccessTime(StorageObjectStruct* Self, double NewTime, TransactionStruct* Transaction)
{
return TStorageObjectSetTimes(Self, (uint)(4u), ((double)(0)), ((double)(0)), NewTime, Transaction);
}

/// <summary>
/// Appends the page number to the list at +96. Index pages are refreshed for just this slot, and
/// only for a nonzero page.
/// </summary>
internal static unsafe int TStorageObjectAddDataPage(StorageObjectStruct* Self, uint PageIndex, uint PageNumber)
{
int LLocResult;
LLocResult = TListAdd(*((int*)((int)Self + 96)), PageNumber, null);
if (LLocResult == 0 && PageNumber != 0u)
  LLocResult = TStorageObjectUpdateDataIndexPages(Self, PageIndex, PageIndex);
return LLocResult;
}

/// <summary>
/// Resizes the page list at +96, then refreshes index pages over the span between the old count at
/// +92 and the new count. Old 10, new 4 refreshes 4..10; old 4, new 10 also refreshes 4..10.
/// </summary>
internal static unsafe int TStorageObjectSetDataPagesCount(StorageObjectStruct* Self, uint NewCount)
{
int LLocResult;
int Loc_DataPagesCount;
LLocResult = TListSetCount(*((int*)((int)Self + 96)), ((int)(NewCount)));
if (LLocResult == 0)
  {
  Loc_DataPagesCount = *((int*)((int)Self + 92));
  if (NewCount < ((uint)(Loc_DataPagesCount)))
    {
    LLocResult = TStorageObjectUpdateDataIndexPages(Self, NewCount, ((uint)(Loc_DataPagesCount)));
    }
  else LLocResult = TStorageObjectUpdateDataIndexPages(Self, ((uint)(Loc_DataPagesCount)), NewCount);
  }
return LLocResult;
}

/// <summary>
/// The holder owns the object memory at +0, which may be null, and frees it before freeing itself.
/// </summary>
internal static unsafe void TObjectHolderDestroy(ObjectHolderStruct* Self)
{
void* LLocObjectMemory;
LLocObjectMemory = ((void*)(*((int*)Self)));
if (LLocObjectMemory != null) free(LLocObjectMemory);
free(Self);
}

internal static unsafe void TObjectHoldersListDestroy(ObjectHoldersListStruct* Self)
{
TListClear(((ListStruct*)Self));
free(Self);
}

/// <summary>
/// Writes shell-sort gaps into the slots starting at Self+40, driven by the count at +4. Odd steps
/// use 8·2^k−6·2^j+1 and even steps use 9·(2^k−2^j)+1, giving 1, 5, 19, 41, 109 and so on.
/// Generation stops at the first gap whose triple reaches the count. The returned index is one
/// below that gap, or 0.
/// </summary>
internal static unsafe int TObjectHoldersListCalcIncremens(ObjectHoldersListStruct* Self)
{
ObjectHoldersListStruct* Ptr;
int I;
int LP1, LP2, LP8, Size;
Size = *((int*)((int)Self + 4));
LP8 = 1;
LP2 = 1;
LP1 = 1;
I = -1;
Ptr = ((ObjectHoldersListStruct*)((int)Self + 36));
// Ptr moves 4 bytes before each write, so the first gap lands at +40, not +36.
do
  {
  I = I + 1;
  Ptr = ((ObjectHoldersListStruct*)((int)Ptr + 4));
  if (I % 2 != 0)
    *((int*)Ptr) = (LP2 << 3) - LP1 * 6 + 1;
  else
    {
    *((int*)Ptr) = (LP2 - LP8) * 9 + 1;
    LP1 = LP1 << 1;
    LP8 = LP8 << 1;
    }
  LP2 = LP2 << 1;
  }
while (*((int*)Ptr) * 3 < Size);
int LLocResult;
if (I > 0) LLocResult = I - 1;
else LLocResult = 0;
return LLocResult;
}

/// <summary>
/// Empty lists skip the sort, but the flag byte at +12 is set to 1 either way.
/// </summary>
internal static unsafe void TObjectHoldersListSort(ObjectHoldersListStruct* Self)
{
if (*((int*)((int)Self + 4)) > 0)
TObjectHoldersListShellSort(Self);
*((sbyte*)((int)Self + 12)) = 1;
}

/// <summary>
/// Same gap sequence as TObjectHoldersListCalcIncremens, written to inc[] instead. For size 20:
/// gaps 1 and 5 continue, 19 stops (57 ≥ 20), and 1 is returned, so inc[0..1] = 1, 5 are used. For
/// size 0 it writes 1 and returns 0. inc must hold at least I+1 entries.
/// </summary>
internal static unsafe int increment(int* inc, int size)
{
int I;
int LP1, LP2, LP8, Ptr;
LP8 = 1;
LP2 = 1;
LP1 = 1;
I = -1;
do
  {
  I = I + 1;
  if (I % 2 != 0)
    Ptr = (LP2 << 3) - LP1 * 6 + 1;
  else
    {
    Ptr = (LP2 - LP8) * 9 + 1;
    LP1 = LP1 << 1;
    LP8 = LP8 << 1;
    }
  LP2 = LP2 << 1;
  inc[I] = Ptr;
  }
while (Ptr * 3 < size);
int LLocResult;
if (I > 0) LLocResult = I - 1;
else LLocResult = 0;
return LLocResult;
}

/// <summary>
/// 224-byte list record. The pointer at +48 is aimed at Self+200, so that block inside the same
/// allocation is used without a separate malloc.
/// </summary>
internal static unsafe StorageObjectsListStruct* TStorageObjectsListCreate()
{
StorageObjectsListStruct* Self;
Self = ((StorageObjectsListStruct*)malloc(224));
if (Self != null)
  {
  *((int*)Self) = 0;
  *((int*)((int)Self + 4)) = 0;
  *((int*)((int)Self + 8)) = 0;
  *((sbyte*)((int)Self + 12)) = 1;

  *((int*)((int)Self + 16)) = ry;
  *((int*)((int)Self + 48)) = ((int)Self + 200);
  }
return Self;
}

internal static unsafe void TStorageObjectsListDestroy(StorageObjectsListStruct* Self)
{
TListClear(((ListStruct*)Self));
free(Self);
}

/// <summary>
/// Like TObjectHolderDestroy: frees the page buffer at +0 if present, then the holder.
/// </summary>
internal static unsafe void TPageHolderDestroy(PageHolderStruct* Self)
{
void* LLocPageMemory;
LLocPageMemory = ((void*)(*((int*)Self)));
if (LLocPageMemory != null) free(LLocPageMemory);
free(Self);
}

internal static unsafe void TPageHolderUse(PageHolderStruct* Self)
{
InterlockedIncrement(((int*)((int)Self + 32)));
}

/// <summary>
/// Returns the new use count at +32; destroying the holder at zero is left to the caller.
/// </summary>
internal static unsafe int TPageHolderUnUse(PageHolderStruct* Self)
{
return InterlockedDecrement(((int*)((int)Self + 32)));
}

internal static unsafe PagesListStruct* TPagesListCreate()
{
PagesListStruct* Pointer;
Pointer = ((PagesListStruct*)malloc(60));
if (Pointer != null)
  {
  *((int*)Pointer) = 0;
  *((int*)((int)Pointer + 4)) = 0;
  *((int*)((int)Pointer + 8)) = 0;
  *((sbyte*)((int)Pointer + 12)) = 1;
  *((int*)((int)Pointer + 16)) = rz;
  }
return Pointer;
}

internal static unsafe void TPagesListDestroy(PagesListStruct* Self)
{
TListClear(((ListStruct*)Self));
free(Self);
}

/// <summary>
/// Orders pages by the int at +4 of each holder, returning the raw difference rather than -1/0/1.
/// </summary>
internal static unsafe int TPagesListCompareItems(void* Item1, void* Item2)
{
return *(((int*)((int)Item1 + 4))) - *(((int*)((int)Item2 + 4)));
}

internal static unsafe int TPagesListAdd(PagesListStruct* Self, PageHolderStruct* Page, int* Index)
{
int LLocResult;
LLocResult = TListAdd(((ListStruct*)Self), Page, Index);
return LLocResult;
}

/// <summary>
/// getwchar reads from the first stream of the C runtime's stream table; putwchar writes to the
/// entry 32 bytes past it.
/// </summary>
internal static unsafe ushort getwchar()
{
return fgetwc(__iob_func());
}

internal static unsafe ushort putwchar([MarshalAs(UnmanagedType.U2)] char _C)
{
return fputwc(_C, ((_iobuf*)((int)__iob_func() + 32)));
}

/// <summary>
/// Records Value in *IOResult only if no earlier error is stored, and always returns Value. This
/// lets a close sequence continue while keeping the first failure.
/// </summary>
internal static unsafe int SetCloseError(int* IOResult, int Value)
{
if (Value != 0 && *IOResult == 0)
*IOResult = Value;
return Value;
}

/// <summary>
/// The byte at +4 blocks these option changes with -14. The separator is stored as a UTF-16 char at
/// +10.
/// </summary>
internal static unsafe int TStorageSetSeparator(StorageStruct* Self, [MarshalAs(UnmanagedType.U2)] char Value)
{
int LLocResult = 0;
if ((*((byte*)((int)Self + 4))) != 0)
  LLocResult = -14;
else
*((char*)((int)Self + 10)) = Value;
return LLocResult;
}

internal static unsafe int TStorageSetUseTransactions(StorageStruct* Self, [MarshalAs(UnmanagedType.U1)] bool Value)
{
int LLocResult = 0;
if ((*((byte*)((int)Self + 4))) != 0)
  LLocResult = -14;
else
  *((bool*)((int)Self + 7)) = Value;
return LLocResult;
}

/// <summary>
/// Besides the +4 check, a nonzero byte at +5 makes this setter fail with -17.
/// </summary>
internal static unsafe int TStorageSetUseAccessTime(StorageStruct* Self, [MarshalAs(UnmanagedType.U1)] bool Value)
{
int LLocResult = 0;
if ((*((byte*)((int)Self + 4)))
  != 0)
  LLocResult = -14;
else
  {
  if ((*((byte*)((int)Self + 5)))
    != 0)
    LLocResult = -17;
  else
    *((bool*)((int)Self + 8)) = Value;
  }
return LLocResult;
}

/// <summary>
/// Unlike the other setters, this has no state check and always returns 0.
/// </summary>
internal static unsafe int TStorageSetCaseSensitive(StorageStruct* Self, [MarshalAs(UnmanagedType.U1)] bool Value)
{
int LLocResult;
*((bool*)((int)Self + 12)) = Value;
LLocResult = 0;
return LLocResult;
}

/// <summary>
/// Swaps a 64-byte entry: five 32-bit fields at 0..16, then 22 UTF-16 units (44 bytes) from +20.
/// </summary>
internal static unsafe void TStorageSwapDirectoryEntry(DirectoryEntryStruct* Entry)
{
uint I;
*((int*)Entry) = ((int)(SwapLongWord(((uint)(*((int*)Entry))))));
*((int*)((int)Entry + 4)) = ((int)(SwapLongWord(((uint)(*((int*)((int)Entry + 4))))))
  );
*((int*)((int)Entry + 8)) = ((int)(SwapLongWord(((uint)(*((int*)((int)Entry + 8))))))
  );
*((int*)((int)Entry + 12)) = ((int)(SwapLongWord(((uint)(*((int*)((int)Entry + 12))))))
  );
*((int*)((int)Entry + 16)) = ((int)(SwapLongWord(((uint)(*((int*)((int)Entry + 16))))))
  );
ushort* NamePointer;
NamePointer = ((ushort*)((int)Entry + 20));
I = 22u;
do
  {
  *NamePointer = SwapWord(*NamePointer);
  NamePointer = ((ushort*)((int)NamePointer + 2));
  I = I - 1u;
  }
while (I > 0u);
}

/// <summary>
/// One routine serves both directions. Reading tells it whether fields it must interpret (page
/// type, tag size, parameters size) are in host order before or after their swap. Page size is at
/// Self+48.
/// </summary>
internal static unsafe void TStorageSwapData(StorageStruct* Self, BasePageHeaderStruct* PageData, [MarshalAs(UnmanagedType.U1)] bool Reading)
{
FileSystemTagStruct* CurrTag;
uint PageType;
uint I;
uint Count;
ushort TagOffset;
ushort ParametersSize;
ushort TagID;
ushort TagSize;
if (Reading) PageType = SwapWord(*((ushort*)PageData)); else PageType = *((ushort*)PageData);
*((ushort*)PageData) = SwapWord(*((ushort*)PageData));
// Pages of the type stored at Self+56 are treated as plain 16-bit arrays. Word 0 was already
// swapped above, so the loop starts at word 1.
if ((int)PageType == *((int*)((int)Self + 56)))
  {
  Count = ((uint)(*((int*)((int)Self + 48)))) >> 1;
  for (I = 1u; I < Count; I++)
    *((ushort*)((int)PageData + (int)(I * 2u))) = SwapWord(*((ushort*)((int)PageData + (int)(I * 2u))));
  return;
  }
*((int*)((int)PageData + 4)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 4)))))));
*((int*)((int)PageData + 8)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 8)))))));
// Type 22350 has a fixed header layout, including a 128-byte run of 64 words from +14 and an
// embedded directory entry at +172. It returns early and skips the common fields from +12.
if (PageType == 22350u)
  {
  *((ushort*)((int)PageData + 12)) = SwapWord(*((ushort*)((int)PageData + 12)));
  for (I = 0u; I < 64u; I++)
    *((ushort*)((int)PageData + 14 + (int)(I * 2u))) = SwapWord(*((ushort*)((int)PageData + 14 + (int)(I * 2u))));
  *((int*)((int)PageData + 144)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 144)))))));
  *((int*)((int)PageData + 148)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 148)))))));
  *((int*)((int)PageData + 152)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 152)))))));
  *((int*)((int)PageData + 156)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 156)))))));
  *((ushort*)((int)PageData + 160)) = SwapWord(*((ushort*)((int)PageData + 160)));
  *((ushort*)((int)PageData + 162)) = SwapWord(*((ushort*)((int)PageData + 162)));
  *((int*)((int)PageData + 164)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 164)))))));
  *((int*)((int)PageData + 168)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 168)))))));
  TStorageSwapDirectoryEntry(((DirectoryEntryStruct*)((int)PageData + 172)));
  *((int*)((int)PageData + 240)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 240)))))));
  *((int*)((int)PageData + 244)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 244)))))));
  *((int*)((int)PageData + 252)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 252)))))));
  return;
  }
*((int*)((int)PageData + 12)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 12)))))));
*((int*)((int)PageData + 16)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 16)))))));
*((int*)((int)PageData + 20)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 20)))))));
*((int*)((int)PageData + 24)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 24)))))));
// Type 32 keeps a 32-bit field at +28 instead of two words, so it is swapped in its own case.
if (PageType != 32u)
  {
  *((ushort*)((int)PageData + 28)) = SwapWord(*((ushort*)((int)PageData + 28)));
  *((ushort*)((int)PageData + 30)) = SwapWord(*((ushort*)((int)PageData + 30)));
  }
switch (PageType)
  {
  // Types 31 and 37 swap every 16-bit word from +32 to the end of the page. With a page size of
  // 512 that is 240 words.
  case 31u:
  case 37u:
    Count = ((uint)(*((int*)((int)Self + 48)) - 32)) >> 1;
    for (I = 0u; I < Count; I++)
      *((ushort*)((int)PageData + 32 + (int)(I * 2u))) = SwapWord(*((ushort*)((int)PageData + 32 + (int)(I * 2u))));
    break;
  case 32u:
    // Parameters size must be in host order before it is used as a bound, hence the extra swap
    // only when reading.
    ParametersSize = *((ushort*)((int)PageData + 32));
    if (Reading) ParametersSize = SwapWord(ParametersSize);
    TagOffset = 36;
    *((int*)((int)PageData + 28)) = ((int)(SwapLongWord(((uint)(*((int*)((int)PageData + 28)))))));
    *((ushort*)((int)PageData + 32)) = SwapWord(*((ushort*)((int)PageData + 32)));
    // Tag walking is skipped if the parameters area leaves no room past the 36-byte start or
    // claims more than the page size.
    if (ParametersSize <= 36 || (uint)ParametersSize > ((uint)(*((int*)((int)Self + 48)))))
      break;
    do
      {
      // Each tag has a 12-byte header: id, size, and two 32-bit fields.
      if ((uint)TagOffset + 12u > (uint)ParametersSize)
        break;
      CurrTag = ((FileSystemTagStruct*)((int)PageData + TagOffset));
      if (!Reading)
        {
        TagID = *((ushort*)CurrTag);
        TagSize = *((ushort*)((int)CurrTag + 2));
        *((ushort*)CurrTag) = SwapWord(TagID);
        *((ushort*)((int)CurrTag + 2)) = SwapWord(*((ushort*)((int)CurrTag + 2)));
        }
      else
        {
        *((ushort*)CurrTag) = SwapWord(*((ushort*)CurrTag));
        TagSize = SwapWord(*((ushort*)((int)CurrTag + 2)));
        *((ushort*)((int)CurrTag + 2)) = TagSize;
        TagID = *((ushort*)CurrTag);
        }
      // A size below the header length or running past the parameters area stops the walk. This
      // prevents an endless loop or swapping beyond the area.
      if (TagSize < 12 || (uint)TagOffset + (uint)TagSize > (uint)ParametersSize)
        break;
      *((int*)((int)CurrTag + 4)) = ((int)(SwapLongWord(((uint)(*((int*)((int)CurrTag + 4)))))));
      *((int*)((int)CurrTag + 8)) = ((int)(SwapLongWord(((uint)(*((int*)((int)CurrTag + 8)))))));
      switch (TagID)
        {
        // Tag 0 needs 48 bytes: three doubles at 16, 24 and 32, plus two 32-bit fields.
        case 0:
          if (TagSize < 48)
            break;
          *((double*)((int)CurrTag + 16)) = SwapDouble(*((double*)((int)CurrTag + 16)));
          *((double*)((int)CurrTag + 24)) = SwapDouble(*((double*)((int)CurrTag + 24)));
          *((double*)((int)CurrTag + 32)) = SwapDouble(*((double*)((int)CurrTag + 32)));
          *((int*)((int)CurrTag + 40)) = ((int)(SwapLongWord(((uint)(*((int*)((int)CurrTag + 40)))))));
          *((int*)((int)CurrTag + 44)) = ((int)(SwapLongWord(((uint)(*((int*)((int)CurrTag + 44)))))));
          break;
        case 1:
          // Tag 1 holds 64-byte directory entries after its header. A size of 140 gives
          // (140-12)>>6 = 2 entries, and leftover bytes are ignored.
          Count = (TagSize - 12u) >> 6;
          for (I = 0u; I < Count; I++)
            TStorageSwapDirectoryEntry(((DirectoryEntryStruct*)((int)CurrTag + 12 + (int)(I * 64u))));
          break;
        case 3:
          if (TagSize < 16)
            break;
          *((int*)((int)CurrTag + 12)) = ((int)(SwapLongWord(((uint)(*((int*)((int)CurrTag + 12)))))));
          break;
        case 5:
          Count = (TagSize - 12u) >> 1;
          for (I = 0u; I < Count; I++)
            *((ushort*)((int)CurrTag + 12 + (int)(I * 2u))) = SwapWord(*((ushort*)((int)CurrTag + 12 + (int)(I * 2u))));
          break;
        }
      // Advances by the tag's size. With parameters size 100, a 48-byte tag at 36 moves on to 84.
      // A 16-byte tag there ends the walk at 100.
      TagOffset = ((ushort)((uint)TagSize + (uint)TagOffset));
      }
    while (TagOffset < ParametersSize);
    break;
  case 33u:
    // Type 33 holds 64-byte directory entries from +32. Their count comes from the value at
    // Self+52, not the page size at +48.
    Count = ((uint)(*((int*)((int)Self + 52)))) >> 6;
    for (I = 0u; I < Count; I++)
      TStorageSwapDirectoryEntry(((DirectoryEntryStruct*)((int)PageData + 32 + (int)(I * 64u))));
    break;
  }
}

/// <summary>
/// When the names are handles, the raw values are stored at +84/+96 and +88/+104. Otherwise each
/// string is measured up to its zero char and copied; for example, "ab" spans 4 bytes, giving a
/// length of 2. Allocation failure yields -19.
/// </summary>
internal static unsafe int TStorageCopyFileNames(StorageStruct* Self, char* FileName, char* LogName, [MarshalAs(UnmanagedType.U1)] bool FileNamesIsHandles)
{
int Result = 0;
char* LDestW;
char* LLocDataName;
char* LLocLogName;
*((bool*)((int)Self + 92)) = FileNamesIsHandles;
if (FileNamesIsHandles)
  {
  *(((int*)((int)Self + 84))) = ((int)FileName);
  *(((int*)((int)Self + 96))) = ((int)FileName);
  *(((int*)((int)Self + 88))) = ((int)LogName);
  *(((int*)((int)Self + 104))) = ((int)LogName);
  }
else
  {
  LDestW = FileName;
  while (*((ushort*)LDestW) != 0) LDestW = ((char*)((int)LDestW + 2));
  // The length passed is in UTF-16 units, hence the byte difference shifted right by 1.
  LLocDataName = StoreWideStrNNew(FileName, ((uint)((int)((int)LDestW - (int)FileName) >> 1)));
  *(((int*)((int)Self + 84))) = ((int)LLocDataName);
  if (LLocDataName == null)
    Result = -19;
  else if (LogName != null)
    {
    LDestW = LogName;
    while (*((ushort*)LDestW) != 0) LDestW = ((char*)((int)LDestW + 2));
    LLocLogName = StoreWideStrNNew(LogName, ((uint)((int)((int)LDestW - (int)LogName) >> 1)));
    *(((int*)((int)Self + 88))) = ((int)LLocLogName);
    if (LLocLogName == null)
      {
      // If the log name copy fails, the data name copy is freed so neither string is held.
      free((void*)(*(((int*)((int)Self + 84)))));
      Result = -19;
      }
    }
  else *(((int*)((int)Self + 88)))
    = 0;
  }
return Result;
}

/// <summary>
/// Fills a 16-byte partition table entry: byte 4 is the system id, and bytes 0–3 and 5–7 are zero.
/// Offset and size go into the 32-bit fields at 8 and 12 as 512-byte sector counts. Offset 1048576
/// becomes 2048, and any remainder below 512 is dropped.
/// </summary>
internal static unsafe void FillPartitionEntry(PartitionTableEntryStruct* Entry, byte SystemID, ulong Offset, ulong Size)
{
*((sbyte*)Entry) = 0;
*((sbyte*)((int)Entry + 1)) = 0;
*((sbyte*)((int)Entry + 2)) = 0;
*((sbyte*)((int)Entry + 3)) = 0;
*(((byte*)((int)Entry + 4))) = SystemID;
*((sbyte*)((int)Entry + 5)) = 0;
*((sbyte*)((int)Entry + 6)) = 0;
*((sbyte*)((int)Entry + 7)) = 0;
*(((uint*)((int)Entry + 8))) = ((uint)(Offset >> 9));
*(((uint*)((int)Entry + 12))) = ((uint)(Size >> 9));
}
}
