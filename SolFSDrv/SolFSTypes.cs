using System;
using System.Runtime.InteropServices;

namespace SolFSDrv
{
    /// <summary>A storage error: the native result code it came from is kept in ErrorCode.</summary>
    public class SolFSException : Exception
    {
        public SolFSException(string message, int errorCode = 0) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    /// <summary>The name under which SolFSStorage raises storage errors.</summary>
    public class ESolFSError : SolFSException
    {
        public ESolFSError(string message, int errorCode = 0) : base(message, errorCode)
        {
        }
    }

    public enum StorageOpenMode { somOpenExisting, somOpenAlways, somCreateNew, somCreateAlways }

    public enum SolFSStorageType { sdtDisk }

    public enum SolFSEncryption { ecNoEncryption }

    public enum SolFSCompression { crNoCompression }

    public enum SolFSTagValueType { }

    [Flags]
    public enum SolFSDesiredAccess : uint { paRead = 1, paWrite = 2, paReadWrite = paRead | paWrite }

    /// <summary>A logon session id, passed to the mounting point calls as a pointer, or as null.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    /// <summary>The service state the native side fills in for a module.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class ModuleStatus
    {
    }

    /// <summary>The state of one search, carried from its First call through Next to Close.</summary>
    public class StorageSearch
    {
        internal SolFSImport.TStorageSearch m_Search = new SolFSImport.TStorageSearch();
    }

    /// <summary>A stream opened on a storage, held by its native handle.</summary>
    public class SolFSStream
    {
        public SolFSStream(SolFSStorage storage, nint handle)
        {
            Storage = storage;
            Handle = handle;
        }

        public SolFSStorage Storage { get; private set; }

        public nint Handle { get; private set; }
    }

    public delegate void SolFSCalculateHashEvent(object sender, byte[] buffer, byte[] hashBuffer, ref int error);
    public delegate void SolFSValidateHashEvent(object sender, byte[] buffer, byte[] hashBuffer, ref bool valid, ref int error);
    public delegate void SolFSCompressDataEvent(object sender, byte[] inData, byte[] outData, out int outDataSize, uint compressionLevel, ref int error);
    public delegate void SolFSDecompressDataEvent(object sender, byte[] inData, byte[] outData, out int outDataSize, ref int error);
    public delegate void SolFSCryptDataEvent(object sender, byte[] key, byte[] data, uint objectID, uint pageIndex, ref int error);
    public delegate void SolFSCreateFileEvent(object sender, string fileName, ref uint file, bool overwrite, bool isJournalFile, ref int error);
    public delegate void SolFSOpenFileEvent(object sender, string fileName, ref uint file, ref bool readOnly, bool isJournalFile, ref int error);
    public delegate void SolFSCloseFileEvent(object sender, ref uint file, ref int error);
    public delegate void SolFSFlushFileEvent(object sender, uint file, ref int error);
    public delegate void SolFSDeleteFileEvent(object sender, string fileName, ref int error);
    public delegate void SolFSGetFileSizeEvent(object sender, uint file, ref ulong size, ref int error);
    public delegate void SolFSSetFileSizeEvent(object sender, uint file, ulong newSize, ref int error);
    public delegate void SolFSSeekFileEvent(object sender, uint file, long offset, ushort origin, ref int error);
    public delegate void SolFSReadFileEvent(object sender, uint file, byte[] buffer, uint count, ref int error);
    public delegate void SolFSWriteFileEvent(object sender, uint file, byte[] buffer, uint count, ref int error);
    public delegate void SolFSParentSizeEvent(object sender, uint file, out ulong callerAvailableSize, ref int error);
    public delegate void SolFSProgressEvent(object sender, uint operation, uint progress, uint total, bool canStop, ref bool stop);
}
