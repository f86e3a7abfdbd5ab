/*
 * Supplies the engine's low-level helpers: wrappers that map C runtime math names onto System.Math
 * or other engine routines, integer-power loops, and date and time arithmetic. Dates and times are
 * doubles that count days, with the time of day as the fraction. Most of the file is a set of zlib
 * routines: Adler-32 and CRC entry points, DEFLATE setup, match searching, Huffman frequency
 * bookkeeping, and inflate reset and sync search. These routines reach z_stream_s and its
 * internal_state or inflate_state through raw pointers, so a stream must be initialised before
 * reset, tune, prime or header calls use it. The last group forwards Windows directory and
 * driver-service calls, checking arguments only where the code below shows it.
 */
using System;
using System.Runtime.InteropServices;

internal partial class SolFSEngine
{
    internal static double cos(double _X)
    {
        return Math.Cos(_X);
    }


    internal static double cosh(double _X)
    {
        return CoshDouble(_X);
    }


    internal static double exp(double _X)
    {
        return Math.Exp(_X);
    }


    internal static double fabs(double _X)
    {
        return Math.Abs(_X);
    }


    internal static double floor(double _X)
    {
        return Math.Floor(_X);
    }


    /// <summary>
    /// Uses the C# % operator, which for doubles keeps the sign of the dividend: fmod(-7, 3) is -1,
    /// not 2.
    /// </summary>
    internal static double fmod(double _X, double _Y)
    {
        return _X % _Y;
    }


    internal static unsafe double frexp(double _X, int* _Y)
    {
        return FrexpDouble(_X, _Y);
    }


    internal static double ldexp(double _X, int _Y)
    {
        return LdexpDouble(_X, _Y);
    }


    internal static double log(double _X)
    {
        return Math.Log(_X);
    }


    internal static double log10(double _X)
    {
        return Math.Log10(_X);
    }


    internal static double pow(double _X, double _Y)
    {
        return Math.Pow(_X, _Y);
    }


    /// <summary>
    /// Returns akb(_X, _Y), the repeated-squaring power defined below, so results equal
    /// PowDoubleInt for the same arguments.
    /// </summary>
    internal static double anw(double _X, int _Y)
    {
        return akb(_X, _Y);
    }


    internal static double sin(double _X)
    {
        return Math.Sin(_X);
    }


    internal static double sinh(double _X)
    {
        return SinhDouble(_X);
    }


    internal static double sqrt(double _X)
    {
        return Math.Sqrt(_X);
    }


    internal static double tan(double _X)
    {
        return Math.Tan(_X);
    }


    internal static double tanh(double _X)
    {
        return TanhDouble(_X);
    }


    /// <summary>
    /// Gregorian rule: a year divisible by 4 is a leap year unless it is divisible by 100 and not
    /// by 400; Year - Year/100*100 is the integer remainder by 100. Year 300 fails the 400 test and
    /// is not a leap year, while 400 is.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLeapYear(int Year)
    {
        return (Year % 4 == 0) && ((Year - Year/100*100 != 0) || (Year - Year/400*400 == 0));
    }


    /// <summary>
    /// Stores the time of day as a fraction of one day, that is milliseconds over 86,400,000;
    /// 12:00:00.000 gives 43,200,000 / 86,400,000 = 0.5.
    /// </summary>
    internal static unsafe void EncodeTime(int Hour, int Min, int Sec, int MSec, double* Result)
    {
        // Any field at or above its limit, such as Min = 60, writes 0 instead of a fraction.
        if (Hour < 24 && Min < 60 && Sec < 60 && MSec < 1000)
        {
            *Result = (Hour*3600000.0 + Min*60000.0 + Sec*1000.0 + MSec)/8.64E+07;
        }
        else
        {
            *Result = 0;
        }
    }


    /// <summary>
    /// Because a date is a whole day count and a time is a fraction of a day, plain addition joins
    /// them: day 100 plus 0.5 is 100.5, noon of that day.
    /// </summary>
    internal static unsafe void CombineDateTime(double Date, double Time, double* Result)
    {
        *Result = Date + Time;
    }


    /// <summary>
    /// Zero and every negative value count as invalid; any positive day count passes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDateTimeValid(double Value)
    {
        return Value > 0;
    }


    /// <summary>
    /// Floors both values before subtracting, so times of day are ignored and the result counts
    /// whole calendar days: 10.9 and 8.1 give 10 - 8 = 2.
    /// </summary>
    internal static unsafe void SubDateTime(double Date1, double Date2, long* Result)
    {
        *Result = (long)(Math.Floor(Date1) - Math.Floor(Date2));
    }


    /// <summary>
    /// Adding whole days leaves the fractional time of day unchanged.
    /// </summary>
    internal static unsafe void AddDate(double Date, int DaysToAdd, double* Result)
    {
        *Result = DaysToAdd + Date;
    }


    internal static unsafe void AddDateTime(double Date, double TimeToAdd, double* Result)
    {
        *Result = Date + TimeToAdd;
    }


    /// <summary>
    /// If either value is NaN, both comparisons are false and the result is 0.
    /// </summary>
    internal static int CompareDateTime(double Date1, double Date2)
    {
        if (Date1 < Date2) return -1;
        if (Date1 > Date2) return 1;
        return 0;
    }


