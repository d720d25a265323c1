/*
 * Manages user-defined Razor pages stored as Vista records: it creates them from a template chosen
 * by type, edits their settings and source, and writes that source out as .cshtml files under the
 * application's Views folders. Each write goes to the database through CatalogosBiz first, and the
 * file is written only when that call reports success, prefixed with SqlKata, System.Data and
 * EvveDor.Framework using directives. Per-user and per-profile access levels live in UsuarioVista
 * and PerfilVista rows, which CambiarAcceso sets and HandleUnknownAction reads.
 * HandleUnknownAction serves any URL segment that matches no action as the view of the same name.
 */
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http.Cors;
using System.Web.Mvc;
using static EvveDor.Pico.WebPortal.Extensions;

namespace EvveDor.Pico.WebPortal.Controllers
{
    public class VistasController : Controller
    {
        [Authorize]
        public ActionResult Index()
        {

            return View();
        }

        /// <summary>
        /// Returns a fixed JSON success response and changes no state; unlike the other actions it
        /// carries no [Authorize].
        /// </summary>
        public string CacheUpdate()
        {
            return JsonConvert.SerializeObject(new Response() { IsSuccess = true });
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Nuevo(string Nombre,
            string Icono,
            string Tipo)
        {
            // Etiqueta keeps the name as typed, while Nombre holds the normalized form, which
            // becomes the .cshtml file name and the segment matched by HandleUnknownAction.
            var view = new Vista();
            view.Id = Guid.NewGuid();
            view.Etiqueta = Nombre;
            view.Nombre = Helper.NormText(Nombre, true);
            view.Icono = Icono;
            // The owner comes from the signed-in user's Id; Guid.Parse throws if it is not a Guid,
            // and nothing in this action catches that.
            view.Propietario = Guid.Parse(this.User.Identity.GetUserInformation().Id);
            view.FechaCreacion = DateTime.Now;
            view.FechaModificacion = DateTime.Now;
            view.Tipo = Tipo;
            view.EsDisponible = true;

            // Tipo selects the starting template; a null Tipo throws here, and an unmatched value
            // leaves Contenido null, so the file written below is empty.
            if (Tipo.Equals("VISTA"))
            {
                // The title is spliced into the markup exactly as the user typed it, not in its
                // normalized form.
                view.Contenido =
    @"
@using EvveDor.Framework
@{ }
<div class=""default-container""> 

    <div class=""card shadow""> 
        <div class=""card-body""> 
            <button class=""btn btn-success""><i class=""fa fa-window-maximize""></i></button> 
            &nbsp;&nbsp;<span>" + Nombre + @"</span> 
        </div> 
    </div> 
    <br> 
    <a class=""btn btn-primary"" href =""/"" ><i class=""fa fa-caret-left""></i>&nbsp; Regresar </a><br> 
    <br> 
    <div class=""card shadow""> 
        <div class=""card-body""> 
        </div> 
    </div> 
</div> ";

            }
            else if (Tipo.Equals("ACCION"))
            {
                // The ACCION template reads an optional List<GlobalItem> from TempData["Data"] and
                // swallows any cast error.
                view.Contenido =
    @"
@using EvveDor.Framework
@{
    //Lista de parámetros de entrada
    List<GlobalItem> lista = null;  
    try 
    {  
        if (TempData[""Data""] != null) 
        { 
            lista = (List<GlobalItem>)TempData[""Data""]; 
        }



    } 
    catch(Exception ex) 
    {
        
    }
}
<div class=""default-container""> 
      
    <div class=""card shadow""> 
        <div class=""card-body""> 
            <button class=""btn btn-success""><i class=""fa fa-window-maximize""></i></button> 
            &nbsp;&nbsp;<span>" + Nombre + @"</span> 
        </div> 
    </div> 
    <br> 
    <a class=""btn btn-primary"" href =""/"" ><i class=""fa fa-caret-left""></i>&nbsp; Regresar </a><br> 
    <br> 
    <div class=""card shadow""> 
        <div class=""card-body""> 
        </div> 
    </div> 
</div> ";
            }
            else if (Tipo.Equals("API"))
            {
                // The API template only builds a JSON string in resultado, wrapping any exception
                // as a Response with IsException and the message.
                view.Contenido =
    @"
@using EvveDor.Framework
@model EvveDor.Framework.Request 
@{ 
    string resultado = """";  
    try 
    {  
        //string parametro01 = Model.Parameters.FirstOrDefault(x => x.Name.Equals(""PARAMETRO01"")).Value; 

        resultado = Newtonsoft.Json.JsonConvert.SerializeObject(new Response() { IsSuccess = true }); 

    } catch(Exception ex) 
    { 
        resultado = Newtonsoft.Json.JsonConvert.SerializeObject(new Response() { IsException = true, Message = ex.Message }); 
    }  
  
}
@functions
{
    //Ingresar las clases y métodos complementarios en este bloque 

}";

            }
            else if (Tipo.Equals("APIEX"))
            {
                // The APIEX template reads PARAMETRO01 through FirstOrDefault(...).Value, so a
                // missing parameter throws and lands in the template's own catch, which returns
                // the error JSON.
                view.Contenido =
    @"
@using EvveDor.Framework
@model EvveDor.Framework.Request 
@{ 
    string resultado = """";  
    try 
    {  
        string parametro01 = Model.Parameters.FirstOrDefault(x => x.Name.Equals(""PARAMETRO01"")).Value; 
  
        // Escriba su funcionalidad principal aquí
  
  
        // Genere el resultado en formato JSON
        resultado = Newtonsoft.Json.JsonConvert.SerializeObject(new EvveDor.Framework.Response() { IsSuccess = true });
  
    } 
    catch(Exception ex) 
    { 
        resultado = Newtonsoft.Json.JsonConvert.SerializeObject(new EvveDor.Framework.Response() { IsException = true, Message = ex.Message }); 
    }  

}
@functions
{ 
    //Código complementario: métodos, clases, enums, etc

}";
            }
            else if (Tipo.Equals("TASK"))
            {
                // The TASK template is an empty code block plus an @functions block, with no
                // markup.
                view.Contenido =
    @"
@using EvveDor.Framework
@{
    //Ingresar la funcionalidad en este bloque

}

@functions
{
    //Ingresar las clases y métodos complementarios en este bloque 

}";
            }

            // The record is inserted first; the file is written only if the insert succeeds, so a
            // failed insert leaves no orphan .cshtml.
            var biz = new CatalogosBiz();
            var resp = biz.Insertar(view);
            if (resp.IsSuccess)
            {
                // New records always go to Views/Vistas; the Objetos and Home locations are chosen
                // only by Actualizar and Regenerar.
                var compositeName = view.Nombre + ".cshtml";
                var newPath = Path.Combine(Server.MapPath("~/Views/Vistas"), compositeName);
                System.IO.File.WriteAllText(newPath,
    string.IsNullOrEmpty(view.Contenido) ? "" :
    @"@using SqlKata;
@using System.Data;
@using EvveDor.Framework;
" + view.Contenido);
            }
            // The redirect happens whether or not the insert succeeded, so a failure is not shown
            // to the user.
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Any exception, including a malformed ID that Guid.Parse rejects, sends the user back to
        /// Index.
        /// </summary>
        [Authorize]
        public ActionResult Detalle(string ID)
        {
            try
            {
                Guid id = Guid.Parse(ID);
                var biz = new CatalogosBiz();
                var resp = biz.Obtener<Vista>(x => x.Id == id);
                return View(resp.Data);
            }
            catch (Exception)
            {
                return RedirectToAction("Index");
            }
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Detalle(Vista model)
        {
            if (model.UsarComoInicio)
            {
                // The start-page flag is cleared on every Vista row before saving, so the edited
                // record ends up as the only one that this action marks.
                new SistemaBiz().EjecutarSQL("update Vista set UsarComoInicio = 0");
            }

            var biz = new CatalogosBiz();
            var resp = biz.Obtener<Vista>(model.Id);

            // The stored record is updated field by field instead of saving the posted model, so
            // Contenido, Nombre, Tipo and other fields that are not copied keep their stored
            // values.
            Vista view = resp.Data;
            view.Etiqueta = model.Etiqueta;
            // TASK records take only scheduling fields: the active flag, date and hour window,
            // frequency in minutes, and one flag per weekday. Other types take menu and visibility
            // settings.
            if (view.Tipo.Equals("TASK"))
            {
                //Parámetros de tareas
                view.Activa = model.Activa;
                view.FechaInicioEjecucion = model.FechaInicioEjecucion;
                view.FechaFinEjecucion = model.FechaFinEjecucion;
                view.HoraInicioEjecucion = model.HoraInicioEjecucion;
                view.HoraFinEjecucion = model.HoraFinEjecucion;
                view.FrecuenciaMinutos = model.FrecuenciaMinutos;
                view.Lu = model.Lu;
                view.Ma = model.Ma;
                view.Mi = model.Mi;
                view.Ju = model.Ju;
                view.Vi = model.Vi;
                view.Sa = model.Sa;
                view.Do = model.Do;
            }
            else
            {
                view.Icono = model.Icono;
                view.EnMenu = model.EnMenu;
                view.DisponibleConSesion = model.DisponibleConSesion;
                view.DisponibleSinSesion = model.DisponibleSinSesion;
                view.UsarComoInicio = model.UsarComoInicio;
            }

            // The result of Actualizar is ignored, and the record is reloaded so that the page
            // shows what is actually stored.
            biz.Actualizar(view);
            resp = biz.Obtener<Vista>(model.Id);
            return View(resp.Data);
        }

        /// <summary>
        /// Same lookup and fallback as the GET Detalle, rendering the Configuracion view.
        /// </summary>
        [Authorize]
        public ActionResult Configuracion(string ID)
        {
            try
            {
                Guid id = Guid.Parse(ID);
                var biz = new CatalogosBiz();
                var resp = biz.Obtener<Vista>(x => x.Id == id);
                return View(resp.Data);
            }
            catch (Exception)
            {
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Same lookup and fallback as the GET Detalle, rendering the Construccion view.
        /// </summary>
        [Authorize]
        public ActionResult Construccion(string ID)
        {
            try
            {
                Guid id = Guid.Parse(ID);
                var biz = new CatalogosBiz();
                var resp = biz.Obtener<Vista>(x => x.Id == id);
                return View(resp.Data);
            }
            catch (Exception)
            {
                return RedirectToAction("Index");
            }
        }

        [Authorize]
        [HttpPost]
        [ValidateInput(false)]
        [ValidateAntiForgeryToken]
        public ActionResult Actualizar(string Id, string Contenido)
        {
            try
            {
                Guid id = Guid.Parse(Id);
                var bizCat = new CatalogosBiz();
                var respCat = bizCat.Obtener<Vista>(x => x.Id == id);
                Vista view = respCat.Data;
                view.Contenido = Contenido;
                var resp = new CatalogosBiz().Actualizar(view);
                if (resp.IsSuccess)
                {
                    var compositeName = view.Nombre + ".cshtml";
                    var newPath = Path.Combine(Server.MapPath("~/Views/Vistas"), compositeName);                    
                    // The target file is chosen by precedence: a record with ObjetoId goes to
                    // Views/Objetos/<Nombre>.cshtml; otherwise a start page overwrites
                    // Views/Home/Index.cshtml; otherwise it goes to Views/Vistas. A record with
                    // both ObjetoId and UsarComoInicio therefore goes to Objetos.
                    if (view.ObjetoId.HasValue)
                    {
                        newPath = Path.Combine(Server.MapPath("~/Views/Objetos"), compositeName);
                    }
                    else if (view.UsarComoInicio)
                    {
                        newPath = Path.Combine(Server.MapPath("~/Views/Home"), "Index.cshtml");
                    }
                    // Empty content produces an empty file without the using header; otherwise the
                    // three directives are prepended to the stored source.
                    System.IO.File.WriteAllText(newPath,
    string.IsNullOrEmpty(Contenido) ? "" :
    @"@using SqlKata;
@using System.Data;
@using EvveDor.Framework;
" + Contenido, Encoding.UTF8);

                    // Object-bound pages return to the Configuracion page of the Objetos
                    // controller, and standalone pages return to this controller's Configuracion.
                    if (view.ObjetoId.HasValue)
                    {
                        return RedirectToAction("Configuracion", "Objetos", new { ID = view.ObjetoId });
                    }
                    return RedirectToAction("Configuracion", "Vistas", new { ID = view.Id });
                }
                return RedirectToAction("Index");
            }
            catch (Exception e)
            {
                // Parse, lookup and file-write failures all end on Index, without any message.
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Acceso -1 means toggle. An existing level of 0 becomes 1 and any other level becomes 0,
        /// so a stored 2 toggles to 0, and a new row created with -1 starts at 1. Other values are
        /// stored as given. UsuarioId takes precedence over PerfilId, and if neither is given
        /// nothing changes.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize]
        public ActionResult CambiarAcceso(Guid VistaId, Guid? UsuarioId, Guid? PerfilId, int Acceso)
        {
            try
            {
                var biz = new CatalogosBiz();
                if (UsuarioId.HasValue)
                {
                    var respUsuario = biz.Obtener<UsuarioVista>(x => x.VistaId == VistaId && x.UsuarioId == UsuarioId);
                    // A lookup that does not succeed is treated as "no row yet", and a new row
                    // with a fresh Id is inserted.
                    if (respUsuario.IsSuccess)
                    {
                        var usuarioVista = respUsuario.Data;
                        if (Acceso == -1)
                        {
                            usuarioVista.Acceso = usuarioVista.Acceso == 0 ? 1 : 0;
                        }
                        else
                        {
                            usuarioVista.Acceso = Acceso;
                        }

                        biz.Actualizar(usuarioVista);
                    }
                    else
                    {
                        var usuarioVista = new UsuarioVista();
                        usuarioVista.UsuarioId = UsuarioId.Value;
                        usuarioVista.VistaId = VistaId;
                        usuarioVista.Acceso = Acceso == -1 ? 1 : Acceso;
                        usuarioVista.Id = Guid.NewGuid();
                        biz.Insertar(usuarioVista);
                    }
                }
                else if (PerfilId.HasValue)
                {
                    // Profile rows follow the same toggle and insert rules as user rows.
                    var respPerfil = biz.Obtener<PerfilVista>(x => x.VistaId == VistaId && x.PerfilId == PerfilId);
                    if (respPerfil.IsSuccess)
                    {
                        var perfilVista = respPerfil.Data;
                        if (Acceso == -1)
                        {
                            perfilVista.Acceso = perfilVista.Acceso == 0 ? 1 : 0;
                        }
                        else
                        {
                            perfilVista.Acceso = Acceso;
                        }

                        biz.Actualizar(perfilVista);
                    }
                    else
                    {
                        var perfilVista = new PerfilVista();
                        perfilVista.PerfilId = PerfilId.Value;
                        perfilVista.VistaId = VistaId;
                        perfilVista.Acceso = Acceso == -1 ? 1 : Acceso;
                        perfilVista.Id = Guid.NewGuid();
                        biz.Insertar(perfilVista);
                    }
                }
                return RedirectToAction("Detalle", new { ID = VistaId });
            }
            catch (Exception)
            {
                return RedirectToAction("Index");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize]
        public ActionResult Regenerar()
        {
            try
            {
                var biz = new CatalogosBiz();
                // Every record whose Tipo is not "VS" is rewritten from its stored content, using
                // the same path precedence as Actualizar.
                var respVistas = biz.ObtenerLista<Vista>(x => x.Tipo != "VS");
                if (respVistas.IsSuccess)
                {
                    foreach (var vista in respVistas.Data)
                    {
                        var contenido = vista.Contenido;
                        var compositeName = vista.Nombre + ".cshtml";
                        var newPath = Path.Combine(Server.MapPath("~/Views/Vistas"), compositeName);
                        if (vista.ObjetoId.HasValue)
                        {
                            newPath = Path.Combine(Server.MapPath("~/Views/Objetos"), compositeName);
                        }
                        else if (vista.UsarComoInicio)
                        {
                            // If several records are flagged as start page, each overwrites
                            // Home/Index.cshtml in turn, and the last one written wins.
                            newPath = Path.Combine(Server.MapPath("~/Views/Home"), "Index.cshtml");
                        }
                        System.IO.File.WriteAllText(newPath,
    string.IsNullOrEmpty(contenido) ? "" :
    @"@using SqlKata;
@using System.Data;
@using EvveDor.Framework;
" + contenido, Encoding.UTF8);
                    }
                }
                return RedirectToAction("Index");
            }
            catch (Exception)
            {
                // An exception stops the loop partway through; files written before it stay as
                // they are.
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// MVC calls this when no action method matches, and actionName is looked up as a Vista's
        /// Nombre, so each generated page is reachable at /Vistas/&lt;Nombre&gt;.
        /// </summary>
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        protected override void HandleUnknownAction(string actionName)
        {
            //Este método lo que hace es "recibir" cualquier URL posible, es decir es un hack
            int acceso = 0;
            var biz = new CatalogosBiz();
            try
            {
                var resp = biz.Obtener<Vista>(x => x.Nombre == actionName);
                // Together these two checks redirect an anonymous visitor to login unless the page
                // is marked DisponibleSinSesion. The redirect passes false so the request is not
                // aborted, and the return that follows ends the handling.
                if (!resp.Data.DisponibleSinSesion || User.Identity.IsAuthenticated)
                {
                    if (!User.Identity.IsAuthenticated)
                    {
                        //Redirijo al login con ReturnURL
                        { Response.Redirect("/Acceso/Login?ReturnUrl=%2FVistas%2F"+ actionName, false); return; }
                    }
                }

                // The access level comes from the user's own row first, and the profile row is
                // consulted only when that level is 0 or no row exists. A user row of 0 with a
                // profile row of 2 gives 2, and anonymous visitors stay at 0.
                if (User.Identity.IsAuthenticated)
                {
                    Guid uid = Guid.Parse(this.User.Identity.GetUserInformation().Id);
                    Guid pid = Guid.Parse(this.User.Identity.GetUserInformation().PerfilId);
                    var respUserVista = biz.Obtener<UsuarioVista>(x => x.VistaId.Equals(resp.Data.Id) && x.UsuarioId.Equals(uid));
                    if (respUserVista.IsSuccess && respUserVista.Data != null)
                    {
                        acceso = respUserVista.Data.Acceso;
                    }
                    if (acceso == 0)
                    {
                        var respPerfilVista = biz.Obtener<PerfilVista>(x => x.VistaId.Equals(resp.Data.Id) && x.PerfilId.Equals(pid));
                        if (respPerfilVista.IsSuccess && respPerfilVista.Data != null)
                        {
                            acceso = respPerfilVista.Data.Acceso;
                        }

                    }
                }
                // Every query-string pair is copied into a GlobalItem list and handed to the
                // rendered view through TempData, along with the access level.
                List<GlobalItem> lista = new List<GlobalItem>();
                foreach (var key in Request.QueryString.Keys)
                {
                    lista.Add(new GlobalItem(key.ToString(), Request.QueryString[key.ToString()]));
                }

                base.TempData["DataQuery"] = lista;
                base.TempData["AccessLevel"] = acceso;
                // The action returns void, so the view is executed directly against the response
                // rather than returned as a result.
                View(actionName).ExecuteResult(ControllerContext);
            }
            catch (Exception e)
            {
                // Any failure, including a name that matches no view, is written to the Logs table
                // with the action name and exception message, and the user is then sent to the
                // home page.
                biz.Insertar("Logs", Guid.Empty,
                    new GlobalItem("Nombre", actionName),
                    new GlobalItem("Proceso", actionName),
                    new GlobalItem("Data", e.Message));
                Response.Redirect("/Home/Index");
            }

        }

    }
}
