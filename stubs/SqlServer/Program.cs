// Stand-in for SQL Server: a small TDS server on 127.0.0.1 that runs what Mono's SqlClient and EF6 send
// on a SQLite file. Arguments: [port (1433)] [SQLite file (pico.db)] [T-SQL schema script, loaded into an empty database].
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

int puerto = args.Length > 0 ? int.Parse(args[0]) : 1433;
string archivo = args.Length > 1 ? args[1] : "pico.db";
string esquema = args.Length > 2 ? args[2] : null;

using (var db = Sesion.Abrir(archivo))
{
    bool vacia;
    using (var cmd = db.CreateCommand())
    {
        cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name <> '__rutinas'";
        vacia = (long)cmd.ExecuteScalar() == 0;
    }
    if (vacia && esquema != null)
    {
        var tsql = new TSql(db, "master");
        foreach (var lote in Regex.Split(File.ReadAllText(esquema), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(l => l.Trim().Length > 0))
            tsql.Lote(lote, null, null);
        Console.WriteLine("Esquema cargado: " + esquema);
    }
}

// Listens on loopback only; SQL Server can also accept remote connections.
var servidor = new TcpListener(IPAddress.Loopback, puerto);
servidor.Start();
Console.WriteLine("SQL Server (stand-in) en 127.0.0.1:" + puerto + ", base " + archivo);
while (true)
{
    var cliente = await servidor.AcceptTcpClientAsync();
    _ = Task.Run(() => new Sesion(cliente, archivo).Atender());
}