    /// <summary>
    /// Reverses EncodeTime by taking the fraction of a day and scaling it to milliseconds.
    /// </summary>
    internal static unsafe void DecodeTime(double Value, ushort* Hour, ushort* Min, ushort* Sec, ushort* MSec)
    {
        // The extra 0.5 rounds to the nearest millisecond instead of truncating a value such as
        // 0.49999 ms low; 0.5 gives 43,200,000 ms, which is 12 h and 0 for the rest.
        int time = (int)((Value - Math.Floor(Value))*86400000.5);
        *(short*)Hour = (short)(time/3600000);
        time %= 3600000;
        *(short*)Min = (short)(time/60000);
        time %= 60000;
        int sec = time/1000;
        *(short*)Sec = (short)sec;
        *(short*)MSec = (short)(time - sec*1000);
    }


    /// <summary>
    /// Builds one value from three rand() calls: the first is shifted 15 bits left, the low 15 bits
    /// of the second are ORed in, and the sum is multiplied by 4. The low two bits of the third
    /// call then fill the two bits freed by that multiply.
    /// </summary>
    internal static uint StoreRandom()
    {
        int res = (rand() << 15) | (rand() & 0x7fff);
        res *= 4;
        return (uint)((rand() & 3) | res);
    }


    /// <summary>
    /// Raises _X to an integer power by repeated squaring, using one multiply per exponent bit. For
    /// _X = 3 and _Y = 5 (binary 101), z becomes 3, _X steps to 9 and then 81, and z becomes 3 * 81
    /// = 243.
    /// </summary>
    internal static double PowDoubleInt(double _X, int _Y)
    {
        uint n;
        if (_Y >= 0)
        {
            n = (uint)_Y;
        }
        else
        {
            n = (uint)-_Y;
        }

        // With _Y = 0 the loop exits on its first pass without multiplying, so the result is 1.0
        // for every _X.
        double z = 1.0;

        while (true)
        {
            if ((ulong)(n & 1) != 0)
            {
                z = z*_X;
            }

            n = (uint)(n >> 1);
            // The loop breaks before squaring once no bits remain, so no unused square is
            // computed.
            if (n == 0)
            {
                break;
            }

            _X = _X*_X;
        }

        // A negative exponent is handled by raising to |_Y| and then taking the reciprocal; 2 to
        // the -3 is 1 / 8 = 0.125.
        if (_Y < 0)
        {
            return 1.0/z;
        }


        return z;
    }


    /// <summary>
    /// Same as PowDoubleInt for float, with each product computed in double before rounding back.
    /// </summary>
    internal static float PowFloatInt(float _X, int _Y)
    {
        uint n;
        if (_Y >= 0)
        {
            n = (uint)_Y;
        }
        else
        {
            n = (uint)-_Y;
        }

        float z = 1.0f;

        while (true)
        {
            if ((n & 1) != 0)
            {
                z = (float)((double)z*_X);
            }

            n = (uint)(n >> 1);
            if (n == 0)
            {
                break;
            }

            _X = (float)((double)_X*_X);
        }

        if (_Y < 0)
        {
            // The reciprocal is formed in double and then rounded to float.
            return (float)(1.0/z);
        }


        return z;
    }


    /// <summary>
    /// Performs the same repeated-squaring power as PowDoubleInt, and anw calls it.
    /// </summary>
    internal static double akb(double _X, int _Y)
    {
        uint n;
        if (_Y >= 0)
        {
            n = (uint)_Y;
        }
        else
        {
            n = (uint)-_Y;
        }

        double z = 1.0;

        while (true)
        {
            if ((n & 1) != 0)
            {
                z = z*_X;
            }

            n = (uint)(n >> 1);
            if (n == 0)
            {
                break;
            }

            _X = _X*_X;
        }

        if (_Y < 0)
        {
            return 1/z;
        }


        return z;
    }


