// Part of the SQL Server stand-in (see Program.cs): TDS byte buffers and the data types it reads and writes.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStub;

/// <summary>Growable little-endian output buffer for TDS tokens.</summary>
sealed class Buf
{
    public byte[] B = new byte[8192];
    public int Len;
    void Need(int n) { if (Len + n > B.Length) Array.Resize(ref B, Math.Max(B.Length * 2, Len + n)); }
    public Buf U8(int v) { Need(1); B[Len++] = (byte)v; return this; }
    public Buf U16(int v) { Need(2); BinaryPrimitives.WriteUInt16LittleEndian(B.AsSpan(Len), (ushort)v); Len += 2; return this; }
    public Buf U32(long v) { Need(4); BinaryPrimitives.WriteUInt32LittleEndian(B.AsSpan(Len), (uint)v); Len += 4; return this; }
    public Buf U64(ulong v) { Need(8); BinaryPrimitives.WriteUInt64LittleEndian(B.AsSpan(Len), v); Len += 8; return this; }
    public Buf Raw(ReadOnlySpan<byte> s) { Need(s.Length); s.CopyTo(B.AsSpan(Len)); Len += s.Length; return this; }
    public Buf Ucs(string s) => Raw(Encoding.Unicode.GetBytes(s));
    public Buf BStr(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8(s.Length); return Ucs(s); }
    public Buf UsStr(string s) { s ??= ""; if (s.Length > 65535) s = s[..65535]; U16(s.Length); return Ucs(s); }
    /// <summary>Writes a 2-byte length placeholder; Patch fills it with the byte count written since.</summary>
    public int Mark() { U16(0); return Len; }
    public void Patch(int m) => BinaryPrimitives.WriteUInt16LittleEndian(B.AsSpan(m - 2), (ushort)(Len - m));
    public void Consume(int n) { Buffer.BlockCopy(B, n, B, 0, Len - n); Len -= n; }
}

/// <summary>Little-endian reader over a reassembled TDS message.</summary>
sealed class Rd
{
    public readonly byte[] B; public int P;
    public Rd(byte[] b) { B = b; }
    public bool More => P < B.Length;
    public byte U8() => B[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(P)); P += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(B.AsSpan(P)); P += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(B.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var r = B.AsSpan(P, n).ToArray(); P += n; return r; }
    public string Ucs(int chars) { var s = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return s; }
    public string BStr() => Ucs(U8());
    /// <summary>Skips the ALL_HEADERS block that TDS 7.2+ puts before batch, RPC and transaction requests.</summary>
    public void SkipHeaders()
    {
        if (B.Length < 4) return;
        uint tot = BinaryPrimitives.ReadUInt32LittleEndian(B);
        if (tot >= 4 && tot <= B.Length) P = (int)tot;
    }
}

/// <summary>A TDS TYPE_INFO plus the code that reads and writes values of that type.</summary>
sealed class TI
{
    public byte T; public int Len; public byte Prec, Scale; public byte[] Coll;

    public const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DECN = 0x6A, NUMN = 0x6C, MONEYN = 0x6E, DTN = 0x6F, GUID = 0x24,
        DATE = 0x28, TIME = 0x29, DT2 = 0x2A, DTO = 0x2B, NVAR = 0xE7, NCHAR = 0xEF, VAR = 0xA7, CHAR = 0xAF, VARBIN = 0xA5, BIN = 0xAD;

    /// <summary>Chinese_PRC_CI_AS (LCID 0x0804, code page 936): the collation announced at login and on string columns.</summary>
    public static readonly byte[] DefaultColl = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
    public const string DefaultCollName = "Chinese_PRC_CI_AS";

    static int FixedLen(byte t) => t switch { 0x1F => 0, 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3A or 0x3B or 0x7A => 4, 0x7F or 0x3C or 0x3D or 0x3E => 8, _ => -1 };
    bool UShortLen => T is NVAR or NCHAR or VAR or CHAR or VARBIN or BIN;
    bool Plp => UShortLen && Len == 0xFFFF;
    public bool IsLong => T is 0x22 or 0x23 or 0x63;

