// Stand-in for SQL Server: one client connection speaking TDS 7.4 (prelogin, login, SQL batch, RPC,
// transaction manager requests, attention), each with its own connection to the SQLite file.
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class Sesion(TcpClient cliente, string archivo) : ISalida
{
    private const int TamPaquete = 4096;
    private readonly NetworkStream _red = cliente.GetStream();
    private Escritor _salida = new();
    private bool _enProcedimiento;
    private SqliteConnection _db;
    private TSql _tsql;
    private static readonly byte[] DescriptorTransaccion = BitConverter.GetBytes(1L);

    public static SqliteConnection Abrir(string archivo)
    {
        var db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = archivo, DefaultTimeout = 30 }.ToString());
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode = WAL; PRAGMA busy_timeout = 30000;";
        cmd.ExecuteNonQuery();
        return db;
    }

    public async Task Atender()
    {
        try
        {
            using (cliente)
            {
                while (true)
                {
                    var (tipo, datos) = await Recibir();
                    if (tipo < 0) break;
                    Procesar(tipo, datos);
                }
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally { _db?.Dispose(); }
    }

    private async Task<(int, byte[])> Recibir()
    {
        var mensaje = new MemoryStream();
        var encabezado = new byte[8];
        int tipo;
        while (true)
        {
            if (!await Leer(encabezado)) return (-1, null);
            tipo = encabezado[0];
            var cuerpo = new byte[(encabezado[2] << 8 | encabezado[3]) - 8];
            if (!await Leer(cuerpo)) return (-1, null);
            mensaje.Write(cuerpo);
            if ((encabezado[1] & 0x01) != 0) break;
        }
        return (tipo, mensaje.ToArray());
    }

    private async Task<bool> Leer(byte[] buffer)
    {
        for (int n = 0, r; n < buffer.Length; n += r)
            if ((r = await _red.ReadAsync(buffer.AsMemory(n))) == 0) return false;
        return true;
    }

    private void Enviar()
    {
        var datos = _salida.ToArray();
        _salida = new Escritor();
        for (int pos = 0, id = 1; pos < datos.Length || pos == 0; id++)
        {
            int n = Math.Min(TamPaquete - 8, datos.Length - pos);
            var paquete = new byte[n + 8];
            paquete[0] = 0x04;
            paquete[1] = (byte)(pos + n >= datos.Length ? 1 : 0);
            paquete[2] = (byte)((n + 8) >> 8); paquete[3] = (byte)(n + 8);
            paquete[6] = (byte)id;
            Array.Copy(datos, pos, paquete, 8, n);
            _red.Write(paquete);
            pos += n;
            if (datos.Length == 0) break;
        }
    }

    private void Procesar(int tipo, byte[] datos)
    {
        switch (tipo)
        {
            case 0x12: Prelogin(); break;
            case 0x10: Login(datos); break;
            case 0x01: Lote(datos); break;
            case 0x03: Rpc(datos); break;
            case 0x0E: Transaccion(datos); break;
            // An attention is answered with DONE and the attention flag but cancels nothing, since
            // each request has already run to completion before the next packet is read; SQL
            // Server stops the running request.
            case 0x06: _salida.Done(0xFD, 0x20, 0, 0); break;
            default: _salida.Error("Tipo de paquete TDS no soportado: " + tipo); _salida.Done(0xFD, 0x02, 0, 0); break;
        }
        Enviar();
    }

    private void Prelogin()
    {
        // VERSION, ENCRYPTION = NOT_SUP, MARS = off
        var opciones = new byte[] { 0x00, 0, 16, 0, 6, 0x01, 0, 22, 0, 1, 0x04, 0, 23, 0, 1, 0xFF };
        _salida.Bytes(opciones);
        _salida.Bytes(new byte[] { 16, 0, 0x10, 0, 0, 0 });
        _salida.U8(2);
        _salida.U8(0);
    }

    private void Login(byte[] datos)
    {
        // Only the database name is read from the login packet; user name and password are never
        // checked, unlike SQL Server, which rejects a bad login.
        var lector = new Lector(datos, 68);
        int offset = lector.U16(), largo = lector.U16();
        lector.Pos = offset;
        var baseDatos = largo > 0 ? lector.Ucs2(largo) : "master";
        _db = Abrir(archivo);
        _tsql = new TSql(_db, baseDatos);
        _salida.EnvChange(1, baseDatos, "master");
        _salida.EnvChangeBytes(7, Escritor.Collation, Array.Empty<byte>());
        // Packet size is fixed at 4096 whatever the client asks for, whereas SQL Server adopts the
        // size the client requests.
        _salida.EnvChange(4, TamPaquete.ToString(), TamPaquete.ToString());
        _salida.LoginAck();
        _salida.Done(0xFD, 0, 0, 0);
    }

    private void Lote(byte[] datos)
    {
        var lector = new Lector(datos);
        lector.SaltarEncabezados();
        var sql = Encoding.Unicode.GetString(datos, lector.Pos, datos.Length - lector.Pos);
        _enProcedimiento = false;
        Ejecutar(() => _tsql.Lote(sql, null, this), 0xFD);
    }

    private void Rpc(byte[] datos)
    {
        var lector = new Lector(datos);
        lector.SaltarEncabezados();
        while (!lector.Fin)
        {
            int largo = lector.U16();
            // Of the well-known procedure IDs only 10, sp_executesql, is recognised; SQL Server
            // also accepts others such as sp_prepare and sp_execute.
            string nombre = largo == 0xFFFF ? (lector.U16() == 10 ? "sp_executesql" : "sp_desconocido") : lector.Ucs2(largo);
            lector.U16();
            var argumentos = new List<(string Nombre, object Valor)>();
            while (!lector.Fin && lector.Peek != 0x80 && lector.Peek != 0xFF)
            {
                var n = lector.BVarChar();
                var estado = lector.U8();
                var valor = lector.Parametro();
                // Con la marca DEFAULT (0x02) el parámetro va sin valor: el procedimiento usa el suyo o falla
                if ((estado & 0x02) == 0) argumentos.Add((n, valor));
            }
            _enProcedimiento = true;
            if (nombre.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var variables = argumentos.Skip(2).ToDictionary(a => a.Nombre.TrimStart('@'), a => a.Valor, StringComparer.OrdinalIgnoreCase);
                Ejecutar(() => _tsql.Lote((string)argumentos[0].Valor, variables, this), 0xFE);
            }
            else
            {
                Ejecutar(() => _tsql.Procedimiento(nombre, argumentos, this), 0xFE);
            }
            if (!lector.Fin) lector.U8();
        }
    }

    private void Ejecutar(Action accion, int tokenFinal)
    {
        try
        {
            accion();
            if (tokenFinal == 0xFE) _salida.ReturnStatus(0);
            _salida.Done(tokenFinal, 0, 0, 0);
        }
        catch (Exception ex) when (ex is SqliteException or TSqlException or FormatException or InvalidCastException or OverflowException or ArgumentException or NotSupportedException)
        {
            _salida.Error(ex is SqliteException se ? se.Message.Replace("SQLite Error " + se.SqliteErrorCode + ": ", "") : ex.Message);
            _salida.Done(tokenFinal, 0x02, 0, 0);
        }
    }

    private void Transaccion(byte[] datos)
    {
        var lector = new Lector(datos);
        lector.SaltarEncabezados();
        int peticion = lector.U16();
        switch (peticion)
        {
            case 5:
                Sql("BEGIN");
                // Every transaction gets the same descriptor, 1, whereas SQL Server hands out a
                // distinct one per transaction.
                _salida.EnvChangeBytes(8, DescriptorTransaccion, Array.Empty<byte>());
                break;
            case 7:
                Sql("COMMIT");
                _salida.EnvChangeBytes(9, Array.Empty<byte>(), DescriptorTransaccion);
                break;
            case 8:
                if (!_db.AutoCommit()) Sql("ROLLBACK");
                _salida.EnvChangeBytes(10, Array.Empty<byte>(), DescriptorTransaccion);
                break;
        }
        _salida.Done(0xFD, 0, 0, 0);
    }

    private void Sql(string sql)
    {
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    public void Resultado(List<(string Nombre, TipoSql Tipo)> columnas, List<object[]> filas)
    {
        // Los valores se convierten antes de escribir: un valor que no cabe en su tipo es un error, no una fila a medias
        var escritor = new Escritor();
        escritor.ColMetadata(columnas);
        foreach (var fila in filas) escritor.Row(columnas, fila);
        escritor.Done(_enProcedimiento ? 0xFF : 0xFD, 0x11, 0xC1, filas.Count);
        _salida.Bytes(escritor.ToArray());
    }

    public void Afectadas(long filas) => _salida.Done(_enProcedimiento ? 0xFF : 0xFD, 0x11, 0xC3, filas);
}

internal static class SqliteExtensiones
{
    public static bool AutoCommit(this SqliteConnection db) => SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) != 0;
}
