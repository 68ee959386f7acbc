// Stand-in for SQL Server (for tests/dev on Linux): the TDS 7.4 subset that Microsoft.Data.SqlClient uses.
// No TLS (PRELOGIN answers ENCRYPT_NOT_SUP), any login is accepted, no MARS.
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads and writes TDS packets on one client stream.</summary>
sealed class TdsStream(Stream s)
{
    public int PacketSize = 4096;

    /// <summary>Reads one message (all packets up to EOM). Returns false at end of stream.</summary>
    public bool Read(out byte type, out byte status, out byte[] data)
    {
        var ms = new MemoryStream(); type = 0; status = 0; data = null;
        var hdr = new byte[8]; bool first = true;
        while (true)
        {
            if (!Fill(hdr)) return false;
            int len = BinaryPrimitives.ReadUInt16BigEndian(hdr.AsSpan(2));
            var body = new byte[len - 8];
            if (!Fill(body)) return false;
            if (first) { type = hdr[0]; status = hdr[1]; first = false; }
            ms.Write(body);
            if ((hdr[1] & 1) != 0) break;
        }
        data = ms.ToArray();
        return true;
    }

    bool Fill(byte[] b)
    {
        int o = 0;
        while (o < b.Length) { int n = s.Read(b, o, b.Length - o); if (n <= 0) return false; o += n; }
        return true;
    }

    public void Send(byte type, byte[] payload)
    {
        int max = PacketSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, payload.Length - off);
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(off + n >= payload.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(2), (ushort)(n + 8));
            // Header bytes 4 and 5 (the SPID) are left zero here. SQL Server puts the session's
            // process id in every packet it sends.
            p[6] = id++;
            Array.Copy(payload, off, p, 8, n);
            s.Write(p); off += n;
        } while (off < payload.Length);
        s.Flush();
    }
}

/// <summary>Column types the stand-in sends in COLMETADATA.</summary>
enum Ty { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar, NVarMax, VarBinary }

sealed class Col
{
    public string Name; public Ty Type; public byte Scale;
}

/// <summary>Builds a token stream (the payload of a tabular-result message).</summary>
sealed class TokenWriter
{
    public readonly MemoryStream Ms = new();
    readonly BinaryWriter w;
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    public TokenWriter() { w = new BinaryWriter(Ms, Encoding.Unicode); }

