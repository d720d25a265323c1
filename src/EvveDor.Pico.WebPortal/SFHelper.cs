/*
 * Wraps the Salesforce .NET client in synchronous static calls that log in with the
 * username-password flow, run queries, flatten the returned records into a DataTable, create and
 * update records, and describe objects. Most public methods first call the parameterless
 * Autenticar, which reads five appSettings keys, then build a ForceClient from the returned
 * instance URL, token and API version. Each async client call is blocked on with .Result or
 * Task.Run(...).Wait(), so a method returns only after the remote call ends. Outcomes come back in
 * Response or Response<T> objects through IsSuccess, IsException, Message and Value.
 */
using EvveDor.Framework;
using EvveDor.Pico.WebPortal.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Salesforce.Common;
using Salesforce.Common.Models.Json;
using Salesforce.Force;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;

namespace EvveDor.Pico.WebPortal
{
    public static class SFHelper
    {
        /// <summary>
        /// Blocks on the login through .Result. A ForceAuthException becomes a failed Response, and
        /// any other exception surfaces wrapped in an AggregateException.
        /// </summary>
        public static Response<SFLoginResultModel> Autenticar(string consumerkey, string consumersecret, string username, string password, string sfUrl)
        {
            return AutenticarAsync(consumerkey, consumersecret, username, password, sfUrl).Result;
        }

        /// <summary>
        /// A missing appSettings key yields null, which is passed unchanged to the login call.
        /// </summary>
        public static Response<SFLoginResultModel> Autenticar()
        {
            string consumerkey = System.Configuration.ConfigurationManager.AppSettings["p_st_s_SF Consumer key"];
            string consumersecret = System.Configuration.ConfigurationManager.AppSettings["p_st_s_SF Consumer secret"];
            string username = System.Configuration.ConfigurationManager.AppSettings["p_st_s_SF Username"];
            string password = System.Configuration.ConfigurationManager.AppSettings["p_st_s_SF Password"];
            string sfUrl = System.Configuration.ConfigurationManager.AppSettings["p_st_s_SF Url"];
            return AutenticarAsync(consumerkey, consumersecret, username, password, sfUrl).Result;
        }

        /// <summary>
        /// Only ForceAuthException is caught here, and in that case the returned result leaves Data
        /// null.
        /// </summary>
        private static async Task<Response<SFLoginResultModel>> AutenticarAsync(string consumerkey, string consumersecret, string username, string password, string sfUrl)
        {
            try
            {
                AuthenticationClient auth = new AuthenticationClient("v36.0");
                await auth.UsernamePasswordAsync(consumerkey, consumersecret, username, password, sfUrl).ConfigureAwait(false);
                return new Response<SFLoginResultModel> { IsSuccess = true, Data = new SFLoginResultModel { InstanceUrl = auth.InstanceUrl, AccessToken = auth.AccessToken, ApiVersion = auth.ApiVersion} };
            }
            catch (ForceAuthException ex)
            {
                // Value joins the consumer key, username and URL with " | ", and InnerException
                // falls back to an empty string.
                return new Response<SFLoginResultModel>
                {
                    IsException = true,
                    Message = ex.Message,
                    InnerException = ex.InnerException != null ? ex.InnerException.Message : "",
                    Value = consumerkey + " | " + username + " | " + sfUrl
                };
            }

        }

        /// <summary>
        /// An empty nextUrl starts the query, while a non-empty one fetches the next page from an
        /// earlier page's continuation URL. IsSuccess is preset to true and no exception is caught,
        /// so a failing call makes t.Wait() throw an AggregateException.
        /// </summary>
        public static Response<object> ObtenerConsulta(string consulta, SFLoginResultModel loginResult, string nextUrl = "")
        {
            Response<object> result = new Response<object> { IsSuccess = true };

            // Inside Task.Run the awaits resume on the thread pool instead of the calling request
            // context, so blocking with Wait cannot deadlock on that context.
            var t = Task.Run(async () =>
            {
                var forceClient = new ForceClient(loginResult.InstanceUrl, loginResult.AccessToken, loginResult.ApiVersion);
                if (string.IsNullOrEmpty(nextUrl))
                {
                    result.Data = await forceClient.QueryAllAsync<object>(consulta).ConfigureAwait(false);
                }
                else
                {
                    result.Data = await forceClient.QueryContinuationAsync<object>(nextUrl);
                }

            });
            t.Wait();
            return result;
        }