    /// <summary>
    /// Updates a running Adler-32 checksum with len bytes. The low 16 bits hold the byte sum, the
    /// high 16 bits hold the sum of those sums, and both are kept modulo 65521. Passing a null buf
    /// with a length other than 1 returns 1, the starting value for a new checksum.
    /// </summary>
    internal static unsafe uint adler32(uint adler, byte* buf, uint len)
    {
        unchecked
        {
            uint sum2 = (uint)(adler >> 16);
            adler &= (uint)0xffff;

            /* in case user likes doing a byte at a time, keep it fast */
            if ((int)len == 1)
            {
                // With a single byte each sum grows by less than 65521, so one conditional
                // subtraction replaces a modulo.
                adler += buf[0];
                if (adler >= 65521) adler -= 65521;
                sum2 += adler;
                if (sum2 >= 65521) sum2 -= 65521;
                return (uint)(sum2 << 16 | adler);
            }

            /* initial Adler-32 value (deferred check for len == 1 speed) */
            if (buf == null) return 1;

            /* in case short lengths are provided, keep it somewhat fast */
            if (len < 16)
            {
                // Fewer than 16 bytes cannot overflow 32 bits, so the reductions are left until
                // after the loop.
                while (len-- != 0)
                {
                    sum2 += adler += *buf++;
                }
                // adler gains at most 15 * 255 here, so one subtraction brings it below 65521,
                // while sum2 can exceed the modulus several times and needs a full %.
                if (adler >= 65521) adler -= 65521;
                return (uint)((sum2 % 65521) << 16 | adler);
            }

            uint k;
            uint n;

            /* do length NMAX blocks -- requires just one modulo operation */
            if (len >= 5552) // NMAX)
            {
                // 5552 bytes is the longest run whose sums still fit in 32 bits before a modulo,
                // so each such block needs only one reduction of each sum.
                n = len/5552; /* NMAX = 5552 */
                do
                {
                    len -= 5552;
                    // 347 passes of 16 unrolled bytes make exactly 5552 bytes.
                    k = 347; /* NMAX/16 */
                    do
                    {
                        adler += buf[0];
                        sum2 += adler;
                        adler += buf[1];
                        sum2 += adler;
                        adler += buf[2];
                        sum2 += adler;
                        adler += buf[3];
                        sum2 += adler;
                        adler += buf[4];
                        sum2 += adler;
                        adler += buf[5];
                        sum2 += adler;
                        adler += buf[6];
                        sum2 += adler;
                        adler += buf[7];
                        sum2 += adler;
                        adler += buf[8];
                        sum2 += adler;
                        adler += buf[9];
                        sum2 += adler;
                        adler += buf[10];
                        sum2 += adler;
                        adler += buf[11];
                        sum2 += adler;
                        adler += buf[12];
                        sum2 += adler;
                        adler += buf[13];
                        sum2 += adler;
                        adler += buf[14];
                        sum2 += adler;
                        adler += buf[15];
                        sum2 += adler;
                        buf += 16;
                    } while (--k != 0);
                    // The reduction runs once per 5552-byte block, which keeps both sums bounded
                    // for the next block.
                    adler %= 65521;
                    sum2 %= 65521;
                } while (--n > 0);
            }

            /* do remaining bytes (less than NMAX, still just one modulo) */
            if (len != 0)
            {
                /* avoid modulos if none remaining */
                while (len >= 16)
                {
                    len -= 16;
                    adler += buf[0];
                    sum2 += adler;
                    adler += buf[1];
                    sum2 += adler;
                    adler += buf[2];
                    sum2 += adler;
                    adler += buf[3];
                    sum2 += adler;
                    adler += buf[4];
                    sum2 += adler;
                    adler += buf[5];
                    sum2 += adler;
                    adler += buf[6];
                    sum2 += adler;
                    adler += buf[7];
                    sum2 += adler;
                    adler += buf[8];
                    sum2 += adler;
                    adler += buf[9];
                    sum2 += adler;
                    adler += buf[10];
                    sum2 += adler;
                    adler += buf[11];
                    sum2 += adler;
                    adler += buf[12];
                    sum2 += adler;
                    adler += buf[13];
                    sum2 += adler;
                    adler += buf[14];
                    sum2 += adler;
                    adler += buf[15];
                    sum2 += adler;
                    buf += 16;
                }
                // The tail of fewer than 16 bytes is added one byte at a time, and the remainder,
                // always below 5552 bytes, is reduced once at the end.
                while (len-- != 0)
                {
                    sum2 += adler += *buf++;
                }
                adler %= 65521;
                sum2 %= 65521; /* only added so many BASE's */
            }

            /* return recombined sums */
            return (uint)(sum2 << 16 | adler);
        }
    }


    /// <summary>
    /// Gives the Adler-32 of two byte sequences joined together, from the checksum of each part and
    /// the length len2 of the second part, without reading the data.
    /// </summary>
    internal static uint adler32_combine(uint adler1, uint adler2, int len2)
    {
        unchecked
        {
            uint rem;

            /* no need for a table */
            rem = (uint)len2 - ((uint)len2/65521)*65521;

            // The combined byte sum is sum1(A) + sum1(B) - 1. The - 1 removes the second starting
            // value of 1, and 65521 is added first so the unsigned sum cannot go below zero.
            uint sum1 = adler1 & 0xffff;
            // Each byte of the second part adds sum1(A) once more to the running sum-of-sums, so
            // that contribution is rem * sum1(A) modulo 65521.
            uint sum2 = rem*sum1;
            sum1 += (adler2 & 0xffff) + 65521 - 1;
            // Adds the two high halves, subtracts rem for the second part's starting 1 counted rem
            // times, adds the reduced product, and pads with 65521 so the unsigned arithmetic
            // stays non-negative.
            sum2 = (adler1 >> 16) - (sum2/65521)*65521 + (adler2 >> 16) - rem + sum2 + 65521;
            if (sum1 >= 65521) sum1 -= 65521;
            if (sum1 >= 65521) sum1 -= 65521;
            // sum2 can reach about three times the modulus, hence a double subtraction step
            // followed by a single one.
            if (sum2 >= (65521 << 1)) sum2 -= 65521 << 1;
            if (sum2 >= 65521) sum2 -= 65521;
            return (uint)(sum2 << 16 | sum1);
        }
    }


    /// <summary>
    /// Level -1 selects the default compression level; the work is done by compress2.
    /// </summary>
    internal static unsafe int compress(byte* dest, uint* destLen, byte* source, uint sourceLen)
    {
        return compress2(dest, destLen, source, sourceLen, -1/*Z_DEFAULT_COMPRESSION*/);
    }


