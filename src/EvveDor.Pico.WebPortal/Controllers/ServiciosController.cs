/*
 * Serves JSON endpoints and form relays for the portal's dynamic pages. ObtenerListado builds a
 * value/label lookup query over a related object's table and runs it through SistemaBiz, while
 * ObtenerDatos and ObtenerConsulta run a named procedure or a query with posted name/value items.
 * ObtenerListaSeleccion maps stored selection entries to GlobalItems. ExecAPI renders a Razor view
 * from Views/Vistas against the request and Base64-decodes the output. Accion and AccionEx turn
 * form fields into GlobalItems, keep them in TempData and redirect to an action of the Vistas
 * controller. Most failures come back as a serialized Response carrying the exception message
 * rather than as an HTTP error.
 */
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using Newtonsoft.Json;
using System.IO;
using System.Web;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using System.Web.UI;

namespace EvveDor.Pico.WebPortal.Controllers
{
    public class ServiciosController : Controller
    {
        private IRazorEngineService _razorEngineService;

        /// <summary>
        /// ExecAPI resolves its template names under this Views folder in the application base
        /// directory.
        /// </summary>
        private static readonly string _conventionFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views");


        // Obtener Lista de Valores de un Objeto relacionado
        [HttpGet]
        public string ObtenerListado(Guid objeto, string texto,int items,Guid objetoProp,string recid,Guid uid)
        {
            CatalogosBiz cbiz = new CatalogosBiz();
            SistemaBiz sbiz = new SistemaBiz();

            // Ajustes por parametros especiales en propiedades...
            string where = "";
            string campos = "";
            try
            {
                // SentenciaRelacionados becomes the WHERE clause, with RECID replaced by recid
                // (quotes doubled, null taken as empty), and SentenciaCampos becomes the label
                // expression. If loading the property fails, both stay empty: the query has no
                // filter and uses the default label column.
                var rop = cbiz.Obtener<ObjetoProp>(objetoProp);
                where = rop.Data.SentenciaRelacionados != null ? " where " + rop.Data.SentenciaRelacionados.Replace("RECID", (recid ?? "").Replace("'", "''")) : "";
                campos = (rop.Data.SentenciaCampos??"");
            }
            catch(Exception ex)
            {
            }

            // Consultar el Objeto
            var ros = cbiz.Obtener<Objeto>(objeto);
            var o = ros.Data;

            String SQL = "";

            // Escapar comillas del texto de busqueda
            string textoSql = texto.Replace("'", "''");

            // Objects with UsaNombre use Nombre as the default label column; all others use Folio.
            if (o.UsaNombre)
            {
                // With items 10, no campos and texto "ab", the query is: select * from ( select
                // top 10 THIS.Id [value], THIS.Nombre [label] from <table> THIS ) qy where
                // qy.label like '%ab%' order by qy.label. TOP is added only when campos is empty
                // and items is nonzero, and it applies in the inner query, before the label
                // filter. A texto of "*" drops the filter.
                SQL = "select * from ( select " + (string.IsNullOrEmpty(campos) ? (items == 0 ? "" : " top " + items.ToString()) + " THIS.Id [value], THIS.Nombre [label] " : " THIS.Id [value], " + campos + " [label] ") + " from " + o.Nombre +
                          (" THIS " + where) + " ) qy  " + (texto.Trim().Equals("*") ? "" : " where qy.label like '%" + textoSql + "%' ") + "    order by qy.label ";
            }
            else
            {
                SQL = "select * from ( select " + (string.IsNullOrEmpty(campos) ? (items == 0 ? "" : " top " + items.ToString()) + " THIS.Id [value], THIS.Folio [label] " : " THIS.Id [value], " + campos + " [label] ") + " from " + o.Nombre +
                          (" THIS " + where) + " ) qy  " + (texto.Trim().Equals("*") ? "" : " where qy.label like '%" + textoSql + "%' ") + "    order by qy.label ";
            }

            // Reemplazar valores dinamicos en el SQL
            SQL = SQL.Replace("UID", uid.ToString());
            SQL = SQL.Replace("TODAY", DateTime.Now.ToString("yyyy-MM-dd"));
            SQL = SQL.Replace("YESTERDAY", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            SQL = SQL.Replace("WORD", textoSql);
            SQL = SQL.Replace("RECNAME", "dbo.NombrePorId" );

            // A missing OLS_DEBUG setting counts as false; a value that is not a boolean makes
            // Convert.ToBoolean throw, and this line sits outside any try.
            bool debug = Convert.ToBoolean(ConfigurationManager.AppSettings["OLS_DEBUG"] ?? "false");
            if (debug)
            {
                try
                {
                    // When LOG_PATH is unset, logs go to LOGS under the application root; each
                    // statement goes to a file named by the current time, and write errors are
                    // ignored.
                    String path = ConfigurationManager.AppSettings["LOG_PATH"] ?? System.Web.HttpRuntime.AppDomainAppPath + "\\LOGS\\";
                    System.IO.File.WriteAllText(path + DateTime.Now.ToString("yyyyMMddhhmmsszzz") + ".log", SQL);
                }
                catch (Exception ex)
                {
                }
            }

            var rs = sbiz.EjecutarSQL(SQL);

            // The SistemaBiz response, success or failure, is serialized as it is.
            return JsonConvert.SerializeObject(rs);
        }

        // Obtener Datos de un SP generico
        [Authorize]
        [HttpPost]
        public string ObtenerDatos(String Accion, List<GlobalItem> Parametros)
        {
            try
            {
                SistemaBiz bl = new SistemaBiz();
                // A null Parametros list throws on ToArray; the catch turns that into a Response
                // with the message.
                var r1 = bl.EjecutarSP(Accion, Parametros.ToArray());
                return JsonConvert.SerializeObject(r1);
                
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new Response() {  Message = ex.Message, InnerException = ex.InnerException?.Message });
            }
        }

