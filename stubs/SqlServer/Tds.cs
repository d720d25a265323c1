// Stand-in for SQL Server: the TDS wire format (packets, tokens, SQL Server data types) that the
// stand-in reads from Mono's SqlClient and writes back to it.
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

// A SQL Server column type as sent in COLMETADATA
public sealed record TipoSql(byte Id, int Largo, byte Precision = 0, byte Escala = 0)
{
    public static readonly TipoSql Guid = new(0x24, 16);
    public static readonly TipoSql Bit = new(0x68, 1);
    public static readonly TipoSql Int = new(0x26, 4);
    public static readonly TipoSql BigInt = new(0x26, 8);
    public static readonly TipoSql Float = new(0x6D, 8);
    public static readonly TipoSql DateTime = new(0x6F, 8);
    public static readonly TipoSql Time = new(0x29, 5, 0, 7);
    public static readonly TipoSql NVarChar = new(0xE7, 0xFFFF);
    public static readonly TipoSql VarBinary = new(0xA5, 0xFFFF);
    public static TipoSql Decimal(byte precision, byte escala) => new(0x6A, 17, precision, escala);

    // Tipo a partir del tipo declarado de la columna en el esquema
    public static TipoSql DeDeclarado(string declarado)
    {
        var d = (declarado ?? "").ToLowerInvariant();
        if (d.StartsWith("uniqueidentifier")) return Guid;
        if (d.StartsWith("bit")) return Bit;
        if (d.StartsWith("bigint")) return BigInt;
        // smallint and tinyint go out as 4-byte integers here, while SQL Server sends them as 2
        // and 1 bytes.
        if (d.StartsWith("int") || d.StartsWith("smallint") || d.StartsWith("tinyint")) return Int;
        // SQLite da el tipo sin (precisión, escala): la escala sale de los valores (TSql.Ejecutar)
        if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.StartsWith("money")) return Decimal(38, 0);
        // real becomes an 8-byte float here, and date further down becomes datetime, though SQL
        // Server has a 4-byte real and a separate date type.
        if (d.StartsWith("float") || d.StartsWith("real")) return Float;
        if (d.StartsWith("datetime") || d == "date" || d.StartsWith("smalldatetime")) return DateTime;
        if (d.StartsWith("time")) return Time;
        // Every char, text and xml column goes out as nvarchar(max), whatever length or type SQL
        // Server would declare for it.
        if (d.Contains("char") || d.Contains("text") || d.StartsWith("xml")) return NVarChar;
        return null;
    }
}

public sealed class Escritor
{
    private readonly MemoryStream _ms = new();
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public byte[] ToArray() => _ms.ToArray();
    public void U8(int v) => _ms.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
    public void U64(ulong v) { U32((long)(v & 0xFFFFFFFF)); U32((long)(v >> 32)); }
    public void Bytes(byte[] b) => _ms.Write(b, 0, b.Length);
    public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(int tipo, string nuevo, string viejo)
    {
        var cuerpo = new Escritor();
        cuerpo.U8(tipo); cuerpo.BVarChar(nuevo); cuerpo.BVarChar(viejo);
        Token(0xE3, cuerpo.ToArray());
    }

    public void EnvChangeBytes(int tipo, byte[] nuevo, byte[] viejo)
    {
        var cuerpo = new Escritor();
        cuerpo.U8(tipo); cuerpo.U8(nuevo.Length); cuerpo.Bytes(nuevo); cuerpo.U8(viejo.Length); cuerpo.Bytes(viejo);
        Token(0xE3, cuerpo.ToArray());
    }

    private void Token(int token, byte[] cuerpo) { U8(token); U16(cuerpo.Length); Bytes(cuerpo); }

    public void LoginAck()
    {
        var cuerpo = new Escritor();
        cuerpo.U8(1); cuerpo.U8(0x74); cuerpo.U8(0); cuerpo.U8(0); cuerpo.U8(4);
        cuerpo.BVarChar("Microsoft SQL Server"); cuerpo.U8(16); cuerpo.U8(0); cuerpo.U8(0x10); cuerpo.U8(0);
        Token(0xAD, cuerpo.ToArray());
    }

    public void Error(string mensaje, int numero = 50000)
    {
        var cuerpo = new Escritor();
        // State is always 1, severity 16 and line number 1, and the server name is fixed, where
        // SQL Server reports these per error.
        cuerpo.U32(numero); cuerpo.U8(1); cuerpo.U8(16); cuerpo.UsVarChar(mensaje);
        cuerpo.BVarChar("PICO"); cuerpo.BVarChar(""); cuerpo.U32(1);
        Token(0xAA, cuerpo.ToArray());
    }