    /// <summary>
    /// Worst-case compressed size: 65536 bytes give 65536 + 4 + 16 + 11 = 65567.
    /// </summary>
    internal static uint compressBound(uint sourceLen)
    {
        return (uint)(sourceLen + (sourceLen >> 14) + (sourceLen >> 12) + 11);
    }


    /// <summary>
    /// A null buffer yields 0, which is the starting CRC value; deflateReset relies on this.
    /// </summary>
    internal static unsafe uint crc32(uint crc, byte* buf, uint len)
    {
        return (buf == null) ? 0U : crc32_little(crc, buf, len);
    }


    /// <summary>
    /// Multiplies a 32-by-32 bit matrix over GF(2), stored as 32 column words, by vec. It XORs
    /// together the columns whose bits are set in vec and stops as soon as no set bits remain.
    /// </summary>
    internal static unsafe uint gf2_matrix_times(uint* mat, uint vec)
    {
        uint sum = 0;

        while (vec != 0)
        {
            if ((vec & 1) != 0)
                sum ^= *mat;
            vec >>= 1;
            mat++;
        }
        return sum;
    }


    /// <summary>
    /// Writes mat times mat into square, one column at a time: column n of the result is mat
    /// applied to column n of mat. Exactly 32 words are written, and the two buffers must not
    /// overlap.
    /// </summary>
    internal static unsafe void gf2_matrix_square(uint* square, uint* mat)
    {
        int n;
        uint sum;
        uint* pmat;
        uint vec;
        // The byte distance between the two arrays lets the loop read mat[n] through the advancing
        // square pointer.
        long sub = (byte*)mat - (byte*)square;
        n = 32;
        do
        {
            vec = *(uint*)((byte*)square + sub);
            pmat = mat;
            sum = 0;
            if (vec != 0)
            {
                do
                {
                    if ((vec & 1) != 0)
                        sum ^= *pmat;
                    vec >>= 1;
                    pmat++;
                } while (vec != 0);
            }
            *square++ = sum;
        } while (--n > 0);
    }


    /// <summary>
    /// Passes fixed defaults to deflateInit2_: method 8, 15 window bits for a 32 KB window, memory
    /// level 8 and strategy 0; only level comes from the caller.
    /// </summary>
    internal static unsafe int deflateInit_(z_stream_s* strm, int level, sbyte* version, int stream_size)
    {
        return deflateInit2_((z_stream_s*)strm, (int)level,
            8 /*Z_DEFLATED*/,
            (int)15 /*MAX_WBITS*/,
            (int)8 /*DEF_MEM_LEVEL*/,
            (int)0 /*Z_DEFAULT_STRATEGY*/,
            (sbyte*)version, (int)stream_size);
    }


    internal static unsafe int deflateReset(z_stream_s* strm)
    {
        // A stream without state or without both allocator callbacks is rejected before any field
        // is touched.
        if (strm == null || (void*)strm->state == null ||
            strm->zalloc == null || strm->zfree == null) return -2 /*Z_STREAM_ERROR*/;

        internal_state* s;
        strm->total_in = 0;
        strm->msg = null;
        strm->data_type = 2 /*Z_UNKNOWN*/;
        strm->total_out = 0;

        s = (internal_state*)strm->state;
        s->pending = 0;
        s->pending_out = (byte*)s->pending_buf;

        // A negative wrap value is made positive again so the header or trailer setting survives
        // the reset.
        if (s->wrap < 0)
        {
            s->wrap = (int)(-s->wrap); /* was made negative by deflate(..., 4) */
        }
        // With a wrapper, the stream starts in state 42 so that a header is written first; without
        // one it starts directly in state 113.
        s->status =
        (int)((s->wrap != 0) ? 42 : /*INIT_STATE*/
            113 /* BUSY_STATE */);
        // The gzip wrapper (wrap 2) starts its check value at crc32 of nothing, which is 0, while
        // other wrappers start at Adler-32 of nothing, which is 1.
        uint t = (uint)((s->wrap == 2) ? crc32(0U, null, 0U) : adler32(0U, null, 0U));
        strm->adler = (int)t;
        s->last_flush = 0; /*Z_NO_FLUSH*/
        // Tree state and match state are reinitialised after the stream counters, so the next
        // deflate call starts a fresh block.
        _tr_init(s);
        lm_init(s);
        return 0 /*Z_OK*/;
    }


    /// <summary>
    /// Overwrites the four match-search limits directly, with no range checks; longest_match reads
    /// good_match, nice_match and max_chain_length on every search.
    /// </summary>
    internal static unsafe int deflateTune(z_stream_s* strm, int good_length, int max_lazy, int nice_length, int max_chain)
    {
        if (strm == null || (void*)strm->state == null) return -2 /*Z_STREAM_ERROR*/;
        internal_state* s = (internal_state*)strm->state;
        s->good_match = good_length;
        s->max_lazy_match = max_lazy;
        s->nice_match = nice_length;
        s->max_chain_length = max_chain;
        return 0 /*Z_OK */;
    }