        // Obtener Datos mediante una consulta (Solo registrados!)
        [Authorize]
        [HttpPost]
        public string ObtenerConsulta(String Consulta, List<GlobalItem> Parametros)
        {
            try
            {
                SistemaBiz bl = new SistemaBiz();
                var r1 = bl.EjecutarSQL(Consulta, Parametros.ToArray());
                return JsonConvert.SerializeObject(r1);
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new Response() { Message = ex.Message, InnerException = ex.InnerException?.Message });
            }
        }

        // Obtener Lista del Collection
        [Authorize]
        [HttpPost]
        public string ObtenerListaSeleccion(String Propiedad)
        {
            try
            {
                // Propiedad must be a Guid string; otherwise the catch returns the parse error as
                // a Response.
                Guid propId = Guid.Parse(Propiedad);

                // Ejecutar Consulta
                var r1 = new CatalogosBiz().ObtenerLista<ListaSeleccion>(x => x.ObjetoPropId == propId);
                var lis = new List<GlobalItem>();
                if (r1.IsSuccess)
                {
                    foreach (var l in r1.Data)
                    {
                        // Each entry's Nombre and Valor become the item's name and value, and its
                        // Id and Secuencia are carried in Id and Tag.
                        var gli = new GlobalItem(l.Nombre, l.Valor);
                        gli.Id = l.Id;
                        gli.Tag = l.Secuencia;
                        lis.Add(gli);
                    }

                    var r2 = new Response<List<GlobalItem>>();
                    r2.IsSuccess = true;
                    r2.Data = lis;
                    return JsonConvert.SerializeObject(r2);
                }
               // When the lookup fails, the original failed response is serialized.
               return JsonConvert.SerializeObject(r1);            

            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new Response() { Message = ex.Message, InnerException = ex.InnerException?.Message });
            }
        }

        // Reenvio de llamadas Api a la nube
        [HttpPost]
        public string ExecAPI(Request request)
        {
            try
            {
                string folder = "Vistas";
                // GetFileName keeps only the last path segment of the posted view, so the template
                // is always looked up directly in Views/Vistas.
                string vista = Path.GetFileName(request.View);
                
                // Ejecutar Accion
                string getResult = "@EvveDor.Pico.WebPortal.HtmlHelpers.CreateApiResponse(resultado)";
                var config = new TemplateServiceConfiguration
                {


                    TemplateManager = new DelegateTemplateManager(controllerAndAction =>
                    {
                        // The template key is "Vistas/<view>.cshtml", combined with the Views
                        // folder to get the file read from disk.
                        var path = Path.Combine(_conventionFolderPath, controllerAndAction);
                        var text = System.IO.File.ReadAllText(path);
                        text += getResult;
                        return text;
                    }),
                    DisableTempFileLocking = true,
                    CachingProvider = new DefaultCachingProvider(t => { }),
                };

                var template = folder + '/' + vista + ".cshtml";
                string ret;
                using (var tpls = RazorEngineService.Create(config))
                {
                    // The request's runtime type serves as the template's model type.
                    ret = tpls.RunCompile(template, request.GetType(), request);
                }

                // Line breaks are removed from the rendered text before Base64 decoding.
                ret = ret.Replace("\n", "");
                ret = ret.Replace("\r", "");
                ret = ret.Base64Decode();
                return ret;
            }
            catch (Exception ex)
            {
                // Failures here set IsException, unlike the other endpoints, which set only
                // Message.
                return JsonConvert.SerializeObject(new Response() { IsException = true, Message = ex.Message });
            }
        }

        // Enviar Notificacion
        [Authorize]
        [HttpPost]
        public string EnviarNotificacion(String Destino,String Asunto,String Texto,String Token)
        {
            try
            {
                // The sender display name is fixed, and IsSuccess carries the send result.
                var r1 = Helper.SendEmail("Notificaciones PICo", Asunto, Texto, Destino, "");
                return JsonConvert.SerializeObject(new Response() { IsSuccess = r1 });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new Response() { Message = ex.Message, InnerException = ex.InnerException?.Message });
            }
        }

        //      /Servicios/AccionEx
        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult AccionEx(FormCollection valores)
        {
            String vista = valores["Vista"];

            ViewBag.Action = valores["Action"];
            ViewBag.Controller = valores["Controller"];
            
            
            List<GlobalItem> plist = new List<GlobalItem>();
            foreach (string k in valores.AllKeys)
            {
                // Unlike Accion, this loop does not skip Vista, so the view name also appears in
                // the list.
                if ((k.Equals("Action")) || (k.Equals("Controller")) || (k.Equals("__RequestVerificationToken")))
                    continue;

                // Fields holding the literal text "null" become items with a name and no value,
                // whereas Listado in ReportesController drops them.
                if(valores[k].Equals("null"))
                    plist.Add(new GlobalItem { Name = k });
                else
                {
                    plist.Add(new GlobalItem { Name = k, Value = valores[k] });
                }
            }

            // TempData keeps the list for the next request, the action reached by the redirect.
            TempData["Data"] = plist;

            return RedirectToAction(vista, "Vistas");
        }

        //      /Servicios/Accion
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Accion(FormCollection valores)
        {
            String vista = valores["Vista"];

            // Action and Controller go into TempData here, so, like Data, they are available to
            // the action reached by the redirect.
            TempData["Action"] = valores["Action"];
            TempData["Controller"] = valores["Controller"];

            List<GlobalItem> plist = new List<GlobalItem>();
            foreach (string k in valores.AllKeys)
            {
                if ((k.Equals("Vista")) || (k.Equals("Action")) || (k.Equals("Controller")) || (k.Equals("__RequestVerificationToken")))
                    continue;

                if (valores[k].Equals("null"))
                    plist.Add(new GlobalItem { Name = k });
                else
                {
                    plist.Add(new GlobalItem { Name = k, Value = valores[k] });
                }
            }

            TempData["Data"] = plist;

            // Vista names the action on the Vistas controller; its key is skipped above, so it is
            // not in the list.
            return RedirectToAction(vista, "Vistas");
        }
    }
}