    // DONE (0xFD), DONEPROC (0xFE), DONEINPROC (0xFF)
    public void Done(int token, int estado, int comando, long cuenta)
    {
        U8(token); U16(estado); U16(comando); U64((ulong)cuenta);
    }

    public void ReturnStatus(int valor) { U8(0x79); U32(valor); }

    public void ColMetadata(IList<(string Nombre, TipoSql Tipo)> columnas)
    {
        U8(0x81); U16(columnas.Count);
        foreach (var (nombre, tipo) in columnas)
        {
            U32(0); U16(0x09); U8(tipo.Id);
            switch (tipo.Id)
            {
                case 0xE7: U16(tipo.Largo); Bytes(Collation); break;
                case 0xA5: U16(tipo.Largo); break;
                case 0x6A: U8(tipo.Largo); U8(tipo.Precision); U8(tipo.Escala); break;
                case 0x29: U8(tipo.Escala); break;
                default: U8(tipo.Largo); break;
            }
            BVarChar(nombre);
        }
    }

    public void Row(IList<(string Nombre, TipoSql Tipo)> columnas, object[] valores)
    {
        U8(0xD1);
        for (int i = 0; i < columnas.Count; i++) Valor(columnas[i].Tipo, valores[i]);
    }

    private void Valor(TipoSql tipo, object v)
    {
        bool nulo = v == null || v is DBNull;
        if (tipo.Id == 0xE7 || tipo.Id == 0xA5)
        {
            if (nulo) { U64(ulong.MaxValue); return; }
            var datos = tipo.Id == 0xA5 ? (v as byte[] ?? Convert.FromBase64String(v.ToString())) : Encoding.Unicode.GetBytes(Texto(v));
            U64((ulong)datos.Length);
            if (datos.Length > 0) { U32(datos.Length); Bytes(datos); }
            U32(0);
            return;
        }
        if (nulo) { U8(0); return; }
        var inv = CultureInfo.InvariantCulture;
        switch (tipo.Id)
        {
            case 0x24:
                U8(16); Bytes((v is byte[] b && b.Length == 16 ? new System.Guid(b) : System.Guid.Parse(v.ToString())).ToByteArray()); break;
            case 0x68:
                U8(1); U8(v is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToInt64(v, inv) != 0 ? 1 : 0); break;
            case 0x26:
                var n = Convert.ToInt64(v, inv);
                if (tipo.Largo == 4) { U8(4); U32((uint)(int)n); } else { U8(8); U64((ulong)n); }
                break;
            case 0x6D:
                U8(8); U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, inv))); break;
            case 0x6A:
                var d = Math.Round(Convert.ToDecimal(v, inv), tipo.Escala);
                var entero = BigInteger.Parse(Math.Abs(d).ToString("F" + tipo.Escala, inv).Replace(".", ""), inv);
                var bytes = entero.ToByteArray();
                U8(17); U8(d < 0 ? 0 : 1);
                for (int i = 0; i < 16; i++) U8(i < bytes.Length ? bytes[i] : 0);
                break;
            case 0x6F:
                var f = v is DateTime dt ? dt : DateTime.Parse(v.ToString(), inv);
                var ticks = (long)Math.Round(f.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                U8(8); U32((f.Date - new DateTime(1900, 1, 1)).Days); U32(ticks);
                break;
            case 0x29:
                var t = v is TimeSpan ts ? ts : TimeSpan.Parse(v.ToString(), inv);
                U8(5); U32((uint)(t.Ticks & 0xFFFFFFFF)); U8((int)(t.Ticks >> 32));
                break;
        }
    }

    public static string Texto(object v) => v switch
    {
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        byte[] b => Convert.ToBase64String(b),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };
}

public sealed class Lector
{
    private readonly byte[] _b;
    public int Pos;
    public Lector(byte[] b, int pos = 0) { _b = b; Pos = pos; }
    public bool Fin => Pos >= _b.Length;
    public byte Peek => _b[Pos];
    public int U8() => _b[Pos++];
    public int U16() { int v = _b[Pos] | _b[Pos + 1] << 8; Pos += 2; return v; }
    public long U32() { long v = (uint)BitConverter.ToInt32(_b, Pos); Pos += 4; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(_b, Pos, r, 0, n); Pos += n; return r; }
    public string Ucs2(int caracteres) { var s = Encoding.Unicode.GetString(_b, Pos, caracteres * 2); Pos += caracteres * 2; return s; }
    public string BVarChar() => Ucs2(U8());
    public void SaltarEncabezados() => Pos += (int)BitConverter.ToUInt32(_b, Pos);

