// Stand-in for the Salesforce client (DeveloperForce.Force: Salesforce.Common, Salesforce.Force; not served
// here), client and org service in one: the org's users are added by Salesforce.StandIn.Org.AddUser, and
// the records it keeps live in memory. SOQL subset: SELECT fields and related fields (Account.Name) FROM an
// object, WHERE field = 'value' joined by AND, LIMIT; results come in pages of 2000 with nextRecordsUrl.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Salesforce.Common;
using Salesforce.Common.Models.Json;
using Salesforce.StandIn;

namespace Salesforce.Common
{
    public class ForceAuthException : Exception
    {
        public ForceAuthException(string error, string description) : base(description)
        {
            Error = error;
        }

        public string Error { get; }
    }

    public class ForceException : Exception
    {
        public ForceException(string error, string description) : base(description)
        {
            Error = error;
        }

        public string Error { get; }
    }

    public class AuthenticationClient
    {
        public AuthenticationClient(string apiVersion)
        {
            ApiVersion = apiVersion;
        }

        public string InstanceUrl { get; private set; }
        public string AccessToken { get; private set; }
        public string ApiVersion { get; }

        /// <summary>
        /// The token endpoint is ignored and no HTTP request is made: the credentials are checked
        /// against users added with Org.AddUser, while the library posts them to that endpoint.
        /// </summary>
        public Task UsernamePasswordAsync(string clientId, string clientSecret, string username, string password, string tokenRequestEndpointUrl)
        {
            AccessToken = Org.Authenticate(clientId, clientSecret, username, password);
            InstanceUrl = Org.InstanceUrl;
            return Task.CompletedTask;
        }
    }
}

namespace Salesforce.Common.Models.Json
{
    public class QueryResult<T>
    {
        public string nextRecordsUrl { get; set; }
        public int totalSize { get; set; }
        public bool done { get; set; }
        public List<T> records { get; set; }
    }

    public class SuccessResponse
    {
        public string Id { get; set; }
        public bool Success { get; set; }
    }
}

namespace Salesforce.Force
{
    public class ForceClient
    {
        private readonly string _apiVersion;

        /// <summary>
        /// A bad session throws here, at construction, whereas the library's constructor only
        /// stores these values and a bad token fails on the first request.
        /// </summary>
        public ForceClient(string instanceUrl, string accessToken, string apiVersion)
        {
            Org.CheckSession(instanceUrl, accessToken);
            _apiVersion = apiVersion;
        }

        public Task<QueryResult<T>> QueryAllAsync<T>(string query) => Task.FromResult(Org.Query<T>(query, _apiVersion));

        public Task<QueryResult<T>> QueryContinuationAsync<T>(string nextRecordsUrl) => Task.FromResult(Org.Continue<T>(nextRecordsUrl, _apiVersion));

        public Task<SuccessResponse> CreateAsync(string objectName, object record) => Task.FromResult(new SuccessResponse { Id = Org.Create(objectName, record), Success = true });

        public Task<SuccessResponse> UpdateAsync(string objectName, string recordId, object record)
        {
            Org.Update(objectName, recordId, record);
            return Task.FromResult(new SuccessResponse { Id = recordId, Success = true });
        }

        public Task<T> DescribeAsync<T>(string objectName) => Task.FromResult(Org.Describe(objectName).ToObject<T>());
    }
}

namespace Salesforce.StandIn
{
    public static class Org
    {
        public const string InstanceUrl = "https://pico-standin.my.salesforce.com";
        private const int PageSize = 2000;
        private static readonly ConcurrentDictionary<string, string> Users = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, bool> Sessions = new ConcurrentDictionary<string, bool>();
        private static readonly ConcurrentDictionary<string, List<JObject>> Records = new ConcurrentDictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, Tuple<int, List<JObject>>> Cursors = new ConcurrentDictionary<string, Tuple<int, List<JObject>>>();

        public static void AddUser(string clientId, string clientSecret, string username, string password) => Users[clientId + "|" + clientSecret + "|" + username] = password;

        internal static string Authenticate(string clientId, string clientSecret, string username, string password)
        {
            if (!Users.TryGetValue(clientId + "|" + clientSecret + "|" + username, out var clave) || clave != password)
                throw new ForceAuthException("invalid_grant", "authentication failure");
            // Tokens stay valid for the life of the process, unlike Salesforce sessions, which
            // expire.
            var token = "00D" + Guid.NewGuid().ToString("N");
            Sessions[token] = true;
            return token;
        }

        internal static void CheckSession(string instanceUrl, string accessToken)
        {
            if (instanceUrl != InstanceUrl || accessToken == null || !Sessions.ContainsKey(accessToken))
                throw new ForceException("INVALID_SESSION_ID", "Session expired or invalid");
        }

        internal static string Create(string objectName, object record)
        {
            var registro = JObject.FromObject(record);
            // The first three characters of the object name stand in for the key prefix, which
            // Salesforce fixes per object type; a name shorter than three is padded with '0',
            // giving an 18-character id either way.
            var id = (objectName.Length >= 3 ? objectName.Substring(0, 3) : objectName.PadRight(3, '0')) + Guid.NewGuid().ToString("N").Substring(0, 15);
            registro["Id"] = id;
            // Any object name and any fields are accepted, and an object name is created on its
            // first insert, whereas Salesforce rejects unknown objects and fields.
            var lista = Records.GetOrAdd(objectName, _ => new List<JObject>());
            lock (lista) lista.Add(registro);
            return id;
        }