    public void U8(byte b) => w.Write(b);
    public void U16(int v) => w.Write((ushort)v);
    public void I32(int v) => w.Write(v);
    public void I64(long v) => w.Write(v);
    public void Bytes(byte[] b) => w.Write(b);
    public void BVarchar(string s) { s ??= ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarchar(string s) { s ??= ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string nv, string ov)
    {
        U8(0xE3); U16(3 + 2 * nv.Length + 2 * ov.Length); U8(type); BVarchar(nv); BVarchar(ov);
    }
    public void EnvChangeBytes(byte type, byte[] nv, byte[] ov)
    {
        U8(0xE3); U16(3 + nv.Length + ov.Length); U8(type);
        U8((byte)nv.Length); Bytes(nv); U8((byte)ov.Length); Bytes(ov);
    }
    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + 2 * prog.Length + 4);
        U8(1); Bytes(new byte[] { 0x74, 0, 0, 4 }); BVarchar(prog); Bytes(new byte[] { 16, 0, 0x10, 0x7A });
    }
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public void Done(byte token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); I64(count);
    }
    public void Error(int number, string msg, string proc = "", int cls = 16, int line = 1, int state = 1)
    {
        msg ??= "";
        if (msg.Length > 2000) msg = msg[..2000];
        // Every ERROR token names the server 'standin', where SQL Server gives its own instance
        // name.
        const string server = "standin";
        int len = 4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 2 * (proc ?? "").Length + 4;
        U8(0xAA); U16(len); I32(number); U8((byte)state); U8((byte)cls); UsVarchar(msg); BVarchar(server); BVarchar(proc ?? ""); I32(line);
    }
    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ColMetadata(IList<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            // Each column goes out as nullable, with user type 0 and no other flags, whatever the
            // table declares. SQL Server reports each column's real nullability, identity and
            // updatability.
            I32(0); U16(0x0001); // nullable
            switch (c.Type)
            {
                case Ty.Int: U8(0x26); U8(4); break;
                case Ty.BigInt: U8(0x26); U8(8); break;
                case Ty.Bit: U8(0x68); U8(1); break;
                case Ty.Float: U8(0x6D); U8(8); break;
                // Decimals always claim precision 38 in 17 bytes. SQL Server sends the column's
                // declared precision and the byte length that fits it.
                case Ty.Decimal: U8(0x6A); U8(17); U8(38); U8(c.Scale); break;
                case Ty.DateTime: U8(0x6F); U8(8); break;
                // NVarChar columns always claim a maximum of 8000 bytes, where SQL Server sends
                // each column's declared length.
                case Ty.NVarChar: U8(0xE7); U16(8000); Bytes(Collation); break;
                case Ty.NVarMax: U8(0xE7); U16(0xFFFF); Bytes(Collation); break;
                case Ty.VarBinary: U8(0xA5); U16(0xFFFF); break;
            }
            BVarchar(c.Name);
        }
    }

    /// <summary>One ROW token; values are already converted to the column's CLR type (or null).</summary>
    public void Row(IList<Col> cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var v = vals[i];
            switch (cols[i].Type)
            {
                case Ty.Int: if (v == null) U8(0); else { U8(4); I32(Convert.ToInt32(v)); } break;
                case Ty.BigInt: if (v == null) U8(0); else { U8(8); I64(Convert.ToInt64(v)); } break;
                case Ty.Bit: if (v == null) U8(0); else { U8(1); U8((byte)((bool)v ? 1 : 0)); } break;
                case Ty.Float: if (v == null) U8(0); else { U8(8); w.Write(Convert.ToDouble(v)); } break;
                case Ty.Decimal:
                    if (v == null) { U8(0); break; }
                    {
                        decimal d = Math.Round((decimal)v, cols[i].Scale);
                        var bi = new BigInteger(Math.Abs(d) * Pow10(cols[i].Scale));
                        var mag = new byte[16]; bi.TryWriteBytes(mag, out _, isUnsigned: true);
                        U8(17); U8((byte)(d < 0 ? 0 : 1)); Bytes(mag);
                    }
                    break;
                case Ty.DateTime:
                    if (v == null) { U8(0); break; }
                    {
                        var dt = (DateTime)v;
                        int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                        long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / 10000m * 0.3m);
                        if (ticks >= 25920000) { days++; ticks = 0; }
                        U8(8); I32(days); I32((int)ticks);
                    }
                    break;
                case Ty.NVarChar:
                    if (v == null) U16(0xFFFF); else { var b = Encoding.Unicode.GetBytes((string)v); U16(b.Length); Bytes(b); }
                    break;
                case Ty.NVarMax:
                case Ty.VarBinary:
                    if (v == null) { I64(-1); break; }
                    {
                        var b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                        I64(b.Length); if (b.Length > 0) { I32(b.Length); Bytes(b); }
                        I32(0);
                    }
                    break;
            }
        }
    }
    static decimal Pow10(int n) { decimal r = 1; while (n-- > 0) r *= 10; return r; }
    public byte[] ToArray() => Ms.ToArray();
}

/// <summary>Reads request payloads: PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager.</summary>
sealed class TdsReader(byte[] d, int pos = 0)
{
    public int Pos = pos;
    public bool End => Pos >= d.Length;
    public byte U8() => d[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Take(int n) { var b = d.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(d, Pos, chars * 2); Pos += chars * 2; return s; }
    public string Rest() => Encoding.Unicode.GetString(d, Pos, d.Length - Pos);

    /// <summary>Skips the ALL_HEADERS block of SQL batch, RPC and transaction requests.</summary>
    public void SkipAllHeaders()
    {
        if (d.Length - Pos < 4) return;
        int total = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(Pos));
        if (total >= 4 && total <= d.Length - Pos) Pos += total;
    }

