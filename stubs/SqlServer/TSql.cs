// Stand-in for SQL Server: rewrites the T-SQL that the program, EF6, SqlKata's SqlServerCompiler and
// the schema send into SQLite, and runs it: batches, the procedures, functions and triggers that the
// schema (or a client) creates, DECLARE/SET/EXEC inside them.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

// Lo que recibe los resultados de la ejecución (una sesión TDS, o nada al cargar el esquema)
public interface ISalida
{
    void Resultado(List<(string Nombre, TipoSql Tipo)> columnas, List<object[]> filas);
    void Afectadas(long filas);
}

public sealed class TSql
{
    private readonly SqliteConnection _db;
    private readonly string _baseDatos;
    private static readonly RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    public TSql(SqliteConnection db, string baseDatos)
    {
        _db = db;
        _baseDatos = baseDatos;
        Ejecutar("CREATE TABLE IF NOT EXISTS __rutinas (Nombre TEXT COLLATE NOCASE PRIMARY KEY, Tipo TEXT, Parametros TEXT, Cuerpo TEXT)", null, null);
        _db.CreateFunction("getdate", () => Lector.Texto(DateTime.Now), false);
        // NEWID here returns the Guid as text, whereas SQL Server returns a uniqueidentifier
        // value.
        _db.CreateFunction("newid", () => Guid.NewGuid().ToString(), false);
        _db.CreateFunction("db_name", () => _baseDatos, true);
        foreach (var f in Consultar("SELECT Nombre, Parametros, Cuerpo FROM __rutinas WHERE Tipo = 'FUNCTION'")) RegistrarFuncion(f[0], f[1], f[2]);
    }

    // Ejecuta un lote T-SQL; las variables son los parámetros de sp_executesql o del procedimiento
    public void Lote(string sql, Dictionary<string, object> variables, ISalida salida)
    {
        variables ??= new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        sql = string.Concat(Regex.Split(sql, @"('(?:[^']|'')*')").Select((t, i) => i % 2 == 0 ? Regex.Replace(t, @"--[^\n]*", "") : t));
        var crear = Regex.Match(sql, @"^\s*CREATE\s+(?:OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION|TRIGGER)\s+((?:\[?dbo\]?\.)?\[?\w+\]?)(.*)$", I);
        if (crear.Success)
        {
            var tipo = crear.Groups[1].Value.ToUpperInvariant();
            var nombre = Nombre(crear.Groups[2].Value);
            if (tipo == "TRIGGER") { Disparador(nombre, crear.Groups[3].Value); return; }
            var m = tipo == "FUNCTION"
                ? Regex.Match(crear.Groups[3].Value, @"^\s*\((.*?)\)\s*RETURNS\s+\S+\s+AS\s+(.*)$", I)
                : Regex.Match(crear.Groups[3].Value, @"^\s*\(?(.*?)\)?\s+AS\s+(.*)$", I);
            // Los parámetros de un procedimiento con valor por omisión llevan "=" al final
            var parametros = string.Join(",", Regex.Matches(m.Groups[1].Value, @"@(\w+)([^@=]*=)?").Select(p => p.Groups[1].Value + (p.Groups[2].Success && tipo != "FUNCTION" ? "=" : "")));
            Ejecutar("INSERT OR REPLACE INTO __rutinas VALUES (@n, @t, @p, @c)", new() { ["n"] = nombre, ["t"] = tipo == "FUNCTION" ? tipo : "PROCEDURE", ["p"] = parametros, ["c"] = m.Groups[2].Value }, null);
            if (tipo == "FUNCTION") RegistrarFuncion(nombre, parametros, m.Groups[2].Value);
            return;
        }
        foreach (var sentencia in Sentencias(QuitarBeginEnd(sql)))
        {
            if (!Sentencia(sentencia, variables, salida)) return;
        }
    }