        /// <summary>
        /// Returns one page as a DataTable. Flag mirrors the page's done value, and ExRef holds
        /// nextRecordsUrl, which can be passed back as nextURL for the following page. Any
        /// exception, including one caused by a failed login leaving Data null, becomes IsException
        /// with its message.
        /// </summary>
        public static Response<DataTable> ObtenerSOQL(string consulta, bool obtenerJSON = false, string nextURL = "")
        {
            try
            {
                string json = "";
                string jsonResult = "";

                DataTable table = null;
                var authModel = SFHelper.Autenticar();

                var getResult = SFHelper.ObtenerConsulta(consulta, authModel.Data, nextURL);
                if (getResult.IsSuccess)
                {
                    // The untyped result is round-tripped through JSON into the private Data
                    // class, so only its four properties reach Tabulate.
                    json = JsonConvert.SerializeObject(getResult.Data);
                    var res = JsonConvert.DeserializeObject<Data>(json);
                    jsonResult = JsonConvert.SerializeObject(res);
                    table = Tabulate(jsonResult);

                    // nextRecordsUrl is read only when done is false, so a null value on the last
                    // page is never dereferenced.
                    return new Response<DataTable> { IsSuccess = true, Flag = res.done, ExRef = res.done ? "" : res.nextRecordsUrl.ToString(), Data = table, Value = obtenerJSON ? jsonResult : ""};
                }
                return new Response<DataTable> { Message = getResult.Message };
            }
            catch(Exception ex)
            {
                return new Response<DataTable> { IsException = true, Message = ex.Message };
            }
            
        }

        /// <summary>
        /// Sends each element of data as a separate update to the same record id. A failing element
        /// is counted and skipped, and Code returns that count while IsSuccess stays true. A login
        /// failure lands in the outer catch.
        /// </summary>
        public static Response ActualizarRegistro(string objeto, string id, List<object> data)
        {
            

            ForceClient client;
            int processidx = 0;
            int errorcount = 0;
            try
            {
                var authModel = SFHelper.Autenticar();
                client = new ForceClient(authModel.Data.InstanceUrl, authModel.Data.AccessToken, authModel.Data.ApiVersion);
                foreach (var item in data)
                {
                    try
                    {
                        var t = Task.Run(async () =>
                        {
                            await client.UpdateAsync(objeto, id, item);
                        });
                        t.Wait();
                        processidx += 1;
                    }
                    catch (Exception ex2)
                    {
                        errorcount += 1;
                    }
                }
                return new Response { IsSuccess = true, Code= errorcount };
            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsException = true,
                    Message = ex.Message,
                    InnerException = ex.InnerException != null ? ex.InnerException.Message : ""
                };
            }



        }

        /// <summary>
        /// Reuses a supplied login result, or logs in first when none is given, and returns the new
        /// record's Id in Data. A create failure arrives as an AggregateException from Wait, so its
        /// InnerException text carries the underlying message.
        /// </summary>
        public static Response<string> InsertarRegistro(string objeto, object data, SFLoginResultModel authModel = null)
        {
            ForceClient client;
            string newid;
            try
            {
                if (authModel == null)
                {
                    var authModelNEW = Autenticar();
                    client = new ForceClient(authModelNEW.Data.InstanceUrl, authModelNEW.Data.AccessToken, authModelNEW.Data.ApiVersion);
                }
                else
                {
                    client = new ForceClient(authModel.InstanceUrl, authModel.AccessToken, authModel.ApiVersion);
                }

                newid = "";
                var t = Task.Run(async () =>
                {
                    var temp = await client.CreateAsync(objeto, data);
                    newid = temp.Id;
                });
                t.Wait();
                return new Response<string> { IsSuccess = true, Data = newid };
            }
            catch (Exception ex)
            {
                return new Response<string>
                {
                    IsException = true,
                    Message = ex.Message,
                    InnerException = ex.InnerException != null ? ex.InnerException.Message : ""
                };
            }
        }

        /// <summary>
        /// Creates the elements one after another inside a single task and discards the new ids.
        /// Nothing is caught, so the first failure stops the loop and Wait throws, while earlier
        /// records stay created.
        /// </summary>
        public static Response InsertarRegistros(string objeto, List<object> data)
        {
            var authModel = Autenticar();
            ForceClient client = new ForceClient(authModel.Data.InstanceUrl, authModel.Data.AccessToken, authModel.Data.ApiVersion);
            var t = Task.Run(async () =>
            {
                foreach (var item in data)
                {
                    await client.CreateAsync(objeto, item);
                }
            });
            t.Wait();
            return new Response { IsSuccess = true };
        }