    public static string LoginDatabase(byte[] d)
    {
        int off = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(68)), len = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(70));
        return Encoding.Unicode.GetString(d, off, len * 2);
    }
    public static int LoginPacketSize(byte[] d) => BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));

    /// <summary>Reads one RPC parameter: name, status flags, TYPE_INFO and value.</summary>
    public (string name, object value, string sqlType) Param()
    {
        string name = Ucs2(U8()); U8(); // status flags
        byte t = U8();
        switch (t)
        {
            case 0x1F: return (name, null, null);
            case 0x30: return (name, (long)U8(), "tinyint");
            case 0x32: return (name, U8() != 0, "bit");
            case 0x34: return (name, (long)(short)U16(), "smallint");
            case 0x38: return (name, (long)I32(), "int");
            case 0x7F: return (name, I64(), "bigint");
            case 0x3B: return (name, (double)BitConverter.ToSingle(Take(4)), "real");
            case 0x3E: return (name, BitConverter.ToDouble(Take(8)), "float");
            case 0x3D: return (name, DateTimeValue(8), "datetime");
            case 0x3A: return (name, DateTimeValue(4), "datetime");
            case 0x3C: return (name, Money(8), "money");
            case 0x7A: return (name, Money(4), "money");
        }
        if (t is 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24)
        {
            U8(); int n = U8(); if (n == 0) return (name, null, null);
            switch (t)
            {
                // An INTN parameter is labelled bigint whatever its width, where SQL Server keeps
                // tinyint, smallint, int or bigint.
                case 0x26: return (name, n == 1 ? U8() : n == 2 ? (short)U16() : n == 4 ? I32() : I64(), "bigint");
                case 0x68: return (name, U8() != 0, "bit");
                case 0x6D: return (name, n == 4 ? BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8)), "float");
                case 0x6E: return (name, Money(n), "money");
                case 0x6F: return (name, DateTimeValue(n), "datetime");
                default: return (name, new Guid(Take(16)).ToString().ToUpperInvariant(), "uniqueidentifier");
            }
        }
        if (t is 0x6A or 0x6C or 0x37 or 0x3F)
        {
            U8(); U8(); int scale = U8(); int n = U8(); if (n == 0) return (name, null, null);
            bool pos = U8() == 1; var mag = new BigInteger(Take(n - 1), isUnsigned: true);
            decimal v = (decimal)mag; for (int i = 0; i < scale; i++) v /= 10;
            return (name, pos ? v : -v, "decimal");
        }
        if (t == 0x28) { int n = U8(); return (name, n == 0 ? null : new DateTime(1, 1, 1).AddDays(U24()), "date"); }
        if (t is 0x29 or 0x2A or 0x2B)
        {
            int scale = U8(); int n = U8(); if (n == 0) return (name, null, null);
            int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5; var tb = new byte[8]; Array.Copy(Take(tl), tb, tl);
            long units = BitConverter.ToInt64(tb); for (int i = scale; i < 7; i++) units *= 10;
            // A time parameter becomes hh:mm:ss text, so its fractional seconds are lost. SQL
            // Server keeps the time at its scale.
            if (t == 0x29) return (name, new TimeSpan(units).ToString(@"hh\:mm\:ss"), "time");
            var dt = new DateTime(1, 1, 1).AddDays(U24()).AddTicks(units);
            // A datetimeoffset parameter is shifted to local time by its offset and then treated
            // as datetime2 with the offset gone, unlike SQL Server, which keeps the offset.
            if (t == 0x2B) dt = dt.AddMinutes((short)U16());
            return (name, dt, "datetime2");
        }
        if (t is 0xA7 or 0xAF or 0xE7 or 0xEF or 0xA5 or 0xAD)
        {
            int max = U16(); bool chars = t is not (0xA5 or 0xAD); if (chars) Take(5);
            byte[] b;
            if (max == 0xFFFF)
            {
                long total = I64(); if (total == -1) return (name, null, null);
                var ms = new MemoryStream();
                for (uint c; (c = U32()) != 0;) ms.Write(Take((int)c));
                b = ms.ToArray();
            }
            else { int n = U16(); if (n == 0xFFFF) return (name, null, null); b = Take(n); }
            if (!chars) return (name, b, "varbinary");
            // Varchar bytes are decoded as Latin-1, and the five collation bytes skipped above are
            // ignored. SQL Server uses the code page of the parameter's collation.
            return t is 0xE7 or 0xEF ? (name, Encoding.Unicode.GetString(b), "nvarchar") : (name, Encoding.Latin1.GetString(b), "varchar");
        }
        if (t is 0x23 or 0x63 or 0x22)
        {
            I32(); if (t != 0x22) Take(5);
            int n = I32(); if (n == -1) return (name, null, null);
            var b = Take(n);
            return t == 0x63 ? (name, Encoding.Unicode.GetString(b), "ntext") : t == 0x23 ? (name, Encoding.Latin1.GetString(b), "text") : (name, b, "image");
        }
        throw new SqlError(8016, $"The stand-in does not support parameter type 0x{t:X2} (parameter {name}).");
    }
    int U24() { int v = d[Pos] | d[Pos + 1] << 8 | d[Pos + 2] << 16; Pos += 3; return v; }
    decimal Money(int n) => n == 4 ? I32() / 10000m : (((long)I32() << 32) | U32()) / 10000m;
    DateTime DateTimeValue(int n)
    {
        if (n == 4) { int days = U16(), mins = U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
        int dd = I32(); uint tt = U32();
        return new DateTime(1900, 1, 1).AddDays(dd).AddTicks((long)Math.Round(tt * 10000000m / 300m));
    }
}
