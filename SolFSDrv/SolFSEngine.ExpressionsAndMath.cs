/*
 * Collects low-level helpers for the storage engine. It writes a transaction's flagged pages under
 * two nested locks, evaluates comparison, LIKE, IS, date, min and max nodes of an expression tree,
 * and keeps linked lists of literals and expression nodes. It also matches file masks, splits
 * paths, run-length packs bytes, swaps byte order, wraps mutexes as critical sections, and maps
 * C-runtime math names onto System.Math. An expression value sits at offset 16 of each node, with
 * a kind tag in its first int and the payload at offset 8. Status codes are ints: 0 for success,
 * -19 when an allocation comes back null, and -24 for malformed input or a name that is not found.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

internal unsafe partial class SolFSEngine
{
    /// <summary>
    /// LikePreparePattern overwrites each escape character with this value. When LikeCalc meets it,
    /// LikeCalc steps past it and compares the next character literally, so an escaped % or _
    /// matches only itself.
    /// </summary>
    private const char EscapedCharMarker = '\uFFFF';

    internal static int TTransactionFlushPages(TransactionStruct* Self, StorageStruct* Storage)
    {
        int result = 0;
        // The transaction lock at Self+12 is held for the whole walk, and the storage lock at
        // Storage+564 is taken for each page inside it. Taking these two in the same nesting order
        // everywhere keeps threads from waiting on each other.
        StoreEnterCriticalSection(*(void**)((byte*)Self + 12));
        PageHolderStruct* page = *(PageHolderStruct**)((byte*)Self + 52);
        while (page != null)
        {
            StoreEnterCriticalSection(*(void**)((byte*)Storage + 564));
            // A page is written only when both of the two low flag bits are set; every other page
            // is passed over.
            if ((*(ushort*)((byte*)page + 36) & 3) == 3)
            {
                result = TStorageWritePageData(Storage, page);
            }
            StoreLeaveCriticalSection(*(void**)((byte*)Storage + 564));
            // The next link sits at +28. It is read before the error check, so the loop stops
            // right after the failing page with the storage lock already released.
            page = *(PageHolderStruct**)((byte*)page + 28);
            if (result != 0)
            {
                break;
            }
        }
        // This runs on both the normal and the error path, so the first nonzero status from
        // TStorageWritePageData is returned with both locks free.
        StoreLeaveCriticalSection(*(void**)((byte*)Self + 12));
        return result;
    }

    /// <summary>
    /// Uses comparisons rather than Val1 - Val2, which would overflow for values such as
    /// long.MinValue and 1 and give the wrong sign.
    /// </summary>
    internal static int CompareNumbers(long Val1, long Val2)
    {
        if (Val1 < Val2)
        {
            return -1;
        }
        if (Val1 > Val2)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The six comparison operators differ only in the pair of numbers they hand to Compare, which
    /// fills Result.
    /// </summary>
    internal static int _opEQCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return Compare(Operands, Result, 0, 0);
    }

    internal static int _opNECalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return Compare(Operands, Result, -1, 1);
    }

    internal static int _opGTCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return Compare(Operands, Result, 1, 1);
    }

    internal static int _opLTCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return Compare(Operands, Result, -1, -1);
    }

    internal static int _opGECalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return Compare(Operands, Result, 1, 0);
    }

    internal static int _opLECalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return Compare(Operands, Result, -1, 0);
    }

    /// <summary>
    /// Rewrites the pattern in place before matching, so it must be writable and zero-terminated.
    /// Each escape character becomes the marker, and the character after it is stepped over
    /// unchanged. With '!' as the escape, "a!!b" becomes "a", marker, "!b", so the second '!' stays
    /// literal. An escape as the last character returns -24 with the marker already written.
    /// </summary>
    internal static int LikePreparePattern(char* Pattern, char EscapeChar)
    {
        int result = 0;
        while (*Pattern != 0)
        {
            if (*Pattern == EscapeChar)
            {
                *Pattern = EscapedCharMarker;
                Pattern++;
                if (*Pattern == 0)
                {
                    result = -24;
                    break;
                }
            }
            Pattern++;
        }
        return result;
    }

    /// <summary>
    /// Backtracking wildcard match: % matches any run and _ matches one character; other characters
    /// compare case-sensitively one at a time. For "%ab" against "aab", % lines up on the first
    /// 'a', and "ab" fails at 'a' against 'b'. The match then restarts from the % one character
    /// later, lines up on the second 'a', and succeeds.
    /// </summary>
    internal static bool LikeCalc(char* String, char* Pattern)
    {
        char* str = String;
        char* pat = Pattern;
        char* star = null;
        char* start = null;
        int skipped = 0;
        while (*str != 0)
        {
            char c = *pat;
            if (c == '%')
            {
                // Only the latest % is remembered. A mismatch always rewinds to it, never to an
                // earlier one.
                star = pat;
                skipped = 0;
                pat++;
                // Each _ right after % consumes one string character up front, counted in skipped
                // so a retry can undo it; a repeated % simply collapses.
                while (true)
                {
                    c = *pat;
                    if (c == '_')
                    {
                        pat++;
                        str++;
                        skipped++;
                        if (*str == 0)
                        {
                            break;
                        }
                    }
                    else if (c == '%')
                    {
                        pat++;
                    }
                    else
                    {
                        break;
                    }
                }
                // Moves to the first string character equal to the next pattern character; if the
                // pattern ends after the %, this runs to the end of the string.
                while (*str != 0 && !(*pat != 0 && wcsncmp(pat, str, 1u) == 0))
                {
                    str++;
                }
                start = str;
            }
            else if (c == '_')
            {
                pat++;
                str++;
            }
            else
            {
                // An escaped character is matched literally by the comparison below, even when it
                // is % or _.
                if (c == EscapedCharMarker)
                {
                    pat++;
                }
                bool match = *pat != 0 && wcsncmp(pat, str, 1u) == 0;
                if (match)
                {
                    pat++;
                    str++;
                }
                else
                {
                    // With no earlier %, any mismatch fails the whole match.
                    if (star == null)
                    {
                        return false;
                    }
                    pat = star;
                    // Goes back to the % and undoes the _ skips, so the next try starts one
                    // character after this try's start, which keeps the loop finite.
                    str = start + 1 - skipped;
                }
            }
        }
        // Once the string is used up, trailing % still match the empty rest. So "" matches "%%"
        // and "", but not "_".
        while (*pat == '%')
        {
            pat++;
        }
        return *pat == 0;
    }

    /// <summary>
    /// LIKE and NOT LIKE share BaseLikeCalc and differ only in the flag passed.
    /// </summary>
    internal static int _opLikeCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return BaseLikeCalc(Operands, Result, true);
    }

    internal static int _opNotLikeCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return BaseLikeCalc(Operands, Result, false);
    }

    internal static int _opIsCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return BaseIsCalc(Operands, Result, true);
    }

    internal static int _opIsNotCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        return BaseIsCalc(Operands, Result, false);
    }

    /// <summary>
    /// Converts operand 0 to a date-time first. Only when that returns 0 is its value at offset 16
    /// copied into Result; otherwise Result is left as is and the status is passed on.
    /// </summary>
    internal static int _opDateCalc(ExprNodeStruct** Operands, ExprValueStruct* Result, ExprNodeStruct* Node)
    {
        ExprNodeStruct* operand = Operands[0];
        int result = ConvertToDateTime(operand);
        if (result == 0)
        {
            TExprValueAssign(Result, (ExprValueStruct*)((byte*)operand + 16));
        }
        return result;
    }

    /// <summary>
    /// A boolean value has kind tag 1 in its first int and the truth byte at offset 8. Clearing
    /// first resets the previous contents before the tag is written.
    /// </summary>
    internal static void TExprValueAssignTrue(ExprValueStruct* Value)
    {
        TExprValueClear(Value);
        *(int*)Value = 1;
        *((byte*)Value + 8) = 1;
    }

    internal static void TExprValueAssignFalse(ExprValueStruct* Value)
    {
        TExprValueClear(Value);
        *(int*)Value = 1;
        *((byte*)Value + 8) = 0;
    }

    /// <summary>
    /// A string value has kind tag 2 and the string pointer at offset 8.
    /// </summary>
    internal static int TExprValueAssignString(ExprValueStruct* Value, char* String, bool CopyValue)
    {
        int result = 0;
        TExprValueClear(Value);
        *(int*)Value = 2;
        char** target = (char**)((byte*)Value + 8);
        // With CopyValue true, the caller's pointer itself is stored, so the value refers to the
        // caller's buffer. With false, the counted characters up to the terminator are appended
        // into the freshly cleared slot.
        if (CopyValue)
        {
            *target = String;
        }
        else
        {
            char* end = String;
            while (*end != 0)
            {
                end++;
            }
            StoreWideStrNAppend(target, String, (uint)(end - String));
        }
        // -19 is returned only when a non-null source leaves the slot null; a null source with a
        // null slot is not an error.
        if (String != null && *target == null)
        {
            result = -19;
        }
        return result;
    }

    internal static int TConstantNodeCalcValue(void* EvaluationContext, ExprNodeStruct* Node)
    {
        return 0;
    }

    /// <summary>
    /// Compare writes a boolean into the node's own value at Node+16, so its truth byte lands at
    /// Node+24. That byte then picks which operand's value replaces it. When the test holds,
    /// operand 0 is copied; otherwise operand 1.
    /// </summary>
    internal static int _MinCalcValue(void* EvaluationContext, ExprNodeStruct* Node)
    {
        ExprValueStruct* value = (ExprValueStruct*)((byte*)Node + 16);
        // Operand pointers for this node start at offset 44.
        ExprNodeStruct** operands = (ExprNodeStruct**)((byte*)Node + 44);
        int result = Compare(operands, value, -1, 0);
        if (result == 0)
        {
            if (*((byte*)Node + 24) != 0)
            {
                result = TExprValueAssign(value, (ExprValueStruct*)((byte*)operands[0] + 16));
            }
            else
            {
                result = TExprValueAssign(value, (ExprValueStruct*)((byte*)operands[1] + 16));
            }
        }
        return result;
    }

    internal static int _MaxCalcValue(void* EvaluationContext, ExprNodeStruct* Node)
    {
        ExprValueStruct* value = (ExprValueStruct*)((byte*)Node + 16);
        ExprNodeStruct** operands = (ExprNodeStruct**)((byte*)Node + 44);
        // Same scheme as _MinCalcValue; only the pair passed to Compare differs.
        int result = Compare(operands, value, 1, 0);
        if (result == 0)
        {
            if (*((byte*)Node + 24) != 0)
            {
                result = TExprValueAssign(value, (ExprValueStruct*)((byte*)operands[0] + 16));
            }
            else
            {
                result = TExprValueAssign(value, (ExprValueStruct*)((byte*)operands[1] + 16));
            }
        }
        return result;
    }

    /// <summary>
    /// Walks the literal list from its head, with the next link at +24. Flag bit 1 at +2 means the
    /// name at +4 is freed, and bit 2 means the literal block itself is freed. The list holder is
    /// always freed last. The next link is saved first because the literal may be freed.
    /// </summary>
    internal static void TExprLiteralsDestroy(ExprLiteralsStruct* Self)
    {
        ExprLiteralStruct* literal = *(ExprLiteralStruct**)Self;
        while (literal != null)
        {
            ExprLiteralStruct* next = *(ExprLiteralStruct**)((byte*)literal + 24);
            ushort flags = *(ushort*)((byte*)literal + 2);
            if ((flags & 1) != 0)
            {
                free(*(void**)((byte*)literal + 4));
            }
            if ((flags & 2) != 0)
            {
                free(literal);
            }
            literal = next;
        }
        free(Self);
    }

    /// <summary>
    /// Finds the first literal whose name equals Name ignoring case. It unlinks that literal and
    /// frees the parts its flags mark as owned. Returns -24 when no name matches.
    /// </summary>
    internal static int TExprLiteralsDelete(ExprLiteralsStruct* Self, char* Name)
    {
        ExprLiteralStruct* previous = null;
        ExprLiteralStruct* literal = *(ExprLiteralStruct**)Self;
        while (literal != null && _wcsicmp(*(char**)((byte*)literal + 4), Name) != 0)
        {
            previous = literal;
            literal = *(ExprLiteralStruct**)((byte*)literal + 24);
        }
        if (literal == null)
        {
            return -24;
        }
        ExprLiteralStruct* next = *(ExprLiteralStruct**)((byte*)literal + 24);
        if (previous != null)
        {
            *(ExprLiteralStruct**)((byte*)previous + 24) = next;
        }
        else
        {
            *(ExprLiteralStruct**)Self = next;
        }
        // When the removed literal was the last one, the tail pointer at Self+4 moves back to its
        // predecessor, or becomes null if the list is now empty.
        if (next == null)
        {
            *(ExprLiteralStruct**)((byte*)Self + 4) = previous;
        }
        ushort flags = *(ushort*)((byte*)literal + 2);
        if ((flags & 1) != 0)
        {
            free(*(void**)((byte*)literal + 4));
        }
        if ((flags & 2) != 0)
        {
            free(literal);
        }
        return 0;
    }

    /// <summary>
    /// Uses the same case-insensitive search as TExprLiteralsDelete. *Literal is set to null when
    /// no name matches.
    /// </summary>
    internal static void TExprLiteralsGetLiteral(ExprLiteralsStruct* Self, char* Name, ExprLiteralStruct** Literal)
    {
        ExprLiteralStruct* literal = *(ExprLiteralStruct**)Self;
        while (literal != null && _wcsicmp(*(char**)((byte*)literal + 4), Name) != 0)
        {
            literal = *(ExprLiteralStruct**)((byte*)literal + 24);
        }
        *Literal = literal;
    }

    /// <summary>
    /// Clears each node's value at +16 and frees the node, following the link at +4. Head and tail
    /// are then reset, so the evaluator can be filled again.
    /// </summary>
    internal static void TExprEvaluatorCleanUp(ExprEvaluatorStruct* Self)
    {
        ExprNodeStruct* node = *(ExprNodeStruct**)Self;
        while (node != null)
        {
            ExprNodeStruct* next = *(ExprNodeStruct**)((byte*)node + 4);
            TExprValueClear((ExprValueStruct*)((byte*)node + 16));
            free(node);
            node = next;
        }
        *(ExprNodeStruct**)Self = null;
        *(ExprNodeStruct**)((byte*)Self + 4) = null;
    }

    /// <summary>
    /// CleanUp must come first, because the node list is reached only through Self.
    /// </summary>
    internal static void TExprEvaluatorDestroy(ExprEvaluatorStruct* Self)
    {
        TExprEvaluatorCleanUp(Self);
        free(Self);
    }

    /// <summary>
    /// Returns true at the terminator. If the string ends before it, *IOResult is set to -24 and
    /// false is returned. Otherwise *IOResult is left untouched. With a zero terminator, the string
    /// end counts as a match and no error is set.
    /// </summary>
    internal static bool EOL(char* Str, char Terminator, int* IOResult)
    {
        char c = *Str;
        bool result = c == Terminator;
        if (!result && c == 0)
        {
            *IOResult = -24;
        }
        return result;
    }

    /// <summary>
    /// The context holds two pending levels. When First is true, a node is built from the slot at
    /// +8 with the operator at +20 and stored back there. The second level's values at +16 and +24
    /// then move to +12 and +20 and are zeroed. Otherwise only the second level is combined in
    /// place at +12. Either way the int at +28 drops by one.
    /// </summary>
    internal static int ConstructOperation(ExprEvaluatorStruct* Evaluator, ParsingContextStruct* Context, uint Position, bool First)
    {
        byte* context = (byte*)Context;
        ExprNodeStruct* node;
        if (First)
        {
            node = (ExprNodeStruct*)TOperationNodeCreate(Evaluator, Position, *(int*)(context + 20), (ExprNodeStruct**)(context + 8));
            if (node == null)
            {
                return -19;
            }
            *(ExprNodeStruct**)(context + 8) = node;
            *(int*)(context + 12) = *(int*)(context + 16);
            *(int*)(context + 16) = 0;
            *(int*)(context + 20) = *(int*)(context + 24);
            *(int*)(context + 24) = 0;
        }
        else
        {
            ExprNodeStruct** right = (ExprNodeStruct**)(context + 12);
            node = (ExprNodeStruct*)TOperationNodeCreate(Evaluator, Position, *(int*)(context + 24), right);
            if (node == null)
            {
                return -19;
            }
            *right = node;
            *(int*)(context + 16) = 0;
            *(int*)(context + 24) = 0;
        }
        *(int*)(context + 28) = *(int*)(context + 28) - 1;
        return 0;
    }

    /// <summary>
    /// The block comes from malloc, so it is not zero-filled; opaque is ignored, and zcfree
    /// releases with free to match.
    /// </summary>
    internal static void* zcalloc(void* opaque, uint items, uint size)
    {
        return malloc(items * size);
    }

    internal static void zcfree(void* opaque, void* ptr)
    {
        free(ptr);
    }

    /// <summary>
    /// Encodes bytes into DstData, whose capacity comes in through *DstSize. A run of one to three
    /// equal bytes other than 255 is copied as is. Any longer run, and any run of 255, becomes 255,
    /// then the run length in 7-bit groups (low group first, high bit meaning more follow), then
    /// the byte. Five 0x41 give FF 05 41, and two hundred 0x00 give FF C8 01 00. The stream ends
    /// with FF 00.
    /// </summary>
    internal static bool PackRLE(StorageStruct* Storage, byte* SrcData, uint SrcSize, byte* DstData, uint* DstSize, uint Level)
    {
        byte* src = SrcData;
        byte* dst = DstData;
        uint written = 0u;
        uint repeat = 0u;
        uint capacity = *DstSize;
        while (SrcSize > 0u)
        {
            // Capacity is checked only at the start of each run. The inner loops stop quietly when
            // full, and this check or the end-marker code then returns false.
            if (written >= capacity)
            {
                return false;
            }
            byte current = *src;
            src++;
            SrcSize--;
            while (SrcSize > 0u && *src == current)
            {
                repeat++;
                src++;
                SrcSize--;
            }
            // repeat counts extra copies, so repeat <= 2 means a run of at most three. A lone 255
            // must take the encoded form, or it would look like a run marker.
            if (repeat <= 2u && current != 255)
            {
                if (repeat > 0u)
                {
                    repeat++;
                    while (repeat > 0u && written < capacity)
                    {
                        *dst = current;
                        dst++;
                        written++;
                        repeat--;
                    }
                }
                else
                {
                    *dst = current;
                    dst++;
                    written++;
                }
            }
            else
            {
                // repeat becomes the full run length here and is shifted down to zero. This keeps
                // the invariant that repeat is zero when the next run starts.
                repeat++;
                *dst = 255;
                dst++;
                written++;
                while (repeat > 0u && written < capacity)
                {
                    byte chunk = (byte)(repeat & 127u);
                    repeat >>= 7;
                    if (repeat > 0u)
                    {
                        chunk |= 128;
                    }
                    *dst = chunk;
                    dst++;
                    written++;
                }
                if (written < capacity)
                {
                    *dst = current;
                    dst++;
                    written++;
                }
            }
        }
        // True is returned only when the output, end marker included, is strictly shorter than the
        // capacity. *DstSize then holds the byte count.
        if (written < capacity)
        {
            *dst = 255;
            dst++;
            written++;
            if (written < capacity)
            {
                *dst = 0;
                written++;
                if (written < capacity)
                {
                    *DstSize = written;
                    return true;
                }
            }
        }
        return false;
    }

    internal static void sha2_hash(byte* data, uint len, sha2_ctx* ctx)
    {
        // The int at offset 208 selects the variant. Only 32 is handled, by reading the context as
        // a SHA-256 context; any other value makes the call do nothing.
        if (*(int*)((byte*)ctx + 208) == 32)
        {
            sha256_hash(data, len, (sha256_ctx*)ctx);
        }
    }

    internal static void sha2_end(byte* hval, sha2_ctx* ctx)
    {
        if (*(int*)((byte*)ctx + 208) == 32)
        {
            sha256_end(hval, (sha256_ctx*)ctx);
        }
    }

    /// <summary>
    /// Reverses the two bytes, so 0x1234 becomes 0x3412.
    /// </summary>
    internal static ushort SwapWord(ushort value)
    {
        return (ushort)(((value << 8) & 0xFF00) | (value >> 8));
    }

    /// <summary>
    /// Reverses all four bytes, so 0x11223344 becomes 0x44332211. The left half builds bytes 3 and
    /// 2 from the low bytes, the right half bytes 1 and 0 from the high bytes.
    /// </summary>
    internal static uint SwapLongWord(uint value)
    {
        return ((value & 0xFF00u) | (value << 16)) << 8 | ((value & 0xFF0000u) | (value >> 16)) >> 8;
    }

    internal static void StoreToLongLongWord(uint Lo, uint Hi, ulong* Value)
    {
        *Value = ((ulong)Hi << 32) | Lo;
    }

    /// <summary>
    /// Lo is unsigned, so it is zero-extended before the OR; Lo 0xFFFFFFFF with Hi -1 gives -1.
    /// </summary>
    internal static void StoreToLongLongInt(uint Lo, int Hi, long* Value)
    {
        *Value = ((long)Hi << 32) | Lo;
    }

    internal static void StoreFromLongLongWord(ulong Value, uint* Lo, uint* Hi)
    {
        *Lo = (uint)Value;
        *Hi = (uint)(Value >> 32);
    }

    /// <summary>
    /// The arithmetic shift keeps the sign in Hi, so -1 splits into Lo 0xFFFFFFFF and Hi -1.
    /// </summary>
    internal static void StoreFromLongLongInt(long Value, uint* Lo, int* Hi)
    {
        *Lo = (uint)Value;
        *Hi = (int)(Value >> 32);
    }

    /// <summary>
    /// The slot holds a GCHandle to a Mutex. Freeing closes the mutex, nulls the slot, then frees
    /// the handle, so the slot must not be entered again afterwards.
    /// </summary>
    internal static void StoreFreeCriticalSection(void** CriticalSection)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)(*CriticalSection));
        (handle.Target as Mutex).Close();
        *CriticalSection = null;
        handle.Free();
    }

    internal static void StoreEnterCriticalSection(void* CriticalSection)
    {
        // Mutex ownership belongs to a thread. The same thread must call
        // StoreLeaveCriticalSection, and a thread may enter again as long as each enter is matched
        // by a leave.
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)CriticalSection);
        (handle.Target as Mutex).WaitOne();
    }

    internal static void StoreLeaveCriticalSection(void* CriticalSection)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)CriticalSection);
        (handle.Target as Mutex).ReleaseMutex();
    }

    /// <summary>
    /// Backslash, slash and colon always count as separators, besides the given one.
    /// </summary>
    internal static bool IsSeparator(char TestChar, char Separator)
    {
        return TestChar == Separator || TestChar == '\\' || TestChar == '/' || TestChar == ':';
    }

    /// <summary>
    /// Same backtracking scheme as LikeCalc, with * for any run and ? for one character, plus
    /// optional case-insensitive comparison. It adds DOS-style end rules so that a name without a
    /// dot still matches "*.*" or "name.".
    /// </summary>
    internal static bool IsMatchMask(char* Name, char* Mask, bool CaseSensitive)
    {
        char* mask = Mask;
        char* name = Name;
        char* star = null;
        char* start = null;
        int skipped = 0;
        bool nameHasDot = false;
        while (*name != 0)
        {
            if (*name == '.')
            {
                // Only characters reached at the top of this loop are checked for a dot.
                nameHasDot = true;
            }
            char c = *mask;
            if (c == '?')
            {
                mask++;
                name++;
            }
            else if (c == '*')
            {
                star = mask;
                skipped = 0;
                mask++;
                while (true)
                {
                    c = *mask;
                    if (c == '?')
                    {
                        mask++;
                        name++;
                        skipped++;
                        if (*name == 0)
                        {
                            break;
                        }
                    }
                    else if (c == '*')
                    {
                        mask++;
                    }
                    else
                    {
                        break;
                    }
                }
                while (*name != 0)
                {
                    bool found;
                    if (*mask != 0 && !CaseSensitive)
                    {
                        found = _wcsnicmp(mask, name, 1u) == 0;
                    }
                    else
                    {
                        found = wcsncmp(mask, name, 1u) == 0;
                    }
                    if (found)
                    {
                        break;
                    }
                    name++;
                }
                start = name;
            }
            else
            {
                bool match;
                if (CaseSensitive)
                {
                    match = wcsncmp(mask, name, 1u) == 0;
                }
                else
                {
                    match = _wcsnicmp(mask, name, 1u) == 0;
                }
                if (match)
                {
                    mask++;
                    name++;
                }
                else
                {
                    if (star == null)
                    {
                        return false;
                    }
                    mask = star;
                    name = start + 1 - skipped;
                }
            }
        }
        while (*mask == '*')
        {
            mask++;
        }
        // A mask ending in ".*" accepts what is left, so "*.*" matches "abc": the * scans to the
        // end, leaving ".*".
        if (mask[0] == '.' && mask[1] == '*' && mask[2] == 0)
        {
            mask += 2;
        }
        // A trailing lone dot matches only names in which no dot was seen.
        if (!nameHasDot && mask[0] == '.' && mask[1] == 0)
        {
            mask++;
        }
        return *mask == 0;
    }

    /// <summary>
    /// Returns the next path component starting at *Pos and leaves *Pos ready for the next call.
    /// For "\a\b", the first call gives "a" with Pos 3, and the second gives "b" with LastPart
    /// true. An empty name gives a null Part with length 0. Any earlier *Part is freed, so it must
    /// be null or a block from an earlier call.
    /// </summary>
    internal static int ExtractFileNamePart(char* Name, uint* Pos, char Separator, char** Part, uint* PartLength, bool* LastPart)
    {
        int result = 0;
        uint start = *Pos;
        uint separatorPos = 0u;
        bool separatorFound = false;
        // On the first call, one leading separator is skipped. A colon is not treated as one here.
        if (start == 0u)
        {
            char first = Name[0];
            if (first == Separator || first == '\\' || first == '/')
            {
                *Pos = 1u;
                start = 1u;
            }
        }
        *LastPart = false;
        while (true)
        {
            uint current = *Pos;
            char c = Name[current];
            uint next = current + 1u;
            *Pos = next;
            // Runs of separators are consumed together, so "a//b" yields "a" and then "b".
            if (IsSeparator(c, Separator))
            {
                separatorPos = current;
                separatorFound = true;
                c = Name[next];
                while (IsSeparator(c, Separator))
                {
                    next++;
                    *Pos = next;
                    c = Name[next];
                }
            }
            // At the terminator, *Pos is left on it and the part runs up to it.
            if (c == 0)
            {
                *Pos = next - 1u;
                *LastPart = true;
                break;
            }
            if (separatorFound)
            {
                break;
            }
        }
        if (*Part != null)
        {
            free(*Part);
        }
        // Zero means no separator ended this part, so its length runs to the current position.
        if (separatorPos == 0u)
        {
            separatorPos = *Pos;
        }
        uint length = separatorPos - start;
        *PartLength = length;
        if (length == 0u)
        {
            *Part = null;
        }
        else
        {
            char* part = StoreWideStrNNew(Name + start, length);
            *Part = part;
            if (part == null)
            {
                result = -19;
            }
        }
        return result;
    }

    /// <summary>
    /// The long-double names take and return double, so they carry only double precision.
    /// </summary>
    internal static double acosl(double _X)
    {
        return Math.Acos(_X);
    }

    internal static double asinl(double _X)
    {
        return Math.Asin(_X);
    }

    internal static double atanl(double _X)
    {
        return Math.Atan(_X);
    }

    internal static double atan2l(double _Y, double _X)
    {
        return Math.Atan2(_Y, _X);
    }

    internal static double ceill(double _X)
    {
        return CeilDouble(_X);
    }

    internal static double cosl(double _X)
    {
        return Math.Cos(_X);
    }

    internal static double coshl(double _X)
    {
        return CoshDouble(_X);
    }

    internal static double expl(double _X)
    {
        return Math.Exp(_X);
    }

    internal static double fabsl(double _X)
    {
        return Math.Abs(_X);
    }

    internal static double floorl(double _X)
    {
        return Math.Floor(_X);
    }

    /// <summary>
    /// C# % on doubles keeps the sign of the dividend, as fmod does; fmodl(-7, 3) is -1.
    /// </summary>
    internal static double fmodl(double _X, double _Y)
    {
        return _X % _Y;
    }

    internal static double frexpl(double _X, int* _Y)
    {
        return FrexpDouble(_X, _Y);
    }

    internal static double ldexpl(double _X, int _Y)
    {
        return LdexpDouble(_X, _Y);
    }

    internal static double logl(double _X)
    {
        return Math.Log(_X);
    }

    internal static double log10l(double _X)
    {
        return Math.Log10(_X);
    }

    internal static double powl(double _X, double _Y)
    {
        return Math.Pow(_X, _Y);
    }

    internal static double sinl(double _X)
    {
        return Math.Sin(_X);
    }

    internal static double sinhl(double _X)
    {
        return SinhDouble(_X);
    }

    internal static double sqrtl(double _X)
    {
        return Math.Sqrt(_X);
    }

    internal static double tanl(double _X)
    {
        return Math.Tan(_X);
    }

    internal static double tanhl(double _X)
    {
        return TanhDouble(_X);
    }

    internal static double _chgsignl(double _Number)
    {
        return _chgsign(_Number);
    }

    internal static double _copysignl(double _Number, double _Sign)
    {
        return _copysign(_Number, _Sign);
    }

    /// <summary>
    /// The float versions compute in double and narrow the result to float.
    /// </summary>
    internal static float frexpf(float _X, int* _Y)
    {
        return (float)FrexpDouble(_X, _Y);
    }

    internal static float fabsf(float _X)
    {
        return (float)Math.Abs((double)_X);
    }

    internal static float ldexpf(float _X, int _Y)
    {
        return (float)LdexpDouble(_X, _Y);
    }

    internal static float acosf(float _X)
    {
        return (float)Math.Acos(_X);
    }

    internal static float asinf(float _X)
    {
        return (float)Math.Asin(_X);
    }

    internal static float atanf(float _X)
    {
        return (float)Math.Atan(_X);
    }

    internal static float atan2f(float _Y, float _X)
    {
        return (float)Math.Atan2(_Y, _X);
    }

    internal static float ceilf(float _X)
    {
        return (float)CeilDouble(_X);
    }

    internal static float cosf(float _X)
    {
        return (float)Math.Cos(_X);
    }

    internal static float coshf(float _X)
    {
        return (float)CoshDouble(_X);
    }

    internal static float expf(float _X)
    {
        return (float)Math.Exp(_X);
    }

    internal static float floorf(float _X)
    {
        return (float)Math.Floor((double)_X);
    }

    internal static float fmodf(float _X, float _Y)
    {
        return (float)((double)_X % (double)_Y);
    }

    internal static float logf(float _X)
    {
        return (float)Math.Log(_X);
    }

    internal static float log10f(float _X)
    {
        return (float)Math.Log10(_X);
    }

    internal static float powf(float _X, float _Y)
    {
        return (float)Math.Pow(_X, _Y);
    }

    internal static float sinf(float _X)
    {
        return (float)Math.Sin(_X);
    }

    internal static float sinhf(float _X)
    {
        return (float)SinhDouble(_X);
    }

    internal static float sqrtf(float _X)
    {
        return (float)Math.Sqrt(_X);
    }

    internal static float tanf(float _X)
    {
        return (float)Math.Tan(_X);
    }

    internal static float tanhf(float _X)
    {
        return (float)TanhDouble(_X);
    }

    internal static double abs(double _X)
    {
        return Math.Abs(_X);
    }

    /// <summary>
    /// Integer exponents go to separate helpers instead of Math.Pow.
    /// </summary>
    internal static double pow(double _X, int _Y)
    {
        return PowDoubleInt(_X, _Y);
    }

    /// <summary>
    /// Unsuffixed float overloads mirror the f-suffixed ones above.
    /// </summary>
    internal static float abs(float _X)
    {
        return (float)Math.Abs((double)_X);
    }

    internal static float acos(float _X)
    {
        return (float)Math.Acos(_X);
    }

    internal static float asin(float _X)
    {
        return (float)Math.Asin(_X);
    }

    internal static float atan(float _X)
    {
        return (float)Math.Atan(_X);
    }

    internal static float atan2(float _Y, float _X)
    {
        return (float)Math.Atan2(_Y, _X);
    }

    internal static float ceil(float _X)
    {
        return (float)CeilDouble(_X);
    }

    internal static float cos(float _X)
    {
        return (float)Math.Cos(_X);
    }

    internal static float cosh(float _X)
    {
        return (float)CoshDouble(_X);
    }

    internal static float exp(float _X)
    {
        return (float)Math.Exp(_X);
    }

    internal static float fabs(float _X)
    {
        return (float)Math.Abs((double)_X);
    }

    internal static float floor(float _X)
    {
        return (float)Math.Floor((double)_X);
    }

    internal static float fmod(float _X, float _Y)
    {
        return (float)((double)_X % (double)_Y);
    }

    internal static float frexp(float _X, int* _Y)
    {
        return (float)FrexpDouble(_X, _Y);
    }

    internal static float ldexp(float _X, int _Y)
    {
        return (float)LdexpDouble(_X, _Y);
    }

    internal static float log(float _X)
    {
        return (float)Math.Log(_X);
    }

    internal static float log10(float _X)
    {
        return (float)Math.Log10(_X);
    }

    internal static float pow(float _X, float _Y)
    {
        return (float)Math.Pow(_X, _Y);
    }

    internal static float pow(float _X, int _Y)
    {
        return PowFloatInt(_X, _Y);
    }

    internal static float sin(float _X)
    {
        return (float)Math.Sin(_X);
    }

    internal static float sinh(float _X)
    {
        return (float)SinhDouble(_X);
    }

    internal static float sqrt(float _X)
    {
        return (float)Math.Sqrt(_X);
    }

    internal static float tan(float _X)
    {
        return (float)Math.Tan(_X);
    }

    internal static float tanh(float _X)
    {
        return (float)TanhDouble(_X);
    }

    /// <summary>
    /// The double overloads below forward to Math or to the same helpers as the l-suffixed ones.
    /// </summary>
    internal static double AbsDouble(double _X)
    {
        return Math.Abs(_X);
    }

    internal static double acos(double _X)
    {
        return Math.Acos(_X);
    }

    internal static double asin(double _X)
    {
        return Math.Asin(_X);
    }

    internal static double atan(double _X)
    {
        return Math.Atan(_X);
    }

    internal static double atan2(double _Y, double _X)
    {
        return Math.Atan2(_Y, _X);
    }

    internal static double ceil(double _X)
    {
        return CeilDouble(_X);
    }
}