        internal static void Update(string objectName, string id, object record)
        {
            var registro = Find(objectName, id) ?? throw new ForceException("NOT_FOUND", "The requested resource does not exist");
            lock (registro) registro.Merge(JObject.FromObject(record));
        }

        internal static JObject Describe(string objectName)
        {
            // Fields come from the stored records, so an object with no records gives NOT_FOUND,
            // and field types follow the JSON values, not the object's schema as in Salesforce.
            if (!Records.TryGetValue(objectName, out var lista)) throw new ForceException("NOT_FOUND", "The requested resource does not exist");
            List<JProperty> campos;
            lock (lista) campos = lista.SelectMany(r => r.Properties()).GroupBy(p => p.Name).Select(g => g.First()).ToList();
            return new JObject
            {
                ["name"] = objectName,
                ["label"] = objectName,
                ["fields"] = new JArray(campos.Select(p => new JObject { ["name"] = p.Name, ["label"] = p.Name, ["type"] = p.Name == "Id" ? "id" : p.Value.Type.ToString().ToLowerInvariant() })),
            };
        }

        internal static QueryResult<T> Query<T>(string soql, string apiVersion)
        {
            var m = Regex.Match(soql.Trim(), @"^SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?(?:\s+LIMIT\s+(\d+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) throw new ForceException("MALFORMED_QUERY", "unexpected token in: " + soql);
            var objeto = m.Groups[2].Value;
            var campos = m.Groups[1].Value.Split(',').Select(c => c.Trim()).ToList();
            var condiciones = m.Groups[3].Success
                ? Regex.Split(m.Groups[3].Value, @"\s+AND\s+", RegexOptions.IgnoreCase).Select(c => Regex.Match(c, @"^\s*([\w\.]+)\s*=\s*'((?:[^']|\\')*)'\s*$")).ToList()
                : new List<Match>();
            if (condiciones.Any(c => !c.Success)) throw new ForceException("MALFORMED_QUERY", "unsupported WHERE in: " + soql);
            List<JObject> origen;
            if (!Records.TryGetValue(objeto, out var lista)) origen = new List<JObject>();
            else lock (lista) origen = lista.ToList();
            var filas = origen.Where(r => condiciones.All(c => (string)Value(r, c.Groups[1].Value) == c.Groups[2].Value.Replace("\\'", "'")))
                .Take(m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : int.MaxValue)
                .Select(r => Project(objeto, r, campos, apiVersion)).ToList();
            return Page<T>(filas, filas.Count, apiVersion);
        }

        internal static QueryResult<T> Continue<T>(string nextRecordsUrl, string apiVersion)
        {
            if (!Cursors.TryRemove(nextRecordsUrl.Substring(nextRecordsUrl.LastIndexOf('/') + 1), out var resto))
                throw new ForceException("INVALID_QUERY_LOCATOR", "invalid query locator");
            return Page<T>(resto.Item2, resto.Item1, apiVersion);
        }

        private static QueryResult<T> Page<T>(List<JObject> filas, int total, string apiVersion)
        {
            var resultado = new QueryResult<T> { totalSize = total, done = filas.Count <= PageSize, records = filas.Take(PageSize).Select(f => f.ToObject<T>()).ToList() };
            if (!resultado.done)
            {
                var cursor = "01g" + Guid.NewGuid().ToString("N").Substring(0, 15) + "-" + PageSize;
                Cursors[cursor] = Tuple.Create(total, filas.Skip(PageSize).ToList());
                resultado.nextRecordsUrl = "/services/data/" + apiVersion + "/query/" + cursor;
            }
            return resultado;
        }

        private static JObject Find(string objectName, string id)
        {
            if (id == null || !Records.TryGetValue(objectName, out var lista)) return null;
            lock (lista) return lista.FirstOrDefault(r => (string)r["Id"] == id);
        }

        // A related field Account.Name reads the Account record that the record's AccountId names
        private static JToken Value(JObject registro, string campo)
        {
            var partes = campo.Split('.');
            if (partes.Length == 1) return registro[campo];
            return Find(partes[0], (string)registro[partes[0] + "Id"])?[partes[1]];
        }

        private static JObject Project(string objeto, JObject registro, List<string> campos, string apiVersion)
        {
            var fila = new JObject { ["attributes"] = new JObject { ["type"] = objeto, ["url"] = "/services/data/" + apiVersion + "/sobjects/" + objeto + "/" + registro["Id"] } };
            foreach (var campo in campos)
            {
                var partes = campo.Split('.');
                if (partes.Length == 1) { fila[campo] = registro[campo]?.DeepClone() ?? JValue.CreateNull(); continue; }
                var relacionado = Find(partes[0], (string)registro[partes[0] + "Id"]);
                if (relacionado == null) { fila[partes[0]] = JValue.CreateNull(); continue; }
                if (!(fila[partes[0]] is JObject anidado))
                {
                    anidado = new JObject { ["attributes"] = new JObject { ["type"] = partes[0], ["url"] = "/services/data/" + apiVersion + "/sobjects/" + partes[0] + "/" + relacionado["Id"] } };
                    fila[partes[0]] = anidado;
                }
                anidado[partes[1]] = relacionado[partes[1]]?.DeepClone() ?? JValue.CreateNull();
            }
            return fila;
        }
    }
}