    internal static unsafe uint deflateBound(z_stream_s* strm, uint sourceLen)
    {
        // The conservative estimate adds 1 byte per 64 (rounded up), 1 per 8 (rounded up) and 11
        // more: 1000 bytes give 1000 + 16 + 125 + 11 = 1152.
        uint complenLen = sourceLen + ((sourceLen + 63) >> 6) + ((sourceLen + 7) >> 3) + 11;

        if (strm == null || (void*)strm->state == null) return complenLen;

        internal_state* s = (internal_state*)strm->state;
        // The tighter compressBound is used only for the default 15-bit window and 15-bit hash;
        // 1000 bytes then give 1011.
        if (s->w_bits != 15 /* MAX_WBITS */ || s->hash_bits != 15 /* HASH_BITS */)
            return complenLen;


        return compressBound(sourceLen);
    }


    /// <summary>
    /// Follows the hash chain through prev from cur_match and returns the longest match length
    /// found for the string at strstart, recording where it starts in match_start. The result never
    /// exceeds lookahead.
    /// </summary>
    internal static unsafe uint longest_match(internal_state* s, uint cur_match)
    {
        byte* scan, match;
        int len;
        int best_len = s->prev_length;
        uint chain_length = (uint)s->max_chain_length;
        var window = s->window;
        int scan_start = s->strstart;
        byte* strend = s->window + s->strstart + 258 /* MAX_MATCH */;
        int niceLength = s->nice_match;
        // The bytes at best_len and best_len - 1 are compared first, because a candidate that
        // differs there cannot beat the current best length.
        byte scan_end1 = *(window + scan_start + best_len - 1);
        byte scan_end = *(window + scan_start + best_len);

        /* Do not waste too much time if we already have a good match: */
        if (s->prev_length >= s->good_match)
        {
            // Once the previous match already meets good_match, only a quarter of the chain is
            // searched.
            chain_length >>= 2;
        }

        /* Do not look for matches beyond the end of the input. This is necessary
        * to make deflate deterministic.
        */
        uint lookahead = (uint)s->lookahead;
        if ((uint)niceLength > lookahead) niceLength = (int)lookahead;

        // Candidates at or below limit lie too far back to be used as a distance from strstart;
        // when strstart is still near the start of the window, limit is 0.
        var limit = ((uint)s->strstart > (uint)s->w_size - 262/*MIN_LOOKAHEAD*/) ? (uint)s->strstart - (uint)s->w_size + 262/*MIN_LOOKAHEAD*/ : 0U;

        var prev = s->prev;
        var wmask = s->w_mask;

        scan = s->window + s->strstart;
        do
        {
            match = s->window + cur_match;
            unchecked
            {
                if (*(match + best_len) == scan_end && *(match + best_len - 1) == scan_end1 && *match == *scan)
                {
                    match = match + 1;
                    if (*match == *(scan + 1))
                    {
                        // The first two bytes already match, and comparison resumes at offset 3;
                        // each pass compares up to 8 bytes before testing the end bound.
                        scan = scan + 2;
                        match = match + 1;
                        /* We check for insufficient lookahead only every 8th comparison;
                        * the 256th check will be made at strstart+258.
                        */
                        do
                        {
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                            if (*scan != *match) break;
                            scan = scan + 1;
                            match = match + 1;
                        } while (*scan == *match && (nuint)scan < (nuint)strend);

                        // strend lies 258 bytes past the scan start, so this difference is the
                        // number of bytes matched; scan is then reset to the start for the next
                        // candidate.
                        len = (int)(scan - strend + 258);
                        scan = strend - 258;
                        if (len > best_len)
                        {
                            s->match_start = (int)cur_match;
                            best_len = len;
                            // Reaching niceLength ends the search early, since a longer match is
                            // not needed.
                            if (len >= niceLength) break;
                            scan_end1 = *(scan + len - 1);
                            scan_end = *(scan + len);
                        }
                    }
                }

                // The chain is indexed with w_mask, which wraps the position into the window; the
                // search also stops when the chain reaches limit or after chain_length candidates.
                cur_match = prev[cur_match & wmask];
                if (cur_match <= limit) break;

            }
        } while (--chain_length != 0);

        return ((uint)best_len <= (uint)s->lookahead) ? (uint)best_len : (uint)s->lookahead;
    }


    /// <summary>
    /// Checks only the single candidate cur_match, without walking a chain. It returns 2 when there
    /// is no match of at least 3 bytes; otherwise it returns the length, capped at lookahead, and
    /// sets match_start.
    /// </summary>
    internal static unsafe uint longest_match_fast(internal_state* s, uint cur_match)
    {
        var scan = s->window + s->strstart;
        var window = s->window;
        uint best_len = 2;
        var match = window + cur_match;

        if (*match == *scan && *(match + 1) == *(scan + 1))
        {
            scan = scan + 2;
            match = match + 2;
            do
            {
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
                if (*scan != *match) break;
                scan = scan + 1;
                match = match + 1;
            } while (*scan == *match && (nuint)scan < (nuint)(window + s->strstart + 258 /* MAX_MATCH */));


            // The length is measured from strstart, so two bytes matched and then a mismatch at
            // offset 3 give len 3.
            int len = (int)(scan - window - s->strstart);
            if (len >= 3/* MIN_MATCH */)
            {
                best_len = (uint)len;
                s->match_start = (int)cur_match;
                var lookahead = (uint)s->lookahead;
                if (best_len > lookahead) best_len = lookahead;
            }
        }

        return best_len;
    }


