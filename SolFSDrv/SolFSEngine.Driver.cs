/*
 * Win32 helpers and the handle-based storage API for the storage engine. The Ds helpers handle
 * paths, strings, services and files. Each returns 1 or 0, captures GetLastError before closing
 * handles or reverting WOW64 redirection, and restores it afterwards, so the caller sees the error
 * of the step that failed. The Storage functions work on opaque handles. Most of them pass their
 * status through ConvertIOResult, so negative internal codes become Win32 error numbers and 0
 * means success. Most handle functions first check that the handle is non-null, that its first int
 * holds a fixed magic value and that its active byte at offset 68 is nonzero. They then read fixed
 * byte offsets of the storage struct and forward to KSolDisk or KSolFS calls.
 */
using System;
using System.Runtime.InteropServices;

internal partial class SolFSEngine
{
  /// <summary>
  /// Returns a newly malloc'd wide string holding the temp directory with FolderName appended and
  /// one trailing backslash removed, or null on failure; the caller releases it with free. Example:
  /// temp path "C:\Tmp\" and FolderName "Work" give "C:\Tmp\Work", while a null FolderName gives
  /// "C:\Tmp".
  /// </summary>
  internal static unsafe char* DsAllocateTempPath(char* FolderName)
  {
    char* result = null;
    int succeeded = 0;
    // With a zero-size buffer GetTempPathW reports the size it needs in characters, including the
    // terminator; 0 means failure and skips straight to cleanup.
    uint nBufferLength = SolFSEngine.GetTempPathW(0U, null);
    if (nBufferLength != 0U)
    {
      uint num1;
      if (FolderName != null)
      {
        char* p0 = FolderName;
        while (*p0 != '\0')
          ++p0;
        num1 = (uint) (p0 - FolderName);
      }
      else
        num1 = 0U;
      // Room for the temp path, the folder name and one spare character; for an 8-character
      // requirement and a 4-character folder that is 13 characters, 26 bytes.
      uint num3 = num1 + nBufferLength + 1U;
      result = (char*) SolFSEngine.malloc(num3 * 2U);
      if (result != null && SolFSEngine.GetTempPathW(num3, result) != 0U)
      {
        if (FolderName != null)
        {
          char* p2 = result;
          while (*p2 != '\0')
            ++p2;
          char* p1 = FolderName;
          // The do-while copies before it tests, so FolderName's terminator is copied as well.
          do
          {
            *p2 = *p1;
            ++p2;
          }
          while (*p1++ != '\0');
        }
        char* pwsz = result;
        while (*pwsz != '\0')
          ++pwsz;
        // Only the last character of the joined string is checked, so when FolderName itself ends
        // in a backslash, that backslash is the one removed.
        if (*(pwsz - 1) == '\\')
          *(pwsz - 1) = '\0';
        succeeded = 1;
      }
    }
    // The error is captured before free runs, so the caller sees the failure from GetTempPathW or
    // malloc.
    uint lastError = SolFSEngine.GetLastError();
    if (succeeded == 0)
    {
      SolFSEngine.free((void*) result);
      result = null;
    }
    SolFSEngine.SetLastError(lastError);
    return result;
  }

  /// <summary>
  /// Creates every missing directory along DirName and returns 1 when the full path exists
  /// afterwards. It works on a malloc'd copy so it can cut the string at each backslash in turn.
  /// Example "C:\a\b": the backslash after "C:" is skipped, "C:\a" is created, then the full
  /// "C:\a\b".
  /// </summary>
  internal static unsafe int DsCreateDirectoryRecursively(char* DirName)
  {
    int result = 0;
    char* p0 = DirName;
    while (*p0 != '\0')
      ++p0;
    char* DirName1 = (char*) SolFSEngine.malloc((uint) ((p0 - DirName) * 2 + 2));
    // Allocation failure returns 0 without this code setting a last error.
    if (DirName1 == null)
      return result;
    char* p1 = DirName;
    char* p2 = DirName1;
    do
    {
      *p2 = *p1;
      ++p2;
    }
    while (*p1++ != '\0');
    bool failed = false;
    // The search starts at the second character, so a leading backslash never yields an empty
    // prefix.
    char* pwsz2 = SolFSEngine.aoe(DirName1 + 1, '\\');
    while (pwsz2 != null)
    {
      char* lpPathName = pwsz2;
      // A separator right after a colon ends a drive root such as "C:\", which is not created.
      if (!(lpPathName > DirName1 && *(lpPathName - 1) == ':'))
      {
        *lpPathName = '\0';
        // 183 is ERROR_ALREADY_EXISTS, so prefixes that already exist do not count as failure. The
        // backslash is put back afterwards, so the next search and the next prefix see the whole
        // path.
        if (SolFSEngine.CreateDirectoryW(DirName1, null) == 0 && SolFSEngine.GetLastError() != 183U)
        {
          failed = true;
          break;
        }
        *lpPathName = '\\';
      }
      pwsz2 = SolFSEngine.aoe(lpPathName + 1, '\\');
    }
    // The last call creates the full path itself and also accepts one that already exists.
    if (!failed && (SolFSEngine.CreateDirectoryW(DirName1, null) != 0 || SolFSEngine.GetLastError() == 183U))
      result = 1;
    uint lastError = SolFSEngine.GetLastError();
    SolFSEngine.free((void*) DirName1);
    SolFSEngine.SetLastError(lastError);
    return result;
  }