    // TYPE_INFO y valor de un parámetro RPC, como valor para SQLite
    public object Parametro()
    {
        int tipo = U8();
        int largo = 0, escala = 0;
        switch (tipo)
        {
            case 0x30: case 0x32: return (long)U8();
            case 0x34: return (long)(short)U16();
            case 0x38: return (long)(int)U32();
            case 0x7F: return BitConverter.ToInt64(Bytes(8));
            case 0x3E: return BitConverter.ToDouble(Bytes(8));
            case 0x3D: return FechaSql(Bytes(8));
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x28:
                if (tipo != 0x28) U8();
                break;
            case 0x6A: case 0x6C: U8(); U8(); escala = U8(); break;
            case 0x29: case 0x2A: case 0x2B: escala = U8(); break;
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
                largo = U16(); Bytes(5); break;
            case 0xA5: case 0xAD: largo = U16(); break;
            case 0x63: case 0x23:
                U32(); Bytes(5);
                var largoTexto = U32();
                if (largoTexto == 0xFFFFFFFF) return DBNull.Value;
                var texto = Bytes((int)largoTexto);
                return tipo == 0x63 ? Encoding.Unicode.GetString(texto) : Encoding.Latin1.GetString(texto);
            default: throw new NotSupportedException("Tipo de parámetro TDS no soportado: 0x" + tipo.ToString("X2"));
        }
        if (tipo is 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD)
        {
            byte[] datos;
            if (largo == 0xFFFF)
            {
                var total = BitConverter.ToUInt64(Bytes(8));
                if (total == ulong.MaxValue) return DBNull.Value;
                var ms = new MemoryStream();
                for (long trozo; (trozo = U32()) > 0;) ms.Write(Bytes((int)trozo));
                datos = ms.ToArray();
            }
            else
            {
                int n = U16();
                if (n == 0xFFFF) return DBNull.Value;
                datos = Bytes(n);
            }
            return tipo switch
            {
                0xE7 or 0xEF => Encoding.Unicode.GetString(datos),
                0xA7 or 0xAF => Encoding.Latin1.GetString(datos),
                _ => datos,
            };
        }
        int len = U8();
        if (len == 0) return DBNull.Value;
        var v = Bytes(len);
        switch (tipo)
        {
            case 0x24: return new System.Guid(v).ToString();
            case 0x26: return len switch { 1 => (long)v[0], 2 => (long)BitConverter.ToInt16(v), 4 => (long)BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) };
            case 0x68: return v[0] != 0 ? 1L : 0L;
            case 0x6D: return len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
            case 0x6F: return FechaSql(v);
            case 0x6A: case 0x6C:
                var entero = new BigInteger(v.AsSpan(1), isUnsigned: true);
                // Decimal parameters become double here, so digits past about 15 significant ones
                // are lost, while SQL Server keeps the exact value.
                var d = (double)entero / Math.Pow(10, escala);
                return v[0] == 0 ? -d : d;
            case 0x28: return Fecha(v, 0).ToString("yyyy-MM-dd");
            case 0x29: return TimeSpan.FromTicks(Ticks(v, len, escala)).ToString(@"hh\:mm\:ss\.fffffff");
            case 0x2A: case 0x2B:
                var n = len - 3 - (tipo == 0x2B ? 2 : 0);
                return Texto(Fecha(v, n).AddTicks(Ticks(v, n, escala)));
            case 0x6E:
                var money = len == 4 ? BitConverter.ToInt32(v) : ((long)BitConverter.ToInt32(v) << 32) | (uint)BitConverter.ToInt32(v, 4);
                // Money parameters also become double, unlike SQL Server's exact money type.
                return money / 10000.0;
        }
        throw new NotSupportedException("Tipo de parámetro TDS no soportado: 0x" + tipo.ToString("X2"));
    }

    private static long Ticks(byte[] v, int n, int escala)
    {
        long t = 0;
        for (int i = n - 1; i >= 0; i--) t = t << 8 | v[i];
        for (int i = escala; i < 7; i++) t *= 10;
        return t;
    }

    private static DateTime Fecha(byte[] v, int desde) => new DateTime(1, 1, 1).AddDays(v[desde] | v[desde + 1] << 8 | v[desde + 2] << 16);

    private static string FechaSql(byte[] v) =>
        Texto(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * (double)TimeSpan.TicksPerSecond / 300)));

    public static string Texto(DateTime f) => f.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
}