    /// <summary>
    /// Returns an initialised inflate stream to its starting condition: totals cleared, mode HEAD,
    /// window empty, bit buffer cleared and adler set to 1. It returns -2 when the stream or its
    /// state is null.
    /// </summary>
    internal static unsafe int inflateReset(z_stream_s* strm)
    {
        if (strm == null) return -2;
        var state = (inflate_state*)strm->state;
        if ((void*)state == null) return -2;

        strm->total_in = strm->total_out = state->total = 0;
        strm->total_out = 0;
        strm->msg = null;
        strm->adler = 1;
        state->mode = inflate_mode.HEAD;
        state->last = 0;
        state->havedict = 0;
        // 32768 is the largest distance allowed by default.
        state->dmax = 32768;
        state->head = null;
        state->wsize = 0;
        state->whave = 0;
        state->wnext = 0;
        state->hold = 0;
        state->bits = 0;
        // The next, lencode and distcode pointers are all set to the code table stored at byte
        // offset 1328 inside the state structure.
        var ptr = (code*)((byte*)state + 1328 /*offset of codes*/);
        state->next = ptr;
        state->lencode = ptr;
        state->distcode = ptr;
        return 0;
    }


    /// <summary>
    /// Feeds up to 16 bits of value into the inflate bit buffer above the bits already held. With 5
    /// bits held, priming 3 bits of value 5 adds 5 &lt;&lt; 5 to hold and sets bits to 8.
    /// </summary>
    internal static unsafe int inflatePrime(z_stream_s* strm, int bits, int value)
    {
        if (strm == null) return -2 /*Z_STREAM_ERROR*/;
        var state = (inflate_state*)strm->state;
        if ((void*)state == null) return -2 /*Z_STREAM_ERROR*/;

        uint hold;
        int b;

        // More than 16 bits at once, or a total beyond 32 bits in the buffer, returns -2 and
        // leaves the state unchanged.
        if (bits <= 16)
        {
            hold = (uint)state->bits;
            b = (int)(bits + hold);

            if ((uint)b <= 32)
            {
                // Masking with (1 << bits) - 1 keeps only the low bits of value, so higher bits
                // cannot enter the buffer.
                state->hold = (int)(state->hold + ((((1 << bits) - 1) & value) << (int)hold));
                state->bits = b;
                return 0 /*Z_OK*/;
            }
        }
        return -2 /*Z_STREAM_ERROR*/;
    }


    /// <summary>
    /// Uses 15 window bits; inflateInit2_ does the work.
    /// </summary>
    internal static unsafe int inflateInit_(z_stream_s* strm, sbyte* version, int stream_size)
    {
        return inflateInit2_((z_stream_s*)strm, (int)15 /*DEF_WBITS*/, (sbyte*)version, (int)stream_size);
    }


    /// <summary>
    /// Registers a header structure to be filled while decoding; done is cleared so the caller can
    /// tell when filling has finished.
    /// </summary>
    internal static unsafe int inflateGetHeader(z_stream_s* strm, gz_header_s* head)
    {
        if (strm == null)
            return -2;

        var pState = (inflate_state*)strm->state;
        // Requires bit 2 of wrap, the gzip-wrapper flag, and otherwise returns -2.
        if ((void*)pState == null || (pState->wrap & 2) == 0) return -2 /*Z_STREAM_ERROR*/;

        pState->head = head;
        head->done = 0;
        return 0 /*Z_OK*/;
    }


    /// <summary>
    /// Looks for the four-byte marker 00 00 FF FF and returns how many bytes of buf were consumed.
    /// *have holds the count matched so far, so a search can continue across calls, and scanning
    /// stops as soon as that count reaches 4.
    /// </summary>
    internal static unsafe uint syncsearch(uint* have, byte* buf, uint len)
    {
        uint n = *have;
        uint b = 0;

        while (b < len && n < 4)
        {
            // The first two positions must be 0x00 and the last two 0xFF.
            var targ = (sbyte)(n < 2 ? 0 : 0xff);
            var targ2 = *(sbyte*)(buf + b);
            if (targ2 == targ)
            {
                n++;
            }
            else if (targ2 != 0)
            {
                // A non-zero byte that is not the expected one restarts the match from zero.
                n = 0;
            }
            else
            {
                // An unexpected zero still counts as a possible start: after 00 00 FF a new 00
                // leaves 4 - 3 = 1 zero matched, and a third 00 after 00 00 keeps the count at 2.
                n = (uint)(4 - n);
            }
            b++;
        }
        *have = n;
        return b;
    }


    /// <summary>
    /// Returns 1 only when decoding is inside a stored block at a byte boundary with no bits held,
    /// and 0 otherwise.
    /// </summary>
    internal static unsafe int inflateSyncPoint(z_stream_s* strm)
    {
        if (strm == null) return -2 /*Z_STREAM_ERROR*/;
        var state = (inflate_state*)strm->state;
        if ((void*)state == null) return -2 /*Z_STREAM_ERROR*/;
        return ((state->mode == inflate_mode.STORED) && state->bits == 0) ? 1 : 0;
    }


    internal static void akv()
    {
    }