  /// <summary>
  /// -2147024896 is 0x80070000, a failing HRESULT with the Win32 facility, whose low 16 bits hold
  /// the Win32 code; for example 0x80070005 gives 5. An HRESULT of 0 gives 0, and any other value
  /// returns 0 and leaves *Win32 untouched.
  /// </summary>
  internal static unsafe int WIN32_FROM_HRESULT(int hr, uint* Win32)
  {
    if ((hr & -65536) == -2147024896)
    {
      *(int*) Win32 = hr & (int) ushort.MaxValue;
      return 1;
    }
    if (hr != 0)
      return 0;
    *(int*) Win32 = 0;
    return 1;
  }

  internal static unsafe int DsUninstallHelperDll(
    char* BinaryPathName,
    sbyte* Guid,
    int* RebootRequired)
  {
    return SolFSEngine.DsiInstallHelperDll(null, BinaryPathName, Guid, RebootRequired);
  }

  internal static unsafe void* memchr(void* _Pv, int _C, uint _N)
  {
    return SolFSEngine.aog(_Pv, _C, _N);
  }

  internal static unsafe char* wcsstr(char* _Str, char* _SubStr)
  {
    return SolFSEngine.aoh(_Str, _SubStr);
  }

  internal static unsafe int DeleteFile(char* lpFileName)
  {
    return SolFSEngine.DeleteFileW(lpFileName);
  }

