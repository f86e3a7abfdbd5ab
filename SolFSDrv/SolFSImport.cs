/*
 * Declares the managed side of the native storage library's flat C interface: three marshaled
 * record classes, the callback delegate types the library calls into, and one static extern import
 * per exported function, each bound to the library named by SolFS_DLL. Storage and file handles
 * travel as plain nint values: an open or create import hands one out through an out parameter,
 * and later imports take it as their first argument. Every callback signature receives a UserData
 * nint as its first argument, and most imports that accept callbacks take such a value beside
 * them. Every import returns the native int result unchanged and nothing here turns it into an
 * exception, so each caller must check it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

namespace SolFSDrv
{
    /// <summary>
    /// Class with functions that call the native SolFS driver
    /// </summary>
    public class SolFSImport
    {
        #region Constants (internal)

        //constants
        private const String SolFS_DLL = "SolFSDrv.dll";

        #endregion // Constants

        #region Structures (internal)

        /// <summary>
        /// Search record used by the FindFirst, FindNext and FindClose imports and by their
        /// FindByQuery versions. It is a class, so the marshaler passes native code a pointer to a
        /// copy laid out in declaration order with default packing. On a 64-bit process the fields
        /// start at offsets 0, 8, 16, 24, 32, 40, 48, 56, 64, 68, 72 and 76, for 80 bytes in all.
        /// Reordering or retyping any field shifts every later offset and misreads the native
        /// record.
        /// </summary>
        [ StructLayout( LayoutKind.Sequential )]
        internal class TStorageSearch
        {
		    /// <summary>
		    /// The Next and Close imports copy the instance's fields back to native code. Leaving
		    /// this value untouched between calls is what ties a Next or Close call to the search
		    /// that First started.
		    /// </summary>
		    public nint SearchHandle = System.IntPtr.Zero;
		    /// <summary>
		    /// Raw pointers, not managed strings, so the marshaler copies only the address. The
		    /// text has to be read with a Marshal string-from-pointer call while the native memory
		    /// behind it is still valid.
		    /// </summary>
		    public nint FullName = System.IntPtr.Zero;
		    /// <summary>
		    /// Both name pointers start at IntPtr.Zero, so a record the native side never filled
		    /// holds null pointers, which a reader should test before dereferencing.
		    /// </summary>
		    public nint FileName = System.IntPtr.Zero;
            /// <summary>
            /// A 32-bit mask at offset 24 on 64-bit. It is followed by four bytes of padding
            /// because the next field is an 8-byte double that needs 8-byte alignment.
            /// </summary>
            public UInt32 Attributes = 0;
            /// <summary>
            /// Timestamps are doubles, the same type the file time getters and setters in this
            /// class use, so values move between them without conversion.
            /// </summary>
            public double Creation = 0;
            public double Modification = 0;
            public double LastAccess = 0;
            /// <summary>
            /// A 64-bit size, so files past the 4,294,967,295 ceiling of a UInt32 still report
            /// correctly here.
            /// </summary>
            public UInt64 FileSize = 0;
            /// <summary>
            /// These four UInt32 fields pack with no gaps. The record ends at 80 bytes on 64-bit,
            /// and at 64 bytes on 32-bit, where the pointers take 4 bytes each and Attributes sits
            /// at 12.
            /// </summary>
            public UInt32 FileID = 0;
            public UInt32 FileMode = 0;
            public UInt32 UserID = 0;
            public UInt32 GroupID = 0;
        }

        /// <summary>
        /// Explicit layout puts ProcessID and ProcessFileName at the same offset, which makes this
        /// a union. Writing either one overwrites the other's bytes, and nothing in the union
        /// records which was written last, so a reader has to know that from outside it. Its
        /// marshaled size is that of the larger member: 8 bytes on 64-bit, 4 on 32-bit.
        /// </summary>
        [StructLayout( LayoutKind.Explicit )]
        internal class TStorageProcess
        {
            /// <summary>
            /// On a little-endian 64-bit process this shares its four bytes with the low half of
            /// ProcessFileName. Setting it after a pointer was stored leaves the pointer's high
            /// four bytes in place.
            /// </summary>
            [ FieldOffset(0)] public uint ProcessID;
            /// <summary>
            /// The initializer zeroes the full pointer width, so a new instance reads zero through
            /// both members.
            /// </summary>
            [ FieldOffset(0)] public nint ProcessFileName = System.IntPtr.Zero;
        }

        /// <summary>
        /// Pack=4 caps field alignment at four bytes. RestrictionType sits at 0, DesiredAccess at
        /// 4, the one-byte ChildProcesses at 8 followed by three padding bytes, ProcessType at 12,
        /// and the embedded Process union from 16. The record is 24 bytes on 64-bit and 20 on
        /// 32-bit; without Pack=4 the 64-bit union would move to 16 anyway, but the rule keeps the
        /// layout fixed.
        /// </summary>
        [ StructLayout (LayoutKind.Sequential, Pack=4) ]
        internal class TStorageProcessRestriction
        {
            public uint RestrictionType;
            public uint DesiredAccess;
            /// <summary>
            /// U1 makes the field a single byte. Default Boolean marshaling writes a four-byte
            /// value, which would spill into the three bytes that should stay padding before
            /// ProcessType.
            /// </summary>
            [ MarshalAs (UnmanagedType.U1)] 
            public Boolean ChildProcesses;
            /// <summary>
            /// Starts at offset 12, after the padding that follows the one-byte flag.
            /// </summary>
            public uint ProcessType;
            /// <summary>
            /// Created up front so the union marshaled inline inside this record always has an
            /// instance to copy to and from native memory.
            /// </summary>
            public TStorageProcess Process = new TStorageProcess();
        }

        #endregion // Structures

        #region Delegates (internal)

        /// <summary>
        /// Callback function for user-defined cryptography hash calculation / validation functions
        /// This function callback calculates cryptographick hash value using 256-bit SHA algorithm 
        /// for specified byte buffer.
        /// </summary>
        /// <param name="UserData">Application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="Buffer">Specifies the byte buffer to calculate hash for</param>
        /// <param name="Count">Specifies the number of bytes in the specified buffer</param>
        /// <param name="HashBuffer">Specifies the buffer that receives the hash value (32-byte)</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSCalculateHashFunc( nint UserData,
            [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] Buffer,
            UInt32 Count,
            [Out, MarshalAs( UnmanagedType.LPArray, SizeConst = 32)] byte[] HashBuffer );

        /// <summary>
        /// Callback function for user-defined cryptography file close function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSCloseFileFunc( nint UserData, ref nuint File );

        /// <summary>
        /// Callback functions for user-defined custom compression function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="InData">Specifies the input buffer</param>
        /// <param name="InDataSize">Specifies the size of the data to compress</param>
        /// <param name="OutData">Specifies the buffer that receives the compressed data</param>
        /// <param name="OutDataSize">
        /// Specifies initial size of the output buffer and receives the actual size of the
        /// compressed data</param>
        /// <param name="CompressionLevel">Specifies the compression level</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSCompressDataFunc( nint UserData,
            [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] InData,
            UInt32 InDataSize,
            [Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] OutData,
            ref UInt32 OutDataSize,
            UInt32 CompressionLevel );

        /// <summary>
        /// Callback function for user-defined cryptography file creation function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="FileName">Specifies the name of the file</param>
        /// <param name="File">Receives the user-defined file handle</param>
        /// <param name="Overwrite">Specifies whether the file should be overwritten</param>
        /// <param name="IsJournalFile">Specifies whether the file is journal file</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSCreateFileFunc( nint UserData, 
            String FileName,
            out nuint File,
            [MarshalAs( UnmanagedType.I1 )] Boolean Overwrite,
            [MarshalAs( UnmanagedType.I1 )] Boolean IsJournalFile );

        /// <summary>
        /// Callback function for user-defined cryptography data encryption / decryption functions
        /// This function callback provides encryption or decryption of the specified data 
        /// buffer using the specified key.
        /// </summary>
        /// <param name="UserData">Application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="Key">Specifies encryption / decryption key</param>
        /// <param name="Data">Specifies the buffer to encrypt / decrypt</param>
        /// <param name="DataSize">Specifies the data size in bytes</param>
        /// <param name="PageIndex">Specifies the zero-based index in pages of the input buffer in the file</param>
        /// <param name="ObjectID">Specifies the file serial number</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSCryptDataFunc( nint UserData,
            [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] Key,
            UInt32 KeyLength,
            [In, Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] Data,
            UInt32 DataSize,
            UInt32 ObjectID,
            UInt32 PageIndex);

        /// <summary>
        /// Decompression counterpart of SolFSCompressDataFunc; both are registered together through
        /// StorageSetCustomCompressionHandlers. InData's length comes from InDataSize (parameter
        /// index 2) and OutData's from the incoming OutDataSize (index 4). Because OutDataSize is
        /// ref, a value the callback assigns travels back to native code. Unlike the compress
        /// callback, it takes no level argument.
        /// </summary>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSDecompressDataFunc( nint UserData,
            [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] InData,
            UInt32 InDataSize,
            [Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] OutData,
            ref UInt32 OutDataSize );

        /// <summary>
        /// Callback function for user-defined cryptography file deletion function.
        /// This function deletes user-defined file
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="FileName">Specifies the name of the file</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSDeleteFileFunc( nint UserData, String FileName );

        /// <summary>
        /// Callback function for user-defined cryptography file flush function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSFlushFileFunc( nint UserData, nuint File );

        /// <summary>
        /// Callback function for user-defined cryptography file get size function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        /// <param name="Size">Receives the file size in bytes</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSGetFileSizeFunc( nint UserData, nuint File, out UInt64 Size );

        /// <summary>
        /// Callback function for user-defined cryptography parent disk size query function. This function queries 
        /// current state of the parent disk. This function calls the user defined callback to query actual 
        /// information about the parent disk and its available space.
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        /// <param name="TotalSize">Receives total size of the parent disk</param>
        /// <param name="CallerAvailableSize">Receives total available size of the parent disk for the current 
        /// caller</param>
        /// <param name="ActualAvailableSize">Receives actual total available size of the parent disk</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSGetParentSizeFunc( nint UserData, nuint File,
            out UInt64 TotalSize, out UInt64 CallerAvailableSize, out UInt64 ActualAvailableSize );

        /// <summary>
        /// Callback function for user-defined decision making whether to allow storage compacting. 
        /// This is called by the mounter while the storage file is opened in read-write mode. 
        /// </summary>
        /// <param name="UserData">Application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="ReadOnly">Receives whether the storage is read-only</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSIsCompactAllovedFunc( nint UserData,
            [MarshalAs( UnmanagedType.I1 )] ref bool ReadOnly );

        /// <summary>
        /// Callback function for user-defined cryptography file open function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="FileName">Specifies the name of the file</param>
        /// <param name="File">Receives the user-defined file handle</param>
        /// <param name="ReadOnly">Specifies if the file is read-only</param>
        /// <param name="IsJournalFile">Specifies if the file is transactions journal file</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall, CharSet = CharSet.Unicode )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSOpenFileFunc( nint UserData, 
            String FileName,
            out nuint File,
            [In, Out] [MarshalAs( UnmanagedType.I1 )] ref bool ReadOnly,
            [MarshalAs( UnmanagedType.I1 )] Boolean IsJournalFile );

        /// <summary>
        /// Callback function that provides progress notification to the application
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="Operation">
        /// Specifies the operation, for which the callback is called. Its value is one of the following:
		/// Storage_Operation_Compress:    Progress notification about inlining the file data into the meta-data section. 
        /// The Progress and Total arguments specify number of compressed pages out of the total number of 
        /// pages in the file
		/// Storage_Operation_Compact:  Progress notification about compacting the storage file. The Progress and Total 
        /// arguments specify the actual file size (in kilobytes) and the size of the storage file before  
        /// compacting more mill.
		/// Storage_Operation_Defragment: Progress notification about defragmenting the storage file. The Progress and 
        /// Total arguments specify number of defragmented pages out of the total number of pages in
        /// the storage file
        /// </param>
        /// <param name="Progress">
        /// Specifies the current progress
        /// </param>
        /// <param name="Total">
        /// Specifies the value of the progress on operation completion
        /// </param>
        /// <param name="CanStop">
        /// Specifies if the operation can be aborted
        /// </param>
        /// <param name="Stop">
        /// Specifies if the operation needs to be aborted. To stop the operation, the caller sets 
        /// the value of this argument to True.
        /// </param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        internal delegate void SolFSProgressFunc( nint UserData,
            UInt32 Operation,
            UInt32 Progress,
            UInt32 Total,
            [MarshalAs( UnmanagedType.I1 )] Boolean CanStop,
            [MarshalAs( UnmanagedType.I1 )] ref Boolean Stop );

        /// <summary>
        /// Callback function for user-defined cryptography file read function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        /// <param name="Buffer">Specifies the buffer that receives data read from the file</param>
        /// <param name="Count">Specifies the the maximum number of bytes to be read</param>
		[UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
		internal delegate int SolFSReadFileFunc( nint UserData,
            nuint File,
			[Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] Buffer,
			UInt32 Count );

        /// <summary>
        /// Callback function for user-defined cryptography file seek function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        /// <param name="Offset">Specifies a byte offset that depends on the value of the Origin parameter 
        /// relative to which to measure the new file position</param>
        /// <param name="Origin">Specifies the point relative to which the new file position is measured</param>
		[UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
		internal delegate int SolFSSeekFileFunc( nint UserData,
            nuint File,
			Int64 Offset,
			UInt16 Origin );

        /// <summary>
        /// Callback function for user-defined cryptography file set size function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        /// <param name="NewSize">Specifies the new file size in bytes</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSSetFileSizeFunc( nint UserData, nuint File, UInt64 NewSize );

        /// <summary>
        /// Callback function for user-defined cryptography hash validation function
        /// This function validates hash value calculated by SHA algorithm
        /// </summary>
        /// <param name="UserData">Application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="Buffer">Specifies the byte buffer to validate hash for</param>
        /// <param name="Count">Specifies the number of bytes in the specified buffer</param>
        /// <param name="HashBuffer">Specifies the buffer that containsthe hash values (32-byte)</param>
        /// <param name="Valid">Receives whether the hash is valid</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
        internal delegate int SolFSValidateHashFunc( nint UserData,
            [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] Buffer,
            UInt32 Count,
            [In, MarshalAs( UnmanagedType.LPArray, SizeConst = 32)] byte[] HashBuffer,
            [MarshalAs( UnmanagedType.I1 )] ref Boolean Valid );

        /// <summary>
        /// Callback function for user-defined cryptography file write function
        /// </summary>
        /// <param name="UserData">Specifies application-defined 32-bit value specified in the opening or creation functions</param>
        /// <param name="File">Specifies the user-defined file handle</param>
        /// <param name="Buffer">Specifies the buffer to write to the file</param>
        /// <param name="Count">Specifies the the maximum number of bytes to be written</param>
		[UnmanagedFunctionPointer( CallingConvention.StdCall )]
        [return: MarshalAs( UnmanagedType.I4 )]
		internal delegate int SolFSWriteFileFunc( nint UserData,
            nuint File,
			[In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] Buffer,
			UInt32 Count  );

        #endregion // Delegates (internal)

        #region Methods (internal)

        /// <summary>
        /// TagID and TagValueType are 16-bit, so the caller must narrow larger values before the
        /// call will compile. TagName crosses as a UTF-16 string under CharSet.Unicode, and a null
        /// String becomes a null pointer.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageAddTagName",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageAddTagName(
			nint Storage,
			UInt16 TagID,
			UInt16 TagValueType,
            String TagName );

        /// <summary>
        /// Works on a storage file by name, not on an open handle. Password crosses as a UTF-16
        /// string, and its length goes separately in PasswordLen; nothing here derives one from the
        /// other. The marshaler keeps ProgressFunc alive until the call returns, which is enough as
        /// long as the native side invokes it only during the call.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCheckAndRepair",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCheckAndRepair(
            String FileName,
            UInt32 PageSize,
            UInt32 Flags,
			String Password,
            UInt32 PasswordLen,
			nint ProgressUserData,
			SolFSProgressFunc ProgressFunc);

        /// <summary>
        /// Same check as StorageCheckAndRepair, but the storage file is reached through
        /// caller-supplied file and crypto callbacks. Three user-data values sit beside three
        /// groups: ProgressUserData before ProgressFunc, UserData before the ten file callbacks,
        /// and CryptUserData before the hash and crypt callbacks. EncryptDataFunc and
        /// DecryptDataFunc share the SolFSCryptDataFunc type, so both receive ObjectID before
        /// PageIndex in that order. UseCallbacks is a one-byte flag.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCheckAndRepairCB2",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCheckAndRepairCB2( 
            String FileName,
            UInt32 PageSize,
            UInt32 Flags,
            String Password,
            UInt32 PasswordLen,
            nint ProgressUserData,
            SolFSProgressFunc ProgressFunc,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseCallbacks,
            nint UserData,
            SolFSCreateFileFunc CreateFileFunc,
            SolFSOpenFileFunc OpenFileFunc,
            SolFSCloseFileFunc CloseFileFunc,
            SolFSFlushFileFunc FlushFileFunc,
            SolFSDeleteFileFunc DeleteFileFunc,
            SolFSGetFileSizeFunc GetFileSizeFunc,
            SolFSSetFileSizeFunc SetFileSizeFunc,
            SolFSSeekFileFunc SeekFileFunc,
            SolFSReadFileFunc ReadFileFunc,
            SolFSWriteFileFunc WriteFileFunc,
            nint CryptUserData,
            SolFSCalculateHashFunc CalculateHashFunc,
            SolFSValidateHashFunc ValidateHashFunc,
            SolFSCryptDataFunc EncryptDataFunc,
            SolFSCryptDataFunc DecryptDataFunc);

        /// <summary>
        /// Checks a password for one named file in an open storage. The verdict arrives through
        /// Valid, and the int return is a separate channel for the call's own status.
        /// EncryptionUnknown, like Valid, crosses as a single byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCheckFilePassword",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCheckFilePassword(
			nint Storage,
			String FileName,
			UInt32 Encryption,
            [MarshalAs( UnmanagedType.I1 )] Boolean EncryptionUnknown,
            String Password,
			UInt32 PasswordLen,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Valid );

        /// <summary>
        /// Storage-wide password check. Besides the one-byte Valid, ActualEncryption comes back as
        /// a raw UInt32 code that this code does not interpret.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCheckPassword",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCheckPassword(
			nint Storage,
            String Password,
			UInt32 PasswordLen,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Valid,
			out UInt32 ActualEncryption);

        /// <summary>
        /// Takes a handle produced by StorageCreate, StorageOpen or one of their variants. The nint
        /// is passed by value, so afterwards the caller's variable still holds the old number and
        /// should be cleared to avoid reuse.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageClose",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageClose(
			nint Storage);

        /// <summary>
        /// Counterpart for the file handles returned through the File out parameter of
        /// StorageCreateFile, StorageCreateFileCompressed, StorageOpenFile and StorageOpenRootData.
        /// Storage and file handles are both nint, so the compiler cannot catch one passed where
        /// the other belongs.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCloseFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCloseFile(
			nint File);

        /// <summary>
        /// Compacted comes back as a one-byte Boolean, apart from the int status. Flags passes
        /// through unchanged, and ProgressUserData travels with ProgressFunc for progress calls
        /// made during the operation.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCompactEx",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCompactEx(
			nint Storage,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Compacted,
			UInt32 Flags,
			nint ProgressUserData,
			SolFSProgressFunc ProgressFunc);

        /// <summary>
        /// Storage is an out parameter, so the marshaler copies back whatever the native side left
        /// there even when the call fails; check the int result before using the handle.
        /// PathSeparator is a two-byte UTF-16 char under CharSet.Unicode, and the three Booleans
        /// cross as one byte each.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCreate",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCreate(
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] Boolean Overwrite,
			UInt32 PageSize,
			String Logo,
			out nint Storage,
			char PathSeparator,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime);

        /// <summary>
        /// Same inputs as StorageCreate plus ReadOnly and ten file callbacks, which let managed
        /// code supply the file I/O underneath the storage. The marshaler protects argument
        /// delegates only until the call returns. If the native side keeps calling them afterwards,
        /// the caller must hold a reference to each delegate for as long as calls can arrive, or
        /// the collected thunks leave dangling function pointers.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCreateCB",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCreateCB(
            String FileName,
            [MarshalAs( UnmanagedType.I1 )] Boolean Overwrite,
            UInt32 PageSize,
            String Logo,
            out nint Storage,
            char PathSeparator,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime,
            [MarshalAs( UnmanagedType.I1 )] Boolean ReadOnly,
            nint UserData,
            SolFSCreateFileFunc CreateFileFunc,
            SolFSOpenFileFunc OpenFileFunc,
            SolFSCloseFileFunc CloseFileFunc,
            SolFSFlushFileFunc FlushFileFunc,
            SolFSDeleteFileFunc DeleteFileFunc,
            SolFSGetFileSizeFunc GetFileSizeFunc,
            SolFSSetFileSizeFunc SetFileSizeFunc,
            SolFSSeekFileFunc SeekFileFunc,
            SolFSReadFileFunc ReadFileFunc,
            SolFSWriteFileFunc WriteFileFunc);

        /// <summary>
        /// Directory crosses as a UTF-16 string; a null String is passed as a null pointer rather
        /// than an empty string.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCreateDirectory",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCreateDirectory(
			nint Storage,
			String Directory);

        /// <summary>
        /// Creates or opens a file inside an open storage and returns its handle through File.
        /// Read, write and the two share-deny flags are single bytes. OpenExisting and
        /// TruncateExisting come after the out File, and marshaling is purely positional, so
        /// swapping two adjacent Booleans compiles and still passes the wrong flags.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCreateFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCreateFile(
			nint Storage,
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] Boolean ReadEnabled,
            [MarshalAs( UnmanagedType.I1 )] Boolean WriteEnabled,
            [MarshalAs( UnmanagedType.I1 )] Boolean ShareDenyRead,
            [MarshalAs( UnmanagedType.I1 )] Boolean ShareDenyWrite,
			UInt32 Encryption,
			String Password,
			UInt32 PasswordLen,
			out nint File,
            [MarshalAs( UnmanagedType.I1 )] Boolean OpenExisting,
            [MarshalAs( UnmanagedType.I1 )] Boolean TruncateExisting);

        /// <summary>
        /// Adds Compression, CompressionLevel and PagesPerCluster between PasswordLen and File.
        /// Apart from those three, the parameter list and its order match StorageCreateFile.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCreateFileCompressed",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCreateFileCompressed(
			nint Storage,
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] Boolean ReadEnabled,
            [MarshalAs( UnmanagedType.I1 )] Boolean WriteEnabled,
            [MarshalAs( UnmanagedType.I1 )] Boolean ShareDenyRead,
            [MarshalAs( UnmanagedType.I1 )] Boolean ShareDenyWrite,
			UInt32 Encryption,
			String Password,
			UInt32 PasswordLen,
			UInt32 Compression,
			UInt32 CompressionLevel,
			UInt32 PagesPerCluster,
			out nint File,
            [MarshalAs( UnmanagedType.I1 )] Boolean OpenExisting,
            [MarshalAs( UnmanagedType.I1 )] Boolean TruncateExisting);

        /// <summary>
        /// StorageCreate with PartSize inserted after Overwrite. PartSize is UInt32, so it cannot
        /// exceed 4,294,967,295.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageCreateParted",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageCreateParted(
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] Boolean Overwrite,
			UInt32 PartSize,
			UInt32 PageSize,
			String Logo,
			out nint Storage,
			char PathSeparator,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime);

        /// <summary>
        /// Old name first, new name second. Both are UTF-16 strings, and the order is all that
        /// tells them apart.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteAndRenameFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteAndRenameFile(
			nint Storage,
			String OldFileName,
			String NewFileName);

        /// <summary>
        /// Removal counterpart of StorageCreateDirectory, taking the same storage handle and path
        /// form.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteDirectory",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteDirectory(
			nint Storage,
			String Directory);

        /// <summary>
        /// Addresses the file by name, so it takes the storage handle rather than a handle from
        /// StorageOpenFile.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteFile(
			nint Storage,
			String FileName);

        /// <summary>
        /// Removes a tag by its 16-bit TagID; StorageDeleteFileTagByName does the same by TagName.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteFileTag",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteFileTag(
			nint Storage,
			String FileName,
			UInt16 TagID);

        /// <summary>
        /// Name-based form of StorageDeleteFileTag; TagName crosses as UTF-16.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteFileTagByName",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteFileTagByName(
			nint Storage,
			String FileName,
			String TagName );

        /// <summary>
        /// Takes a TagID of the kind StorageAddTagName registers. It works at storage level, with
        /// no file name.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteTagName",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteTagName(
			nint Storage,
			UInt16 TagID);

        /// <summary>
        /// Takes no arguments and no handle, so it works on library-wide state rather than on one
        /// storage.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDone",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDone();

        /// <summary>
        /// The answer comes through Exists as a single byte; the int return carries only the call's
        /// status.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFileExists",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFileExists(
			nint Storage,
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Exists);

        /// <summary>
        /// Search is [In] only: its fields are copied to native memory, but native changes are not
        /// copied back. Pass the same instance that StorageFindByQueryFirst and
        /// StorageFindByQueryNext filled.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindByQueryClose",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindByQueryClose(
			nint Storage,
			[In] TStorageSearch Search);

        /// <summary>
        /// Search is marked [Out] so the marshaler copies the record the native side filled back
        /// into the managed instance. By default, class parameters are copied in only and that
        /// result would be lost. Directory and Query are separate UTF-16 strings, and Flags comes
        /// last.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindByQueryFirst",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindByQueryFirst(
			nint Storage,
			String Directory,
			[Out] TStorageSearch Search,
			String Query,
			UInt32 Flags);

        /// <summary>
        /// [In, Out] sends the current record, SearchHandle included, to native code and copies the
        /// updated fields back. One instance therefore walks the whole search: the First call, then
        /// repeated Next calls, then the Close call.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindByQueryNext",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindByQueryNext(
			nint Storage,
			[In, Out] TStorageSearch Search);

        /// <summary>
        /// Plain-search counterpart of StorageFindByQueryClose, and likewise [In] only.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindClose",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindClose(
			nint Storage,
			[In] TStorageSearch Search);

        /// <summary>
        /// Starts a mask-based search. Search is [Out] for the same copy-back reason as in
        /// StorageFindByQueryFirst, and Attributes is a UInt32 mask.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindFirst",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindFirst(
			nint Storage,
			[Out] TStorageSearch Search,
			String Mask,
			UInt32 Attributes);

        /// <summary>
        /// Adds Flags after Attributes; everything else matches StorageFindFirst, and the same Next
        /// and Close imports follow it.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindFirstEx",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindFirstEx(
			nint Storage,
			[Out] TStorageSearch Search,
			String Mask,
			UInt32 Attributes,
			UInt32 Flags);

        /// <summary>
        /// The shared next step for searches begun by StorageFindFirst or StorageFindFirstEx, with
        /// the same [In, Out] round trip as StorageFindByQueryNext.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFindNext",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFindNext(
			nint Storage,
			[In, Out] TStorageSearch Search);

        /// <summary>
        /// Flushes at storage level using the storage handle; StorageFlushFile below takes a file
        /// handle instead.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFlushBuffers",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFlushBuffers(
			nint Storage);

        /// <summary>
        /// Takes a file handle from the file open and create imports, not the storage handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFlushFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFlushFile(
			nint File);

        /// <summary>
        /// Takes one Path string where StorageCreateDirectory takes a Directory; both cross as
        /// UTF-16.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageForceCreateDirectories",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageForceCreateDirectories(
			nint Storage,
			String Path);

        /// <summary>
        /// Works on a file name with no handle. FileSize is 64-bit, so sizes beyond 4 GiB fit,
        /// while PageSize stays 32-bit. The progress delegate is protected only for the duration of
        /// the call.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFormatFixedSize",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFormatFixedSize(
			String FileName,
			UInt64 FileSize,
			UInt32 PageSize,
			String Logo,
			UInt32 Flags,
			nint ProgressUserData,
			SolFSProgressFunc ProgressFunc);

        /// <summary>
        /// StorageFormatFixedSize with PartSize inserted after FileSize. FileSize is UInt64, but
        /// PartSize is UInt32 and is capped at 4,294,967,295.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFormatFixedSizeParted",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFormatFixedSizeParted(
			String FileName,
			UInt64 FileSize,
			UInt32 PartSize,
			UInt32 PageSize,
			String Logo,
			UInt32 Flags,
			nint ProgressUserData,
			SolFSProgressFunc ProgressFunc);

        /// <summary>
        /// Declares no CharSet because it takes no string. The pointer crosses as a plain number,
        /// and nothing here checks it.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFreeBuffer")]
        internal static extern int StorageFreeBuffer(nint Buffer);

        /// <summary>
        /// Percent is read back as a UInt32, the same width StorageSetAutoCompact sends.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetAutoCompact",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetAutoCompact(
			nint Storage,
			out UInt32 Percent);

        /// <summary>
        /// Same output shape as StorageGetSizes: a one-byte FixedSize flag, then TotalSize and
        /// FreeSpace as 64-bit values.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetCurrentSizes",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetCurrentSizes(
			nint Storage,
            [MarshalAs( UnmanagedType.I1 )] out Boolean FixedSize,
			out UInt64 TotalSize,
			out UInt64 FreeSpace);

        /// <summary>
        /// Storage-level encryption code as a raw UInt32; StorageGetFileEncryption returns the
        /// per-file one.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetEncryption",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetEncryption(
			nint Storage,
			out UInt32 Encryption);

        /// <summary>
        /// A UInt32 mask, the same width as TStorageSearch.Attributes and StorageSetFileAttributes,
        /// so values pass between them unchanged.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileAttributes",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileAttributes(
			nint Storage,
			String FileName,
			out UInt32 Attributes);

        /// <summary>
        /// The three outputs mirror the three compression inputs of StorageCreateFileCompressed and
        /// StorageSetFileCompression, in the same order.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileCompression",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileCompression(
			nint Storage,
			String FileName,
			out UInt32 Compression,
			out UInt32 CompressionLevel,
			out UInt32 PagesPerCluster);

        /// <summary>
        /// Time is a double, the same form as the TStorageSearch timestamps and the setters'
        /// NewTime.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileCreationTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileCreationTime(
			nint Storage,
			String FileName,
			out double Time );

        /// <summary>
        /// Takes a file handle and reports a UInt64 size, so it covers sizes larger than the UInt32
        /// that StorageSetFileSize accepts.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileDataSizeLong",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileDataSizeLong(
			nint File,
			out UInt64 FileSize);

        /// <summary>
        /// Per-file counterpart of StorageGetEncryption, addressed by storage handle and name.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileEncryption",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileEncryption(
			nint Storage,
			String FileName,
			out UInt32 Encryption);

        /// <summary>
        /// Addressed by name, so the file does not need to be open.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileLastAccessTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileLastAccessTime(
			nint Storage,
			String FileName,
			out double Time);

        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileModificationTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileModificationTime(
			nint Storage,
			String FileName,
			out double Time);

        /// <summary>
        /// TagData's length comes from TagDataSize (parameter index 4), and because that size is
        /// ref, the native side can send a new value back. TagData is [Out], so native writes are
        /// copied into the managed array after the call. StorageGetFileTagInfo reports a
        /// TagDataSize that can be used to size the array first.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTag",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTag(
			nint Storage,
			String FileName,
			UInt16 TagID,
            [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] TagData,
            ref UInt32 TagDataSize);

        /// <summary>
        /// The only tag getter with an ANSI buffer. The LPStr on ValueBuffer overrides the Unicode
        /// CharSet for that parameter alone, while FileName and TagName stay UTF-16. The
        /// StringBuilder's capacity should cover ValueBufferSize, because that ref value is the
        /// size native code is given.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTagAsAnsiString",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTagAsAnsiString(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
            [MarshalAs(UnmanagedType.LPStr)] 
			StringBuilder ValueBuffer,
            ref UInt32 ValueBufferSize );

        /// <summary>
        /// Like every typed tag getter and setter here, it takes both TagName and TagID. The result
        /// is a one-byte Boolean.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTagAsBool",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTagAsBool(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Value);

        /// <summary>
        /// The value comes back as a double, the timestamp type used throughout this class.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTagAsDateTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTagAsDateTime(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
            out double Value);

        /// <summary>
        /// Signed 64-bit result, the same type StorageSetFileTagAsNumber sends.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTagAsNumber",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTagAsNumber(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
            out Int64 Value);

        /// <summary>
        /// UTF-16 counterpart of StorageGetFileTagAsAnsiString, with the same rule tying
        /// ValueBuffer's capacity to ValueBufferSize.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTagAsString",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTagAsString(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
            [MarshalAs(UnmanagedType.LPWStr)] 
			StringBuilder ValueBuffer,
            ref UInt32 ValueBufferSize );

        /// <summary>
        /// Reports whether TagID exists on the file and how large its data is, without copying the
        /// data itself.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetFileTagInfo",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetFileTagInfo(
			nint Storage,
			String FileName,
			UInt16 TagID,
            [MarshalAs( UnmanagedType.I1 )] out Boolean TagExists,
			out UInt32 TagDataSize);

        /// <summary>
        /// Logo comes back as a raw pointer rather than a string. The caller must read the text
        /// through Marshal and handle a zero pointer itself.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetInfo",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetInfo(
			nint Storage,
			out UInt32 PageSize,
			out nint Logo);

        /// <summary>
        /// Storage-level time that takes only the handle; the file-level times are fetched by name.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetLastAccessTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetLastAccessTime(
			nint Storage,
			out double Time);

        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetLastWriteTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetLastWriteTime(
			nint Storage,
			out double Time);

        /// <summary>
        /// The destination name comes back as a raw pointer, like StorageGetInfo's Logo, for a link
        /// made with StorageLink.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetLinkDestination",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetLinkDestination(
			nint Storage,
			String LinkName,
			out nint DestinationName);

        /// <summary>
        /// Read back as UInt32, the same width StorageSetMaxPageCount writes.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetMaxPageCount",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetMaxPageCount(
			nint Storage,
			out UInt32 PagesCount);

        /// <summary>
        /// This getter takes a storage handle, while StorageSetMaxNonPagedNameLength takes only the
        /// value.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetMaxNonPagedNameLength",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetMaxNonPagedNameLength(
			nint Storage,
			out UInt32 Value);

        /// <summary>
        /// The page count is a UInt32, matching StorageSetMaxTransactionSize.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetMaxTransactionSize",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetMaxTransactionSize(
			nint Storage,
			out UInt32 Pages);

        /// <summary>
        /// UInt32, the same width as the PartSize passed to StorageCreateParted and
        /// StorageFormatFixedSizeParted.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetPartSize",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetPartSize(
			nint Storage,
			out UInt32 PartSize);

        /// <summary>
        /// Signature identical to StorageGetCurrentSizes; only the entry point differs.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetSizes",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetSizes(
			nint Storage,
            [MarshalAs( UnmanagedType.I1 )] out Boolean FixedSize,
			out UInt64 TotalSize,
			out UInt64 FreeSpace);

        /// <summary>
        /// State comes back as a UInt32 that this code does not interpret.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetState",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetState( 
			nint Storage,
			out UInt32 State);

        /// <summary>
        /// Index is Int32, while StorageGetTagNamesCount reports the count as UInt32, so a count
        /// above 2,147,483,647 cannot be reached by an index. TagNameBuffer is UTF-16, and its size
        /// goes by ref beside it.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetTagName",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetTagName(
			nint Storage,
			Int32 Index,
			out UInt16 TagID,
			out UInt16 TagValueType,
            [MarshalAs(UnmanagedType.LPWStr)] 
			StringBuilder TagNameBuffer,
            ref UInt32 TagNameBufferSize);

        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetTagNamesCount",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetTagNamesCount(
			nint Storage,
			out UInt32 Count);

        /// <summary>
        /// A global setting with no storage handle; StorageGetUseSystemCacheEx is the per-handle
        /// form.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetUseSystemCache",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetUseSystemCache(
            [MarshalAs( UnmanagedType.I1 )] out Boolean Value);

        /// <summary>
        /// Declares no CharSet because it takes no strings. The version arrives as a single UInt32.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetVersion")]
        internal static extern int StorageGetVersion( out UInt32 Version);

        /// <summary>
        /// Like StorageDone, it takes no arguments and no handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageInit",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageInit();

        /// <summary>
        /// ANSI entry point: ProgramName crosses as an 8-bit string. ExactSpelling=true binds only
        /// the exact exported name, without probing A or W suffixed variants.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageInitialize",
            CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern int StorageInitialize(
                [MarshalAsAttribute(UnmanagedType.LPStr)] 
                String ProgramName);

        /// <summary>
        /// Corrupted crosses as one byte, separate from the int status.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsCorrupted",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsCorrupted(
			nint Storage,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Corrupted);

        /// <summary>
        /// Empty is a one-byte out value for the named directory.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsDirectoryEmpty",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsDirectoryEmpty(
			nint Storage,
			String Directory,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Empty);

        /// <summary>
        /// ReadOnly is reported for the handle as a single byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsReadOnly",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsReadOnly(
			nint Storage,
            [MarshalAs( UnmanagedType.I1 )] out Boolean ReadOnly);

        /// <summary>
        /// Checks by file name alone and returns only the int, with no outputs; the Ex variant adds
        /// them.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsValidStorage",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsValidStorage(
			String FileName);

        /// <summary>
        /// Validation over caller-supplied file callbacks, taking the same ten-callback set as
        /// StorageOpenCB. The marshaler keeps those delegates alive until this call returns.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsValidStorageCB",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsValidStorageCB(
			String FileName,
            nint UserData,
            SolFSCreateFileFunc CreateFileFunc,
            SolFSOpenFileFunc OpenFileFunc,
            SolFSCloseFileFunc CloseFileFunc,
            SolFSFlushFileFunc FlushFileFunc,
            SolFSDeleteFileFunc DeleteFileFunc,
            SolFSGetFileSizeFunc GetFileSizeFunc,
            SolFSSetFileSizeFunc SetFileSizeFunc,
            SolFSSeekFileFunc SeekFileFunc,
            SolFSReadFileFunc ReadFileFunc,
            SolFSWriteFileFunc WriteFileFunc);

        /// <summary>
        /// The Boolean, the counts and LogoBuffer (a buffer of LogoBufferSize characters) are
        /// outputs.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsValidStorageEx",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsValidStorageEx(
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Corrupted,
			out UInt32 StorageID,
			out UInt32 PageSize,
			StringBuilder LogoBuffer,
			UInt32 LogoBufferSize);

        /// <summary>
        /// LinkName first, DestinationName second; StorageGetLinkDestination reads the second back
        /// from the first.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageLink",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageLink(
			nint Storage,
			String LinkName,
			String DestinationName);

        /// <summary>
        /// Old name, then new name, in the same order as StorageDeleteAndRenameFile.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageMoveFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageMoveFile(
			nint Storage,
			String OldFileName,
			String NewFileName);

        /// <summary>
        /// Storage is an out parameter and is copied back whether or not the open succeeded, so
        /// check the int first. Unlike StorageCreate, it has no Overwrite, PageSize or Logo.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageOpen",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageOpen(
			String FileName,
			out nint Storage,
			char PathSeparator,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime);

        /// <summary>
        /// The open counterpart of StorageCreateCB, with the same ReadOnly flag and ten file
        /// callbacks. The same delegate lifetime rule applies: keep each delegate referenced for as
        /// long as native code can still call it.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageOpenCB",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageOpenCB(
            String FileName,
            out nint Storage,
            char PathSeparator,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime,
            [MarshalAs( UnmanagedType.I1 )] Boolean ReadOnly,
            nint UserData,
            SolFSCreateFileFunc CreateFileFunc,
            SolFSOpenFileFunc OpenFileFunc,
            SolFSCloseFileFunc CloseFileFunc,
            SolFSFlushFileFunc FlushFileFunc,
            SolFSDeleteFileFunc DeleteFileFunc,
            SolFSGetFileSizeFunc GetFileSizeFunc,
            SolFSSetFileSizeFunc SetFileSizeFunc,
            SolFSSeekFileFunc SeekFileFunc,
            SolFSReadFileFunc ReadFileFunc,
            SolFSWriteFileFunc WriteFileFunc);

        /// <summary>
        /// Like StorageCreateFile, but without Encryption and the OpenExisting and TruncateExisting
        /// flags. The password and its length still travel separately.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageOpenFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageOpenFile(
			nint Storage,
			String FileName,
            [MarshalAs( UnmanagedType.I1 )] Boolean ReadEnabled,
            [MarshalAs( UnmanagedType.I1 )] Boolean WriteEnabled,
            [MarshalAs( UnmanagedType.I1 )] Boolean ShareDenyRead,
            [MarshalAs( UnmanagedType.I1 )] Boolean ShareDenyWrite,
			String Password,
			UInt32 PasswordLen,
			out nint File);

        /// <summary>
        /// Same parameter list as StorageOpen; only the entry point differs.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageOpenReadOnly",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageOpenReadOnly(
			String FileName,
			out nint Storage,
			char PathSeparator,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime);

        /// <summary>
        /// Produces a file handle from the storage handle alone, with no name or password.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageOpenRootData",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageOpenRootData(
			nint Storage,
			out nint File);

        /// <summary>
        /// Buffer is a raw address, not an array. The caller must point it at memory of at least
        /// BufferSize bytes that stays fixed for the whole call, such as unmanaged memory or a
        /// pinned array. BufferSize is Int32, which caps a single call at 2,147,483,647 bytes, and
        /// Read reports the count back separately.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageReadFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageReadFile(
		    nint File,
			[Out]nint Buffer,
			Int32 BufferSize,
			out UInt32 Read);

        /// <summary>
        /// Takes an existing storage handle together with a file name.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageReopen",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageReopen(
			nint Storage,
			String FileName);

        /// <summary>
        /// Reopen with the same ten file callbacks as StorageOpenCB. If native code keeps these
        /// delegates, they must stay referenced just like those.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageReopenCB",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageReopenCB(
            nint Storage,
            String FileName,
            nint UserData,
            SolFSCreateFileFunc CreateFileFunc,
            SolFSOpenFileFunc OpenFileFunc,
            SolFSCloseFileFunc CloseFileFunc,
            SolFSFlushFileFunc FlushFileFunc,
            SolFSDeleteFileFunc DeleteFileFunc,
            SolFSGetFileSizeFunc GetFileSizeFunc,
            SolFSSetFileSizeFunc SetFileSizeFunc,
            SolFSSeekFileFunc SeekFileFunc,
            SolFSReadFileFunc ReadFileFunc,
            SolFSWriteFileFunc WriteFileFunc);

        /// <summary>
        /// Offset is a signed 64-bit value, so it can be negative. Origin is 16-bit, and the
        /// resulting Position returns as UInt64.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSeekFileLong",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSeekFileLong(
			nint File,
			Int64 Offset,
			UInt16 Origin,
			out UInt64 Position);

        /// <summary>
        /// Percent is UInt32, the same width StorageGetAutoCompact returns.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetAutoCompact",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetAutoCompact(
			nint Storage,
			UInt32 Percent);

        /// <summary>
        /// PagesPerCluster is a UInt32, with the same name and width as in the compression calls.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetBuffering",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetBuffering(
			nint Storage,
			UInt32 PagesPerCluster);

        /// <summary>
        /// Value crosses as one byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetCaseSensitive",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetCaseSensitive(
			nint Storage,
            [MarshalAs( UnmanagedType.I1 )] Boolean Value);

        /// <summary>
        /// Registers both compression delegates on a storage with one UserData. The marshaler's
        /// protection ends when this call returns, so if the native side calls them afterwards, the
        /// caller must keep both delegates referenced for as long as that can happen.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetCustomCompressionHandlers",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetCustomCompressionHandlers(
			nint Storage,
			nint UserData,
			SolFSCompressDataFunc CompressDataFunc,
			SolFSDecompressDataFunc DecompressDataFunc);

        /// <summary>
        /// Registers the hash and crypt delegates with one UserData. EncryptDataFunc and
        /// DecryptDataFunc share SolFSCryptDataFunc, whose Data array is [In, Out] so bytes changed
        /// in place copy back to the native buffer, and whose last two arguments arrive as
        /// ObjectID, then PageIndex. The same lifetime rule as for the compression handlers
        /// applies.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetCustomEncryptionHandlers",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetCustomEncryptionHandlers(
            nint Storage,
			nint UserData,
			SolFSCalculateHashFunc CalculateHashFunc,
			SolFSValidateHashFunc ValidateHashFunc,
			SolFSCryptDataFunc EncryptDataFunc,
			SolFSCryptDataFunc DecryptDataFunc);

        /// <summary>
        /// The old and new passwords each carry their own length, in old-then-new order.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetEncryption",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetEncryption(
			nint Storage,
			UInt32 Encryption,
			String OldPassword,
			UInt32 OldPasswordLen,
			String NewPassword,
			UInt32 NewPasswordLen);

        /// <summary>
        /// Attributes is the same UInt32 mask width that StorageGetFileAttributes returns.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileAttributes",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileAttributes(
			nint Storage,
			String FileName,
			UInt32 Attributes);

        /// <summary>
        /// Unlike StorageGetFileCompression, it also takes a password with its length after the
        /// three compression values.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileCompression",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileCompression(
			nint Storage,
			String FileName,
			UInt32 Compression,
			UInt32 CompressionLevel,
			UInt32 PagesPerCluster,
			String Password,
			UInt32 PasswordLen);

        /// <summary>
        /// NewTime is a double, the same form the time getters return.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileCreationTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileCreationTime(
			nint Storage,
			String FileName,
			double NewTime);

        /// <summary>
        /// 64-bit counterpart of StorageSetFileSize, using the file handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileDataSizeLong",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileDataSizeLong(
			nint File,
			UInt64 FileSize);

        /// <summary>
        /// Per-file form of StorageSetEncryption, addressed by name, with the same old and new
        /// password pairs.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileEncryption",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileEncryption(
			nint Storage,
			String FileName,
			UInt32 Encryption,
			String OldPassword,
			UInt32 OldPasswordLen,
			String NewPassword,
			UInt32 NewPasswordLen);

        /// <summary>
        /// NewTime is a double, like the other time setters.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileLastAccessTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileLastAccessTime(
			nint Storage,
			String FileName,
			double NewTime);

        [DllImport( SolFSImport.SolFS_DLL, EntryPoint =  "StorageSetFileModificationTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileModificationTime(
			nint Storage,
			String FileName,
			double NewTime);

        /// <summary>
        /// FileSize is UInt32, so the largest size this can set is 4,294,967,295. Larger sizes go
        /// through StorageSetFileDataSizeLong.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileSize",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileSize(
		    nint File,
			UInt32 FileSize);

        /// <summary>
        /// TagData is [In] only, and its marshaled length is taken from TagDataSize (parameter
        /// index 4), so TagDataSize must not exceed the array's length.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileTag",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileTag(
			nint Storage,
			String FileName,
			UInt16 TagID,
			[In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] TagData,
			UInt32 TagDataSize);

        /// <summary>
        /// Only Value is ANSI, via LPStr. Characters with no ANSI mapping may not survive the
        /// conversion, while FileName and TagName stay UTF-16.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileTagAsAnsiString",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileTagAsAnsiString(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
			[MarshalAs(UnmanagedType.LPStr)] String Value );

        /// <summary>
        /// Value crosses as a single byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileTagAsBool",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileTagAsBool(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
            [MarshalAs( UnmanagedType.I1 )] Boolean Value );

        /// <summary>
        /// The value is a double, like the timestamps elsewhere in this class.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileTagAsDateTime",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileTagAsDateTime(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
			double Value );

        /// <summary>
        /// Signed 64-bit, matching StorageGetFileTagAsNumber.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileTagAsNumber",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileTagAsNumber(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
			Int64 Value );

        /// <summary>
        /// Value crosses as UTF-16 under CharSet.Unicode.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileTagAsString",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileTagAsString(
			nint Storage,
			String FileName,
			String TagName,
			UInt16 TagID,
			String Value );

        /// <summary>
        /// Logo goes in as a string, although StorageGetInfo hands it back as a raw pointer.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetLogo",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetLogo(
			nint Storage,
			String Logo);

        /// <summary>
        /// Takes a UInt32, the same width StorageGetMaxPageCount returns.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetMaxPageCount",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetMaxPageCount(
			nint Storage,
			UInt32 PagesCount);

        /// <summary>
        /// Takes only the value and no storage handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetMaxNonPagedNameLength",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetMaxNonPagedNameLength(
			UInt32 Value);

        /// <summary>
        /// Pages is a UInt32, the same width StorageGetMaxTransactionSize returns.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetMaxTransactionSize",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetMaxTransactionSize(
			nint Storage,
			UInt32 Pages);

        /// <summary>
        /// Password and PasswordLen again travel separately, and the caller keeps them consistent.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetPassword",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetPassword(
			nint Storage,
			String Password,
			UInt32 PasswordLen);

        /// <summary>
        /// ANSI key with exact spelling, bound the same way as StorageInitialize, and with no
        /// handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetRegistrationKey",
            CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern int StorageSetRegistrationKey(
                [MarshalAs(UnmanagedType.LPStr)] String Key);

        /// <summary>
        /// Adds a storage handle before the ANSI key.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetRegistrationKeyEx",
            CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern int StorageSetRegistrationKeyEx(
			nint StorageHandle,
                [MarshalAs(UnmanagedType.LPStr)] String Key);

        /// <summary>
        /// NewSize is UInt64. The progress delegate is protected only for the duration of the call.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetStorageSize",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetStorageSize(
			nint StorageHandle,
			UInt64 NewSize,
			nint ProgressUserData,
			SolFSProgressFunc ProgressFunc);

        /// <summary>
        /// A global setting, paired with StorageGetUseSystemCache.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetUseSystemCache",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetUseSystemCache(
            [MarshalAs( UnmanagedType.I1 )] Boolean Value);

        /// <summary>
        /// Reports the same UInt64 position that StorageSeekFileLong returns, without moving it.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageTellFileLong",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageTellFileLong(
		    nint File,
			out UInt64 Position);

        /// <summary>
        /// Mirror of StorageReadFile. Buffer must address at least BufferSize readable bytes kept
        /// fixed for the call, and Written reports the count separately.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageWriteFile",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageWriteFile(
		    nint File,
			[In] nint Buffer,
			Int32 BufferSize,
			out UInt32 Written);

        /// <summary>
        /// A global value with no storage handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetCallbackTimeout",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetCallbackTimeout(out UInt32 CallbackTimeout);

        /// <summary>
        /// Setter for the same global value, passed as UInt32.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetCallbackTimeout",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetCallbackTimeout(UInt32 CallbackTimeout);

        /// <summary>
        /// A global pair of UInt32 outputs with no handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetDiskProperties",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetDiskProperties(out UInt32 Type, out UInt32 Characteristics);

        /// <summary>
        /// Sets the same global pair in the same order.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetDiskProperties",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetDiskProperties(UInt32 Type, UInt32 Characteristics);

        /// <summary>
        /// The per-handle flag comes back as one byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetDestroyStorageOnProcessTerminated",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetDestroyStorageOnProcessTerminated( 
            nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] out Boolean Value);

        /// <summary>
        /// Setter for the same per-handle flag.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetDestroyStorageOnProcessTerminated",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetDestroyStorageOnProcessTerminated( 
            nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] Boolean Value);

        /// <summary>
        /// A handle-based setting; StorageForceUnmount further down acts on a file name instead.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetForceUnmount",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetForceUnmount( 
            nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] Boolean Value);

        /// <summary>
        /// Registers one delegate and passes no UserData here. Keep the delegate referenced for as
        /// long as native code may call it, because the marshaler protects it only until this call
        /// returns.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetParentSizeCallback",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetParentSizeCallback( 
            nint Storage, 
            SolFSGetParentSizeFunc GetParentSizeFunc);

        /// <summary>
        /// One-byte flag per handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetProcessRestrictionsEnabled",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetProcessRestrictionsEnabled( 
            nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] out Boolean Value);

        /// <summary>
        /// Setter paired with the getter above.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetProcessRestrictionsEnabled",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetProcessRestrictionsEnabled( 
            nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] Boolean Value);

        /// <summary>
        /// Per-handle form of StorageGetUseSystemCache.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetUseSystemCacheEx",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetUseSystemCacheEx( 
            nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] out Boolean Value);

        /// <summary>
        /// The handle parameter is named File here and Storage in the getter; both are nint.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetUseSystemCacheEx",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetUseSystemCacheEx( 
            nint File, 
            [MarshalAs( UnmanagedType.I1 )] Boolean Value);

        /// <summary>
        /// Mixes encodings: ProgramName is ANSI through LPStr, while CabFileName and PathToInstall
        /// use the Unicode CharSet. RebootNeeded is a UInt32 here, but a one-byte Boolean in
        /// StorageInstallIcon.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageInstall",
            CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int StorageInstall(
                [MarshalAs(UnmanagedType.LPStr)] String ProgramName,
                String CabFileName,
                String PathToInstall,
                [MarshalAs (UnmanagedType.I1)] Boolean SupportPnP,
                UInt32 ModulesToInstall,
                out UInt32 RebootNeeded);

        /// <summary>
        /// Same encoding mix as StorageInstall, without SupportPnP and ModulesToInstall.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageUninstall",
            CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int StorageUninstall(
                [MarshalAs(UnmanagedType.LPStr)] String ProgramName,
                String CabFileName,
                String PathToInstall,
                out UInt32 RebootNeeded);

        /// <summary>
        /// ANSI CharSet. The last argument is [Out], so the marshaler copies native writes back
        /// into the caller's object, which must already exist.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetModuleStatus",
            CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern int StorageGetModuleStatus(
                [MarshalAs(UnmanagedType.LPStr)] String ProgramName,
                UInt32 Module,
                [MarshalAs(UnmanagedType.I1)] out Boolean Installed,
                out UInt32 FileVersionHigh,
                out UInt32 FileVersionLow,
                [Out, MarshalAs(UnmanagedType.LPStruct)] ModuleStatus ServiceStatus);

        /// <summary>
        /// Addressed by file name rather than by handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageForceUnmount",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageForceUnmount(String FileName);

        /// <summary>
        /// The count bounds the Index given to StorageGetMountingPoint.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetMountingPointCount",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetMountingPointCount(
            nint Storage,
            out UInt32 MountingPointCount);

        /// <summary>
        /// The StringBuilder capacity must cover MountingPointBufferSize. The LUID is passed as a
        /// pointer to a struct that the native side fills in.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetMountingPoint",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetMountingPoint(
            nint Storage,
            UInt32 Index,
            [MarshalAs(UnmanagedType.LPWStr)] 
			StringBuilder MountingPointBuffer,
            ref UInt32 MountingPointBufferSize,
            out UInt32 Flags,
            [MarshalAs(UnmanagedType.LPStruct), In, Out]
            LUID AuthenticationId);

        /// <summary>
        /// AuthenticationId has LPStruct marshaling and no [Out], so native changes never reach the
        /// caller's object.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageAddMountingPoint",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageAddMountingPoint(
            nint Storage,
            String MountingPoint,
            UInt32 Flags,
            [MarshalAs(UnmanagedType.LPStruct)]
            LUID AuthenticationId);

        /// <summary>
        /// Same argument list and order as StorageAddMountingPoint.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteMountingPoint",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteMountingPoint(
            nint Storage,
            String MountingPoint,
            UInt32 Flags,
            [MarshalAs(UnmanagedType.LPStruct)]
            LUID AuthenticationId);

        /// <summary>
        /// UTF-16 StringBuilder whose capacity should cover the ref size value passed beside it.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageConvertFileNameToSystem",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageConvertFileNameToSystem(
            nint Storage,
            String StorageFileName,
            [MarshalAs(UnmanagedType.LPWStr)] 
			StringBuilder SystemFileNameBuffer,
            ref UInt32 SystemFileNameBufferSize);

        /// <summary>
        /// The reverse direction of StorageConvertFileNameToSystem, with the same buffer rule.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageConvertFileNameToStorage",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageConvertFileNameToStorage(
            nint Storage,
            String SystemFileName,
            [MarshalAs(UnmanagedType.LPWStr)] 
			StringBuilder StorageFileNameBuffer,
            ref UInt32 StorageFileNameBufferSize);

        /// <summary>
        /// Three UInt32 counts, returned in the order total, granted, denied.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetProcessRestrictionCounts",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetProcessRestrictionCounts(
            nint Storage,
            out UInt32 ProcessRestrictionCount,
            out UInt32 GrantedProcessCount,
            out UInt32 DeniedProcessCount);

        /// <summary>
        /// [Out] copies the native-filled record, union included, back into the managed instance.
        /// Index is UInt32.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetProcessRestriction",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetProcessRestriction(
            nint Storage,
            UInt32 Index,
            [Out]  TStorageProcessRestriction ProcessRestriction);

        /// <summary>
        /// [In] only, so changes native code makes to its copy never reach the managed object.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageClearProcessRestrictionStruct",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageClearProcessRestrictionStruct(
            [In]  TStorageProcessRestriction ProcessRestriction);

        /// <summary>
        /// The record is [In]: copied to native memory and not copied back.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageAddProcessRestriction",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageAddProcessRestriction(
            nint Storage,
            [In]  TStorageProcessRestriction ProcessRestriction);

        /// <summary>
        /// Same [In] record handling as StorageAddProcessRestriction.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageDeleteProcessRestriction",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageDeleteProcessRestriction(
            nint Storage,
            [In] TStorageProcessRestriction ProcessRestriction);

        /// <summary>
        /// RebootNeeded is a one-byte Boolean here.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageInstallIcon",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageInstallIcon(
            String IconPath,
            String IconId,
            [MarshalAs( UnmanagedType.I1 )] out Boolean RebootNeeded);

        /// <summary>
        /// Takes only IconId, the same string StorageInstallIcon received.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageUninstallIcon",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageUninstallIcon(
            String IconId,
            [MarshalAs( UnmanagedType.I1 )] out Boolean RebootNeeded);

        /// <summary>
        /// Installed crosses as a single byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsIconInstalled",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsIconInstalled(
            String IconId,
            [MarshalAs( UnmanagedType.I1 )] out Boolean Installed);

        /// <summary>
        /// Ties an IconId string to the open storage handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetIcon",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetIcon( nint Storage, String IconId);

        /// <summary>
        /// Takes only the handle, with no IconId.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageResetIcon",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageResetIcon( nint Storage );

        /// <summary>
        /// Works on a volume path with no handle; the flag is one byte and Encryption is a UInt32.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageGetVolumeProperties",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageGetVolumeProperties(
            String VolumePath,
            [MarshalAs( UnmanagedType.I1 )] out Boolean SolFSFormatted,
            out UInt32 Encryption);

        /// <summary>
        /// Same shape as StorageFormatFixedSize but without FileSize, and addressed by volume path.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageFormatVolume",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageFormatVolume(
            String VolumePath,
            UInt32 PageSize,
            String Logo,
            UInt32 Flags,
            nint ProgressUserData,
            SolFSProgressFunc ProgressFunc);

        /// <summary>
        /// Unlike StorageOpen, it takes no PathSeparator. Storage is an out parameter and is copied
        /// back regardless of the result.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageOpenVolume",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageOpenVolume(
            String VolumePath,
            out nint Storage, 
            [MarshalAs( UnmanagedType.I1 )] Boolean UseTransactions,
            [MarshalAs( UnmanagedType.I1 )] Boolean UseAccessTime);

        /// <summary>
        /// PhysicalVolume crosses as one byte.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageIsPhysicalVolume",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageIsPhysicalVolume(
            nint Storage,
            [MarshalAs( UnmanagedType.I1 )] out Boolean PhysicalVolume);

        /// <summary>
        /// Takes only the storage handle.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageEjectVolume",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageEjectVolume( nint Storage );

        /// <summary>
        /// FileSystemName crosses as a UTF-16 string.
        /// </summary>
        [DllImport( SolFSImport.SolFS_DLL, EntryPoint = "StorageSetFileSystemName",
            CharSet = CharSet.Unicode)]
        internal static extern int StorageSetFileSystemName( nint Storage, String FileSystemName );

        #endregion // Methods
    }
}