        /// <summary>
        /// Returns the describe result as JSON in Value. Exceptions propagate from Wait.
        /// </summary>
        public static Response ObtenerCamposObjeto(string objeto)
        {
            var authModel = Autenticar();
            ForceClient client = new ForceClient(authModel.Data.InstanceUrl, authModel.Data.AccessToken, authModel.Data.ApiVersion);

            string objdescriptionRes = "";
            var t = Task.Run(async () =>
            {
                var objdescription = await client.DescribeAsync<object>(objeto);
                objdescriptionRes = JsonConvert.SerializeObject(objdescription);
            });
            t.Wait();
            return new Response { IsSuccess=true, Value= objdescriptionRes };
        }

        /// <summary>
        /// Each task is awaited before the next one starts, so the additions to listResp never
        /// overlap and keep input order. Value appends "|" after each JSON description, so two
        /// objects give "json1|json2|".
        /// </summary>
        public static Response<List<ObjectDescription>> ObtenerCamposObjetos(List<GlobalItem> objetos)
        {
            var authModel = Autenticar();
            ForceClient client = new ForceClient(authModel.Data.InstanceUrl, authModel.Data.AccessToken, authModel.Data.ApiVersion);

            string objdescriptionRes = "";
            var listResp = new List<ObjectDescription>();

            foreach (GlobalItem item in objetos)
            {
                var t = Task.Run(async () =>
                {
                    var objdescription = await client.DescribeAsync<ObjectDescription>(item.Name);
                    listResp.Add(objdescription);
                    objdescriptionRes = objdescriptionRes + JsonConvert.SerializeObject(objdescription) + "|";
                });
                t.Wait();
            }

            
            return new Response<List<ObjectDescription>> { Data= listResp,  IsSuccess = true, Value= objdescriptionRes };
        }



        #region Cosas internas
        /// <summary>
        /// Takes the first JSON array in document order, which for the Data shape is records, and
        /// builds one flat object per record. If there is no array, for example when records is
        /// null, First throws.
        /// </summary>
        private static DataTable Tabulate(string json)
        {
            var jsonLinq = JObject.Parse(json);

            // Find the first array using Linq
            var srcArray = jsonLinq.Descendants().Where(d => d is JArray).First();
            var trgArray = new JArray();
            foreach (JObject row in srcArray.Children<JObject>())
            {
                var cleanRow = new JObject();
                foreach (JProperty column in row.Properties())
                {
                    // Only include JValue types
                    if (column.Value is JValue)
                    {
                        cleanRow.Add(column.Name, column.Value);
                    }
                    else
                    {
                        // A nested object is flattened into prefixed columns rather than dropped.
                        // For example, "Account": {"attributes": {...}, "Name": "X"} becomes
                        // Account_Name = "X", and the attributes object yields nothing because
                        // only its url and type are scalar.
                        var extradata = GetExtraData(column.Name, column.Value);
                        foreach (var item in extradata)
                        {
                            // JObject.Add throws on a duplicate name, for example a row that
                            // already has an Account_Name column, and that exception reaches
                            // ObtenerSOQL's catch.
                            cleanRow.Add(item.Name, item.Value);
                        }
                    }
                }

                trgArray.Add(cleanRow);
            }

            return JsonConvert.DeserializeObject<DataTable>(trgArray.ToString());
        }

        /// <summary>
        /// Recurses into deeper objects using the child property's own name as the prefix, not the
        /// accumulated path. If converting the token to a JObject fails, the empty catch returns
        /// whatever pairs were gathered before the failure.
        /// </summary>
        private static List<ExtraData> GetExtraData(string name, JToken data)
        {
            List<ExtraData> res = new List<ExtraData>();
            try
            {


                var jsonLinq = data.Value<JObject>();
                foreach (JProperty column in jsonLinq.Properties())
                {
                    // Only include JValue types
                    if (column.Value is JValue)
                    {
                        if (column.Name != "url" && column.Name != "type")
                        {
                            // A scalar Name inside a property named Owner becomes Owner_Name.
                            res.Add(new ExtraData(name + "_" + column.Name, column.Value));
                        }
                    }
                    else
                    {
                        res.AddRange(GetExtraData(column.Name, column.Value));
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Mirrors the top level of a query page, and JSON keys with other names are dropped during
        /// the round trip.
        /// </summary>
        private class Data
        {
            

            public object nextRecordsUrl { get; set; }
            public int totalSize { get; set; }
            public bool done { get; set; }
            public List<object> records { get; set; }

        }

        private class ExtraData
        {
            public string Name { get; set; }
            public JToken Value { get; set; }

            public ExtraData(string name, JToken value)
            {
                Name = name;
                Value = value;
            }
        }
    }

    public class FilteredLookupInfo
    {
        public List<string> controllingFields { get; set; }
        public bool dependent { get; set; }
        public bool optionalFilter { get; set; }
    }

    public class SupportedScope
    {
        public string label { get; set; }
        public string name { get; set; }
    }


    public class Prueba
    {

    }
}
