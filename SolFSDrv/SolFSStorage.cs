/*
 * Wraps a native SolFS storage handle in a Component. While no storage is open, settings live in
 * fields; each create or open path hands the new handle to Opened, which pushes those settings to
 * the native library and reads others back. Most public operations then forward to SolFSImport and
 * turn the integer result into an exception through CheckStorageResult. Native code calls back
 * through static wrapper functions that receive an integer key as UserData. CreateHash stores a
 * GCHandle to the instance under that key in a table shared by all instances, and GetFromHash
 * resolves it again so the user's handler for that instance runs. Init must run first in every
 * constructor, and Dispose ends the life cycle through FinalClose, which force-closes the handle,
 * removes the key and marks the instance closed.
 */
namespace SolFSDrv
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Runtime.ConstrainedExecution;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;
	using System.Threading;

	/// <summary>
	/// Two flags track state: m_Active is true while m_Storage holds an open handle, and m_Closed
	/// becomes true only in FinalClose. Most members start with CheckClosed and then CheckActive or
	/// CheckNotActive, so a call in the wrong state throws before reaching native code.
	/// </summary>
	[Serializable]
	public class SolFSStorage : Component
	{
		/// <summary>
		/// These are the user handlers for custom compression and encryption. Opened registers the
		/// native wrappers for a group only when at least one handler of that group is set, and
		/// then it requires the whole group.
		/// </summary>
		protected SolFSDecompressDataEvent m_OnDecompressData;
		protected SolFSCompressDataEvent m_OnCompressData;
		protected SolFSCryptDataEvent m_OnDecryptData;
		protected SolFSCryptDataEvent m_OnEncryptData;
		protected SolFSValidateHashEvent m_OnValidateHash;

		/// <summary>  
		/// 回调:读取缓冲文件hash值  
		/// </summary>  
		protected SolFSCalculateHashEvent m_OnCalculateHash;
		/// <summary>
		/// These are the user handlers for file callbacks. If any of them is set, IsCB is true, and
		/// create, open, reopen, validity check and repair all use the callback variants of the
		/// native calls, passing the static wrapper delegates declared at the end of the class.
		/// </summary>
		protected SolFSCreateFileEvent m_OnCreateFile;
		protected SolFSDeleteFileEvent m_OnDeleteFile;
		/// <summary>
		/// Opened registers this only when IsCB is true. The wrapper copies the single size the
		/// handler gives into all three native outputs.
		/// </summary>
		protected SolFSParentSizeEvent m_OnParentSize;
		protected SolFSFlushFileEvent m_OnFlushFile;
		protected SolFSCloseFileEvent m_OnCloseFile;
		/// <summary>  
		/// 进度回调  
		/// </summary>  
		protected SolFSProgressEvent m_OnProgress;

		protected SolFSOpenFileEvent m_OnOpenFile;
		protected SolFSGetFileSizeEvent m_OnGetFileSize;
		protected SolFSSetFileSizeEvent m_OnSetFileSize;
		protected SolFSSeekFileEvent m_OnSeekFile;
		protected SolFSReadFileEvent m_OnReadFile;
		protected SolFSWriteFileEvent m_OnWriteFile;

		/// <summary>
		/// The registration key is shared by all instances. SetRegistrationKey stores it only after
		/// the global native call succeeds, and Opened applies it again to each newly opened handle
		/// when it is neither null nor empty.
		/// </summary>
		protected static string m_Key;
		/// <summary>
		/// This per-instance mutex guards create, open and close. A .NET Mutex can be re-entered by
		/// the thread that owns it, and Open(StorageOpenMode) relies on that when it calls Create,
		/// Open or OpenCB while already holding it. Each WaitOne needs its own ReleaseMutex on the
		/// same thread.
		/// </summary>
		protected Mutex m_Lock;
		/// <summary>
		/// This is the integer key of this instance in g_Storages, carried as a pointer-sized
		/// value. It is handed to native calls as user data and comes back as UserData in each
		/// callback; zero means no key, which FreeHash checks.
		/// </summary>
		protected nint m_This;
		/// <summary>
		/// This is set by Opened together with m_Storage and cleared by Close(bool) or EjectVolume
		/// after the native close or eject succeeds.
		/// </summary>
		protected bool m_Active;
		protected int m_Buffering;
		protected bool m_Closed;
		protected SolFSCompression m_Compression;
		protected SolFSEncryption m_FilesEncryption;
		protected bool m_FixedSize;
		protected System.Runtime.InteropServices.GCHandle m_GCHandle;
		/// <summary>
		/// This is the path used by the parameterless open, validity, repair and format paths. The
		/// setter stores an empty string for null.
		/// </summary>
		protected string m_FileName;
		/// <summary>
		/// This is passed to create and format. After any open, Opened overwrites it with the logo
		/// read back from the storage.
		/// </summary>
		protected string m_Logo;
		protected bool m_CaseSensitive;
		/// <summary>
		/// This is the native storage handle, zero when none is held. Handle exposes it unchanged.
		/// </summary>
		protected nint m_Storage;
		protected bool m_ReadOnly;
		protected char m_PathSeparator;
		/// <summary>
		/// This is passed to create, format and repair. Opened replaces it with the page size the
		/// storage reports.
		/// </summary>
		protected uint m_PageSize;
		protected uint m_PartSize;
		protected bool m_UseSystemCache;
		protected bool m_RamDisk;
		protected uint m_AutoCompact;
		protected string m_FilesPassword;
		protected string m_StoragePassword;
		protected SolFSEncryption m_StorageEncryption;
		/// <summary>
		/// This static table maps an integer key to a GCHandle of an instance. A normal GCHandle
		/// keeps its target from being collected, so each instance that ran Init stays reachable
		/// until FreeHash frees the handle.
		/// </summary>
		protected static Hashtable g_Storages = new Hashtable();
		protected bool m_UseTransactions;
		protected bool m_UseAccessTime;
		protected uint m_CompressionLevel;
		protected bool m_ProcessRestrictions;
		protected bool m_DestroyOnProcessTerminated;
		/// <summary>
		/// PreOpen passes this and the next field to the native side before each create or open,
		/// except OpenVolume.
		/// </summary>
		protected SolFSStorageType m_StorageType;
		protected int m_StorageCharacteristics;
		/// <summary>
		/// Init sets this to "FAT32". set_FileSystemName passes a new value to the native side only
		/// while the storage is active.
		/// </summary>
		protected string m_FileSystemName;

		/// <summary>
		/// Draws a random key that is not yet used in g_Storages, stores a normal GCHandle to this
		/// instance under it, and keeps the key in m_This. Init calls this last, after m_Lock
		/// exists, because it waits on that mutex.
		/// </summary>
		protected void CreateHash()
		{
			int i = 0;
			Random rnd = new Random();

			this.m_Lock.WaitOne();
			try
			{
				// Keys are drawn until one is not yet in the table, so two live instances never
				// share a key. The table is shared by all instances, so it is locked itself: m_Lock
				// belongs to this instance alone.
				lock (g_Storages)
				{
					do
					{
						i = rnd.Next();
					} while (g_Storages[i] != null);

					System.Runtime.InteropServices.GCHandle gch = System.Runtime.InteropServices.GCHandle.Alloc(this);
					g_Storages.Add(i, gch);
				}
				// This is set only after the table entry exists, so any non-zero m_This has an
				// entry behind it until FreeHash runs.
				this.m_This = new IntPtr(i);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Maps a callback's UserData back to its instance. For a key with no entry, the Hashtable
		/// yields null, and unboxing null into a GCHandle throws NullReferenceException. Each
		/// callback wrapper catches that exception and returns 1359, the value of
		/// ERROR_INTERNAL_ERROR below.
		/// </summary>
		protected static SolFSStorage GetFromHash(nint hash)
		{
			System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)g_Storages[((IntPtr)hash).ToInt32()];
			return (SolFSStorage)gch.Target;
		}

		/// <summary>
		/// Removes this instance's entry and frees its GCHandle under the table lock, then zeroes
		/// m_This so a second call does nothing. Only FinalClose calls it, after the close.
		/// </summary>
		protected void FreeHash()
		{
			lock (g_Storages)
			{
				if (this.m_This != IntPtr.Zero)
				{
					System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)g_Storages[((IntPtr)this.m_This).ToInt32()];
					g_Storages.Remove(((IntPtr)this.m_This).ToInt32());
					gch.Free();
					this.m_This = IntPtr.Zero;
				}
			}
		}

		/// <summary>
		/// Code -15 maps through CheckStorageResult to ErrorStrings[14], the message about an
		/// operation on a not active storage, and throws ESolFSError.
		/// </summary>
		protected void CheckActive()
		{
			if (!this.m_Active)
			{
				CheckStorageResult(-15);
			}
		}

		/// <summary>
		/// Code -14 maps to ErrorStrings[13], the message about an operation on an active storage.
		/// </summary>
		protected void CheckNotActive()
		{
			if (this.m_Active)
			{
				CheckStorageResult(-14);
			}
		}

		/// <summary>
		/// This is true only after FinalClose, so a disposed instance rejects every member that
		/// calls this check.
		/// </summary>
		protected void CheckClosed()
		{
			if (this.m_Closed)
			{
				throw new System.ObjectDisposedException("SolFS Storage has been already closed.");
			}
		}

		/// <summary>
		/// Turns a native result into an exception, or returns 0. Codes -1 to -37 index
		/// ErrorStrings at -Error - 1 and throw ESolFSError carrying the code; for example, -24
		/// gives index 23, "Invalid parameter". Any other non-zero code, including negatives below
		/// -37, is treated as a Win32 error: Win32Exception supplies the system message, and the
		/// code becomes the HResult of the IOException. The method returns only when Error is 0.
		/// </summary>
		internal static int CheckStorageResult(int Error)
		{
			string message;

			if ((Error < 0) && (Error >= -37))
			{
				message = ErrorStrings[-Error - 1];
				throw new ESolFSError(string.Format("SolFS Error: {0}", message), Error);
			}

			if (Error != 0)
			{
				throw new IOException(new Win32Exception(Error).Message, Error);
			}

			return Error;
		}

		/// <summary>
		/// Unlike the other handler properties, this one may change while the storage is active.
		/// SolFSProgress reads it at each report, so a new handler applies from the next report.
		/// </summary>
		public SolFSProgressEvent OnProgress
		{
			get
			{
				return this.m_OnProgress;
			}
			set
			{
				this.m_OnProgress = value;
			}
		}

		/// <summary>
		/// This setter, like each handler setter down to OnFileCreate, throws while the storage is
		/// active. The handlers are checked and their wrappers are registered with the native side
		/// when the storage opens.
		/// </summary>
		public SolFSDecompressDataEvent OnDataDecompress
		{
			get
			{
				return this.m_OnDecompressData;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnDecompressData = value;
			}
		}

		public SolFSCompressDataEvent OnDataCompress
		{
			get
			{
				return this.m_OnCompressData;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnCompressData = value;
			}
		}

		public SolFSCryptDataEvent OnDataDecrypt
		{
			get
			{
				return this.m_OnDecryptData;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnDecryptData = value;
			}
		}

		public SolFSCryptDataEvent OnDataEncrypt
		{
			get
			{
				return this.m_OnEncryptData;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnEncryptData = value;
			}
		}

		public SolFSValidateHashEvent OnHashValidate
		{
			get
			{
				return this.m_OnValidateHash;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnValidateHash = value;
			}
		}

		public SolFSCalculateHashEvent OnHashCalculate
		{
			get
			{
				return this.m_OnCalculateHash;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnCalculateHash = value;
			}
		}

		public SolFSParentSizeEvent OnParentSize
		{
			get
			{
				return this.m_OnParentSize;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnParentSize = value;
			}
		}

		public SolFSWriteFileEvent OnFileWrite
		{
			get
			{
				return this.m_OnWriteFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnWriteFile = value;
			}
		}

		public SolFSReadFileEvent OnFileRead
		{
			get
			{
				return this.m_OnReadFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnReadFile = value;
			}
		}

		public SolFSSeekFileEvent OnFileSeek
		{
			get
			{
				return this.m_OnSeekFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnSeekFile = value;
			}
		}

		public SolFSSetFileSizeEvent OnFileSetSize
		{
			get
			{
				return this.m_OnSetFileSize;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnSetFileSize = value;
			}
		}

		public SolFSGetFileSizeEvent OnFileGetSize
		{
			get
			{
				return this.m_OnGetFileSize;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnGetFileSize = value;
			}
		}

		public SolFSDeleteFileEvent OnFileDelete
		{
			get
			{
				return this.m_OnDeleteFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnDeleteFile = value;
			}
		}

		public SolFSCloseFileEvent OnFileClose
		{
			get
			{
				return this.m_OnCloseFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnCloseFile = value;
			}
		}

		public SolFSFlushFileEvent OnFileFlush
		{
			get
			{
				return this.m_OnFlushFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnFlushFile = value;
			}
		}

		public SolFSOpenFileEvent OnFileOpen
		{
			get
			{
				return this.m_OnOpenFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnOpenFile = value;
			}
		}

		public SolFSCreateFileEvent OnFileCreate
		{
			get
			{
				return this.m_OnCreateFile;
			}
			set
			{
				this.CheckNotActive();
				this.m_OnCreateFile = value;
			}
		}

		/// <summary>
		/// This is the raw native handle, zero while no storage is open.
		/// </summary>
		public nint Handle
		{
			get
			{
				return this.m_Storage;
			}
		}

		/// <summary>
		/// While active, the getter refreshes the cached field from the native handle. While
		/// inactive, it returns the value Opened will apply; Opened calls the native setter only
		/// when the storage's state differs from this field.
		/// </summary>
		public bool ProcessRestrictionsEnabled
		{
			get
			{
				bool enabled;

				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageGetProcessRestrictionsEnabled(this.m_Storage, out enabled));
					this.m_ProcessRestrictions = enabled;
				}

				return this.m_ProcessRestrictions;
			}
			set
			{
				// The field changes before the native call, so it keeps the new value even when
				// that call throws.
				this.m_ProcessRestrictions = value;
				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetProcessRestrictionsEnabled(this.m_Storage, value));
				}
			}
		}

		public int StorageCharacteristics
		{
			get
			{
				return this.m_StorageCharacteristics;
			}
			set
			{
				this.CheckNotActive();
				this.m_StorageCharacteristics = value;
			}
		}

		public SolFSStorageType StorageType
		{
			get
			{
				return this.m_StorageType;
			}
			set
			{
				this.CheckNotActive();
				this.m_StorageType = value;
			}
		}

		/// <summary>
		/// This caches its value the same way as ProcessRestrictionsEnabled, but the setter writes
		/// the field only after a successful native call. Opened pushes this value at every open.
		/// </summary>
		public bool DestroyOnProcessTerminated
		{
			get
			{
				bool destroy;

				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageGetDestroyStorageOnProcessTerminated(this.m_Storage, out destroy));
					this.m_DestroyOnProcessTerminated = destroy;
				}

				return this.m_DestroyOnProcessTerminated;
			}
			set
			{
				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetDestroyStorageOnProcessTerminated(this.m_Storage, value));
				}

				this.m_DestroyOnProcessTerminated = value;
			}
		}

		/// <summary>
		/// The native calls take no storage handle, so this works whether or not a storage is open
		/// and is not tied to this instance. The native value is a uint cast to int, so a value
		/// above int.MaxValue comes back negative.
		/// </summary>
		public int CallbackTimeout
		{
			get
			{
				uint timeout;

				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetCallbackTimeout(out timeout));
				return (int)timeout;
			}
			set
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetCallbackTimeout((uint)value));
			}
		}

		/// <summary>
		/// While active, reads and writes go to the native handle as well as the field. Opened
		/// pushes the field as its last step.
		/// </summary>
		public bool UseSystemCache
		{
			get
			{
				bool useCache;

				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageGetUseSystemCacheEx(this.m_Storage, out useCache));
					this.m_UseSystemCache = useCache;
				}

				return this.m_UseSystemCache;
			}
			set
			{
				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetUseSystemCacheEx(this.m_Storage, value));
				}

				this.m_UseSystemCache = value;
			}
		}

		/// <summary>
		/// When active, this asks the open handle. Otherwise it validates the file at m_FileName
		/// without opening it and discards the two numeric outputs. In both cases a failing native
		/// call throws instead of returning true.
		/// </summary>
		public bool IsCorrupted
		{
			get
			{
				bool corrupted = false;
				uint ignored1, ignored2;

				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageIsCorrupted(this.m_Storage, out corrupted));
				}
				else
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageIsValidStorageEx(this.m_FileName, out corrupted, out ignored1, out ignored2, null, 0));
				}

				return corrupted;
			}
		}

		/// <summary>
		/// The getter needs an open storage.
		/// </summary>
		public int MaxPageCount
		{
			get
			{
				uint count;

				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetMaxPageCount(this.m_Storage, out count));
				return (int)count;
			}
			set
			{
				// Every value below 8, including 0 and all negatives, throws ESolFSError for -24
				// before the active check.
				if ((value < 8) || (value == 0))
				{
					CheckStorageResult(-24);
				}

				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetMaxPageCount(this.m_Storage, (uint)value));
			}
		}

		/// <summary>
		/// The getter reads from the open handle. The setter requires an inactive storage and calls
		/// a native function that takes no handle, so its value is not tied to this instance.
		/// </summary>
		public int MaxNonPagedNameLength
		{
			get
			{
				uint length;

				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetMaxNonPagedNameLength(this.m_Storage, out length));
				return (int)length;
			}
			set
			{
				this.CheckNotActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetMaxNonPagedNameLength((uint)value));
			}
		}

		/// <summary>
		/// This flag and UseAccessTime are passed to each create and open call, OpenVolume
		/// included, so a change made while closed takes effect at the next open.
		/// </summary>
		public bool UseTransactions
		{
			get
			{
				return this.m_UseTransactions;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				this.m_UseTransactions = value;
			}
		}

		public bool UseAccessTime
		{
			get
			{
				return this.m_UseAccessTime;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				this.m_UseAccessTime = value;
			}
		}

		/// <summary>
		/// The getter asks the native side about m_Storage and ignores m_ReadOnly. The setter only
		/// records the request that Open(StorageOpenMode) uses to choose OpenReadOnly and that the
		/// callback paths pass on; Opened then overwrites m_ReadOnly with the state the storage
		/// reports.
		/// </summary>
		public virtual bool ReadOnly
		{
			get
			{
				bool readOnly;

				this.CheckClosed();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageIsReadOnly(this.m_Storage, out readOnly));
				return readOnly;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				this.m_ReadOnly = value;
			}
		}

		/// <summary>
		/// This separator is passed at open and used by the path helpers near the end of the class.
		/// It is fixed while the storage is active.
		/// </summary>
		public char PathSeparator
		{
			get
			{
				return this.m_PathSeparator;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				this.m_PathSeparator = value;
			}
		}

		/// <summary>
		/// Null becomes an empty string, which Opened treats as having no storage password.
		/// </summary>
		public string StoragePassword
		{
			get
			{
				return this.m_StoragePassword;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				if (value != null)
				{
					this.m_StoragePassword = value;
				}
				else
				{
					this.m_StoragePassword = string.Empty;
				}
			}
		}

		/// <summary>
		/// Unlike StoragePassword, this may change while the storage is active. Null becomes an
		/// empty string.
		/// </summary>
		public string FilesPassword
		{
			get
			{
				return this.m_FilesPassword;
			}
			set
			{
				this.CheckClosed();
				if (value != null)
				{
					this.m_FilesPassword = value;
				}
				else
				{
					this.m_FilesPassword = string.Empty;
				}
			}
		}

		/// <summary>
		/// The setter casts to uint, so a negative value becomes a large page size. After an open,
		/// this reports the page size read back by Opened.
		/// </summary>
		public int PageSize
		{
			get
			{
				return (int)this.m_PageSize;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				this.m_PageSize = (uint)value;
			}
		}

		/// <summary>
		/// While active, the native logo changes first, and the field changes only after that call
		/// succeeds. While inactive, the value is used at the next create or format and is then
		/// replaced by the logo Opened reads back.
		/// </summary>
		public string Logo
		{
			get
			{
				return this.m_Logo;
			}
			set
			{
				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetLogo(this.m_Storage, value));
				}

				this.m_Logo = value;
			}
		}

		/// <summary>
		/// Native times cross the boundary as OLE Automation dates. FromOADate yields a DateTime of
		/// unspecified kind, which ToLocalTime treats as UTC, so the stored value is read as UTC
		/// and returned in local time. The time setters below reverse this with ToUniversalTime
		/// before ToOADate.
		/// </summary>
		public System.DateTime LastWriteTime
		{
			get
			{
				double date;

				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetLastWriteTime(this.m_Storage, out date));
				return DateTime.FromOADate(date).ToLocalTime();
			}
		}

		public System.DateTime LastAccessTime
		{
			get
			{
				double date;

				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetLastAccessTime(this.m_Storage, out date));
				return DateTime.FromOADate(date).ToLocalTime();
			}
		}

		/// <summary>
		/// Null becomes an empty string. The path is checked on disk only by Open(StorageOpenMode)
		/// when no file handlers are set.
		/// </summary>
		public string FileName
		{
			get
			{
				return this.m_FileName;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				if (value != null)
				{
					this.m_FileName = value;
				}
				else
				{
					this.m_FileName = string.Empty;
				}
			}
		}

		public SolFSEncryption StorageEncryption
		{
			get
			{
				return this.m_StorageEncryption;
			}
			set
			{
				this.CheckClosed();
				this.CheckNotActive();
				this.m_StorageEncryption = value;
			}
		}

		public SolFSEncryption FilesEncryption
		{
			get
			{
				return this.m_FilesEncryption;
			}
			set
			{
				this.CheckClosed();
				this.m_FilesEncryption = value;
			}
		}

		public int CompressionLevel
		{
			get
			{
				return (int)this.m_CompressionLevel;
			}
			set
			{
				this.CheckClosed();
				this.m_CompressionLevel = (uint)value;
			}
		}

		public SolFSCompression Compression
		{
			get
			{
				return this.m_Compression;
			}
			set
			{
				this.CheckClosed();
				this.m_Compression = value;
			}
		}

		/// <summary>
		/// The getter needs an open storage. The setter stores the value that Opened pushes at
		/// every open and, when the storage is active, also applies it at once. Init sets 25.
		/// </summary>
		public virtual int AutoCompact
		{
			get
			{
				uint autoCompact;

				this.CheckClosed();
				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetAutoCompact(this.m_Storage, out autoCompact));
				return (int)autoCompact;
			}
			set
			{
				this.CheckClosed();
				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetAutoCompact(this.m_Storage, (uint)value));
				}

				this.m_AutoCompact = (uint)value;
			}
		}

		/// <summary>
		/// This is stored only; Opened pushes it at each open, so a change made while active waits
		/// for the next open.
		/// </summary>
		public virtual bool CaseSensitive
		{
			get
			{
				return this.m_CaseSensitive;
			}
			set
			{
				this.CheckClosed();
				this.m_CaseSensitive = value;
			}
		}

		/// <summary>
		/// Opened reads this from the native sizes. It stays false until a storage has been opened.
		/// </summary>
		public virtual bool FixedSize
		{
			get
			{
				this.CheckClosed();
				return this.m_FixedSize;
			}
		}

		/// <summary>
		/// The field is set first and then pushed when the storage is active. StorageSetBuffering
		/// is called only here, so while inactive only the field changes.
		/// </summary>
		public virtual int Buffering
		{
			get
			{
				return this.m_Buffering;
			}
			set
			{
				this.m_Buffering = value;
				if (this.m_Active)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetBuffering(this.m_Storage, (uint)value));
				}
			}
		}

		public bool Active
		{
			get
			{
				return this.m_Active;
			}
		}

		public bool Closed
		{
			get
			{
				return this.m_Closed;
			}
		}

		/// <summary>
		/// The getter returns the total size from StorageGetSizes and discards the fixed-size flag
		/// and free space. The setter resizes through StorageSetStorageSize and reports progress
		/// via SolFSProgress; SetCurrentStorageSize does the same with an unsigned size.
		/// </summary>
		public virtual long DiskSize
		{
			get
			{
				bool fixedSize;
				ulong size, free;

				this.CheckClosed();
				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageGetSizes(this.m_Storage, out fixedSize, out size, out free));
				return (long)size;
			}
			set
			{
				this.CheckClosed();
				this.CheckActive();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetStorageSize(this.m_Storage, (ulong)value, this.m_This, this.m_OnProgressFunc));
			}
		}

		/// <summary>  
		/// 回调类型:读取缓冲文件hash值  
		/// </summary>  
		protected static int SolFSCalculateHash(nint UserData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In] byte[] Buffer, uint Count, [MarshalAs(UnmanagedType.LPArray, SizeConst = 0x20), Out] byte[] HashBuffer)
		{
			// Error starts at 0, so when no handler is set the call succeeds and HashBuffer, a
			// 32-byte array, is left as marshalled. A code set by the handler passes through
			// unchanged, and any exception becomes 1359. The other wrappers below follow the same
			// pattern.
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnCalculateHash != null))
				{
					s.m_OnCalculateHash(s, Buffer, HashBuffer, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// The native file handle is pointer-sized, but handlers see a uint. On success, the native
		/// handle is cleared to zero whatever the handler left in f. With no handler set, the
		/// wrapper returns 0 and leaves the handle as it was.
		/// </summary>
		protected static int SolFSCloseFile(nint UserData, ref nuint File)
		{
			uint f;
			int Error = 0;
			SolFSStorage s;

			try
			{
				f = ((UIntPtr)File).ToUInt32();
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnCloseFile != null))
				{
					s.m_OnCloseFile(s, ref f, ref Error);
					if (Error == 0)
					{
						File = UIntPtr.Zero;
					}
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// The handler receives OutData sized by OutDataSize and reports the used length through
		/// size. Because size is an out argument, its starting value never reaches the handler. The
		/// new length is written back only when a handler ran; otherwise OutDataSize keeps the
		/// capacity.
		/// </summary>
		protected static int SolFSCompressData(nint UserData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] InData, uint InDataSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] OutData, ref uint OutDataSize, uint CompressionLevel)
		{
			int size;
			int Error = 0;
			SolFSStorage s;

			size = (int)OutDataSize;
			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnCompressData != null))
				{
					s.m_OnCompressData(s, InData, OutData, out size, CompressionLevel, ref Error);
					OutDataSize = (uint)size;
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// File starts at zero and receives the handler's uint only when Error stays 0, so a
		/// failing handler's value never reaches native code. Overwrite and IsJournalFile pass
		/// through unchanged.
		/// </summary>
		protected static int SolFSCreateFile(nint UserData, string FileName, out nuint File, [MarshalAs(UnmanagedType.I1)] bool Overwrite, [MarshalAs(UnmanagedType.I1)] bool IsJournalFile)
		{
			uint f = 0;
			int Error = 0;
			SolFSStorage s;

			File = UIntPtr.Zero;
			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnCreateFile != null))
				{
					s.m_OnCreateFile(s, FileName, ref f, Overwrite, IsJournalFile, ref Error);
					if (Error == 0)
					{
						File = f;
					}
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// This mirrors SolFSCompressData without a compression level. The decompressed length is
		/// written back only when a handler ran.
		/// </summary>
		protected static int SolFSDecompressData(nint UserData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] InData, uint InDataSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] OutData, ref uint OutDataSize)
		{
			int size;
			int Error = 0;
			SolFSStorage s;

			size = (int)OutDataSize;
			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnDecompressData != null))
				{
					s.m_OnDecompressData(s, InData, OutData, out size, ref Error);
					OutDataSize = (uint)size;
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// Decryption works in place. Data, sized by DataSize, goes to the handler and is marked In
		/// and Out, so the handler's changes return to the native buffer. KeyLength and DataSize
		/// only size the arrays, and ObjectID and PageIndex reach the handler unchanged.
		/// </summary>
		protected static int SolFSDecryptData(nint UserData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In] byte[] Key, uint KeyLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4), In, Out] byte[] Data, uint DataSize, uint ObjectID, uint PageIndex)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnDecryptData != null))
				{
					s.m_OnDecryptData(s, Key, Data, ObjectID, PageIndex, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		protected static int SolFSDeleteFile(nint UserData, string FileName)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnDeleteFile != null))
				{
					s.m_OnDeleteFile(s, FileName, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// This has the same shape as SolFSDecryptData and calls the encrypt handler on Data in
		/// place.
		/// </summary>
		protected static int SolFSEncryptData(nint UserData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In] byte[] Key, uint KeyLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] Data, uint DataSize, uint ObjectID, uint PageIndex)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnEncryptData != null))
				{
					s.m_OnEncryptData(s, Key, Data, ObjectID, PageIndex, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// The pointer-sized handle is narrowed to uint for the handler, the same width the create
		/// and open wrappers hand out.
		/// </summary>
		protected static int SolFSFlushFile(nint UserData, nuint File)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnFlushFile != null))
				{
					s.m_OnFlushFile(s, ((UIntPtr)File).ToUInt32(), ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// Size is zeroed first, so with no handler the native side gets size 0 and result 0.
		/// </summary>
		protected static int SolFSGetFileSize(nint UserData, nuint File, out ulong Size)
		{
			int Error = 0;
			SolFSStorage s;

			Size = 0;
			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnGetFileSize != null))
				{
					s.m_OnGetFileSize(s, ((UIntPtr)File).ToUInt32(), ref Size, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// The handler reports one value, the size available to the caller. On success it is copied
		/// to TotalSize and ActualAvailableSize as well, so 1000 from the handler gives 1000 in all
		/// three outputs. On error, only CallerAvailableSize may be non-zero.
		/// </summary>
		protected static int SolFSGetParentSize(nint UserData, nuint File, out ulong TotalSize, out ulong CallerAvailableSize, out ulong ActualAvailableSize)
		{
			int Error = 0;
			SolFSStorage s;

			TotalSize = 0;
			CallerAvailableSize = 0;
			ActualAvailableSize = 0;
			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnParentSize != null))
				{
					s.m_OnParentSize(s, ((UIntPtr)File).ToUInt32(), out CallerAvailableSize, ref Error);
					if (Error == 0)
					{
						TotalSize = CallerAvailableSize;
						ActualAvailableSize = CallerAvailableSize;
					}
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// This only checks that UserData resolves to an instance. It returns 0 in that case and
		/// 1359 if the lookup throws, and it never changes ReadOnly.
		/// </summary>
		protected static int SolFSIsCompactAlloved(nint UserData, [MarshalAs(UnmanagedType.I1)] ref bool ReadOnly)
		{
			int Error = 0;

			try
			{
				GetFromHash(UserData);
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// ReadOnly is passed by reference, so the handler can change the access mode that native
		/// code gets back. The handle is set only on success, as in SolFSCreateFile.
		/// </summary>
		protected static int SolFSOpenFile(nint UserData, string FileName, out nuint File, [MarshalAs(UnmanagedType.I1)] ref bool ReadOnly, [MarshalAs(UnmanagedType.I1)] bool IsJournalFile)
		{
			uint f = 0;
			int Error = 0;
			SolFSStorage s;

			File = UIntPtr.Zero;
			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.OnFileOpen != null))
				{
					s.OnFileOpen(s, FileName, ref f, ref ReadOnly, IsJournalFile,ref Error);
					if (Error == 0)
					{
						File = new UIntPtr(f);
					}
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// This returns nothing, so exceptions are swallowed, and stopping works only through Stop,
		/// which the handler receives by reference. CanStop passes through unchanged for the
		/// handler to consult.
		/// </summary>
		protected static void SolFSProgress(nint UserData, uint Operation, uint Progress, uint Total, [MarshalAs(UnmanagedType.I1)] bool CanStop, [MarshalAs(UnmanagedType.I1)] ref bool Stop)
		{
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.OnProgress != null))
				{
					s.OnProgress(s, Operation, Progress, Total, CanStop, ref Stop);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Buffer is sized by Count through SizeParamIndex 3. The handler gets the array, the count
		/// and the narrowed handle, and it reports failure through Error.
		/// </summary>
		protected static int SolFSReadFile(nint UserData, nuint File, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), Out] byte[] Buffer, uint Count)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnReadFile != null))
				{
					s.m_OnReadFile(s, ((UIntPtr)File).ToUInt32(), Buffer, Count, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		protected static int SolFSSeekFile(nint UserData, nuint File, long Offset, ushort Origin)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnSeekFile != null))
				{
					s.m_OnSeekFile(s, ((UIntPtr)File).ToUInt32(), Offset, Origin, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		protected static int SolFSSetFileSize(nint UserData, nuint File, ulong NewSize)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnSetFileSize != null))
				{
					s.m_OnSetFileSize(s, ((UIntPtr)File).ToUInt32(), NewSize, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// Valid is passed by reference and starts with the value native code supplied. A handler
		/// that does not assign it leaves that value in place.
		/// </summary>
		protected static int SolFSValidateHash(nint UserData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In] byte[] Buffer, uint Count, [MarshalAs(UnmanagedType.LPArray, SizeConst = 0x20)] byte[] HashBuffer, [MarshalAs(UnmanagedType.I1)] ref bool Valid)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnValidateHash != null))
				{
					s.m_OnValidateHash(s, Buffer, HashBuffer, ref Valid, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		/// <summary>
		/// This is the write counterpart of SolFSReadFile, with the same sizing and handle
		/// narrowing.
		/// </summary>
		protected static int SolFSWriteFile(nint UserData, nuint File, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), Out] byte[] Buffer, uint Count)
		{
			int Error = 0;
			SolFSStorage s;

			try
			{
				s = GetFromHash(UserData);
				if ((s != null) && (s.m_OnWriteFile != null))
				{
					s.m_OnWriteFile(s, ((UIntPtr)File).ToUInt32(), Buffer, Count, ref Error);
				}
			}
			catch
			{
				Error = 1359;
			}

			return Error;
		}

		protected string getSeparatorString()
		{
			return new string(this.m_PathSeparator, 1);
		}

		/// <summary>
		/// Resets each setting to its default and points each native delegate field at its static
		/// wrapper; every constructor calls this first. The delegate fields must be set before any
		/// create, open, repair or format, because those calls pass them to native code. CreateHash
		/// comes last because it needs m_Lock.
		/// </summary>
		public void Init()
		{
			this.m_Lock = new Mutex();
			this.m_ReadOnly = false;
			this.m_UseTransactions = false;
			this.m_UseAccessTime = false;
			this.m_PathSeparator = '\\';
			this.m_FileName = string.Empty;
			this.m_Logo = string.Empty;
			this.m_FilesPassword = string.Empty;
			this.m_StoragePassword = string.Empty;
			this.m_FilesEncryption = SolFSEncryption.ecNoEncryption;
			this.m_StorageEncryption = SolFSEncryption.ecNoEncryption;
			this.m_Compression = SolFSCompression.crNoCompression;
			this.m_AutoCompact = 25;
			this.m_Buffering = 1;
			// 0x200 is 512 bytes. This is the page size for create and format until Opened reads
			// back the real one.
			this.m_PageSize = 0x200;
			this.m_PartSize = 0;
			this.m_CompressionLevel = 0;
			this.m_FixedSize = false;
			this.m_CaseSensitive = false;
			this.m_Closed = false;
			this.m_UseSystemCache = true;
			this.m_Storage = System.IntPtr.Zero;
			this.m_ProcessRestrictions = false;
			this.m_StorageType = SolFSStorageType.sdtDisk;
			this.m_StorageCharacteristics = 0;
			this.m_FileSystemName = "FAT32";

			this.m_OnCreateFile = null;
			this.m_OnOpenFile = null;
			this.m_OnCloseFile = null;
			this.m_OnFlushFile = null;
			this.m_OnDeleteFile = null;
			this.m_OnGetFileSize = null;
			this.m_OnSetFileSize = null;
			this.m_OnSeekFile = null;
			this.m_OnReadFile = null;
			this.m_OnWriteFile = null;
			this.m_OnCalculateHash = null;
			this.m_OnValidateHash = null;
			this.m_OnEncryptData = null;
			this.m_OnDecryptData = null;
			this.m_OnCompressData = null;
			this.m_OnDecompressData = null;
			// Instance fields hold these delegates, so the objects given to native code stay
			// reachable as long as this instance does. The GCHandle in g_Storages keeps the
			// instance reachable until disposal.
			this.m_OnCreateFileFunc = SolFSCreateFile;
			this.m_OnOpenFileFunc = SolFSOpenFile;
			this.m_OnCloseFileFunc = SolFSCloseFile;
			this.m_OnFlushFileFunc = SolFSFlushFile;
			this.m_OnDeleteFileFunc = SolFSDeleteFile;
			this.m_OnGetFileSizeFunc = SolFSGetFileSize;
			this.m_OnSetFileSizeFunc = SolFSSetFileSize;
			this.m_OnSeekFileFunc = SolFSSeekFile;
			this.m_OnReadFileFunc = SolFSReadFile;
			this.m_OnWriteFileFunc = SolFSWriteFile;
			this.m_OnParentSizeFunc = SolFSGetParentSize;
			this.m_OnCalculateHashFunc = SolFSCalculateHash;
			this.m_OnValidateHashFunc = SolFSValidateHash;
			this.m_OnEncryptDataFunc = SolFSEncryptData;
			this.m_OnDecryptDataFunc = SolFSDecryptData;
			this.m_OnCompressDataFunc = SolFSCompressData;
			this.m_OnDecompressDataFunc = SolFSDecompressData;
			this.m_OnProgressFunc = SolFSProgress;

			this.CreateHash();
		}

		/// <summary>
		/// Called from Dispose. It closes with force unmount, frees the callback key and marks the
		/// instance closed, so CheckClosed then rejects most further calls.
		/// </summary>
		protected virtual void FinalClose()
		{
			// Close runs before FreeHash, so any callback that native code makes during the close
			// still resolves this instance. m_Closed is set last, only after both steps return.
			this.Close(true);
			this.FreeHash();
			this.m_Closed = true;
		}

		/// <summary>
		/// This is a normal close without force unmount. The instance can be configured and opened
		/// again afterwards.
		/// </summary>
		public virtual void Close()
		{
			this.Close(false);
		}

		/// <summary>
		/// The force flag is set on the storage handle right before StorageClose, so it applies to
		/// that close. The callback key stays until FinalClose, so the instance can be opened
		/// again after it has been closed.
		/// </summary>
		public virtual void Close(bool force)
		{
			nint storage;

			this.m_Lock.WaitOne();
			try
			{
				storage = this.m_Storage;
				if (storage != IntPtr.Zero)
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageSetForceUnmount(storage, force));
					CheckStorageResult(SolFSDrv.SolFSImport.StorageClose(this.m_Storage));
					// The handle and m_Active are cleared only after StorageClose succeeds; if
					// that call throws, both stay as they were.
					this.m_Storage = IntPtr.Zero;
					this.m_Active = false;
				}
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Returns true when any one of the ten file handlers is set, OnDeleteFile included. This
		/// single test chooses between plain-file and callback native calls throughout the class.
		/// </summary>
		protected bool IsCB()
		{
			return ((this.m_OnCreateFile != null) || (this.m_OnOpenFile != null) || (this.m_OnDeleteFile != null) || (this.m_OnCloseFile != null) || (this.m_OnFlushFile != null) || (this.m_OnSeekFile != null) || (this.m_OnGetFileSize != null) || (this.m_OnSetFileSize != null) || (this.m_OnReadFile != null) || (this.m_OnWriteFile != null));
		}

		/// <summary>
		/// Throws when any of the nine handlers tested below is null. Each later test overwrites n,
		/// so the message names the last missing handler in test order: with OnOpenFile and
		/// OnWriteFile both null, it names OnWriteFile.
		/// </summary>
		protected void CheckCB()
		{
			string n = null;

			if (this.m_OnCreateFile == null)
			{
				n = "OnCreateFile";
			}

			if (this.m_OnOpenFile == null)
			{
				n = "OnOpenFile";
			}

			if (this.m_OnCloseFile == null)
			{
				n = "OnCloseFile";
			}

			if (this.m_OnFlushFile == null)
			{
				n = "OnFlushFile";
			}

			if (this.m_OnGetFileSize == null)
			{
				n = "OnGetFileSize";
			}

			if (this.m_OnSetFileSize == null)
			{
				n = "OnSetFileSize";
			}

			if (this.m_OnSeekFile == null)
			{
				n = "OnSeekFile";
			}

			if (this.m_OnReadFile == null)
			{
				n = "OnReadFile";
			}

			if (this.m_OnWriteFile == null)
			{
				n = "OnWriteFile";
			}

			if (n != null)
			{
				throw new ESolFSError("Event handler for " + n + " not defined");
			}
		}

		/// <summary>
		/// This returns true when any of the four hash or crypt handlers is set.
		/// </summary>
		protected bool IsEncryptionCB()
		{
			return ((this.m_OnCalculateHash != null) || (this.m_OnValidateHash != null) || (this.m_OnEncryptData != null) || (this.m_OnDecryptData != null));
		}

		/// <summary>
		/// All four handlers are required once any one is set. The message names the last missing
		/// one; for example, if only OnCalculateHash is set, it names OnDecryptData.
		/// </summary>
		protected void CheckEncryptionCB()
		{
			string str = null;

			if (this.m_OnCalculateHash == null)
			{
				str = "OnCalculateHash";
			}

			if (this.m_OnValidateHash == null)
			{
				str = "OnValidateHash";
			}

			if (this.m_OnEncryptData == null)
			{
				str = "OnEncryptData";
			}

			if (this.m_OnDecryptData == null)
			{
				str = "OnDecryptData";
			}

			if (str != null)
			{
				throw new ESolFSError("Event handler for " + str + " not defined");
			}
		}

		protected bool IsCompressionCB()
		{
			return ((this.m_OnCompressData != null) || (this.m_OnDecompressData != null));
		}

		/// <summary>
		/// Both handlers are required once either is set. With only OnCompressData set, the message
		/// names OnDecompressData.
		/// </summary>
		protected void CheckCompressionCB()
		{
			string str = null;

			if (this.m_OnCompressData == null)
			{
				str = "OnCompressData";
			}

			if (this.m_OnDecompressData == null)
			{
				str = "OnDecompressData";
			}

			if (str != null)
			{
				throw new ESolFSError("Event handler for " + str + " not defined");
			}
		}

		/// <summary>
		/// Pushes StorageType and StorageCharacteristics through a native call that takes no
		/// handle. It runs right before each create or open except OpenVolume, so the values
		/// current at that moment apply.
		/// </summary>
		protected void PreOpen()
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetDiskProperties((uint)this.m_StorageType, (uint)this.m_StorageCharacteristics));
		}

		/// <summary>
		/// Finishes each create and open path with the new handle. m_Storage and m_Active are set
		/// first because SetEncryption and SetPassword below start with CheckActive. It then
		/// applies the registration key, registers the parent size callback and any custom
		/// encryption or compression handlers, and supplies the storage password. Finally it syncs
		/// settings both ways: read-only state, page size, logo, part size and the fixed-size flag
		/// are read into the fields, while process restrictions, destroy-on-terminate, auto
		/// compact, case sensitivity and system cache are pushed from them.
		/// </summary>
		protected void Opened(nint storageHandle, bool created)
		{
			bool ProcessRestrictions;
			System.IntPtr i;
			ulong u;

			this.m_Storage = storageHandle;
			this.m_Active = true;
			if (!string.IsNullOrEmpty(m_Key))
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetRegistrationKeyEx(this.m_Storage, m_Key));
			}

			if (this.IsCB())
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetParentSizeCallback(this.m_Storage, this.m_OnParentSizeFunc));
			}

			if (this.IsEncryptionCB())
			{
				this.CheckEncryptionCB();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetCustomEncryptionHandlers(this.m_Storage, this.m_This, this.m_OnCalculateHashFunc, this.m_OnValidateHashFunc, this.m_OnEncryptDataFunc, this.m_OnDecryptDataFunc));
			}

			if (this.IsCompressionCB())
			{
				this.CheckCompressionCB();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetCustomCompressionHandlers(this.m_Storage, this.m_This, this.m_OnCompressDataFunc, this.m_OnDecompressDataFunc));
			}

			if (!string.IsNullOrEmpty(this.m_StoragePassword))
			{
				// A newly created storage gets SetEncryption with StorageEncryption, changing from
				// an empty old password to the configured one. An existing storage gets
				// SetPassword with that password.
				if (created)
				{
					this.SetEncryption(this.m_StorageEncryption, "", this.m_StoragePassword);
				}
				else
				{
					this.SetPassword(this.m_StoragePassword);
				}
			}

			CheckStorageResult(SolFSDrv.SolFSImport.StorageIsReadOnly(this.m_Storage, out this.m_ReadOnly));

			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetProcessRestrictionsEnabled(this.m_Storage, out ProcessRestrictions));
			// The native setter is called only when the storage's state differs from the requested
			// one.
			if (ProcessRestrictions != this.m_ProcessRestrictions)
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetProcessRestrictionsEnabled(this.m_Storage, this.m_ProcessRestrictions));
			}

			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetDestroyStorageOnProcessTerminated(this.m_Storage, this.m_DestroyOnProcessTerminated));
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetAutoCompact(this.m_Storage, this.m_AutoCompact));
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetCaseSensitive(this.m_Storage, this.m_CaseSensitive));
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetInfo(this.m_Storage, out this.m_PageSize, out i));
			// The logo comes back as a native UTF-16 pointer and replaces the field.
			this.m_Logo = System.Runtime.InteropServices.Marshal.PtrToStringUni(i);
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetPartSize(this.m_Storage, out this.m_PartSize));
			// Only the fixed-size flag is kept; both size outputs land in u and are discarded.
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetSizes(this.m_Storage, out this.m_FixedSize, out u, out u));
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetUseSystemCacheEx(this.m_Storage, this.m_UseSystemCache));
		}

		/// <summary>
		/// This is the shared shape of the five create and open helpers: take the mutex, refuse an
		/// active storage, close a leftover handle normally, call PreOpen, call the native
		/// function, then call Opened, with created set to true only for Create and CreateCB.
		/// </summary>
		protected void Create(string fileName, bool overwrite, int pageSize, string logo)
		{
			nint storage;

			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				if (this.m_Storage != IntPtr.Zero)
				{
					this.Close();
				}
				this.PreOpen();
				// The logo and the overwrite flag are passed through as given.
				CheckStorageResult(SolFSDrv.SolFSImport.StorageCreate(fileName, overwrite, (uint)pageSize, logo, out storage, this.m_PathSeparator, this.m_UseTransactions, this.m_UseAccessTime));
				this.Opened(storage, true);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		/// <summary>
		/// This works like Create but also passes m_ReadOnly, the key m_This and the ten file
		/// wrapper delegates to the callback variant of the native create.
		/// </summary>
		protected void CreateCB(string fileName, bool overwrite, int pageSize, string logo)
		{
			nint storage;

			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				if (this.m_Storage != IntPtr.Zero)
				{
					this.Close();
				}
				this.PreOpen();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageCreateCB(fileName, overwrite, (uint)pageSize, logo, out storage, this.m_PathSeparator, this.m_UseTransactions, this.m_UseAccessTime, this.m_ReadOnly, this.m_This, this.m_OnCreateFileFunc, this.m_OnOpenFileFunc, this.m_OnCloseFileFunc, this.m_OnFlushFileFunc, this.m_OnDeleteFileFunc, this.m_OnGetFileSizeFunc, this.m_OnSetFileSizeFunc, this.m_OnSeekFileFunc, this.m_OnReadFileFunc, this.m_OnWriteFileFunc));
				this.Opened(storage, true);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Chooses a create or open path from the mode. Without file handlers, it checks m_FileName
		/// on disk: somCreateNew fails if the file exists, somOpenExisting fails if it does not,
		/// somCreateAlways recreates an existing file, and any other mode creates a missing file.
		/// With file handlers, nothing is checked and only somCreateAlways creates. An open uses
		/// OpenReadOnly when ReadOnly was set on the plain path, while the handler path always uses
		/// OpenCB.
		/// </summary>
		public virtual void Open(StorageOpenMode OpenMode)
		{
			bool create, overwrite;

			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				// A partial set of encryption handlers fails here, before any file is checked or
				// touched. File handlers are checked later, on the callback path only.
				if (this.IsEncryptionCB())
				{
					this.CheckEncryptionCB();
				}
				create = (OpenMode == StorageOpenMode.somCreateAlways);
				overwrite = false;
				if (!this.IsCB())
				{
					if (File.Exists(this.m_FileName))
					{
						if (OpenMode == StorageOpenMode.somCreateNew)
						{
							throw new IOException(string.Format("{0} already exists", this.m_FileName));
						}
						overwrite = (OpenMode == StorageOpenMode.somCreateAlways);
					}
					else
					{
						if (OpenMode == StorageOpenMode.somOpenExisting)
						{
							throw new FileNotFoundException(string.Format("{0} does not exist", this.m_FileName));
						}
						overwrite = true;

					}
				}
				else
				{
					overwrite = OpenMode == StorageOpenMode.somCreateAlways;
				}

				if (this.IsCB())
				{
					this.CheckCB();
					if (overwrite)
					{
						// The create flag, true only for somCreateAlways, becomes the overwrite
						// argument. With handlers and somCreateAlways, both flags are true; with
						// somOpenExisting, OpenCB runs instead.
						this.CreateCB(this.m_FileName, create, (int)this.m_PageSize, this.m_Logo);
					}
					else
					{
						this.OpenCB(this.m_FileName);
					}
				}
				else if (overwrite)
				{
					// For example, with no handlers, a missing file and somCreateNew, overwrite is
					// true but create is false, so Create receives false as its overwrite
					// argument.
					this.Create(this.m_FileName, create, (int)this.m_PageSize, this.m_Logo);
				}
				else if (this.m_ReadOnly)
				{
					this.OpenReadOnly(this.m_FileName);
				}
				else
				{
					this.Open(this.m_FileName);
				}
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		protected void Open(string fileName)
		{
			nint storage;

			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				if (this.m_Storage != IntPtr.Zero)
				{
					this.Close();
				}
				this.PreOpen();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageOpen(fileName, out storage, this.m_PathSeparator, this.m_UseTransactions, this.m_UseAccessTime));
				this.Opened(storage, false);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		protected void OpenReadOnly(string fileName)
		{
			nint storage;

			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				if (this.m_Storage != IntPtr.Zero)
				{
					this.Close();
				}
				this.PreOpen();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageOpenReadOnly(fileName, out storage, this.m_PathSeparator, this.m_UseTransactions, this.m_UseAccessTime));
				this.Opened(storage, false);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		protected void OpenCB(string fileName)
		{
			nint storage;

			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				if (this.m_Storage != IntPtr.Zero)
				{
					this.Close();
				}
				this.PreOpen();
				CheckStorageResult(SolFSDrv.SolFSImport.StorageOpenCB(fileName, out storage, this.m_PathSeparator, this.m_UseTransactions, this.m_UseAccessTime, this.m_ReadOnly, this.m_This, this.m_OnCreateFileFunc, this.m_OnOpenFileFunc, this.m_OnCloseFileFunc, this.m_OnFlushFileFunc, this.m_OnDeleteFileFunc, this.m_OnGetFileSizeFunc, this.m_OnSetFileSizeFunc, this.m_OnSeekFileFunc, this.m_OnReadFileFunc, this.m_OnWriteFileFunc));
				this.Opened(storage, false);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		/// <summary>
		/// Calls the global native registration first and stores the key only if that call
		/// succeeds. Opened reapplies the stored key to each handle opened afterwards, in any
		/// instance.
		/// </summary>
		public static void SetRegistrationKey(string Key)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetRegistrationKey(Key));
			m_Key = Key;
		}

		public static int GetVersion()
		{
			uint result;

			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetVersion(out result));
			return (int)result;
		}

		/// <summary>
		/// Checks the file at m_FileName; the storage must be closed.
		/// </summary>
		public bool IsSolFSStorage()
		{
			this.CheckClosed();
			this.CheckNotActive();
			return this.IsSolFSStorage(this.m_FileName);
		}

		/// <summary>
		/// Result 0 means a valid storage. Result -1, the code for ErrorStrings[0] ("Invalid
		/// storage file"), means not a storage and returns false. Any other code throws through
		/// CheckStorageResult. With file handlers set, the check uses the callback variant with the
		/// key and the ten file wrappers.
		/// </summary>
		public bool IsSolFSStorage(string fileName)
		{
			int result;

			if (this.IsCB())
			{
				result = SolFSDrv.SolFSImport.StorageIsValidStorageCB(fileName, this.m_This, this.m_OnCreateFileFunc, this.m_OnOpenFileFunc, this.m_OnCloseFileFunc, this.m_OnFlushFileFunc, this.m_OnDeleteFileFunc, this.m_OnGetFileSizeFunc, this.m_OnSetFileSizeFunc, this.m_OnSeekFileFunc, this.m_OnReadFileFunc, this.m_OnWriteFileFunc);
			}
			else
			{
				result = SolFSDrv.SolFSImport.StorageIsValidStorage(fileName);
			}

			if (result == 0)
			{
				return true;
			}
			else if (result == -1)
			{
				return false;
			}
			else
			{
				CheckStorageResult(result);
				return false;
			}
		}

		/// <summary>
		/// Repairs the file at m_FileName using the current page size and storage password; the
		/// storage must be closed.
		/// </summary>
		public void CheckAndRepair(int Flags)
		{
			this.CheckClosed();
			this.CheckNotActive();
			this.CheckAndRepair(this.m_FileName, (int)this.m_PageSize, Flags, this.m_StoragePassword);
		}

		/// <summary>
		/// The plain native repair runs only when no file, compression or encryption handler is
		/// set. Otherwise each partly set group must be complete, and the combined call receives
		/// IsCB plus the file and encryption wrappers, each keyed by m_This. Password length is
		/// given in bytes at two per char, so "abc" gives 6.
		/// </summary>
		public void CheckAndRepair(string fileName, int pageSize, int flags, string password)
		{
			if (!this.IsCB() && !this.IsCompressionCB() && !this.IsEncryptionCB())
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageCheckAndRepair(fileName, (uint)pageSize, (uint)flags, password, (uint)(password.Length * 2), this.m_This, this.m_OnProgressFunc));
			}
			else
			{
				if (this.IsCB())
				{
					this.CheckCB();
				}

				if (this.IsCompressionCB())
				{
					this.CheckCompressionCB();
				}

				if (this.IsEncryptionCB())
				{
					this.CheckEncryptionCB();
				}

				CheckStorageResult(SolFSDrv.SolFSImport.StorageCheckAndRepairCB2(fileName, (uint)pageSize, (uint)flags, password, (uint)(password.Length * 2), this.m_This, this.m_OnProgressFunc, this.IsCB(), this.m_This, this.m_OnCreateFileFunc, this.m_OnOpenFileFunc, this.m_OnCloseFileFunc, this.m_OnFlushFileFunc, this.m_OnDeleteFileFunc, this.m_OnGetFileSizeFunc, this.m_OnSetFileSizeFunc, this.m_OnSeekFileFunc, this.m_OnReadFileFunc, this.m_OnWriteFileFunc, this.m_This, this.m_OnCalculateHashFunc, this.m_OnValidateHashFunc, this.m_OnEncryptDataFunc, this.m_OnDecryptDataFunc));
			}
		}

		/// <summary>
		/// Formats the file at m_FileName. If storage encryption and a password are configured, it
		/// then opens the storage, encrypts it and closes it.
		/// </summary>
		public void FormatFixedSize(long fileSize, int flags)
		{
			this.CheckClosed();
			// Formatting passes no handle, so it runs while the storage is closed, with page size
			// and logo taken from the fields. The follow-up open goes through
			// Open(StorageOpenMode) with somOpenExisting, so the usual handler and read-only rules
			// apply.
			CheckStorageResult(SolFSDrv.SolFSImport.StorageFormatFixedSize(this.m_FileName, (ulong)fileSize, this.m_PageSize, this.m_Logo, (uint)flags, this.m_This, this.m_OnProgressFunc));
			if (((int)this.m_StorageEncryption != 0) && !string.IsNullOrEmpty(this.m_StoragePassword))
			{
				this.Open(StorageOpenMode.somOpenExisting);
				this.SetEncryption(this.m_StorageEncryption, "", this.m_StoragePassword);
				this.Close();
			}
		}

		/// <summary>
		/// The handlers are assigned and checked by CheckCB before CreateCB runs, so a missing one
		/// throws before any native call. The new instance is open when the constructor returns.
		/// </summary>
		public SolFSStorage(string fileName, bool overwrite, int pageSize, bool useTransactions, bool useAccessTime, char pathSeparator, string logo, SolFSCreateFileEvent OnCreateFile, SolFSOpenFileEvent OnOpenFile, SolFSCloseFileEvent OnCloseFile, SolFSFlushFileEvent OnFlushFile, SolFSDeleteFileEvent OnDeleteFile, SolFSGetFileSizeEvent OnGetFileSize, SolFSSetFileSizeEvent OnSetFileSize, SolFSSeekFileEvent OnSeekFile, SolFSReadFileEvent OnReadFile, SolFSWriteFileEvent OnWriteFile)
		{
			this.Init();

			this.m_UseTransactions = useTransactions;
			this.m_UseAccessTime = useAccessTime;
			this.m_PathSeparator = pathSeparator;

			this.m_OnCreateFile = OnCreateFile;
			this.m_OnOpenFile = OnOpenFile;
			this.m_OnCloseFile = OnCloseFile;
			this.m_OnFlushFile = OnFlushFile;
			this.m_OnDeleteFile = OnDeleteFile;
			this.m_OnGetFileSize = OnGetFileSize;
			this.m_OnSetFileSize = OnSetFileSize;
			this.m_OnSeekFile = OnSeekFile;
			this.m_OnReadFile = OnReadFile;
			this.m_OnWriteFile = OnWriteFile;

			this.CheckCB();
			this.CreateCB(fileName, overwrite, pageSize, logo);
		}

		/// <summary>
		/// This is the open-existing counterpart of the constructor above. readOnly goes to OpenCB
		/// through m_ReadOnly, and Opened later replaces it with the reported state.
		/// </summary>
		public SolFSStorage(string fileName, bool useTransactions, bool useAccessTime, char pathSeparator, bool readOnly, SolFSCreateFileEvent OnCreateFile, SolFSOpenFileEvent OnOpenFile, SolFSCloseFileEvent OnCloseFile, SolFSFlushFileEvent OnFlushFile, SolFSDeleteFileEvent OnDeleteFile, SolFSGetFileSizeEvent OnGetFileSize, SolFSSetFileSizeEvent OnSetFileSize, SolFSSeekFileEvent OnSeekFile, SolFSReadFileEvent OnReadFile, SolFSWriteFileEvent OnWriteFile)
		{
			this.Init();

			this.m_UseTransactions = useTransactions;
			this.m_UseAccessTime = useAccessTime;
			this.m_PathSeparator = pathSeparator;
			this.m_ReadOnly = readOnly;

			this.m_OnCreateFile = OnCreateFile;
			this.m_OnOpenFile = OnOpenFile;
			this.m_OnCloseFile = OnCloseFile;
			this.m_OnFlushFile = OnFlushFile;
			this.m_OnDeleteFile = OnDeleteFile;
			this.m_OnGetFileSize = OnGetFileSize;
			this.m_OnSetFileSize = OnSetFileSize;
			this.m_OnSeekFile = OnSeekFile;
			this.m_OnReadFile = OnReadFile;
			this.m_OnWriteFile = OnWriteFile;

			this.CheckCB();
			this.OpenCB(fileName);
		}

		/// <summary>
		/// Creates a plain-file storage and opens it immediately.
		/// </summary>
		public SolFSStorage(string fileName, bool overwrite, int pageSize, bool useTransactions, bool useAccessTime, char pathSeparator, string logo)
		{
			this.Init();

			this.m_UseTransactions = useTransactions;
			this.m_UseAccessTime = useAccessTime;
			this.m_PathSeparator = pathSeparator;
			this.Create(fileName, overwrite, pageSize, logo);
		}

		/// <summary>
		/// Opens an existing plain-file storage immediately, read-only when openReadOnly is true.
		/// </summary>
		public SolFSStorage(string fileName, bool useTransactions, bool useAccessTime, char pathSeparator, bool openReadOnly)
		{
			this.Init();
			this.m_UseTransactions = useTransactions;
			this.m_UseAccessTime = useAccessTime;
			this.m_PathSeparator = pathSeparator;
			this.m_Closed = false;
			if (openReadOnly)
			{
				this.OpenReadOnly(fileName);
			}
			else
			{
				this.Open(fileName);
			}
		}

		public SolFSStorage(string fileName, bool useTransactions, bool useAccessTime, char pathSeparator)
		{
			this.Init();
			this.m_UseTransactions = useTransactions;
			this.m_UseAccessTime = useAccessTime;
			this.m_PathSeparator = pathSeparator;
			this.Open(fileName);
		}

		/// <summary>
		/// Registers the instance with the designer container without opening any storage.
		/// </summary>
		public SolFSStorage(System.ComponentModel.IContainer container)
		{
			this.Init();
			container.Add(this);
		}

		/// <summary>
		/// Only initializes. Set the properties, then call Open(StorageOpenMode), OpenVolume or one
		/// of the format methods.
		/// </summary>
		public SolFSStorage()
		{
			this.Init();
		}

		/// <summary>
		/// FinalClose runs for both values of disposing. Because the GCHandle in g_Storages keeps
		/// the instance reachable, Dispose is what releases it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.FinalClose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Keeps the current handle and reopens m_FileName through it, choosing the callback
		/// variant by IsCB.
		/// </summary>
		public void Reopen()
		{
			this.CheckActive();
			if (this.IsCB())
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageReopenCB(this.m_Storage, this.m_FileName, this.m_This, this.m_OnCreateFileFunc, this.m_OnOpenFileFunc, this.m_OnCloseFileFunc, this.m_OnFlushFileFunc, this.m_OnDeleteFileFunc, this.m_OnGetFileSizeFunc, this.m_OnSetFileSizeFunc, this.m_OnSeekFileFunc, this.m_OnReadFileFunc, this.m_OnWriteFileFunc));
			}
			else
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageReopen(this.m_Storage, this.m_FileName));
			}
		}

		/// <summary>
		/// Returns the flag the native call writes to compacted, with progress reported through
		/// SolFSProgress.
		/// </summary>
		public bool Compact()
		{
			bool compacted = false;
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageCompactEx(this.m_Storage, out compacted, 0, this.m_This, this.m_OnProgressFunc));
			return compacted;
		}

		public void FlushBuffers()
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageFlushBuffers(this.m_Storage));
		}

		/// <summary>
		/// Returns the third output of StorageGetSizes; DiskSize takes the second output from the
		/// same call.
		/// </summary>
		public long DiskFree()
		{
			bool u;
			ulong s, f;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetSizes(this.m_Storage, out u, out s, out f));
			return (long)f;
		}

		public bool FileExists(string fileName)
		{
			bool e = false;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageFileExists(this.m_Storage, fileName, out e));
			return e;
		}

		public void DeleteFile(string fileName)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteFile(this.m_Storage, fileName));
		}

		public void MoveFile(string oldFileName, string newFileName)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageMoveFile(this.m_Storage, oldFileName, newFileName));
		}

		public void DeleteAndRenameFile(string oldFileName, string newFileName)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteAndRenameFile(this.m_Storage, oldFileName, newFileName));
		}

		public void Link(string linkName, string destinationName)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageLink(this.m_Storage, linkName, destinationName));
		}

		/// <summary>
		/// The destination comes back as a native UTF-16 pointer and is copied into a managed
		/// string.
		/// </summary>
		public void GetLinkDestination(string linkName, out string destinationName)
		{
			nint pstr;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetLinkDestination(this.m_Storage, linkName, out pstr));
			destinationName = Marshal.PtrToStringUni(pstr);
		}

		public string GetLinkDestination(string linkName)
		{
			string destinationName;

			this.GetLinkDestination(linkName, out destinationName);
			return destinationName;
		}

		public void CreateDirectory(string directory)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageCreateDirectory(this.m_Storage, directory));
		}

		public void DeleteDirectory(string directory)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteDirectory(this.m_Storage, directory));
		}

		public void ForceCreateDirectories(string path)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageForceCreateDirectories(this.m_Storage, path));
		}

		public bool IsDirectoryEmpty(string directory)
		{
			bool e = false;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageIsDirectoryEmpty(this.m_Storage, directory, out e));
			return e;
		}

		/// <summary>
		/// Returns true when an entry was found. It returns false at the end of the search,
		/// signalled by -12 (ErrorStrings[11], "No more files"), 18 (ERROR_NO_MORE_FILES) or 2
		/// (ERROR_FILE_NOT_FOUND). Any other non-zero code throws. search.m_Search carries the
		/// native search state on to FindNext and FindClose.
		/// </summary>
		public bool FindFirst(string fileMask, uint attributes, StorageSearch search)
		{
			int r;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageFindFirst(this.m_Storage, search.m_Search, fileMask, attributes);
			if ((r != 0) && (r != -12) && (r != 18) && (r != 2))
			{
				CheckStorageResult(r);
			}

			return (r != -12) && (r != 18) && (r != 2);
		}

		public bool FindFirst(string fileMask, uint attributes, ref StorageSearch search)
		{
			return this.FindFirst(fileMask, attributes, search);
		}

		/// <summary>
		/// Applies the same end-of-search rule as FindFirst, passing flags as well.
		/// </summary>
		public bool FindFirstEx(string fileMask, uint attributes, StorageSearch search, int flags)
		{
			int r;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageFindFirstEx(this.m_Storage, search.m_Search, fileMask, attributes, (uint)flags);
			if ((r != 0) && (r != -12) && (r != 18) && (r != 2))
			{
				CheckStorageResult(r);
			}

			return (r != -12) && (r != 18) && (r != 2);
		}

		public bool FindFirstEx(string fileMask, uint attributes, ref StorageSearch search, int flags)
		{
			return this.FindFirstEx(fileMask, attributes, search, flags);
		}

		/// <summary>
		/// Continues the search in search.m_Search, with the same end-of-search codes as FindFirst.
		/// </summary>
		public bool FindNext(StorageSearch search)
		{
			int r;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageFindNext(this.m_Storage, search.m_Search);
			if ((r != 0) && (r != -12) && (r != 18) && (r != 2))
			{
				CheckStorageResult(r);
			}

			return (r != -12) && (r != 18) && (r != 2);
		}

		public bool FindNext(ref StorageSearch search)
		{
			return this.FindNext(search);
		}

		/// <summary>
		/// The native result is ignored, so this throws only from the state checks.
		/// </summary>
		public void FindClose(StorageSearch search)
		{
			this.CheckClosed();
			this.CheckActive();
			SolFSDrv.SolFSImport.StorageFindClose(this.m_Storage, search.m_Search);
		}

		public void FindClose(ref StorageSearch search)
		{
			this.FindClose(search);
		}

		public SolFSEncryption GetEncryption()
		{
			uint encryption = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetEncryption(this.m_Storage, out encryption));
			return (SolFSEncryption)((int)encryption);
		}

		/// <summary>
		/// Lengths are in bytes at two per char: an empty old password gives 0, and "abcd" gives 8.
		/// After success, the cached StorageEncryption and StoragePassword follow the change, so
		/// the next Opened supplies the new password.
		/// </summary>
		public void SetEncryption(SolFSEncryption encryption, string oldPassword, string newPassword)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetEncryption(this.m_Storage, (uint)encryption, oldPassword, (uint)(oldPassword.Length * 2), newPassword, (uint)(newPassword.Length * 2)));
			this.m_StorageEncryption = encryption;
			this.m_StoragePassword = newPassword;
		}

		/// <summary>
		/// Returns the match flag and discards the encryption value that the same call returns.
		/// </summary>
		public bool CheckPassword(string password)
		{
			bool match = false;
			uint enc;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageCheckPassword(this.m_Storage, password, (uint)(password.Length * 2), out match, out enc));
			return match;
		}

		public void SetPassword(string password)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetPassword(this.m_Storage, password, (uint)(password.Length * 2)));
		}

		public SolFSEncryption GetFileEncryption(string fileName)
		{
			uint encryption = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileEncryption(this.m_Storage, fileName, out encryption));
			return (SolFSEncryption)((int)encryption);
		}

		public void SetFileEncryption(string fileName, SolFSEncryption encryption, string oldPassword, string newPassword)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileEncryption(this.m_Storage, fileName, (uint)encryption, oldPassword, (uint)(oldPassword.Length * 2), newPassword, (uint)(newPassword.Length * 2)));
		}

		public bool CheckFilePassword(string fileName, string password, bool encryptionUnknown, SolFSEncryption encryption)
		{
			bool match = false;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageCheckFilePassword(this.m_Storage, fileName, (uint)encryption, encryptionUnknown, password, (uint)(password.Length * 2), out match));
			return match;
		}

		/// <summary>
		/// Each of these three getters makes the full native query and keeps one of its three
		/// outputs.
		/// </summary>
		public SolFSCompression GetFileCompression(string fileName)
		{
			uint comp, level = 0, ppc = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileCompression(this.m_Storage, fileName, out comp, out level, out ppc));
			return (SolFSCompression)((int)comp);
		}

		public int GetFileCompressionLevel(string fileName)
		{
			uint comp = 0, level, ppc = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileCompression(this.m_Storage, fileName, out comp, out level, out ppc));
			return (int)level;
		}

		public int GetFileCompressionPagesPerCluster(string fileName)
		{
			uint comp = 0, level = 0, ppc;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileCompression(this.m_Storage, fileName, out comp, out level, out ppc));
			return (int)ppc;
		}

		public void SetFileCompression(string fileName, SolFSCompression compression, int compressionLevel, int pagesPerCluster, string password)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileCompression(this.m_Storage, fileName, (uint)compression, (uint)compressionLevel, (uint)pagesPerCluster, password, (uint)(password.Length * 2)));
		}

		public uint GetFileAttributes(string fileName)
		{
			uint attributes = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileAttributes(this.m_Storage, fileName, out attributes));
			return attributes;
		}

		public void SetFileAttributes(string fileName, uint attributes)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileAttributes(this.m_Storage, fileName, attributes));
		}

		/// <summary>
		/// TagID is narrowed to ushort without a range check, so 65537 becomes 1. The size is
		/// returned, and existence comes back through TagExists.
		/// </summary>
		public int GetFileTagInfo(string fileName, int TagID, out bool TagExists)
		{
			uint tagSize = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileTagInfo(this.m_Storage, fileName, (ushort)TagID, out TagExists, out tagSize));
			return (int)tagSize;
		}

		public int GetFileTagSize(string fileName, int TagID)
		{
			bool exists;

			return this.GetFileTagInfo(fileName, TagID, out exists);
		}

		public bool IsFileTagExists(string fileName, int TagID)
		{
			bool exists;

			this.GetFileTagInfo(fileName, TagID, out exists);
			return exists;
		}

		/// <summary>
		/// A buffer that is too small, reported as -22 (ErrorStrings[21]) or 234 (ERROR_MORE_DATA),
		/// does not throw. In each non-throwing case, the method returns the size value the native
		/// call wrote back, which a caller can compare with TagDataSize.
		/// </summary>
		public int GetFileTag(string fileName, int TagID, byte[] TagData, int TagDataSize)
		{
			int r;
			uint tagSize = (uint)TagDataSize;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageGetFileTag(this.m_Storage, fileName, (ushort)TagID, TagData, ref tagSize);
			if ((r != 0) && (r != -22) && (r != 234))
			{
				CheckStorageResult(r);
			}

			return (int)tagSize;
		}

		/// <summary>
		/// First asks with a null buffer and size 0. On -22 or 234, it allocates tagSize bytes and
		/// asks again, then checks the final result. If the first call returns 0, the method
		/// returns null.
		/// </summary>
		public byte[] GetFileTag(string fileName, int TagID)
		{
			int r;
			byte[] TagData = null;
			uint tagSize = 0;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageGetFileTag(this.m_Storage, fileName, (ushort)TagID, null, ref tagSize);
			if ((r == -22) || (r == 234))
			{
				TagData = new byte[(int)tagSize];
				r = SolFSDrv.SolFSImport.StorageGetFileTag(this.m_Storage, fileName, (ushort)TagID, TagData, ref tagSize);
			}

			CheckStorageResult(r);
			return TagData;
		}

		/// <summary>
		/// TagData must not be null, because its Length supplies the size.
		/// </summary>
		public void SetFileTag(string fileName, int TagID, byte[] TagData)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileTag(this.m_Storage, fileName, (ushort)TagID, TagData, (uint)TagData.Length));
		}

		public void DeleteFileTag(string fileName, int TagID)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteFileTag(this.m_Storage, fileName, (ushort)TagID));
		}

		public System.DateTime GetFileCreationTime(string fileName)
		{
			double date = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileCreationTime(this.m_Storage, fileName, out date));
			return DateTime.FromOADate(date).ToLocalTime();
		}

		/// <summary>
		/// The local or unspecified time is converted to UTC before ToOADate, the inverse of the
		/// getter above.
		/// </summary>
		public void SetFileCreationTime(string fileName, System.DateTime Value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileCreationTime(this.m_Storage, fileName, Value.ToUniversalTime().ToOADate()));
		}

		public System.DateTime GetFileModificationTime(string fileName)
		{
			double date = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileModificationTime(this.m_Storage, fileName, out date));
			return DateTime.FromOADate(date).ToLocalTime();
		}

		public void SetFileModificationTime(string fileName, System.DateTime Value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileModificationTime(this.m_Storage, fileName, Value.ToUniversalTime().ToOADate()));
		}

		public System.DateTime GetFileLastAccessTime(string fileName)
		{
			double date = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileLastAccessTime(this.m_Storage, fileName, out date));
			return DateTime.FromOADate(date).ToLocalTime();
		}

		public void SetFileLastAccessTime(string fileName, System.DateTime Value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileLastAccessTime(this.m_Storage, fileName, Value.ToUniversalTime().ToOADate()));
		}

		/// <summary>
		/// Returns -1 for null or empty input, and also when the separator does not occur.
		/// </summary>
		public int LastPathSeparator(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return -1;
			}

			return fileName.LastIndexOf(this.m_PathSeparator);
		}

		/// <summary>
		/// With '\\' as the separator, null or "" gives "\\", "a" gives "a\\", and "a\\" is
		/// returned unchanged.
		/// </summary>
		public string AddLastPathSeparator(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return this.getSeparatorString();
			}

			if (fileName.EndsWith(this.getSeparatorString()))
			{
				return fileName;
			}

			return fileName + this.m_PathSeparator.ToString();
		}

		/// <summary>
		/// With '\\' as the separator, "\\a\\b.txt" gives "\\a"; a name with no separator gives an
		/// empty string.
		/// </summary>
		public string ExtractFileDir(string fileName)
		{
			int pos = this.LastPathSeparator(fileName);

			if (pos >= 0)
			{
				return fileName.Substring(0, pos);
			}

			return string.Empty;
		}

		/// <summary>
		/// This is like ExtractFileDir but keeps the separator, so "\\a\\b.txt" gives "\\a\\".
		/// </summary>
		public string ExtractFilePath(string fileName)
		{
			int pos = this.LastPathSeparator(fileName);

			if (pos >= 0)
			{
				return fileName.Substring(0, pos + 1);
			}

			return string.Empty;
		}

		/// <summary>
		/// "\\a\\b.txt" gives "b.txt", but a bare "b.txt" with no separator gives an empty string,
		/// not the name.
		/// </summary>
		public string ExtractFileName(string fileName)
		{
			int pos = this.LastPathSeparator(fileName);
			if (pos >= 0)
			{
				return fileName.Substring(pos + 1, fileName.Length - pos - 1);
			}

			return string.Empty;
		}

		/// <summary>
		/// Wraps the native stream handle in a SolFSStream tied to this instance.
		/// </summary>
		public SolFSStream OpenRootData()
		{
			nint stream;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageOpenRootData(this.m_Storage, out stream));
			return new SolFSStream(this, stream);
		}

		public void AddTagName(int tagID, SolFSTagValueType tagValueType, string tagName)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageAddTagName(this.m_Storage, (ushort)tagID, (ushort)tagValueType, tagName));
		}

		public void DeleteTagName(int tagID)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteTagName(this.m_Storage, (ushort)tagID));
		}

		public int GetTagNamesCount()
		{
			uint count = 0;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetTagNamesCount(this.m_Storage, out count));
			return (int)count;
		}

		/// <summary>
		/// This is a two-step read like GetFileTag: first a size query with a null builder, then a
		/// builder with room for size plus one char. tagID and tagValueType are assigned before the
		/// result is checked, and when the first call returns 0, tagName stays empty.
		/// </summary>
		public void GetTagName(int index, out int tagID, out SolFSTagValueType tagValueType, out string tagName)
		{
			int r;
			ushort i, t;
			uint size = 0;
			System.Text.StringBuilder name;

			this.CheckClosed();
			this.CheckActive();
			tagName = string.Empty;

			r = SolFSDrv.SolFSImport.StorageGetTagName(this.m_Storage, index, out i, out t, null, ref size);
			if ((r == -22) || (r == 234))
			{
				name = new System.Text.StringBuilder((int)size + 1);
				r = SolFSDrv.SolFSImport.StorageGetTagName(this.m_Storage, index, out i, out t, name, ref size);
				tagName = name.ToString();
			}
			tagID = (int)i;
			tagValueType = (SolFSTagValueType)t;
			CheckStorageResult(r);
		}

		public string GetTagName(int index)
		{
			string tagName;
			int tagID;
			SolFSTagValueType tagValueType;

			this.GetTagName(index, out tagID, out tagValueType, out tagName);
			return tagName;
		}

		/// <summary>
		/// Uses only the size query, which already returns the ID and type. A too-small-buffer
		/// result is accepted because the name is not read.
		/// </summary>
		public int GetTagNameID(int index)
		{
			int r;
			ushort i, t;
			uint size = 0;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageGetTagName(this.m_Storage, index, out i, out t, null, ref size);
			if ((r != 0) && (r != -22) && (r != 234))
			{
				CheckStorageResult(r);
			}
			return (int)i;
		}

		public SolFSTagValueType GetTagNameValueType(int index)
		{
			int r;
			ushort i, t;
			uint size = 0;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageGetTagName(this.m_Storage, index, out i, out t, null, ref size);
			if ((r != 0) && (r != -22) && (r != 234))
			{
				CheckStorageResult(r);
			}

			return (SolFSTagValueType)t;
		}

		public void SetFileTagAsBool(string fileName, string tagName, int tagID, bool value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileTagAsBool(this.m_Storage, fileName, tagName, (ushort)tagID, value));
		}

		public bool GetFileTagAsBool(string fileName, string tagName, int tagID)
		{
			bool result;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileTagAsBool(this.m_Storage, fileName, tagName, (ushort)tagID, out result));
			return result;
		}

		public void SetFileTagAsString(string fileName, string tagName, int tagID, string value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileTagAsString(this.m_Storage, fileName, tagName, (ushort)tagID, value));
		}

		/// <summary>
		/// Uses the same two-step read as GetTagName. The result is an empty string when the first
		/// call returns 0.
		/// </summary>
		public string GetFileTagAsString(string fileName, string tagName, int tagID)
		{
			int r;
			uint size = 0;
			string result = string.Empty;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageGetFileTagAsString(this.m_Storage, fileName, tagName, (ushort)tagID, null, ref size);
			if ((r == -22) || (r == 234))
			{
				System.Text.StringBuilder val = new System.Text.StringBuilder((int)size + 1);
				r = SolFSDrv.SolFSImport.StorageGetFileTagAsString(this.m_Storage, fileName, tagName, (ushort)tagID, val, ref size);
				result = val.ToString();
			}
			CheckStorageResult(r);
			return result;
		}

		public void SetFileTagAsAnsiString(string fileName, string tagName, int tagID, string value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileTagAsAnsiString(this.m_Storage, fileName, tagName, (ushort)tagID, value));
		}

		public string GetFileTagAsAnsiString(string fileName, string tagName, int tagID)
		{
			int r;
			uint size = 0;
			string result = string.Empty;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageGetFileTagAsAnsiString(this.m_Storage, fileName, tagName, (ushort)tagID, null, ref size);
			if ((r == -22) || (r == 234))
			{
				System.Text.StringBuilder val = new System.Text.StringBuilder((int)size + 1);
				r = SolFSDrv.SolFSImport.StorageGetFileTagAsAnsiString(this.m_Storage, fileName, tagName, (ushort)tagID, val, ref size);
				result = val.ToString();
			}
			CheckStorageResult(r);
			return result;
		}

		public void SetFileTagAsDateTime(string fileName, string tagName, int tagID, System.DateTime value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileTagAsDateTime(this.m_Storage, fileName, tagName, (ushort)tagID, value.ToUniversalTime().ToOADate()));
		}

		public System.DateTime GetFileTagAsDateTime(string fileName, string tagName, int tagID)
		{
			double d;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileTagAsDateTime(this.m_Storage, fileName, tagName, (ushort)tagID, out d));
			return DateTime.FromOADate(d).ToLocalTime();
		}

		public void SetFileTagAsNumber(string fileName, string tagName, int tagID, long value)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileTagAsNumber(this.m_Storage, fileName, tagName, (ushort)tagID, value));
		}

		public long GetFileTagAsNumber(string fileName, string tagName, int tagID)
		{
			long n;

			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetFileTagAsNumber(this.m_Storage, fileName, tagName, (ushort)tagID, out n));
			return n;
		}

		public void DeleteFileTagByName(string fileName, string tagName)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteFileTagByName(this.m_Storage, fileName, tagName));
		}

		/// <summary>
		/// Applies the same end-of-search codes as FindFirst, for a query within directory.
		/// </summary>
		public bool FindByQueryFirst(string directory, string query, int flags, StorageSearch search)
		{
			int r;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageFindByQueryFirst(this.m_Storage, directory, search.m_Search, query, (uint)flags);
			if ((r != 0) && (r != -12) && (r != 18) && (r != 2))
			{
				CheckStorageResult(r);
			}

			return (r != -12) && (r != 18) && (r != 2);
		}

		public bool FindByQueryNext(ref StorageSearch search)
		{
			int r;

			this.CheckClosed();
			this.CheckActive();
			r = SolFSDrv.SolFSImport.StorageFindByQueryNext(this.m_Storage, search.m_Search);
			if ((r != 0) && (r != -12) && (r != 18) && (r != 2))
			{
				CheckStorageResult(r);
			}

			return (r != -12) && (r != 18) && (r != 2);
		}

		/// <summary>
		/// The native result is ignored, so this throws only from the state checks.
		/// </summary>
		public void FindByQueryClose(ref StorageSearch search)
		{
			this.CheckClosed();
			this.CheckActive();
			SolFSDrv.SolFSImport.StorageFindByQueryClose(this.m_Storage, search.m_Search);
		}

		/// <summary>
		/// This is a global native call that takes no handle.
		/// </summary>
		public static void Initialize(string programName)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageInitialize(programName));
		}

		public int GetState()
		{
			uint state;

			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetState(this.m_Storage, out state));
			return (int)state;
		}

		/// <summary>
		/// Returns the first size output of StorageGetCurrentSizes; GetCurrentStorageFree returns
		/// the second from the same call. The flag output is discarded.
		/// </summary>
		public ulong GetCurrentStorageSize()
		{
			bool f;
			ulong cs, ns;

			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetCurrentSizes(this.m_Storage, out f, out cs, out ns));
			return cs;
		}

		public void SetCurrentStorageSize(ulong newSize)
		{
			this.CheckClosed();
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetStorageSize(this.m_Storage, newSize, this.m_This, this.m_OnProgressFunc));
		}

		public ulong GetCurrentStorageFree()
		{
			bool f;
			ulong cs, ns;

			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetCurrentSizes(this.m_Storage, out f, out cs, out ns));
			return ns;
		}

		public static void InstallIcon(string iconPath, string iconId, out bool rebootNeeded)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageInstallIcon(iconPath, iconId, out rebootNeeded));
		}

		public static void UninstallIcon(string iconId, out bool rebootNeeded)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageUninstallIcon(iconId, out rebootNeeded));
		}

		public static bool IsIconInstalled(string iconId)
		{
			bool v = false;

			CheckStorageResult(SolFSDrv.SolFSImport.StorageIsIconInstalled(iconId, out v));
			return v;
		}

		/// <summary>
		/// Uses m_Storage without any state check; this method and ResetIcon pass the handle as it
		/// stands.
		/// </summary>
		public void SetIcon(string iconId)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageSetIcon(this.m_Storage, iconId));
		}

		public void ResetIcon()
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageResetIcon(this.m_Storage));
		}

		/// <summary>
		/// programName goes ahead of cabFileName in the native call, the reverse of this method's
		/// parameter order.
		/// </summary>
		public static void Install(string cabFileName, string programName, string pathToInstall, bool supportPnP, uint modulesToInstall, out uint rebootNeeded)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageInstall(programName, cabFileName, pathToInstall, supportPnP, modulesToInstall, out rebootNeeded));
		}

		public static void Uninstall(string cabFileName, string programName, string installedPath, out uint rebootNeeded)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageUninstall(programName, cabFileName, installedPath, out rebootNeeded));
		}

		public static void GetModuleStatus(string programName, uint Module, out bool installed, out uint fileVersionHigh, out uint fileVersionLow, out ModuleStatus serviceStatus)
		{
			serviceStatus = new ModuleStatus();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetModuleStatus(programName, Module, out installed, out fileVersionHigh, out fileVersionLow, serviceStatus));
		}

		/// <summary>
		/// This is static and acts by file name, without any instance handle.
		/// </summary>
		public static void ForceUnmount(string fileName)
		{
			CheckStorageResult(SolFSDrv.SolFSImport.StorageForceUnmount(fileName));
		}

		public int GetMountingPointCount()
		{
			uint count;

			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetMountingPointCount(this.m_Storage, out count));
			return (int)count;
		}

		/// <summary>
		/// Two-step read: first a size query with a null builder. Any result other than -22 or 234
		/// is checked, so a non-zero code throws and 0 returns false with an empty name. Otherwise
		/// a builder of len + 1 chars receives the name and the method returns true. There is no
		/// active check here.
		/// </summary>
		public bool GetMountingPoint(int index, out string mountingPoint, out uint flags, ref LUID authenticationId)
		{
			int r;
			uint len = 0;
			System.Text.StringBuilder mp;

			mountingPoint = string.Empty;
			r = SolFSDrv.SolFSImport.StorageGetMountingPoint(this.m_Storage, (uint)index, null, ref len, out flags, authenticationId);
			if ((r != -22) && (r != 234))
			{
				CheckStorageResult(r);
				return false;
			}

			mp = new System.Text.StringBuilder((int)len + 1);
			r = SolFSDrv.SolFSImport.StorageGetMountingPoint(this.m_Storage, (uint)index, mp, ref len, out flags, authenticationId);
			mountingPoint = mp.ToString();
			return true;
		}

		/// <summary>
		/// Passes a fresh LUID and discards the flags.
		/// </summary>
		public string GetMountingPoint(int index)
		{
			string mp;
			uint flags;
			LUID luid = new LUID();

			this.GetMountingPoint(index, out mp, out flags, ref luid);
			return mp;
		}

		public string GetMountingPoint(int index, out uint flags, LUID authenticationId)
		{
			string mp;

			this.GetMountingPoint(index, out mp, out flags, ref authenticationId);
			return mp;
		}

		public void AddMountingPoint(string mountingPoint, uint flags)
		{
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageAddMountingPoint(this.m_Storage, mountingPoint, flags, null));
		}

		public void AddMountingPoint(string mountingPoint, uint flags, ref LUID authenticationId)
		{
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageAddMountingPoint(this.m_Storage, mountingPoint, flags, authenticationId));
		}

		public void AddMountingPoint(string mountingPoint)
		{
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageAddMountingPoint(this.m_Storage, mountingPoint, 65536, null));
		}

		public void DeleteMountingPoint(string mountingPoint, uint flags, ref LUID authenticationId)
		{
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteMountingPoint(this.m_Storage, mountingPoint, flags, authenticationId));
		}

		public void DeleteMountingPoint(string mountingPoint, uint flags, LUID authenticationId)
		{
			this.CheckActive();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteMountingPoint(this.m_Storage, mountingPoint, flags, authenticationId));
		}

		/// <summary>
		/// Looks up the name and flags at Index, then deletes that mounting point with those flags
		/// and a fresh LUID.
		/// </summary>
		public void DeleteMountingPoint(int Index)
		{
			uint flags;
			string mountingPoint;
			LUID luid = new LUID();

			this.CheckActive();
			mountingPoint = this.GetMountingPoint(Index, out flags, luid);
			this.DeleteMountingPoint(mountingPoint, flags, luid);
		}

		/// <summary>
		/// Builds a restriction record in which a non-zero processId takes precedence, with
		/// ProcessType 1 (SOLFS_PROCESS_BY_ID). Otherwise a non-empty name gives ProcessType 2
		/// (SOLFS_PROCESS_BY_NAME). With neither, it throws IOException with code 87
		/// (ERROR_INVALID_PARAMETER). restriction is 1 or 2, matching SOLFS_PROCESS_GRANTED and
		/// SOLFS_PROCESS_DENIED.
		/// </summary>
		protected void AddProcess(uint restriction, string processName, uint processId, bool includeChildren, SolFSDesiredAccess desiredAccess)
		{
			SolFSDrv.SolFSImport.TStorageProcessRestriction r;

			this.CheckActive();
			r = new SolFSDrv.SolFSImport.TStorageProcessRestriction();
			r.RestrictionType = restriction;
			r.DesiredAccess = (uint)desiredAccess;
			r.ChildProcesses = includeChildren;
			if (processId != 0)
			{
				r.ProcessType = 1;
				r.Process.ProcessID = processId;
			}
			else if (!string.IsNullOrEmpty(processName))
			{
				r.ProcessType = 2;
				// The name is copied to unmanaged UTF-16 memory, released once the call is done.
				r.Process.ProcessFileName = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(processName);
			}
			else
			{
				CheckStorageResult(87);
			}
			try
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageAddProcessRestriction(this.m_Storage, r));
			}
			finally
			{
				// The unmanaged name is freed whether the native call succeeds or throws.
				if (r.ProcessType == 2)
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(r.Process.ProcessFileName);
				}
			}
		}

		public void AddGrantedProcess(string processName, uint processId, bool includeChildren, SolFSDesiredAccess desiredAccess)
		{
			this.AddProcess(1, processName, processId, includeChildren, desiredAccess);
		}

		public void AddDeniedProcess(string processName, uint processId, bool includeChildren, SolFSDesiredAccess desiredAccess)
		{
			this.AddProcess(2, processName, processId, includeChildren, desiredAccess);
		}

		/// <summary>
		/// Selects the process like AddProcess, but with neither an id nor a name it throws
		/// ESolFSError for -24 ("Invalid parameter"). Access and child flags are not set here.
		/// </summary>
		protected void DeleteProcess(uint restriction, string processName, uint processId)
		{
			SolFSDrv.SolFSImport.TStorageProcessRestriction r;

			this.CheckActive();
			r = new SolFSDrv.SolFSImport.TStorageProcessRestriction();
			r.RestrictionType = restriction;
			if (processId != 0)
			{
				r.ProcessType = 1;
				r.Process.ProcessID = processId;
			}
			else if (!string.IsNullOrEmpty(processName))
			{
				r.ProcessType = 2;
				r.Process.ProcessFileName = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(processName);
			}
			else
			{
				CheckStorageResult(-24);
			}
			try
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageDeleteProcessRestriction(this.m_Storage, r));
			}
			finally
			{
				if (r.ProcessType == 2)
				{
					System.Runtime.InteropServices.Marshal.FreeHGlobal(r.Process.ProcessFileName);
				}
			}
		}

		public void DeleteGrantedProcess(string processName, uint processId)
		{
			this.DeleteProcess(1, processName, processId);
		}

		public void DeleteDeniedProcess(string processName, uint processId)
		{
			this.DeleteProcess(2, processName, processId);
		}

		/// <summary>
		/// Neither count checks the state. Each call fetches all three counts and keeps one.
		/// </summary>
		public int GetAccessGrantedProcessCount()
		{
			uint total, granted, denied;

			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetProcessRestrictionCounts(this.m_Storage, out total, out granted, out denied));
			return (int)granted;
		}
		public int GetAccessDeniedProcessCount()
		{
			uint total, granted, denied;

			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetProcessRestrictionCounts(this.m_Storage, out total, out granted, out denied));
			return (int)denied;
		}

		/// <summary>
		/// Reads entry index from the native list and fills the outputs only if the entry's
		/// restriction type matches; a mismatch throws with code 87. An entry by id returns early,
		/// but the finally block still calls StorageClearProcessRestrictionStruct, which runs for
		/// each matching entry after any name has been copied.
		/// </summary>
		protected void GetProcess(uint restriction, int index, out string processName, out uint processId, out bool includeChildren, out SolFSDesiredAccess desiredAccess)
		{
			SolFSDrv.SolFSImport.TStorageProcessRestriction r;

			processId = 0;
			processName = string.Empty;
			includeChildren = false;
			desiredAccess = SolFSDesiredAccess.paReadWrite;
			this.CheckActive();
			r = new SolFSDrv.SolFSImport.TStorageProcessRestriction();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetProcessRestriction(this.m_Storage, (uint)index, r));
			if (r.RestrictionType == restriction)
			{
				try
				{
					desiredAccess = (SolFSDesiredAccess)r.DesiredAccess;
					includeChildren = r.ChildProcesses;
					if (r.ProcessType == 1)
					{
						processId = r.Process.ProcessID;
						return;
					}
					else if (r.ProcessType == 2)
					{
						processName = System.Runtime.InteropServices.Marshal.PtrToStringUni(r.Process.ProcessFileName);
					}

				}
				finally
				{
					CheckStorageResult(SolFSDrv.SolFSImport.StorageClearProcessRestrictionStruct(r));
				}
			}
			else
			{
				CheckStorageResult(87);
			}
		}

		public void GetAccessGrantedProcess(int index, out string processName, out uint processId, out bool includeChildren, out SolFSDesiredAccess desiredAccess)
		{
			this.GetProcess(1, index, out processName, out processId, out includeChildren, out desiredAccess);
		}

		/// <summary>
		/// The index is shifted by the granted count, so with 3 granted entries, denied index 0
		/// reads native entry 3.
		/// </summary>
		public void GetAccessDeniedProcess(int index, out string processName, out uint processId, out bool includeChildren, out SolFSDesiredAccess desiredAccess)
		{
			index += this.GetAccessGrantedProcessCount();
			this.GetProcess(2, index, out processName, out processId, out includeChildren, out desiredAccess);
		}

		/// <summary>
		/// Converts in two steps, and each '?' in the result becomes '.'. A null name throws with
		/// code 87, and a first call that returns 0 leaves the result empty.
		/// </summary>
		public string ConvertFileNameToSystem(string storageFileName)
		{
			int r;
			uint nSize = 0;
			string result = string.Empty;

			if (storageFileName != null)
			{
				r = SolFSDrv.SolFSImport.StorageConvertFileNameToSystem(this.m_Storage, storageFileName, null, ref nSize);
				if ((r == -22) || (r == 234))
				{
					System.Text.StringBuilder res = new System.Text.StringBuilder((int)nSize + 1);
					CheckStorageResult(SolFSDrv.SolFSImport.StorageConvertFileNameToSystem(this.m_Storage, storageFileName, res, ref nSize));
					result = res.ToString().Replace('?', '.');
				}
				else
				{
					CheckStorageResult(r);
				}
			}
			else
			{
				CheckStorageResult(87);
			}

			return result;
		}

		public string ConvertFileNameToStorage(string systemFileName)
		{
			int r;
			uint nSize = 0;
			string result = string.Empty;

			if (systemFileName != null)
			{
				r = SolFSDrv.SolFSImport.StorageConvertFileNameToStorage(this.m_Storage, systemFileName, null, ref nSize);
				if ((r == -22) || (r == 234))
				{
					System.Text.StringBuilder res = new System.Text.StringBuilder((int)nSize + 1);
					CheckStorageResult(SolFSDrv.SolFSImport.StorageConvertFileNameToStorage(this.m_Storage, systemFileName, res, ref nSize));
					result = res.ToString().Replace('?', '.');
				}
				else
				{
					CheckStorageResult(r);
				}
			}
			else
			{
				CheckStorageResult(87);
			}

			return result;
		}

		/// <summary>
		/// This is a static-style query by path that takes no state check and discards the flags
		/// output.
		/// </summary>
		public bool IsSolFSVolume(string volumePath)
		{
			bool isSolFS;
			uint flags;

			CheckStorageResult(SolFSDrv.SolFSImport.StorageGetVolumeProperties(volumePath, out isSolFS, out flags));
			return isSolFS;
		}

		/// <summary>
		/// Formats a volume path rather than a file. If storage encryption is non-zero and a
		/// password is set, it then opens the volume, sets encryption from an empty old password
		/// and closes it.
		/// </summary>
		public void FormatVolume(string volumePath, int flags)
		{
			this.CheckClosed();
			CheckStorageResult(SolFSDrv.SolFSImport.StorageFormatVolume(volumePath, this.m_PageSize, this.m_Logo, (uint)flags, this.m_This, this.m_OnProgressFunc));
			if (((int)this.m_StorageEncryption != 0) && !string.IsNullOrEmpty(this.m_StoragePassword))
			{
				this.OpenVolume(volumePath);
				this.SetEncryption(this.m_StorageEncryption, string.Empty, this.m_StoragePassword);
				this.Close();
			}
		}

		/// <summary>
		/// This has the same shape as the other open helpers, but it calls neither PreOpen nor
		/// passes a path separator.
		/// </summary>
		public void OpenVolume(string volumePath)
		{
			nint s;
			this.m_Lock.WaitOne();
			try
			{
				this.CheckNotActive();
				if (this.m_Storage != IntPtr.Zero)
				{
					this.Close();
				}
				CheckStorageResult(SolFSDrv.SolFSImport.StorageOpenVolume(volumePath, out s, this.m_UseTransactions, this.m_UseAccessTime));
				this.Opened(s, false);
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		/// <summary>
		/// This works like Close(bool) but ejects, with CheckActive running before the mutex is
		/// taken. The fields are cleared only after both native calls succeed.
		/// </summary>
		public void EjectVolume(bool Force)
		{
			this.CheckActive();
			this.m_Lock.WaitOne();
			try
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetForceUnmount(this.m_Storage, Force));
				CheckStorageResult(SolFSDrv.SolFSImport.StorageEjectVolume(this.m_Storage));
				this.m_Storage = IntPtr.Zero;
				this.m_Active = false;
			}
			finally
			{
				this.m_Lock.ReleaseMutex();
			}
		}

		public string get_FileSystemName()
		{
			return this.m_FileSystemName;
		}

		/// <summary>
		/// The field always changes; the native name changes only while the storage is active.
		/// </summary>
		public void set_FileSystemName(string value)
		{
			this.m_FileSystemName = value;
			if (this.Active)
			{
				CheckStorageResult(SolFSDrv.SolFSImport.StorageSetFileSystemName(this.m_Storage, value));
			}
		}

		/// <summary>
		/// These are Win32 codes compared against native results. 0x54f is 1359, the value the
		/// callback wrappers return after an exception.
		/// </summary>
		internal const int ERROR_FILE_NOT_FOUND = 2;
		internal const int ERROR_NO_MORE_FILES = 18;
		internal const int ERROR_HANDLE_EOF = 0x26;
		internal const int ERROR_INVALID_PARAMETER = 0x57;
		internal const int ERROR_MORE_DATA = 0xea;
		internal const int ERROR_INTERNAL_ERROR = 0x54f;
		internal const int InternalError = 0x54f;
		/// <summary>
		/// These are the messages for native codes -1 to -37: code -n maps to index n - 1, so -1 is
		/// "Invalid storage file" and -37 is the last entry.
		/// </summary>
		protected static string[] ErrorStrings = new string[] { "Invalid storage file", "Invalid page size", "Storage file corrupted", "Too many transactions commiting", "File or directory already exists", "Active transaction already exists", "Tag already exists in the file", "File not found", "Path not found", "Sharing violation", "Seek beyond EOF", "No more files", "Invalid file name", "Can not perform this opeartion on active storage", "Can not perform this opeartion on not active storage", "Invalid password", "Can not perform this opeartion on read only storage", "You can't use custom encryption because encryption handlers have not been set", "Out of memory", "Symbolic link destination file not found", "File is not a symbolic link", "Buffer is too small to contain the requested value", "Corrupted compressed data", "Invalid parameter", "Storage full", "Interrupted by user", "Tag not found", "Directory not empty", "Handle already closed", "Invalid file/stream handle", "Access to file/stream is denied", "You can't use custom encryption because compression handlers have not been set", "Operation not implemented", "Valid license key is not provided", "Driver is not installed", "License key expired", "Storage was created by new version of SolFS" };
		public const ushort soFromBegin = 0;
		public const ushort soFromCurrent = 1;
		public const ushort soFromEnd = 2;
		public const uint SOLFS_MODULE_PNP_BUS_DRIVER = 1;
		public const uint SOLFS_MODULE_DISK_DRIVER = 2;
		public const uint SOLFS_MODULE_FS_DRIVER = 4;
		public const uint SOLFS_MODULE_NET_REDIRECTOR_DLL = 65536;
		public const uint SOLFS_MODULE_MOUNT_NOTIFIER_DLL = 131072;
		public const uint SOLFS_PROCESS_GRANTED = 1;
		public const uint SOLFS_PROCESS_DENIED = 2;
		public const uint SOLFS_PROCESS_ACCESS_READ = 1;
		public const uint SOLFS_PROCESS_ACCESS_WRITE = 2;
		public const uint SOLFS_PROCESS_BY_ID = 1;
		public const uint SOLFS_PROCESS_BY_NAME = 2;
		public const uint SOLFS_PROCESS_ID_ALL = uint.MaxValue;
		public const uint SOLFS_SYMLINK_SIMPLE = 65536;
		public const uint SOLFS_SYMLINK_MOUNT_MANAGER = 131072;
		public const uint SOLFS_SYMLINK_NETWORK = 262144;
		public const uint SOLFS_SYMLINK_LOCAL = 268435456;
		public const uint SOLFS_SYMLINK_NETWORK_ALLOW_MAP_AS_DRIVE = 1;
		public const uint SOLFS_SYMLINK_NETWORK_HIDDEN_SHARE = 2;
		public const uint SOLFS_SYMLINK_NETWORK_READ_NETWORK_ACCESS = 4;
		public const uint SOLFS_SYMLINK_NETWORK_WRITE_NETWORK_ACCESS = 8;
		public const uint SOLFS_SYMLINK_DEBUG = 1073741824;
		public const uint SOLFS_SYMLINK_SYSTEM_DEBUG = 2147483648;
		/// <summary>
		/// Init sets these to the static wrappers. Every instance hands native code the same
		/// wrapper functions, and the UserData key tells the instances apart.
		/// </summary>
		internal SolFSImport.SolFSCreateFileFunc m_OnCreateFileFunc;
		internal SolFSImport.SolFSOpenFileFunc m_OnOpenFileFunc;
		internal SolFSImport.SolFSCloseFileFunc m_OnCloseFileFunc;
		internal SolFSImport.SolFSFlushFileFunc m_OnFlushFileFunc;
		internal SolFSImport.SolFSDeleteFileFunc m_OnDeleteFileFunc;
		internal SolFSImport.SolFSGetFileSizeFunc m_OnGetFileSizeFunc;
		internal SolFSImport.SolFSSetFileSizeFunc m_OnSetFileSizeFunc;
		internal SolFSImport.SolFSSeekFileFunc m_OnSeekFileFunc;
		internal SolFSImport.SolFSReadFileFunc m_OnReadFileFunc;
		internal SolFSImport.SolFSWriteFileFunc m_OnWriteFileFunc;
		internal SolFSImport.SolFSGetParentSizeFunc m_OnParentSizeFunc;
		internal SolFSImport.SolFSCalculateHashFunc m_OnCalculateHashFunc;
		internal SolFSImport.SolFSValidateHashFunc m_OnValidateHashFunc;
		internal SolFSImport.SolFSCryptDataFunc m_OnEncryptDataFunc;
		internal SolFSImport.SolFSCryptDataFunc m_OnDecryptDataFunc;
		internal SolFSImport.SolFSCompressDataFunc m_OnCompressDataFunc;
		internal SolFSImport.SolFSDecompressDataFunc m_OnDecompressDataFunc;
		internal SolFSImport.SolFSProgressFunc m_OnProgressFunc;

	}
}