    /// <summary>
    /// Prepares a new block by zeroing the frequencies of the 286 literal/length, 30 distance and
    /// 19 bit-length tree entries, then resetting the per-block counters.
    /// </summary>
    internal static unsafe void init_block(internal_state* s)
    {
        int n;

        var pdynltree = (ct_data_s*)(s->dyn_ltree);
        for (n = 286 /* L_CODES */; n > 0; n--)
        {
            pdynltree->Freq = 0;
            // Each tree entry is 4 bytes long, and Freq is its first field.
            pdynltree = (ct_data_s*)((IntPtr)pdynltree + 4);
        }
        var pdyndtree = (ct_data_s*)(s->dyn_dtree);
        for (n = 30 /*D_CODES */; n > 0; n--)
        {
            pdyndtree->Freq = 0;
            pdyndtree = (ct_data_s*)((IntPtr)pdyndtree + 4);
        }
        var pbltree = (ct_data_s*)(s->bl_tree);
        for (n = 19 /* BL_CODES */; n > 0; n--)
        {
            pbltree->Freq = 0;
            pbltree = (ct_data_s*)((IntPtr)pbltree + 4);
        }

        // dyn_ltree is indexed as 16-bit halves, two per entry, so index 256 * 2 is the frequency
        // of code 256, the end-of-block code. It starts at 1 because every block ends with that
        // code.
        s->dyn_ltree[256 /* END_BLOCK */  * 2] = 1;
        s->opt_len = s->static_len = 0;
        s->last_lit = 0;
        s->matches = 0;
    }


    /// <summary>
    /// Moves the node at heap position k down a 1-based min-heap of tree indices until its parent
    /// is smaller. Nodes are ordered by frequency, the first ushort of each entry, and equal
    /// frequencies are ordered by smaller depth.
    /// </summary>
    internal static unsafe void pqdownheap(internal_state* s, ct_data_s* tree, int k)
    {
        int v = s->heap[k];
        // In a 1-based heap, the children of k are at 2k and 2k + 1.
        int j = k << 1;

        while (j <= s->heap_len)
        {
            if (j < s->heap_len)
            {
                var pheap = s->heap;
                var b = (*(ushort*)(tree + pheap[j + 1]));
                var a = (*(ushort*)(tree + pheap[j]));
                // Picks the smaller of the two children, with depth breaking ties.
                if (((b < a) || ((a == b) && s->depth[pheap[j + 1]] <= s->depth[pheap[j]])))
                {
                    j++;
                }
            }

            /* Exit if v is smaller than both sons */
            var pheap2 = s->heap;
            var d = (*(ushort*)(tree + pheap2[j]));
            var c = (*(ushort*)(tree + v));
            // v stops here when it is no larger than the smaller child.
            if ((c < d) || ((c == d) && s->depth[v] <= s->depth[pheap2[j]]))
                break;

            /* Exchange v with the smallest son */
            s->heap[k] = s->heap[j];
            k = j;

            /* And continue down the tree, setting j to the left son of k */
            j <<= 1;
        }
        // v is written once into the slot where it stops, instead of being swapped at every level.
        s->heap[k] = v;
    }


    /// <summary>
    /// Counts how often each bit-length code will be needed to send the code lengths of tree up to
    /// max_code. Runs are encoded with code 16, which repeats the previous length 3 to 6 times,
    /// code 17 for 3 to 10 zeros, and code 18 for 11 to 138 zeros. The counts are added into
    /// bl_tree.
    /// </summary>
    internal static unsafe void scan_tree(internal_state* s, ct_data_s* tree, int max_code)
    {
        int n;
        int prevlen = -1;
        // Dad holds each entry's code length in this pass.
        int nextlen = tree[0].Dad;
        int count = 0;
        int max_count = 7;
        int min_count = 4;

        if (nextlen == 0)
        {
            max_count = 138; min_count = 3;
        }
        // The entry after max_code is set to 0xFFFF so it never equals a real length and the final
        // run ends at max_code. The tree must therefore have room for max_code + 2 entries.
        tree[max_code + 1].Dad = (ushort)0xFFFF /* -1 */;
        for (n = 0; n <= max_code; n++)
        {
            int curlen = nextlen; nextlen = tree[n + 1].Dad;
            // The run keeps growing while lengths repeat and count stays below max_count.
            if (++count < max_count && curlen == nextlen)
            {
                continue;
            }
            else if (count < min_count)
            {
                // Runs too short to repeat are sent as individual lengths: three 4s in a run that
                // needs 4 add 3 to the count of 4.
                s->bl_tree[curlen * 2] = (short)(s->bl_tree[curlen * 2] + count);
            }
            else if (curlen != 0)
            {
                // When the length differs from the previous run, it is sent once before the repeat
                // code. Five 5s after a different length add one 5 and one code 16 covering the
                // other four.
                if (curlen != prevlen) s->bl_tree[curlen * 2] = (short)(s->bl_tree[curlen * 2] + 1);
                s->bl_tree[16 /*REP_3_6*/ * 2] = (short)(s->bl_tree[16 /*REP_3_6*/ * 2] + 1);
            }
            else if (count <= 10)
            {
                s->bl_tree[17 /*REPZ_3_10*/ * 2] = (short)(s->bl_tree[17 /*REPZ_3_10*/ * 2] + 1);
            }
            else
            {
                s->bl_tree[18 /*REPZ_11_138*/ * 2] = (short)(s->bl_tree[18 /*REPZ_11_138*/ * 2] + 1);
            }
            count = 0; prevlen = curlen;
            // The limits for the next run depend on what follows: zeros allow up to 138, a repeat
            // of the same length allows 6 after the first is sent, and anything else uses 7 and 4.
            if (nextlen == 0)
            {
                max_count = 138;
                min_count = 3;
            }
            else if (curlen == nextlen)
            {
                max_count = 6;
                min_count = 3;
            }
            else
            {
                max_count = 7;
                min_count = 4;
            }
        }
    }


