/*
 * Implements the storage-level entry points over a native storage structure reached through an
 * opaque handle. Most handle-based functions first check that the handle is non-null and starts
 * with a fixed signature value, and many also require the byte at offset 68 to be set. They then
 * forward to a KSolFS routine, using the int at offset 64, or to a KSolDisk routine, using the int
 * at offset 56. A driver call that returns zero is treated as failed, and its code comes from
 * GetLastError; every result passes through ConvertIOResult. File-level functions wrap handle
 * calls such as ReadFile and SetFilePointer, and a few settings live in static fields.
 */
using System;
using System.Runtime.InteropServices;

internal partial class SolFSEngine
{
	/// <summary>
	/// Adds an allow or deny rule for a process. The int at offset 0 of ProcessRestriction picks
	/// the list: 1 selects the granted list and 2 the denied list. The int at offset 12 picks how
	/// the process is matched: 1 by id, 2 by name. The int at offset 16 is the id or name value,
	/// and the int at 4 and the byte at 8 are passed through to the driver. For example, access 2,
	/// type 1 and id 0 yields -24 without any driver call.
	/// </summary>
	internal static unsafe int StorageAddProcessRestriction(void* StorageHandle, SolFSEngine.StorageProcessRestrictionStruct* ProcessRestriction)
	{
		int result;
		// Stays null unless the handle passes the null check, but it is dereferenced only when the
		// validation result is 0.
		SolFSEngine.KStorageStruct* storage = null;
		int error = 0;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			// The first int of the structure must equal the signature constant, or the handle is
			// rejected with 87.
			if (*(int*)StorageHandle == 1399604851)
			{
				// A valid structure whose byte at offset 68 is zero is refused with -34, so only
				// storages with that byte set reach the driver below.
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		// The validation code is converted before it is tested, and the dispatch below runs only
		// when the converted value is 0.
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			// ProcessRestriction is read without a null check, so callers must pass a valid
			// structure.
			uint accessType = (uint)(*(int*)ProcessRestriction);
			uint processType = (uint)(*(int*)((byte*)ProcessRestriction + 12));
			if (accessType == 1U)
			{
				if (processType == 1U)
				{
					uint processId = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processId == 0U)
					{
						// A zero id is refused here with -24 instead of being sent to the driver.
						result = -24;
					}
					else if (SolFSEngine.KSolFSAddAccessGrantedProcessById(*(int*)((byte*)storage + 64), processId, *((byte*)ProcessRestriction + 8), (uint)(*(int*)((byte*)ProcessRestriction + 4))) == 0)
					{
						// The driver signals failure by returning zero, and the specific code is
						// then taken from GetLastError.
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else if (processType == 2U)
				{
					// The by-name branch reads the same 32-bit field at offset 16 and passes it
					// unchanged to the by-name driver call.
					uint processName = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processName == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSAddAccessGrantedProcessByName(*(int*)((byte*)storage + 64), processName, *((byte*)ProcessRestriction + 8), (uint)(*(int*)((byte*)ProcessRestriction + 4))) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else
				{
					// Any process type other than 1 or 2 gives -24.
					result = -24;
				}
			}
			else if (accessType == 2U)
			{
				if (processType == 1U)
				{
					uint processId = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processId == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSAddAccessDeniedProcessById(*(int*)((byte*)storage + 64), processId, *((byte*)ProcessRestriction + 8), (uint)(*(int*)((byte*)ProcessRestriction + 4))) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else if (processType == 2U)
				{
					uint processName = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processName == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSAddAccessDeniedProcessByName(*(int*)((byte*)storage + 64), processName, *((byte*)ProcessRestriction + 8), (uint)(*(int*)((byte*)ProcessRestriction + 4))) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else
				{
					result = -24;
				}
			}
			else
			{
				// Any access type other than 1 or 2 gives -24, and the process type is then
				// ignored.
				result = -24;
			}
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Mirrors StorageAddProcessRestriction with the same validation and dispatch on offsets 0, 12
	/// and 16. Only the id or name goes to the remove calls; the values at offsets 4 and 8 are not
	/// used.
	/// </summary>
	internal static unsafe int StorageDeleteProcessRestriction(void* StorageHandle, SolFSEngine.StorageProcessRestrictionStruct* ProcessRestriction)
	{
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		int error = 0;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			uint accessType = (uint)(*(int*)ProcessRestriction);
			uint processType = (uint)(*(int*)((byte*)ProcessRestriction + 12));
			if (accessType == 1U)
			{
				if (processType == 1U)
				{
					uint processId = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processId == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSRemoveAccessGrantedProcessById(*(int*)((byte*)storage + 64), processId) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else if (processType == 2U)
				{
					uint processName = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processName == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSRemoveAccessGrantedProcessByName(*(int*)((byte*)storage + 64), processName) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else
				{
					result = -24;
				}
			}
			else if (accessType == 2U)
			{
				if (processType == 1U)
				{
					uint processId = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processId == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSRemoveAccessDeniedProcessById(*(int*)((byte*)storage + 64), processId) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else if (processType == 2U)
				{
					uint processName = (uint)(*(int*)((byte*)ProcessRestriction + 16));
					if (processName == 0U)
					{
						result = -24;
					}
					else if (SolFSEngine.KSolFSRemoveAccessDeniedProcessByName(*(int*)((byte*)storage + 64), processName) == 0)
					{
						result = (int)SolFSEngine.GetLastError();
					}
				}
				else
				{
					result = -24;
				}
			}
			else
			{
				result = -24;
			}
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Reads the static timeout that StorageSetCallbackTimeout writes; no storage handle is
	/// involved.
	/// </summary>
	internal static unsafe int StorageGetCallbackTimeout(uint* Value)
	{
		*Value = (uint)SolFSEngine.g_CallbackTimeout;
		return 0;
	}

	internal static int StorageSetCallbackTimeout(uint Value)
	{
		// Stored as given, with no range check, and shared by all callers through the static
		// field.
		SolFSEngine.g_CallbackTimeout = Value;
		return 0;
	}

	/// <summary>
	/// Returns the two static disk settings last stored by StorageSetDiskProperties.
	/// </summary>
	internal static unsafe int StorageGetDiskProperties(uint* Type, uint* Characteristics)
	{
		*Type = (uint)SolFSEngine.g_DiskType;
		*Characteristics = (uint)SolFSEngine.g_DiskCharacteristics;
		return 0;
	}

	internal static int StorageSetDiskProperties(uint Type, uint Characteristics)
	{
		// Type is kept as int and Characteristics as uint, so the getter casts Type back to uint.
		SolFSEngine.g_DiskType = (int)Type;
		SolFSEngine.g_DiskCharacteristics = Characteristics;
		return 0;
	}

	/// <summary>
	/// Stores 1 in Installed when KSolDiskIconInstalled returns nonzero and 0 otherwise. The return
	/// value is always the converted 0, so a driver error shows up only as "not installed".
	/// </summary>
	internal static unsafe int StorageIsIconInstalled(char* IconId, bool* Installed)
	{
		int installed;
		if (SolFSEngine.KSolDiskIconInstalled(IconId) == 0)
		{
			installed = 0;
		}
		else
		{
			installed = 1;
		}
		*(sbyte*)Installed = (sbyte)installed;
		return SolFSEngine.ConvertIOResult(0);
	}

	/// <summary>
	/// Uses the int at offset 56, the value the KSolDisk routines take, rather than the offset-64
	/// value used by the KSolFS calls.
	/// </summary>
	internal static unsafe int StorageSetIcon(void* StorageHandle, char* IconId)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolDiskSetIcon((uint)(*(int*)((byte*)storage + 56)), IconId) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Same validation as StorageSetIcon, then clears the icon for the offset-56 value.
	/// </summary>
	internal static unsafe int StorageResetIcon(void* StorageHandle)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolDiskResetIcon((uint)(*(int*)((byte*)storage + 56))) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Works on a path instead of a handle. SolFSFormatted receives 1 or 0 from
	/// KSolFSIsSolFSVolume. Encryption is queried only for a formatted volume, so for an
	/// unformatted one it is left as the caller passed it.
	/// </summary>
	internal static unsafe int StorageGetVolumeProperties(char* VolumePath, bool* SolFSFormatted, uint* Encryption)
	{
		int result = 0;
		int formatted;
		if (SolFSEngine.KSolFSIsSolFSVolume(VolumePath) == 0)
		{
			formatted = 0;
		}
		else
		{
			formatted = 1;
		}
		byte isFormatted = (byte)formatted;
		*(byte*)SolFSFormatted = isFormatted;
		if (isFormatted != 0 && SolFSEngine.KSolFSGetEncryption(VolumePath, Encryption) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
			// An encryption query failing with code 5 counts as success and reports Encryption as
			// 0. Any other failure code is returned.
			if (result == 5)
			{
				result = 0;
				*Encryption = 0U;
			}
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Writes false to PhysicalVolume before validating, so the output holds a defined value even
	/// when the handle is rejected.
	/// </summary>
	internal static unsafe int StorageIsPhysicalVolume(void* StorageHandle, bool* PhysicalVolume)
	{
		*(sbyte*)PhysicalVolume = 0;
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			// Only the signature is checked here; the byte at offset 68 is not required.
			if (*(int*)StorageHandle != 1399604851)
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			*(byte*)PhysicalVolume = *((byte*)storage + 60);
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Ejects only storages whose byte at offset 60 is set, the same byte StorageIsPhysicalVolume
	/// reports; any other storage gets -24. It closes the volume using the offset-64 value and the
	/// byte at 69, then ejects it, then frees the structure. After a successful call the handle
	/// must not be used again.
	/// </summary>
	internal static unsafe int StorageEjectVolume(void* StorageHandle)
	{
		SolFSEngine.KStorageStruct* storage = null;
		int result;
		int error = 0;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle != 1399604851)
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			if (*((byte*)storage + 60) != 0)
			{
				if (SolFSEngine.KSolFSCloseVolume(*(int*)((byte*)storage + 64), *((byte*)storage + 69)) == 0)
				{
					result = (int)SolFSEngine.GetLastError();
					// A zero return with GetLastError also 0 does not stop the sequence, so the
					// eject still runs.
					if (result != 0)
					{
						return SolFSEngine.ConvertIOResult(result);
					}
				}
				if (SolFSEngine.KSolFSEjectVolume(*(int*)((byte*)storage + 64)) == 0)
				{
					result = (int)SolFSEngine.GetLastError();
					if (result != 0)
					{
						return SolFSEngine.ConvertIOResult(result);
					}
				}
				// Reached only after both driver steps did not report a nonzero error; an early
				// return leaves the structure allocated.
				SolFSEngine.FreeStorage((void*)storage, true);
			}
			else
			{
				result = -24;
			}
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Releases a context block through free, so the context must come from the allocator that free
	/// pairs with.
	/// </summary>
	internal static unsafe void KEncryptionExit(void* UserContext)
	{
		SolFSEngine.free(UserContext);
	}

	internal static unsafe void KCompressionExit(void* UserContext)
	{
		SolFSEngine.free(UserContext);
	}

	/// <summary>
	/// Closes the storage along one of two paths, chosen by the byte at offset 60. When it is set,
	/// the volume is closed through KSolFSCloseVolume. Otherwise the storage is torn down in order:
	/// unmount everything for the offset-56 value, remove the media, then destroy the storage.
	/// Unmounting comes first, and a failure there returns before the media is touched.
	/// </summary>
	internal static unsafe int StorageClose(void* StorageHandle)
	{
		SolFSEngine.KStorageStruct* storage = null;
		int result;
		int error = 0;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle != 1399604851)
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			if (*((byte*)storage + 60) != 0)
			{
				if (SolFSEngine.KSolFSCloseVolume(*(int*)((byte*)storage + 64), *((byte*)storage + 69)) == 0)
				{
					result = (int)SolFSEngine.GetLastError();
				}
			}
			else
			{
				result = SolFSEngine.InternalUnmountAll((uint)(*(int*)((byte*)storage + 56)));
				if (result != 0)
				{
					return SolFSEngine.ConvertIOResult(result);
				}
				if (SolFSEngine.KSolDiskRemoveMedia((uint)(*(int*)((byte*)storage + 56)), *((byte*)storage + 69)) == 0)
				{
					result = (int)SolFSEngine.GetLastError();
					if (result != 0)
					{
						return SolFSEngine.ConvertIOResult(result);
					}
				}
				if (SolFSEngine.KSolDiskDestroyStorage((uint)(*(int*)((byte*)storage + 56))) == 0)
				{
					result = (int)SolFSEngine.GetLastError();
				}
			}
			// The structure is freed only when every step succeeded, so a failed close leaves the
			// handle valid for another attempt.
			if (result == 0)
			{
				SolFSEngine.FreeStorage((void*)storage, true);
			}
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Validates the handle like the other getters and lets the driver fill Encryption; on failure
	/// Encryption holds whatever the driver left there.
	/// </summary>
	internal static unsafe int StorageGetEncryption(void* StorageHandle, uint* Encryption)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSGetEncryption(*(int*)((byte*)storage + 64), Encryption) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageSetPassword(void* StorageHandle, char* Password, uint PasswordLen)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		// PasswordLen is a byte count and is halved into a character count for the driver, so 16
		// bytes become 8 characters and an odd final byte is dropped.
		if (result == 0 && SolFSEngine.KSolFSSetPassword(*(int*)((byte*)storage + 64), Password, PasswordLen >> 1) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Changes the storage encryption. Both password lengths are halved from bytes to characters,
	/// as in StorageSetPassword, and the two trailing zero arguments are fixed by this wrapper.
	/// </summary>
	internal static unsafe int StorageSetEncryption(void* StorageHandle, uint Encryption, char* OldPassword, uint OldPasswordLen, char* NewPassword, uint NewPasswordLen)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSSetEncryption(*(int*)((byte*)storage + 64), Encryption, OldPassword, OldPasswordLen >> 1, NewPassword, NewPasswordLen >> 1, 0, 0) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Returns the converted code 120 and leaves Changed unwritten, like the other entry points
	/// here that return 120.
	/// </summary>
	internal static unsafe int StorageIsMediaChanged(void* StorageHandle, bool* Changed)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	internal static unsafe int StorageIsReadOnly(void* StorageHandle, bool* ReadOnly)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			*(byte*)ReadOnly = *((byte*)storage + 70);
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Validation as above, then the driver writes PagesCount directly.
	/// </summary>
	internal static unsafe int StorageGetMaxPageCount(void* StorageHandle, uint* PagesCount)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSGetMaxPageCount(*(int*)((byte*)storage + 64), PagesCount) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// PagesCount goes to the driver unchecked, so any range limit is the driver's.
	/// </summary>
	internal static unsafe int StorageSetMaxPageCount(void* StorageHandle, uint PagesCount)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSSetMaxPageCount(*(int*)((byte*)storage + 64), PagesCount) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// The Logo string is passed to the driver's volume-label call.
	/// </summary>
	internal static unsafe int StorageSetLogo(void* StorageHandle, char* Logo)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSSetVolumeLabel(*(int*)((byte*)storage + 64), Logo) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Returns 0 without writing Value.
	/// </summary>
	internal static unsafe int StorageGetCaseSensitive(void* StorageHandle, bool* Value)
	{
		return 0;
	}

	internal static unsafe int StorageSetCaseSensitive(void* StorageHandle, [MarshalAs(UnmanagedType.U1)] bool Value)
	{
		int result;
		// Only false is accepted; asking for case sensitivity returns 87. No handle check is made.
		if (Value)
		{
			result = 87;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal static unsafe int StorageGetSeparator(void* StorageHandle, char* Value)
	{
		*(short*)Value = 92;
		return 0;
	}

	internal static unsafe int StorageSetSeparator(void* StorageHandle, [MarshalAs(UnmanagedType.U2)] char Value)
	{
		int result;
		// Any separator other than a backslash returns 87.
		if (Value != '\\')
		{
			result = 87;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Checks only the signature, then copies the flag byte at offset 71 into Value.
	/// </summary>
	internal static unsafe int StorageGetUseTransactions(void* StorageHandle, bool* Value)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle != 1399604851)
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0)
		{
			*(byte*)Value = *((byte*)storage + 71);
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageSetUseTransactions(void* StorageHandle, [MarshalAs(UnmanagedType.U1)] bool Value)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle != 1399604851)
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		// Unlike most setters here, the flag is written only while the byte at offset 68 is zero.
		// When that byte is set, the call returns success without changing the flag.
		if (result == 0 && *((byte*)storage + 68) == 0)
		{
			*(bool*)((byte*)storage + 71) = Value;
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageGetUseAccessTime(void* StorageHandle, bool* Value)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	internal static unsafe int StorageSetUseAccessTime(void* StorageHandle, [MarshalAs(UnmanagedType.U1)] bool Value)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	internal static unsafe int StorageOnIdle(void* StorageHandle)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	/// <summary>
	/// The driver fills Time as a double; its format is whatever KSolFSGetLastAccessTime produces.
	/// </summary>
	internal static unsafe int StorageGetLastAccessTime(void* StorageHandle, double* Time)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSGetLastAccessTime(*(int*)((byte*)storage + 64), Time) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Same pattern as StorageGetLastAccessTime, using the last-write query.
	/// </summary>
	internal static unsafe int StorageGetLastWriteTime(void* StorageHandle, double* Time)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSGetLastWriteTime(*(int*)((byte*)storage + 64), Time) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Validation as above, then the driver writes Percent.
	/// </summary>
	internal static unsafe int StorageGetAutoCompact(void* StorageHandle, uint* Percent)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSGetAutoCompact(*(int*)((byte*)storage + 64), Percent) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Percent is passed to the driver unchecked; any limit is the driver's.
	/// </summary>
	internal static unsafe int StorageSetAutoCompact(void* StorageHandle, uint Percent)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSSetAutoCompact(*(int*)((byte*)storage + 64), Percent) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageGetBuffering(void* StorageHandle, uint* PagesPerCluster)
	{
		*PagesPerCluster = 1U;
		return 0;
	}

	internal static unsafe int StorageSetBuffering(void* StorageHandle, uint PagesPerCluster)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	/// <summary>
	/// Returns the converted code 120 and does not write Pages.
	/// </summary>
	internal static unsafe int StorageGetMaxTransactionSize(void* Storage, uint* Pages)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	internal static unsafe int StorageSetMaxTransactionSize(void* Storage, uint Pages)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	/// <summary>
	/// Creates a link named LinkName that points at DestinationName, after the usual handle
	/// validation.
	/// </summary>
	internal static unsafe int StorageLink(void* StorageHandle, char* LinkName, char* DestinationName)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		// A driver failure is reported through GetLastError, as in StorageGetLinkDestinationEx
		// and StorageResolveLink below.
		if (result == 0 && SolFSEngine.KSolFSCreateLink(*(int*)((byte*)storage + 64), LinkName, DestinationName) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageGetLinkDestination(void* StorageHandle, char* LinkName, char** DestinationName)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	/// <summary>
	/// DestinationBufferSize goes to the driver by pointer, so the driver can read the buffer's
	/// capacity and write back a size.
	/// </summary>
	internal static unsafe int StorageGetLinkDestinationEx(void* StorageHandle, char* LinkName, char* DestinationBuffer, uint* DestinationBufferSize)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSGetLinkDestination(*(int*)((byte*)storage + 64), LinkName, DestinationBuffer, DestinationBufferSize) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Same shape as StorageGetLinkDestinationEx, but it asks the driver to resolve the link
	/// instead of only reading its stored destination.
	/// </summary>
	internal static unsafe int StorageResolveLink(void* StorageHandle, char* LinkName, char* DestinationBuffer, uint* DestinationBufferSize)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle == 1399604851)
			{
				if (*((byte*)StorageHandle + 68) == 0)
				{
					error = -34;
				}
			}
			else
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSResolveLink(*(int*)((byte*)storage + 64), LinkName, DestinationBuffer, DestinationBufferSize) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageFindFirst(void* StorageHandle, SolFSEngine.StorageSearchStruct* Search, char* Mask, uint Attributes)
	{
		// Delegates with 0 as the extra argument; the result is passed through ConvertIOResult
		// once more on the way out.
		return SolFSEngine.ConvertIOResult(SolFSEngine.StorageFindFirstEx(StorageHandle, Search, Mask, Attributes, 0U));
	}

	/// <summary>
	/// Releases everything a search holds and ignores StorageHandle. The pointers live in 32-bit
	/// int fields: two buffers at offsets 4 and 8 of Search, and the search data at offset 0. Each
	/// freed field is zeroed and the inner handle is set to -1, so a second call on the same Search
	/// frees nothing twice. It returns success whether or not anything was held.
	/// </summary>
	internal static unsafe int StorageFindClose(void* StorageHandle, SolFSEngine.StorageSearchStruct* Search)
	{
		uint firstBuffer = (uint)(*(int*)((byte*)Search + 4));
		if (firstBuffer != 0U)
		{
			SolFSEngine.free((void*)firstBuffer);
			*(int*)((byte*)Search + 4) = 0;
		}
		uint secondBuffer = (uint)(*(int*)((byte*)Search + 8));
		if (secondBuffer != 0U)
		{
			SolFSEngine.free((void*)secondBuffer);
			*(int*)((byte*)Search + 8) = 0;
		}
		SolFSEngine.KStorageSearchStruct* searchData = (SolFSEngine.KStorageSearchStruct*)(*(int*)Search);
		if (searchData != null)
		{
			// Closes the search handle at offset 16 before the mask buffer at offset 8 and the
			// block itself are freed, because that block holds the handle.
			SolFSEngine.SafeFindClose(*(int*)((byte*)searchData + 16));
			*(int*)((byte*)searchData + 16) = -1;
			uint maskBuffer = (uint)(*(int*)((byte*)searchData + 8));
			if (maskBuffer != 0U)
			{
				SolFSEngine.free((void*)maskBuffer);
				*(int*)((byte*)searchData + 8) = 0;
			}
			SolFSEngine.free((void*)searchData);
		}
		*(int*)Search = 0;
		return SolFSEngine.ConvertIOResult(0);
	}

	internal static unsafe int StorageRemoveChangeNotification(void* StorageHandle, void* ChangeNotification)
	{
		return SolFSEngine.ConvertIOResult(120);
	}

	/// <summary>
	/// Creates or opens the file through StorageCreateFile, then applies compression using the
	/// password length halved from bytes to characters. If compression fails, the new handle is
	/// closed and *File set to 0, so the caller gets no half-configured file. The code returned is
	/// the compression failure; the close outcome is converted but not returned.
	/// </summary>
	internal static unsafe int StorageCreateFileCompressed(void* StorageHandle, char* FileName, [MarshalAs(UnmanagedType.U1)] bool ReadEnabled, [MarshalAs(UnmanagedType.U1)] bool WriteEnabled, [MarshalAs(UnmanagedType.U1)] bool ShareDenyRead, [MarshalAs(UnmanagedType.U1)] bool ShareDenyWrite, uint Encryption, char* Password, uint PasswordLen, uint Compression, uint CompressionLevel, uint PagesPerCluster, void** File, [MarshalAs(UnmanagedType.U1)] bool OpenExisting, [MarshalAs(UnmanagedType.U1)] bool TruncateExisting)
	{
		int result = SolFSEngine.StorageCreateFile(StorageHandle, FileName, ReadEnabled, WriteEnabled, ShareDenyRead, ShareDenyWrite, Encryption, Password, PasswordLen, File, OpenExisting, TruncateExisting);
		if (result == 0 && SolFSEngine.KSolFSSetFileCompression(*(int*)File, Compression, CompressionLevel, PagesPerCluster, Password, PasswordLen >> 1) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
			void* handle = (void*)(*(int*)File);
			int closeResult = 0;
			if (SolFSEngine.CloseHandle(handle) == 0)
			{
				closeResult = (int)SolFSEngine.GetLastError();
			}
			SolFSEngine.ConvertIOResult(closeResult);
			*(int*)File = 0;
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageCloseFile(void* File)
	{
		int result = 0;
		if (SolFSEngine.CloseHandle(File) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageFlushFile(void* File)
	{
		int result = 0;
		if (SolFSEngine.FlushFileBuffers(File) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Flags is not used; the call behaves exactly like StorageFlushFile.
	/// </summary>
	internal static unsafe int StorageFlushFileEx(void* File, uint Flags)
	{
		int result = 0;
		if (SolFSEngine.FlushFileBuffers(File) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageGetFileSize(void* File, uint* FileSize)
	{
		int result = 0;
		// Passing 0 for the high part means only the low 32 bits of the size are returned.
		uint size = SolFSEngine.GetFileSize(File, 0);
		*(int*)FileSize = (int)size;
		// The size is written out before this check, so on failure FileSize holds uint.MaxValue.
		if (size == uint.MaxValue)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageSetEndOfFile(void* File)
	{
		int result = 0;
		if (SolFSEngine.SetEndOfFile(File) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Data size and file size are treated as the same value, so this is a plain forward to
	/// StorageGetFileSizeLong.
	/// </summary>
	internal static unsafe int StorageGetFileDataSizeLong(void* File, ulong* FileDataSize)
	{
		return SolFSEngine.StorageGetFileSizeLong(File, FileDataSize);
	}

	internal static unsafe int StorageSetFileDataSizeLong(void* File, ulong FileDataSize)
	{
		return SolFSEngine.StorageSetFileSizeLong(File, FileDataSize);
	}

	/// <summary>
	/// Setting the end is the same operation as setting the size here.
	/// </summary>
	internal static unsafe int StorageSetFileEndLong(void* File, ulong FileSize)
	{
		return SolFSEngine.StorageSetFileSizeLong(File, FileSize);
	}

	/// <summary>
	/// Maps Origin to a move method: 0 stays 0, 1 stays 1, and any other value becomes 2. For
	/// example, Origin 5 seeks with method 2. Only a 32-bit signed offset is supported, since the
	/// high part is passed as 0.
	/// </summary>
	internal static unsafe int StorageSeekFile(void* File, int Offset, ushort Origin, uint* Position)
	{
		int result = 0;
		uint moveMethod;
		if (Origin == 0)
		{
			moveMethod = 0U;
		}
		else
		{
			int method;
			if (Origin != 1)
			{
				method = 2;
			}
			else
			{
				method = 1;
			}
			moveMethod = (uint)method;
		}
		uint newPosition = SolFSEngine.SetFilePointer(File, Offset, 0, moveMethod);
		*(int*)Position = (int)newPosition;
		// uint.MaxValue is taken as failure, and Position already holds that value when the error
		// code is fetched.
		if (newPosition == uint.MaxValue)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageTellFile(void* File, uint* Position)
	{
		// Reads the position by seeking 0 from origin 1, which leaves the position unchanged.
		return SolFSEngine.ConvertIOResult(SolFSEngine.StorageSeekFile(File, 0, 1, Position));
	}

	internal static unsafe int StorageTellFileLong(void* File, ulong* Position)
	{
		// The 64-bit version of StorageTellFile, delegating to StorageSeekFileLong.
		return SolFSEngine.ConvertIOResult(SolFSEngine.StorageSeekFileLong(File, 0L, 1, Position));
	}

	internal static unsafe int StorageReadFile(void* File, void* Buffer, int BufferSize, uint* Read)
	{
		int result = 0;
		// BufferSize is cast to uint for the call, and the count of bytes read is written to
		// *Read.
		if (SolFSEngine.ReadFile(File, Buffer, (uint)BufferSize, Read, 0) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	internal static unsafe int StorageWriteFile(void* File, void* Buffer, int BufferSize, uint* Written)
	{
		int result = 0;
		// Same pattern as StorageReadFile, with the count of bytes written going to *Written.
		if (SolFSEngine.WriteFile(File, Buffer, (uint)BufferSize, Written, 0) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}

	/// <summary>
	/// Checks only the signature and not the byte at offset 68, then registers the tag id, value
	/// type and name with the driver.
	/// </summary>
	internal static unsafe int StorageAddTagName(void* StorageHandle, ushort TagID, ushort TagValueType, char* TagName)
	{
		int error = 0;
		int result;
		SolFSEngine.KStorageStruct* storage = null;
		if (StorageHandle == null)
		{
			error = 87;
		}
		else
		{
			storage = (SolFSEngine.KStorageStruct*)StorageHandle;
			if (*(int*)StorageHandle != 1399604851)
			{
				error = 87;
			}
		}
		result = SolFSEngine.ConvertIOResult(error);
		if (result == 0 && SolFSEngine.KSolFSAddTagName(*(int*)((byte*)storage + 64), TagID, TagValueType, TagName) == 0)
		{
			result = (int)SolFSEngine.GetLastError();
		}
		return SolFSEngine.ConvertIOResult(result);
	}
}