    public static TI Read(Rd r)
    {
        var t = new TI { T = r.U8() };
        int f = FixedLen(t.T);
        if (f >= 0) { t.Len = f; return t; }
        switch (t.T)
        {
            case DATE: return t;
            case TIME: case DT2: case DTO: t.Scale = r.U8(); return t;
            case DECN: case NUMN: case 0x37: case 0x3F: t.Len = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); return t;
            case 0x22: case 0x23: case 0x63: t.Len = (int)r.U32(); if (t.T != 0x22) t.Coll = r.Bytes(5); return t;
            case INTN: case BITN: case FLTN: case MONEYN: case DTN: case GUID: case 0x25: case 0x2D: t.Len = r.U8(); return t;
            case 0x27: case 0x2F: t.Len = r.U8(); t.Coll = r.Bytes(5); return t;
        }
        // Types not handled above, such as xml, sql_variant and UDT columns, throw here, unlike
        // SQL Server, which accepts them.
        if (!t.UShortLen) throw new NotSupportedException($"TDS data type 0x{t.T:X2} is not supported by the stand-in");
        t.Len = r.U16();
        if (t.T is NVAR or NCHAR or VAR or CHAR) t.Coll = r.Bytes(5);
        return t;
    }

    /// <summary>The nullable (variable length) form of this type, used when the stand-in sends values back.</summary>
    public TI Nullable()
    {
        switch (T)
        {
            case 0x30: case 0x34: case 0x38: case 0x7F: return new TI { T = INTN, Len = Len };
            case 0x32: return new TI { T = BITN, Len = 1 };
            case 0x3B: case 0x3E: return new TI { T = FLTN, Len = Len };
            case 0x3C: case 0x7A: return new TI { T = MONEYN, Len = Len };
            case 0x3A: case 0x3D: return new TI { T = DTN, Len = Len };
            case 0x37: return new TI { T = DECN, Len = Len, Prec = Prec, Scale = Scale };
            case 0x3F: return new TI { T = NUMN, Len = Len, Prec = Prec, Scale = Scale };
            // text, ntext and image are sent back as varchar(max), nvarchar(max) and
            // varbinary(max), unlike SQL Server, which keeps their own TEXT, NTEXT and IMAGE
            // types; ntext also gets the default collation instead of its own.
            case 0x1F: case 0x63: return new TI { T = NVAR, Len = 0xFFFF, Coll = DefaultColl };
            case 0x23: return new TI { T = VAR, Len = 0xFFFF, Coll = Coll ?? DefaultColl };
            case 0x22: return new TI { T = VARBIN, Len = 0xFFFF };
            case 0x27: case 0x2F: return new TI { T = T == 0x27 ? VAR : CHAR, Len = Len, Coll = Coll };
            case 0x25: case 0x2D: return new TI { T = T == 0x25 ? VARBIN : BIN, Len = Len };
        }
        return this;
    }

    public void Write(Buf b)
    {
        b.U8(T);
        switch (T)
        {
            case DATE: break;
            case TIME: case DT2: case DTO: b.U8(Scale); break;
            case DECN: case NUMN: b.U8(Len).U8(Prec).U8(Scale); break;
            default:
                if (UShortLen) { b.U16(Len); if (T is NVAR or NCHAR or VAR or CHAR) b.Raw(Coll ?? DefaultColl); }
                else b.U8(Len);
                break;
        }
    }

    // ---------------------------------------------------------------- reading values

    public object ReadValue(Rd r)
    {
        if (T == 0x1F) return DBNull.Value;
        if (FixedLen(T) > 0) return Decode(r.Bytes(Len));
        if (Plp)
        {
            ulong tot = r.U64();
            if (tot == ulong.MaxValue) return DBNull.Value;
            var ms = new MemoryStream();
            for (uint n; (n = r.U32()) != 0; r.P += (int)n) ms.Write(r.B, r.P, (int)n);
            return Decode(ms.ToArray());
        }
        if (UShortLen) { int n = r.U16(); return n == 0xFFFF ? DBNull.Value : Decode(r.Bytes(n)); }
        if (IsLong) { uint n = r.U32(); return n == uint.MaxValue ? DBNull.Value : Decode(r.Bytes((int)n)); }
        int len = r.U8();
        return len == 0 ? DBNull.Value : Decode(r.Bytes(len));
    }

    static long Int(byte[] v, int off, int n) { long x = 0; for (int i = n - 1; i >= 0; i--) x = (x << 8) | v[off + i]; return x; }

    object Decode(byte[] v)
    {
        switch (T)
        {
            case INTN: case 0x30: case 0x34: case 0x38: case 0x7F:
                return v.Length switch { 1 => v[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(v), 4 => BinaryPrimitives.ReadInt32LittleEndian(v), _ => (object)BinaryPrimitives.ReadInt64LittleEndian(v) };
            case BITN: case 0x32: return v[0] != 0;
            case FLTN: case 0x3B: case 0x3E: return v.Length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(v) : BinaryPrimitives.ReadDoubleLittleEndian(v);
            case MONEYN: case 0x3C: case 0x7A:
                return v.Length == 4 ? BinaryPrimitives.ReadInt32LittleEndian(v) / 10000m
                    : (((long)BinaryPrimitives.ReadInt32LittleEndian(v) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(v.AsSpan(4))) / 10000m;
            case DTN: case 0x3A: case 0x3D:
                if (v.Length == 4) return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(v)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(v.AsSpan(2)));
                return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(v))
                    .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(v.AsSpan(4)) * (TimeSpan.TicksPerSecond / 300.0)));
            case GUID: return new Guid(v).ToString();
            case DECN: case NUMN: case 0x37: case 0x3F:
                {
                    bool neg = v[0] == 0;
                    if (v.Length <= 13 || (v[13] | v[14] | v[15] | v[16]) == 0)
                    {
                        var m = new byte[12]; Array.Copy(v, 1, m, 0, Math.Min(12, v.Length - 1));
                        return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), neg, Scale);
                    }
                    // Mantissas wider than 96 bits are converted through double, so a decimal(38)
                    // value loses digits here, while SQL Server keeps every digit.
                    var big = new BigInteger(v.AsSpan(1), isUnsigned: true);
                    return (decimal)((double)big / Math.Pow(10, Scale) * (neg ? -1 : 1));
                }
            case DATE: return DateTime.MinValue.AddDays(Int(v, 0, 3));
            case TIME: return TimeSpan.FromTicks(Int(v, 0, v.Length) * Pow10(7 - Scale));
            case DT2: return DateTime.MinValue.AddDays(Int(v, v.Length - 3, 3)).AddTicks(Int(v, 0, v.Length - 3) * Pow10(7 - Scale));
            case DTO:
                {
                    // The offset is added to the UTC part and then dropped, so the value arrives
                    // as a plain DateTime in local clock time, unlike SQL Server, which stores the
                    // offset with it.
                    var utc = DateTime.MinValue.AddDays(Int(v, v.Length - 5, 3)).AddTicks(Int(v, 0, v.Length - 5) * Pow10(7 - Scale));
                    var off = TimeSpan.FromMinutes(BinaryPrimitives.ReadInt16LittleEndian(v.AsSpan(v.Length - 2)));
                    return utc + off;
                }
            case NVAR: case NCHAR: case 0x63: return Encoding.Unicode.GetString(v);
            case VAR: case CHAR: case 0x23: case 0x27: case 0x2F: return Enc(Coll).GetString(v);
            default: return v;
        }
    }

    static long Pow10(int n) { long x = 1; while (n-- > 0) x *= 10; return x; }

    /// <summary>Code page of a TDS collation (LCID based; SQL sort orders fall back to 1252).</summary>
    public static Encoding Enc(byte[] coll)
    {
        if (coll == null) return Encoding.GetEncoding(936);
        int lcid = coll[0] | coll[1] << 8 | (coll[2] & 0x0F) << 16;
        // Any SQL sort order (a nonzero sort id) and any LCID not listed is read as code page
        // 1252, unlike SQL Server, where SQL collations and other locales map to their own code
        // pages.
        int cp = coll[4] != 0 ? 1252 : (lcid & 0xFFFF) switch
        {
            0x0804 or 0x1004 => 936, 0x0404 or 0x0C04 or 0x1404 => 950, 0x0411 => 932, 0x0412 => 949,
            0x0419 or 0x0422 or 0x0423 or 0x0402 or 0x0C1A => 1251, 0x0408 => 1253, 0x041F => 1254, 0x041E => 874, _ => 1252
        };
        return Encoding.GetEncoding(cp);
    }

    // ---------------------------------------------------------------- writing values

    public void WriteValue(Buf b, object v)
    {
        bool nul = v is null or DBNull;
        if (Plp)
        {
            if (nul) { b.U64(ulong.MaxValue); return; }
            var d = Bytes(v);
            b.U64((ulong)d.Length);
            if (d.Length > 0) b.U32(d.Length).Raw(d);
            b.U32(0);
            return;
        }
        if (UShortLen)
        {
            if (nul) { b.U16(0xFFFF); return; }
            var d = Bytes(v);
            if (d.Length > 0xFFFE) throw new InvalidCastException("value too long for its column");
            b.U16(d.Length).Raw(d);
            return;
        }
        if (nul) { b.U8(0); return; }
        switch (T)
        {
            case INTN:
                {
                    long x = v switch { bool q => q ? 1 : 0, string s => long.Parse(s.Trim(), CultureInfo.InvariantCulture), byte[] a => Int(a, 0, Math.Min(8, a.Length)), _ => Convert.ToInt64(v, CultureInfo.InvariantCulture) };
                    b.U8(Len); for (int i = 0; i < Len; i++) b.U8((int)(x >> (8 * i)));
                    break;
                }
            case BITN:
                b.U8(1).U8(v switch { bool q => q, string s => s.Trim() is "1" or "true" or "True", byte[] a => a.Any(x => x != 0), _ => Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0 } ? 1 : 0);
                break;
            case FLTN:
                {
                    double d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    if (Len == 4) b.U8(4).U32(BitConverter.SingleToInt32Bits((float)d)); else b.U8(8).U64((ulong)BitConverter.DoubleToInt64Bits(d));
                    break;
                }
            case MONEYN:
                {
                    long m = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m);
                    if (Len == 4) b.U8(4).U32((int)m); else b.U8(8).U32(m >> 32).U32(m & 0xFFFFFFFF);
                    break;
                }
            case DTN:
                {
                    var d = Date(v); var day = d.Date - new DateTime(1900, 1, 1);
                    if (Len == 4) b.U8(4).U16(day.Days).U16((int)d.TimeOfDay.TotalMinutes);
                    else b.U8(8).U32(day.Days).U32((long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                }
            case GUID: b.U8(16).Raw((v is Guid g ? g : v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(Str(v))).ToByteArray()); break;
            case DECN: case NUMN: WriteDec(b, Convert.ToDecimal(v, CultureInfo.InvariantCulture)); break;
            case DATE: b.U8(3); Days(b, Date(v)); break;
            case TIME:
                {
                    var ts = v is TimeSpan t ? t : v is DateTime dt ? dt.TimeOfDay : TimeSpan.Parse(Str(v), CultureInfo.InvariantCulture);
                    b.U8(TimeLen); Time(b, ts.Ticks);
                    break;
                }
            case DT2: { var d = Date(v); b.U8(TimeLen + 3); Time(b, d.TimeOfDay.Ticks); Days(b, d); break; }
            // The clock time of the value is written as the UTC part with offset zero, and Date
            // keeps only the clock time of a DateTimeOffset, unlike SQL Server, which sends the
            // stored offset.
            case DTO: { var d = Date(v); b.U8(TimeLen + 5); Time(b, d.TimeOfDay.Ticks); Days(b, d); b.U16(0); break; }
            default: throw new NotSupportedException($"cannot send TDS type 0x{T:X2}");
        }
    }

    int TimeLen => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
    void Time(Buf b, long ticks) { long x = ticks / Pow10(7 - Scale); for (int i = 0; i < TimeLen; i++) b.U8((int)(x >> (8 * i))); }
    static void Days(Buf b, DateTime d) { int x = (int)(d.Date - DateTime.MinValue).TotalDays; b.U8(x).U8(x >> 8).U8(x >> 16); }

    void WriteDec(Buf b, decimal d)
    {
        d = Math.Round(d, Math.Min((int)Scale, 28));
        var bits = decimal.GetBits(d);
        int s = (bits[3] >> 16) & 0xFF;
        var m = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
        if (s < Scale) m *= BigInteger.Pow(10, Scale - s); else if (s > Scale) m /= BigInteger.Pow(10, s - Scale);
        var mb = m.ToByteArray(isUnsigned: true);
        if (mb.Length > Len - 1) throw new OverflowException($"value {d} does not fit decimal({Prec},{Scale})");
        b.U8(Len).U8(bits[3] < 0 ? 0 : 1).Raw(mb);
        for (int i = mb.Length; i < Len - 1; i++) b.U8(0);
    }

    static DateTime Date(object v) => v switch
    {
        DateTime d => d,
        DateTimeOffset o => o.DateTime,
        TimeSpan t => DateTime.MinValue + t,
        byte[] a => DateTime.Parse(Encoding.UTF8.GetString(a), CultureInfo.InvariantCulture),
        _ => DateTime.Parse(Str(v), CultureInfo.InvariantCulture),
    };

    public static string Str(object v) => v switch
    {
        string s => s,
        byte[] a => Encoding.UTF8.GetString(a),
        bool q => q ? "1" : "0",
        DateTime d => d.ToString(d.TimeOfDay.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    byte[] Bytes(object v) => T switch
    {
        NVAR or NCHAR => Encoding.Unicode.GetBytes(Str(v)),
        VAR or CHAR => Enc(Coll).GetBytes(Str(v)),
        _ => v switch { byte[] a => a, Guid g => g.ToByteArray(), _ => Encoding.UTF8.GetBytes(Str(v)) },
    };
}