    // Llama un procedimiento del esquema por su nombre con parámetros con nombre o por posición
    public void Procedimiento(string nombre, List<(string Nombre, object Valor)> argumentos, ISalida salida)
    {
        nombre = Nombre(nombre);
        var rutina = Consultar("SELECT Parametros, Cuerpo FROM __rutinas WHERE Nombre = @n AND Tipo = 'PROCEDURE'", new() { ["n"] = nombre }).FirstOrDefault()
            ?? throw new TSqlException("Could not find stored procedure '" + nombre + "'.");
        var declarados = rutina[0].Split(',', StringSplitOptions.RemoveEmptyEntries);
        var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // A parameter that is not supplied is NULL here even when its declaration has a default,
        // whereas SQL Server uses the declared default value.
        foreach (var p in declarados) variables[p.TrimEnd('=')] = DBNull.Value;
        var dados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < argumentos.Count; i++)
        {
            var n = string.IsNullOrEmpty(argumentos[i].Nombre) ? (i < declarados.Length ? declarados[i].TrimEnd('=') : "") : argumentos[i].Nombre.TrimStart('@');
            // A named argument that the procedure does not declare gets this too-many-arguments
            // message here; SQL Server instead reports that the name is not a parameter for the
            // procedure.
            if (!variables.ContainsKey(n)) throw new TSqlException("Procedure or function " + nombre + " has too many arguments specified.");
            variables[n] = argumentos[i].Valor;
            dados.Add(n);
        }
        var falta = declarados.FirstOrDefault(p => !p.EndsWith("=") && !dados.Contains(p));
        if (falta != null) throw new TSqlException("Procedure or function '" + nombre + "' expects parameter '@" + falta + "', which was not supplied.");
        Lote(rutina[1], variables, salida);
    }

    private bool Sentencia(string s, Dictionary<string, object> variables, ISalida salida)
    {
        Match m;
        // These SET options are accepted and ignored. With NOCOUNT ON, a statement without a
        // result set still reports its row count through Afectadas, which SQL Server would
        // suppress.
        if (Regex.IsMatch(s, @"^SET\s+(NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|XACT_ABORT)\b", I)) return true;
        // Any value after RETURN is dropped here, whereas SQL Server hands it to the caller as the
        // procedure's return status.
        if (Regex.IsMatch(s, @"^RETURN\b", I)) return false;
        if ((m = Regex.Match(s, @"^DECLARE\s+@(\w+)\s+[\w\(\), ]+?(?:\s*=\s*(.*))?$", I)).Success)
        {
            variables[m.Groups[1].Value] = m.Groups[2].Success ? Evaluar(m.Groups[2].Value, variables) : DBNull.Value;
            return true;
        }
        if ((m = Regex.Match(s, @"^SET\s+@(\w+)\s*=\s*(.*)$", I)).Success)
        {
            variables[m.Groups[1].Value] = Evaluar(m.Groups[2].Value, variables);
            return true;
        }
        if ((m = Regex.Match(s, @"^EXEC(?:UTE)?\s*\((.*)\)$", I)).Success)
        {
            Lote(Convert.ToString(Evaluar(m.Groups[1].Value, variables), CultureInfo.InvariantCulture), null, salida);
            return true;
        }
        if ((m = Regex.Match(s, @"^EXEC(?:UTE)?\s+((?:\[?dbo\]?\.)?\[?\w+\]?)\s*(.*)$", I)).Success)
        {
            var argumentos = Partes(m.Groups[2].Value, ',').Where(a => a.Trim().Length > 0).Select(a =>
            {
                var par = Regex.Match(a, @"^\s*(?:@(\w+)\s*=)?\s*(.*)$", I);
                return (par.Groups[1].Value, Evaluar(par.Groups[2].Value, variables));
            }).ToList();
            Procedimiento(m.Groups[1].Value, argumentos, salida);
            return true;
        }
        Ejecutar(Traducir(s), variables, salida);
        return true;
    }

    private object Evaluar(string expresion, Dictionary<string, object> variables)
    {
        object resultado = DBNull.Value;
        Ejecutar("SELECT " + Traducir(expresion), variables, new Captura(f => resultado = f));
        return resultado;
    }

    private sealed class Captura(Action<object> valor) : ISalida
    {
        public void Resultado(List<(string, TipoSql)> columnas, List<object[]> filas) => valor(filas.Count > 0 ? filas[0][0] : DBNull.Value);
        public void Afectadas(long filas) { }
    }

    // Ejecuta SQL ya traducido con SQLite y entrega cada resultado con sus tipos de SQL Server
    public void Ejecutar(string sql, Dictionary<string, object> variables, ISalida salida)
    {
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        if (variables != null)
            foreach (var v in variables) cmd.Parameters.AddWithValue("@" + v.Key, v.Value ?? DBNull.Value);
        using var reader = cmd.ExecuteReader();
        bool hubo = false;
        do
        {
            if (reader.FieldCount == 0) continue;
            hubo = true;
            var declarados = Enumerable.Range(0, reader.FieldCount).Select(i => { try { return TipoSql.DeDeclarado(reader.GetDataTypeName(i)); } catch { return null; } }).ToArray();
            var filas = new List<object[]>();
            while (reader.Read())
            {
                var fila = new object[reader.FieldCount];
                reader.GetValues(fila);
                filas.Add(fila);
            }
            var columnas = Enumerable.Range(0, reader.FieldCount).Select(i => (Alias(reader.GetName(i)),
                declarados[i]?.Id == 0x6A ? TipoSql.Decimal(38, Escala(filas, i)) : declarados[i] ?? Inferir(filas, i))).ToList();
            salida?.Resultado(columnas, filas);
        } while (reader.NextResult());
        if (!hubo) salida?.Afectadas(Math.Max(0, reader.RecordsAffected));
    }

    private List<string[]> Consultar(string sql, Dictionary<string, object> variables = null)
    {
        var filas = new List<string[]>();
        using var cmd = _db.CreateCommand();
        cmd.CommandText = sql;
        if (variables != null) foreach (var v in variables) cmd.Parameters.AddWithValue("@" + v.Key, v.Value);
        using var r = cmd.ExecuteReader();
        while (r.Read()) filas.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetString(i)).ToArray());
        return filas;
    }

    private static string Alias(string nombre) => Regex.IsMatch(nombre, @"^\w+$") ? nombre : "";

    private static byte Escala(List<object[]> filas, int i) => (byte)filas.Select(f => f[i]).Where(v => v != null && v is not DBNull)
        .Select(v => (decimal.GetBits(Convert.ToDecimal(v, CultureInfo.InvariantCulture) / 1.0000000000000000000000000000m)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();

    private static TipoSql Inferir(List<object[]> filas, int i)
    {
        var valores = filas.Select(f => f[i]).Where(v => v != null && v is not DBNull).ToList();
        if (valores.Count == 0) return TipoSql.NVarChar;
        if (valores.All(v => v is long)) return valores.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? TipoSql.Int : TipoSql.BigInt;
        if (valores.All(v => v is long or double)) return TipoSql.Float;
        if (valores.All(v => v is byte[])) return TipoSql.VarBinary;
        return TipoSql.NVarChar;
    }

    // Una función escalar del esquema: RETURN (expresión) con sus parámetros
    private void RegistrarFuncion(string nombre, string parametros, string cuerpo)
    {
        var nombres = parametros.Split(',', StringSplitOptions.RemoveEmptyEntries);
        // Only a body that is a single RETURN expression is used here; SQL Server also allows
        // functions with several statements and table-valued functions.
        var expresion = Regex.Match(QuitarBeginEnd(cuerpo).Trim().TrimEnd(';'), @"^RETURN\s+(.*)$", I).Groups[1].Value;
        _db.CreateFunction(nombre, (object[] args) =>
        {
            var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < nombres.Length; i++) variables[nombres[i]] = i < args.Length ? args[i] ?? DBNull.Value : DBNull.Value;
            var r = Evaluar(expresion, variables);
            return r is DBNull ? null : r;
        }, false);
    }

    // CREATE TRIGGER x ON tabla AFTER INSERT, UPDATE, DELETE AS ...: un disparador de SQLite por evento,
    // con inserted/deleted como la fila NEW/OLD
    private void Disparador(string nombre, string resto)
    {
        var m = Regex.Match(resto, @"^\s*ON\s+((?:\[?dbo\]?\.)?\[?\w+\]?)\s+(?:AFTER|FOR)\s+([\w\s,]+?)\s+AS\s+(.*)$", I);
        if (!m.Success) throw new TSqlException("Incorrect syntax near CREATE TRIGGER.");
        var tabla = Nombre(m.Groups[1].Value);
        var columnas = Consultar("SELECT name FROM pragma_table_info(@t)", new() { ["t"] = tabla }).Select(c => c[0]).ToList();
        string Fila(string cual) => "(SELECT " + string.Join(", ", columnas.Select(c => cual + ".[" + c + "] AS [" + c + "]")) + ")";
        var sentencias = Sentencias(QuitarBeginEnd(m.Groups[3].Value)).Where(s => !Regex.IsMatch(s, @"^SET\s+NOCOUNT", I)).ToList();
        // Each listed event becomes its own SQLite row trigger, and both inserted and deleted
        // stand for that one NEW or OLD row. In SQL Server a trigger fires once per statement,
        // inserted and deleted hold every affected row, deleted is empty on INSERT and inserted is
        // empty on DELETE.
        foreach (var evento in m.Groups[2].Value.Split(',').Select(e => e.Trim().ToUpperInvariant()))
        {
            var cuerpo = new StringBuilder();
            foreach (var s in sentencias)
            {
                var t = Traducir(s);
                t = Regex.Replace(t, @"\binserted\b", evento == "DELETE" ? Fila("OLD") : Fila("NEW"), RegexOptions.IgnoreCase);
                t = Regex.Replace(t, @"\bdeleted\b", evento == "INSERT" ? Fila("NEW") : Fila("OLD"), RegexOptions.IgnoreCase);
                cuerpo.Append(t).Append(";\n");
            }
            Ejecutar($"DROP TRIGGER IF EXISTS [{nombre}_{evento}]; CREATE TRIGGER [{nombre}_{evento}] AFTER {evento} ON [{tabla}] BEGIN\n{cuerpo}END", null, null);
        }
    }

    private static string Nombre(string nombre) => Regex.Replace(nombre, @"^(\[?dbo\]?\.)", "", RegexOptions.IgnoreCase).Trim('[', ']');

    private static string QuitarBeginEnd(string sql)
    {
        var m = Regex.Match(sql.Trim().TrimEnd(';'), @"^BEGIN\b(.*)\bEND$", I);
        return m.Success ? m.Groups[1].Value : sql;
    }

    // Divide en sentencias por ';' fuera de cadenas y paréntesis
    private static List<string> Sentencias(string sql) => Partes(sql, ';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

    private static List<string> Partes(string sql, char separador)
    {
        var partes = new List<string>();
        int nivel = 0, inicio = 0;
        bool cadena = false;
        for (int i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            if (c == '\'') cadena = !cadena;
            else if (!cadena && c == '(') nivel++;
            else if (!cadena && c == ')') nivel--;
            else if (!cadena && nivel == 0 && c == separador) { partes.Add(sql.Substring(inicio, i - inicio)); inicio = i + 1; }
        }
        partes.Add(sql.Substring(inicio));
        return partes;
    }

    // T-SQL -> SQLite, fuera de las cadenas literales
    public static string Traducir(string sql)
    {
        var trozos = Regex.Split(sql, @"('(?:[^']|'')*')");
        for (int i = 0; i < trozos.Length; i += 2)
        {
            var t = trozos[i];
            if (i + 1 < trozos.Length && t.EndsWith("N", StringComparison.Ordinal) && (t.Length == 1 || !char.IsLetterOrDigit(t[^2]))) t = t[..^1];
            t = Regex.Replace(t, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"\b(INSERT)\s+(?!\s|INTO\b)", "$1 INTO ", RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"\b(DELETE)\s+(?!FROM\b)(?=[\[\w])", "$1 FROM ", RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"\bOFFSET\s+(\d+)\s+ROWS\s+FETCH\s+NEXT\s+(\d+)\s+ROWS\s+ONLY\b", "LIMIT $2 OFFSET $1", RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            t = Regex.Replace(t, @"\bISNULL\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(sql, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                t = Regex.Replace(t, @"\b(n?varchar|n?char|n?text|uniqueidentifier)(\s*\(\s*(\d+|max)\s*\))?", m =>
                    m.Groups[1].Value + (m.Groups[3].Value.Equals("max", StringComparison.OrdinalIgnoreCase) ? "" : m.Groups[2].Value) + " COLLATE NOCASE", RegexOptions.IgnoreCase);
                t = Regex.Replace(t, @"\b(NON)?CLUSTERED\b|\bON\s+\[?PRIMARY\]?", "", RegexOptions.IgnoreCase);
                t = Regex.Replace(t, @"\bALTER\s+TABLE\s+(\S+)\s+ADD\s+(?!COLUMN\b)", "ALTER TABLE $1 ADD COLUMN ", RegexOptions.IgnoreCase);
            }
            trozos[i] = t;
        }
        return Top(string.Concat(trozos));
    }

    // SELECT [DISTINCT] TOP (n) ... -> SELECT ... LIMIT n, al final de la consulta que lo contiene
    private static string Top(string sql)
    {
        var m = Regex.Match(sql, @"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        if (!m.Success || EnCadena(sql, m.Index)) return sql;
        int nivel = 0, fin = sql.Length;
        bool cadena = false;
        for (int i = m.Index + m.Length; i < sql.Length; i++)
        {
            var c = sql[i];
            if (c == '\'') cadena = !cadena;
            else if (cadena) continue;
            else if (c == '(') nivel++;
            else if (c == ')' && --nivel < 0) { fin = i; break; }
            else if (c == ';' && nivel == 0) { fin = i; break; }
        }
        var resultado = sql[..m.Index] + "SELECT" + m.Groups[1].Value + " " + sql[(m.Index + m.Length)..fin] + " LIMIT " + m.Groups[2].Value + " " + sql[fin..];
        return Top(resultado);
    }

    private static bool EnCadena(string sql, int pos) => sql.Take(pos).Count(c => c == '\'') % 2 == 1;
}

public sealed class TSqlException(string mensaje) : Exception(mensaje);