  internal static unsafe int CopyFile(
    char* lpExistingFileName,
    char* lpNewFileName,
    int bFailIfExists)
  {
    return SolFSEngine.CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);
  }

  internal static int DsIsX64System() => SolFSEngine.DsIsWow64Process();

  /// <summary>
  /// Returns 1 only when DeleteService succeeds; 65536 requests DELETE access on the service.
  /// Whichever handles were opened are closed on every path.
  /// </summary>
  internal static unsafe int DsUnregisterService(char* ServiceName)
  {
    int num = 0;
    SC_HANDLE__* hSCObject1 = null;
    SC_HANDLE__* hSCObject2 = SolFSEngine.OpenSCManagerW((char*) null, (char*) null, 983103U);
    if (hSCObject2 != null)
    {
      hSCObject1 = SolFSEngine.OpenServiceW(hSCObject2, ServiceName, 65536U);
      if (hSCObject1 != null)
        num = SolFSEngine.DeleteService(hSCObject1) != 0 ? 1 : 0;
    }
    uint lastError = SolFSEngine.GetLastError();
    if (hSCObject2 != null)
      SolFSEngine.CloseServiceHandle(hSCObject2);
    if (hSCObject1 != null)
      SolFSEngine.CloseServiceHandle(hSCObject1);
    SolFSEngine.SetLastError(lastError);
    return num;
  }

  /// <summary>
  /// Returns 1 both when the service is found (status read, or ServiceStatus null) and when it does
  /// not exist (1060, ERROR_SERVICE_DOES_NOT_EXIST). ServiceInstalled tells these apart and is
  /// cleared first, so it is set on every return. Any other failure returns 0.
  /// </summary>
  internal static unsafe int DsGetServiceStatus(
    char* ServiceName,
    int* ServiceInstalled,
    _SERVICE_STATUS* ServiceStatus)
  {
    SC_HANDLE__* hService = null;
    SC_HANDLE__* hSCManager;
    int num = 0;
    *(int*) ServiceInstalled = 0;
    hSCManager = SolFSEngine.OpenSCManagerW((char*) null, (char*) null, 1U);
    if (hSCManager != null)
    {
      hService = SolFSEngine.OpenServiceW(hSCManager, ServiceName, 4U);
      if (hService == null)
      {
        if (SolFSEngine.GetLastError() == 1060U)
          num = 1;
      }
      else
      {
        *(int*) ServiceInstalled = 1;
        if ((IntPtr) ServiceStatus == IntPtr.Zero || SolFSEngine.QueryServiceStatus(hService, ServiceStatus) != 0)
          num = 1;
      }
    }
    uint lastError = SolFSEngine.GetLastError();
    if (hService != null)
      SolFSEngine.CloseServiceHandle(hService);
    if (hSCManager != null)
      SolFSEngine.CloseServiceHandle(hSCManager);
    SolFSEngine.SetLastError(lastError);
    return num;
  }

  internal static unsafe int DsShutdownSystem(
    uint Timeout,
    int ForceAppsClosed,
    int RebootAfterShutdown)
  {
    // No shutdown is attempted when DsSetShutdownPrivilege fails; the function then returns 0.
    return SolFSEngine.DsSetShutdownPrivilege() != 0 ? SolFSEngine.InitiateSystemShutdownW(null, null, Timeout, ForceAppsClosed, RebootAfterShutdown) : 0;
  }

  internal static unsafe int DsCopyFile(
    char* ExistingFileName,
    char* NewFileName,
    int FailIfExists,
    int DisableWow64Redirection)
  {
    int num = 0;
    void* hObject = (void*) null;
    if (DisableWow64Redirection != 0)
      hObject = SolFSEngine.DsDisableWow64Redirection();
    // When overwriting is allowed, the read-only bit (bit 0, masked off by 4294967294) is cleared
    // on an existing target so CopyFileW can replace it.
    if (FailIfExists == 0)
    {
      uint fileAttributesW = SolFSEngine.GetFileAttributesW(NewFileName);
      if (fileAttributesW != uint.MaxValue)
        SolFSEngine.SetFileAttributesW(NewFileName, fileAttributesW & 4294967294U);
    }
    num = SolFSEngine.CopyFileW(ExistingFileName, NewFileName, FailIfExists) != 0 ? 1 : num;
    // The error is captured before redirection is reverted, so the revert cannot mask the copy
    // result.
    uint lastError = SolFSEngine.GetLastError();
    if (DisableWow64Redirection != 0)
      SolFSEngine.DsRevertWow64Redirection(hObject);
    SolFSEngine.SetLastError(lastError);
    return num;
  }

  internal static unsafe int DsMoveFileEx(
    char* ExistingFileName,
    char* NewFileName,
    uint Flags,
    int DisableWow64Redirection)
  {
    int num = 0;
    void* hObject = (void*) null;
    if (DisableWow64Redirection != 0)
      hObject = SolFSEngine.DsDisableWow64Redirection();
    num = SolFSEngine.MoveFileExW(ExistingFileName, NewFileName, Flags) != 0 ? 1 : num;
    uint lastError = SolFSEngine.GetLastError();
    if (DisableWow64Redirection != 0)
      SolFSEngine.DsRevertWow64Redirection(hObject);
    SolFSEngine.SetLastError(lastError);
    return num;
  }

  internal static unsafe int DsDeleteFile(char* FileName, int DisableWow64Redirection)
  {
    int num = 0;
    void* hObject = (void*) null;
    if (DisableWow64Redirection != 0)
      hObject = SolFSEngine.DsDisableWow64Redirection();
    // Read-only is cleared first, because DeleteFileW refuses read-only files.
    uint fileAttributesW = SolFSEngine.GetFileAttributesW(FileName);
    if (fileAttributesW != uint.MaxValue)
      SolFSEngine.SetFileAttributesW(FileName, fileAttributesW & 4294967294U);
    if (SolFSEngine.DeleteFileW(FileName) == 0) {
      // If deletion fails, the file is opened with OPEN_EXISTING (3), shared for delete (4), with
      // FILE_FLAG_DELETE_ON_CLOSE (67108864), and closed at once. It is then removed when its last
      // handle closes, but this path still returns 0.
      void* hFile = SolFSEngine.CreateFileW(FileName, 2147483904U, 4U, null, 3U, 67108864U, null);
      if ((IntPtr) hFile != new IntPtr(-1))
        SolFSEngine.CloseHandle(hFile);
    }
    else
      num = 1;
    uint lastError = SolFSEngine.GetLastError();
    if (DisableWow64Redirection != 0)
      SolFSEngine.DsRevertWow64Redirection(hObject);
    SolFSEngine.SetLastError(lastError);
    return num;
  }

  internal static unsafe int DsDoesFileExist(char* FileName, int DisableWow64Redirection)
  {
    uint fileAttributesW;
    int result = 0;
    void* hObject = (void*) null;
    if (DisableWow64Redirection != 0)
      hObject = SolFSEngine.DsDisableWow64Redirection();
    // Bit 16 is the directory attribute, so only an existing non-directory yields 1. On success
    // the last error is reset to 0 so the restored value reads as success; otherwise it keeps
    // GetFileAttributesW's error.
    if ((fileAttributesW = SolFSEngine.GetFileAttributesW(FileName)) != uint.MaxValue && ((int) fileAttributesW & 16) == 0)
    {
      result = 1;
      SolFSEngine.SetLastError(0U);
    }
    uint lastError = SolFSEngine.GetLastError();
    if (DisableWow64Redirection != 0)
      SolFSEngine.DsRevertWow64Redirection(hObject);
    SolFSEngine.SetLastError(lastError);
    return result;
  }

  internal static unsafe int DsDoesDirectoryExist(char* FileName, int DisableWow64Redirection)
  {
    uint fileAttributesW;
    int result = 0;
    void* hObject = (void*) null;
    if (DisableWow64Redirection != 0)
      hObject = SolFSEngine.DsDisableWow64Redirection();
    // The mirror of DsDoesFileExist: 1 only when the path exists and has the directory bit set.
    if ((fileAttributesW = SolFSEngine.GetFileAttributesW(FileName)) != uint.MaxValue && ((int) fileAttributesW & 16) != 0)
    {
      result = 1;
      SolFSEngine.SetLastError(0U);
    }
    uint lastError = SolFSEngine.GetLastError();
    if (DisableWow64Redirection != 0)
      SolFSEngine.DsRevertWow64Redirection(hObject);
    SolFSEngine.SetLastError(lastError);
    return result;
  }

  /// <summary>
  /// Finds StrSearch as a whole token: a hit must start Str or follow a character in Delimiters,
  /// and must end Str or be followed by one. Example: Str "xcd;cd", search "cd", Delimiters ";":
  /// the hit at 1 follows 'x' and is skipped; the hit at 4 follows ';', reaches the end and is
  /// returned.
  /// </summary>
  internal static unsafe char* DsStrStr(char* Str, char* StrSearch, char* Delimiters)
  {
    int precededByDelimiter = 0;
    char* p1 = Str;
    while (*p1 != '\0')
      ++p1;
    uint strLength = (uint) (p1 - Str);
    char* p3 = StrSearch;
    while (*p3 != '\0')
      ++p3;
    uint searchLength = (uint) (p3 - StrSearch);
    char* p4 = Delimiters;
    while (*p4 != '\0')
      ++p4;
    uint delimitersLength = (uint) (p4 - Delimiters);
    // Starting one before Str makes the first search begin at Str itself. Each later pass restarts
    // one character past the previous hit, so overlapping occurrences are also tried.
    char* found = Str - 1;
    while (true)
    {
      found = SolFSEngine.aoh(found + 1, StrSearch);
      if (found == null)
        return null;
      uint position = (uint) (found - Str);
      // With empty Delimiters precededByDelimiter stays 0, so a hit past position 0 is always
      // skipped, and only a hit at 0 that runs to the end of Str (an exact whole-string match) is
      // returned.
      if (position > 0U)
      {
        if (delimitersLength > 0U)
        {
          char ch = *(found - 1);
          precededByDelimiter = 0;
          for (uint i = 0; i < delimitersLength; ++i)
          {
            if (ch == Delimiters[i])
            {
              precededByDelimiter = 1;
              break;
            }
          }
        }
        if (precededByDelimiter == 0)
          continue;
      }
      // A hit that reaches the end of Str counts as delimited on its right.
      if (position + searchLength >= strLength)
        return found;
      char ch1 = found[searchLength];
      if (delimitersLength > 0U)
      {
        for (uint j = 0; j < delimitersLength; ++j)
        {
          if (ch1 == Delimiters[j])
            return found;
        }
        precededByDelimiter = 0;
      }
      else if (precededByDelimiter != 0)
        return found;
    }
  }

  /// <summary>
  /// Matches Name against a mask where '?' takes one character and '*' any run, backtracking to the
  /// latest star on a mismatch; returns 1 or 0. When CaseSensitive is 0, each character pair is
  /// compared by DsWideStrNCmpI with length 1.
  /// </summary>
  internal static unsafe int DsIsMatchMask(char* Name, char* Mask, int CaseSensitive)
  {
    char* mask = Mask;
    char* name = Name;
    char* starPosition = null;
    char* start = null;
    uint skipped = 0;
    int hasDot = 0;
    while (*name != '\0')
    {
      char nameChar = *name;
      if (nameChar == '.')
        hasDot = 1;
      char maskChar = *mask;
      if (maskChar == '?')
      {
        ++mask;
        ++name;
        continue;
      }
      if (maskChar == '*')
      {
        // The star is recorded for backtracking. Any '?' right after it consumes one name
        // character, counted in skipped, and further stars collapse.
        starPosition = mask;
        skipped = 0U;
        ++mask;
        while (*mask == '?' || *mask == '*')
        {
          if (*mask == '?')
          {
            ++mask;
            ++name;
            ++skipped;
            if (*name == '\0')
              break;
          }
          else
            ++mask;
        }
        // Name advances to the first character equal to the mask character after the star. When
        // the mask has ended, no character matches '\0', so a trailing star swallows the rest of
        // the name.
        while (*name != '\0')
        {
          maskChar = *mask;
          if (maskChar != '\0' && CaseSensitive == 0)
          {
            if (SolFSEngine.DsWideStrNCmpI(mask, name, 1U) == 0)
              break;
          }
          else if (*name == maskChar)
            break;
          ++name;
        }
        start = name;
        continue;
      }
      bool matches = CaseSensitive != 0 ? maskChar == nameChar : SolFSEngine.DsWideStrNCmpI(mask, name, 1U) == 0;
      if (matches)
      {
        ++mask;
        ++name;
        continue;
      }
      // Without an earlier star a mismatch is final.
      if (starPosition == null)
        return 0;
      mask = starPosition;
      // The name is rewound to one past this try's start, less the characters consumed by '?'
      // signs after the star, and the mask restarts from that star.
      name = start + 1 - skipped;
    }
    // Leftover stars match nothing. A closing ".*" is then accepted: "abc" against "*.*" finds no
    // dot, consumes the name and returns 1.
    while (*mask == '*')
      ++mask;
    if (*mask == '.' && *(mask + 1) == '*' && *(mask + 2) == '\0')
      mask += 2;
    // A mask ending in a lone "." matches only names without a dot: "readme" against "readme."
    // gives 1, while "read.me" against "read.me." gives 0.
    if (hasDot == 0 && *mask == '.' && *(mask + 1) == '\0')
      ++mask;
    return *mask == '\0' ? 1 : 0;
  }

  internal static uint NtStatusToWinError(int Status)
  {
    return SolFSEngine.LsaNtStatusToWinError(Status);
  }

  internal static unsafe int StorLibCreateSymLinkSimple(uint StorageId, char* LinkName)
  {
    return SolFSEngine.StorLibCreateSymLink(StorageId, LinkName, 0, null);
  }

  internal static unsafe int StorLibGetSymLinksCountFull(uint StorageId, uint* Count)
  {
    return SolFSEngine.StorLibGetSymLinksCountEx(StorageId, null, Count);
  }

  internal static unsafe int StorLibDeleteSymLinkFull(
    uint StorageId,
    uint Flags,
    _LUID* AuthenticationId,
    char* LinkName)
  {
    // Only bit 28 of Flags is forwarded, as 0 or 1; 0x10000000 gives 1 and all other bits are
    // dropped.
    int Flags1 = (int) Flags >> 28 & 1;
    return SolFSEngine.StorLibDeleteSymLinkEx(StorageId, LinkName, Flags1, AuthenticationId);
  }

  /// <summary>
  /// DriveLetter must hold three characters; ":" and the terminator are written first. Returns 1
  /// with the first letter from D to Z whose bit is clear in GetLogicalDrives, so A to C are never
  /// chosen. Example: bits 0, 2, 3 and 4 set give index 5, 'F'. Returns 0 when all are taken.
  /// </summary>
  internal static unsafe int StorLibGetFreeDriveLetter(char* DriveLetter)
  {
    int result = 0;
    *(DriveLetter + 1) = ':';
    *(DriveLetter + 2) = '\0';
    uint logicalDrives = SolFSEngine.GetLogicalDrives();
    for (int index = 3; index < 26; ++index)
    {
      if ((1 << index & (int) logicalDrives) == 0)
      {
        *DriveLetter = (char) (index + 65);
        result = 1;
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// Splits "link;server;share" into three UNICODE_STRING views that point into NetSymLink; nothing
  /// is copied. Each Length at offset 0 and MaximumLength at 2 is in bytes, and Buffer is written
  /// at offset 4.
  /// </summary>
  internal static unsafe int StorLibParseNetworkSymLink(
    char* NetSymLink,
    _UNICODE_STRING* LinkName,
    _UNICODE_STRING* ServerName,
    _UNICODE_STRING* ShareName)
  {
    int result = 0;
    int firstDelimiter = 1;
    char* p = NetSymLink;
    while (*p != '\0')
      ++p;
    ushort length = (ushort) (p - NetSymLink);
    *(ushort*) LinkName = (ushort) 0;
    *(ushort*) ServerName = (ushort) 0;
    *(ushort*) ShareName = (ushort) 0;
    // The first ';' fixes LinkName and the second fills ServerName and ShareName and stops. Any
    // later ';' stays inside the share. With fewer than two separators the result is 0, and only
    // LinkName may have been set.
    for (ushort index = 0; index < length; ++index)
    {
      if (NetSymLink[index] != ';')
        continue;
      if (firstDelimiter == 0)
      {
        result = 1;
        // The server starts one separator character (2 bytes) past the link. For "L;S;SH" (6
        // chars): the link is 2 bytes at char 0. The second ';' at index 3 gives the server at
        // byte 4 with 6-2-2 = 2 bytes, and the share at byte 8 with 12-8 = 4 bytes.
        byte* serverBuffer = *(byte**) ((byte*) LinkName + 4) + *(ushort*) LinkName + 2;
        *(byte**) ((byte*) ServerName + 4) = serverBuffer;
        ushort serverLength = (ushort) (((uint) index << 1) - *(ushort*) LinkName - 2U);
        *(ushort*) ((byte*) ServerName + 2) = serverLength;
        *(ushort*) ServerName = serverLength;
        byte* shareBuffer = serverBuffer + serverLength + 2;
        *(byte**) ((byte*) ShareName + 4) = shareBuffer;
        ushort shareLength = (ushort) (((uint) length << 1) - (ushort) (shareBuffer - (byte*) NetSymLink));
        *(ushort*) ((byte*) ShareName + 2) = shareLength;
        *(ushort*) ShareName = shareLength;
        break;
      }
      *(char**) ((byte*) LinkName + 4) = NetSymLink;
      ushort linkLength = (ushort) ((uint) index << 1);
      *(ushort*) ((byte*) LinkName + 2) = linkLength;
      *(ushort*) LinkName = linkLength;
      firstDelimiter = 0;
    }
    return result;
  }

  internal static unsafe int StorLibAddProcessToOwnerGroup(uint StorageId, char* FileName)
  {
    return SolFSEngine.StorLibAddRemoveProcessOwnerGroup(StorageId, FileName, 1);
  }

  internal static unsafe int StorLibRemoveProcessFromOwnerGroup(uint StorageId, char* FileName)
  {
    return SolFSEngine.StorLibAddRemoveProcessOwnerGroup(StorageId, FileName, 0);
  }

  /// <summary>
  /// Codes outside -200..-1, that is 0 and positive Win32 codes, pass through unchanged, so
  /// applying this twice changes nothing. Listed negative codes map to fixed numbers and other
  /// in-range codes fall to 1359. Example: -24 gives 87; -7 and -5 both give 183.
  /// </summary>
  internal static int ConvertIOResult(int IOResult)
  {
    if (IOResult < -200 || IOResult > -1)
      return IOResult;
    switch (IOResult)
    {
      case -36:
        return 7056;
      case -34:
        return 7055;
      case -31:
        return 5;
      case -30:
        return 6;
      case -28:
        return 145;
      case -26:
        return 995;
      case -25:
        return 112;
      case -24:
        return 87;
      case -22:
        return 234;
      case -20:
        return 1168;
      case -19:
        return 1450;
      case -17:
        return 19;
      case -16:
        return 86;
      case -13:
        return 123;
      case -12:
        return 18;
      case -11:
        return 38;
      case -10:
        return 32;
      case -9:
        return 3;
      case -8:
        return 2;
      case -7:
        return 183;
      case -5:
        return 183;
      case -3:
        return 1393;
      case -1:
        return 1005;
      default:
        return 1359;
    }
  }

  internal static unsafe int StorageInitialize(byte* ProgramName)
  {
    int result = 0;
    // Returns 0 on success; on failure returns the Win32 last error, which passes through
    // ConvertIOResult unchanged.
    if (SolFSEngine.KSolDiskInitialize((sbyte*) ProgramName) == 0)
      result = (int) SolFSEngine.GetLastError();
    return SolFSEngine.ConvertIOResult(result);
  }

  /// <summary>
  /// Fails with 87 for a null handle or a wrong first int, and with -34 (giving 7055) when
  /// CheckActive is set and the active byte at 68 is zero. *Storage is written for any non-null
  /// handle, even when the magic check fails.
  /// </summary>
  internal static unsafe int HandleToStorage(void* StorageHandle, KStorageStruct** Storage, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool CheckActive)
  {
    int result = 0;
    if (StorageHandle == null)
    {
      result = 87;
    }
    else
    {
      *Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle == 1399604851)
      {
        if (CheckActive && *((byte*) StorageHandle + 68) == (byte)0)
          result = -34;
      }
      else
        result = 87;
    }
    return SolFSEngine.ConvertIOResult(result);
  }

  internal static unsafe void SolFSDateTimeToFileTime(double dtValue, _FILETIME* pftValue)
  {
    // The value is in days. Adding 109205 days shifts its origin to FILETIME's, and multiplying by
    // 864000000000 (86400 seconds times 10,000,000 ticks of 100 ns) gives ticks, split into low
    // and high 32-bit halves. Example: -109205.0 gives 0 ticks.
    dtValue = (dtValue + 109205.0) * 864000000000.0;
    *(uint*) pftValue = (uint) (dtValue % 4294967296.0);
    *(uint*) ((byte*) pftValue + 4) = (uint) (dtValue * (1.0 / 4294967296.0));
  }

  internal static unsafe double FileTimeToSolFSDateTime(_FILETIME* pftValue)
  {
    // The inverse: high*2^32 + low ticks, divided by ticks per day, minus the day offset; the
    // round trip is exact only to double precision.
    return ((double) *(uint*) ((byte*) pftValue + 4) * 4294967296.0 + (double) *(uint*) pftValue) / 864000000000.0 - 109205.0;
  }

  internal static int StorageInit() => SolFSEngine.ConvertIOResult(0);

  internal static int StorageDone() => SolFSEngine.ConvertIOResult(0);

  internal static unsafe int StorageGetVersion(uint* Version)
  {
    *(int*) Version = 196608;
    return 0;
  }

  internal static unsafe int StorageIsValidStorage(char* FileName)
  {
    StorageStruct* Storage;
    int num;
    // A temporary StorageStruct is created for the check and destroyed afterwards. Creation
    // failure gives -19, which becomes 1450.
    if ((Storage = SolFSEngine.TStorageCreate()) == null)
    {
      num = -19;
    }
    else
    {
      num = SolFSEngine.TStorageIsValidStorage(Storage, FileName, false, 0U, (bool*) null, (uint*) null, (uint*) null, (char*) null, 0U);
      SolFSEngine.TStorageDestroy(Storage);
    }
    return SolFSEngine.ConvertIOResult(num);
  }

  internal static unsafe int StorageIsValidStorageEx(
    char* FileName,
    bool* Corrupted,
    uint* StorageID,
    uint* PageSize,
    char* LogoBuffer,
    uint LogoBufferSize)
  {
    StorageStruct* Storage;
    int num;
    // A non-null LogoBuffer must hold at least 64 characters; otherwise -24 is returned, which
    // becomes 87.
    if ((IntPtr) LogoBuffer != IntPtr.Zero && LogoBufferSize < 64U)
    {
      num = -24;
    }
    else
    {
      if ((Storage = SolFSEngine.TStorageCreate()) == null)
      {
        num = -19;
      }
      else
      {
        num = SolFSEngine.TStorageIsValidStorage(Storage, FileName, false, 0U, Corrupted, StorageID, PageSize, LogoBuffer, LogoBufferSize);
        SolFSEngine.TStorageDestroy(Storage);
      }
    }
    return SolFSEngine.ConvertIOResult(num);
  }

  /// <summary>
  /// Frees the buffers held at offsets 64 and 76, and at 16 only when the int at 8 equals 1. Each
  /// freed field is zeroed, so a second call frees nothing twice. The struct itself is freed only
  /// when Free is true.
  /// </summary>
  internal static unsafe void FreeStorage(
    KStorageStruct* Storage,
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool Free)
  {
    uint num1 = (uint) *(int*) ((byte*) Storage + 64);
    if (num1 != 0U)
    {
      SolFSEngine.free((void*) num1);
      *(int*) ((byte*) Storage + 64) = 0;
    }
    uint num2 = (uint) *(int*) ((byte*) Storage + 76);
    if (num2 != 0U)
    {
      SolFSEngine.free((void*) num2);
      *(int*) ((byte*) Storage + 76) = 0;
    }
    if (*(int*) ((byte*) Storage + 8) == 1)
    {
      uint num3 = (uint) *(int*) ((byte*) Storage + 16);
      if (num3 != 0U)
      {
        SolFSEngine.free((void*) num3);
        *(int*) ((byte*) Storage + 16) = 0;
      }
    }
    if (!Free)
      return;
    SolFSEngine.free((void*) Storage);
  }

  internal static unsafe int StorageInstall(
    byte* ProgramName,
    char* CabFileName,
    char* PathToInstall,
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool SupportPnP,
    uint ModulesToInstall,
    uint* RebootNeeded)
  {
    int result = 0;
    // KSolDiskInitialize runs only after KSolFSInstall succeeds; either failure returns the last
    // error.
    if (SolFSEngine.KSolFSInstall(CabFileName, (sbyte*) ProgramName, PathToInstall, SupportPnP ? 1 : 0, ModulesToInstall, RebootNeeded) == 0 || SolFSEngine.KSolDiskInitialize((sbyte*) ProgramName) == 0)
      result = (int) SolFSEngine.GetLastError();
    return SolFSEngine.ConvertIOResult(result);
  }

  internal static unsafe int StorageUninstall(
    byte* ProgramName,
    char* CabFileName,
    char* PathToInstall,
    uint* RebootNeeded)
  {
    int result = 0;
    if (SolFSEngine.KSolFSUninstall(CabFileName, (sbyte*) ProgramName, PathToInstall, RebootNeeded) == 0)
      result = (int) SolFSEngine.GetLastError();
    return SolFSEngine.ConvertIOResult(result);
  }

  internal static unsafe int StorageSetForceUnmount(
    void* StorageHandle,
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool ForceUnmount)
  {
    int num1 = 0;
    KStorageStruct* Storage = (KStorageStruct*) null;
    if (StorageHandle == null)
    {
      num1 = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      // Unlike most handle functions this one does not require the active byte; it only stores the
      // flag at byte 69.
      if (*(int*)StorageHandle != 1399604851)
        num1 = 87;
    }
    int IOResult = SolFSEngine.ConvertIOResult(num1);
    if (IOResult == 0)
      *(bool*) ((byte*) Storage + 69) = ForceUnmount;
    return SolFSEngine.ConvertIOResult(IOResult);
  }

  internal static unsafe int StorageSetDestroyStorageOnProcessTerminated(
    void* StorageHandle,
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool Value)
  {
    int result1 = 0;
    KStorageStruct* Storage = (KStorageStruct*) null;
    if (StorageHandle == null)
    {
      result1 = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle == 1399604851)
      {
        if (*((byte*) StorageHandle + 68) == (byte)0)
          result1 = -34;
      }
      else
        result1 = 87;
    }
    int IOResult = SolFSEngine.ConvertIOResult(result1);
    // The driver is called only when byte 60 is zero, using the id at offset 56; with byte 60 set
    // the function returns 0 without any driver call.
    if (IOResult == 0 && *((byte*) Storage + 60) == (byte) 0 && SolFSEngine.KSolDiskSetDestroyStorageOnProcessTerminated((uint) *(int*) ((byte*) Storage + 56), Value ? 1 : 0) == 0)
      IOResult = (int) SolFSEngine.GetLastError();
    return SolFSEngine.ConvertIOResult(IOResult);
  }

  internal static int StorageSetUseSystemCache(
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool UseSystemCache)
  {
    return 120;
  }

  internal static unsafe int StorageSetUseSystemCacheEx(
    void* StorageHandle,
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool UseSystemCache)
  {
    int num1 = 0;
    KStorageStruct* Storage = (KStorageStruct*) null;
    if (StorageHandle == null)
    {
      num1 = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle == 1399604851)
      {
        if (*((byte*) StorageHandle + 68) == (byte)0)
          num1 = -34;
      }
      else
        num1 = 87;
    }
    int IOResult = SolFSEngine.ConvertIOResult(num1);
    if (IOResult == 0 && SolFSEngine.KSolFSEnableSystemCaching(*(int*) ((byte*) Storage + 64), UseSystemCache ? 1 : 0) == 0)
      IOResult = (int) SolFSEngine.GetLastError();
    return SolFSEngine.ConvertIOResult(IOResult);
  }

  internal static unsafe int StorageGetMountingPointCount(void* StorageHandle, uint* MountingPointCount)
  {
    int result1 = 0;
    KStorageStruct* Storage = (KStorageStruct*) null;
    if (StorageHandle == null)
    {
      result1 = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle == 1399604851)
      {
        if (*((byte*) StorageHandle + 68) == (byte)0)
          result1 = -34;
      }
      else
        result1 = 87;
    }
    int IOResult = SolFSEngine.ConvertIOResult(result1);
    if (IOResult == 0)
    {
      // With byte 60 set, the count is reported as 1 without asking the driver.
      if (*((byte*) Storage + 60) != (byte) 0)
        *(int*) MountingPointCount = 1;
      else if (SolFSEngine.KSolDiskGetSymLinksCount((uint) *(int*) ((byte*) Storage + 56), MountingPointCount) == 0)
        IOResult = (int) SolFSEngine.GetLastError();
    }
    return SolFSEngine.ConvertIOResult(IOResult);
  }

  internal static unsafe int StorageAddMountingPoint(
    void* StorageHandle,
    char* MountingPoint,
    uint Flags,
    void* AuthenticationId)
  {
    int result1 = 0;
    KStorageStruct* Storage = (KStorageStruct*) null;
    if (StorageHandle == null)
    {
      result1 = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle == 1399604851)
      {
        if (*((byte*) StorageHandle + 68) == (byte)0)
          result1 = -34;
      }
      else
        result1 = 87;
    }
    int IOResult = SolFSEngine.ConvertIOResult(result1);
    if (IOResult == 0)
    {
      // A storage with byte 60 set rejects mounting points with -24, which becomes 87.
      if (*((byte*) Storage + 60) != (byte) 0)
        IOResult = -24;
      else if (SolFSEngine.KSolDiskCreateSymLink((uint) *(int*) ((byte*) Storage + 56), Flags, (_LUID*) AuthenticationId, MountingPoint) == 0)
        IOResult = (int) SolFSEngine.GetLastError();
    }
    return SolFSEngine.ConvertIOResult(IOResult);
  }

  internal static unsafe int StorageDeleteMountingPoint(
    void* StorageHandle,
    char* MountingPoint,
    uint Flags,
    void* AuthenticationId)
  {
    int result1 = 0;
    KStorageStruct* Storage = (KStorageStruct*) null;
    if (StorageHandle == null)
    {
      result1 = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle == 1399604851)
      {
        if (*((byte*) StorageHandle + 68) == (byte)0)
          result1 = -34;
      }
      else
        result1 = 87;
    }
    int IOResult = SolFSEngine.ConvertIOResult(result1);
    if (IOResult == 0)
    {
      if (*((byte*) Storage + 60) != (byte) 0)
        IOResult = -24;
      else if (SolFSEngine.KSolDiskDeleteSymLink((uint) *(int*) ((byte*) Storage + 56), Flags, (_LUID*) AuthenticationId, MountingPoint) != 0)
        IOResult = SolFSEngine.UpdateDeviceName(Storage);
      else
        IOResult = (int) SolFSEngine.GetLastError();
    }
    return SolFSEngine.ConvertIOResult(IOResult);
  }

  internal static unsafe int StorageSetProcessRestrictionsEnabled(
    void* StorageHandle,
    [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool RestrictionsEnabled)
  {
    KStorageStruct* Storage = (KStorageStruct*) null;
    int num = 0;
    if (StorageHandle == null)
    {
      num = 87;
    }
    else
    {
      Storage = (KStorageStruct*) StorageHandle;
      if (*(int*)StorageHandle != 1399604851)
        num = 87;
    }
    int IOResult1 = SolFSEngine.ConvertIOResult(num);
    if (IOResult1 == 0)
    {
      // The driver is contacted only when the active byte is set. When enabling fails with 5
      // (access denied), the call is retried with its third argument 0. The flag at byte 72 is
      // recorded only after success, or at once when the storage is inactive.
      if (*((byte*) Storage + 68) != (byte)0)
      {
        if (SolFSEngine.KSolFSEnableProcessRestriction(*(int*) ((byte*) Storage + 64), RestrictionsEnabled ? 1 : 0, RestrictionsEnabled ? 1 : 0) == 0)
          IOResult1 = (int) SolFSEngine.GetLastError();
        if (RestrictionsEnabled && IOResult1 == 5)
        {
          IOResult1 = 0;
          if (SolFSEngine.KSolFSEnableProcessRestriction(*(int*) ((byte*) Storage + 64), RestrictionsEnabled ? 1 : 0, 0) == 0)
            IOResult1 = (int) SolFSEngine.GetLastError();
        }
      }
      if (IOResult1 == 0)
        *(bool*) ((byte*) Storage + 72) = RestrictionsEnabled;
    }
    return SolFSEngine.ConvertIOResult(IOResult1);
  }

  internal static unsafe int StorageClearProcessRestrictionStruct(StorageProcessRestrictionStruct* ProcessRestriction)
  {
    // A null pointer is accepted. The buffer at offset 16 is freed and zeroed only when the int at
    // 12 equals 2, and the result is always 0.
    if (ProcessRestriction != null && *(int*) ((byte*) ProcessRestriction + 12) == 2)
    {
      uint num = (uint) *(int*) ((byte*) ProcessRestriction + 16);
      if (num != 0U)
      {
        SolFSEngine.free((void*) num);
        *(int*) ((byte*) ProcessRestriction + 16) = 0;
      }
    }
    return SolFSEngine.ConvertIOResult(0);
  }
}