    /// <summary>
    /// Reverses the lowest len bits of code: 6 (110) with len 3 gives 3 (011). With len 0 the loop
    /// still runs once and returns the lowest bit.
    /// </summary>
    internal static uint bi_reverse(uint code, int len)
    {
        uint res = 0;
        do
        {
            res |= code & 1;
            code >>= 1;
            res <<= 1;
        } while (--len > 0);
        return res >> 1;
    }


    /// <summary>
    /// Returns the constant 85, with bits 0, 2, 4 and 6 set.
    /// </summary>
    internal static uint zlibCompileFlags()
    {
        return (uint)(1 | (1 << 2) | (1 << 4) | (1 << 6));
    }

        #region String functions

    /// <summary>
    /// Maps 0 to 9 onto the characters 0 to 9 (48 + value) and 10 to 15 onto A to F (55 + value);
    /// 11 gives 66, which is B.
    /// </summary>
    internal static sbyte ByteToHex(sbyte Value)
    {
        return (Value < 10) ? (sbyte)(Value + 48) : (sbyte)(Value + 55);
    }


    internal static unsafe char* wcschr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
    {
        return aoe(_Str, _Ch);
    }


    internal static unsafe char* wcsrchr(char* _Str, [MarshalAs(UnmanagedType.U2)] char _Ch)
    {
        return aof(_Str, _Ch);
    }

        #endregion // String functions

        #region winsvc

    /// <summary>
    /// Calls the wide-character CreateDirectoryW and returns its nonzero-on-success result.
    /// </summary>
    internal static unsafe int CreateDirectory(char* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
    {
        return CreateDirectoryW(lpPathName, lpSecurityAttributes);
    }


    /// <summary>
    /// Applies each entry of the list in order by calling DsSetServiceParameter. It returns 0 at
    /// the first call that returns 0, without undoing entries already applied, and returns 1 once
    /// all entries succeed or when Count is 0.
    /// </summary>
    internal static unsafe int DsSetServiceParameters(char* ServiceName, DS_SERVICE_PARAMETERS_LIST* ServiceParametersList)
    {
        unchecked
        {
            uint loopCount = 0;
            if (loopCount < (uint)ServiceParametersList->Count)
            {
                // The entries start 4 bytes after the list header, just past Count, and each entry
                // takes 16 bytes.
                var pEntry = (DS_SP_ENTRY*)((IntPtr)ServiceParametersList + 4);
                do
                {
                    if (DsSetServiceParameter(ServiceName, pEntry->RegType, pEntry->ValueNameSize,
                            pEntry->Data, pEntry->DataSize) == 0) return 0;
                    loopCount++;
                    pEntry = (DS_SP_ENTRY*)((IntPtr)pEntry + 16);
                } while (loopCount < (uint)ServiceParametersList->Count);
            }
            return 1;
        }
    }


    /// <summary>
    /// Passes a null Guid and forwards every other argument, including InstallationCounter.
    /// </summary>
    internal static unsafe int DsGetDriverStatus(char* ServiceName, int* ServiceInstalled, uint* FileVersionHigh, uint* FileVersionLow,
        uint* InstallationCounter, _SERVICE_STATUS* ServiceStatus)
    {
        return DsiGetDriverStatus(ServiceName, null, ServiceInstalled, FileVersionHigh, FileVersionLow, InstallationCounter, ServiceStatus);
    }


    /// <summary>
    /// Needs a non-null, non-empty Guid string; the pointer walk finds its terminating zero, and a
    /// nonzero distance means at least one character. This variant passes null for the installation
    /// counter.
    /// </summary>
    internal static unsafe int DsGetDriverStatusEx(char* ServiceName, sbyte* Guid, int* ServiceInstalled, uint* FileVersionHigh,
        uint* FileVersionLow, _SERVICE_STATUS* ServiceStatus)
    {
        if (Guid != null)
        {
            sbyte* pName = Guid;
            if (*Guid != 0)
            {
                do
                {
                    pName = pName + 1;
                } while (*pName != '\0');
            }

            if ((pName - Guid) != 0)
            {
                return DsiGetDriverStatus(ServiceName, Guid, ServiceInstalled, FileVersionHigh, FileVersionLow, null, ServiceStatus);
            }
        }
        // A null or empty Guid sets last error code 87 and returns 0 without calling
        // DsiGetDriverStatus.
        SetLastError(87);
        return 0;
    }


    /// <summary>
    /// Passes zero for every parameter other than InfName, Buffer, BufferSize and RequiredSize.
    /// </summary>
    internal static unsafe int DsGetInfDeviceServiceName(char* InfName, char* Buffer, uint BufferSize, uint* RequiredSize)
    {
        return DsGetInfDeviceServiceParameters(InfName, 0, 0, 0, Buffer, BufferSize, RequiredSize, 0, 0, 0);
    }

        #endregion // winsvc
}
