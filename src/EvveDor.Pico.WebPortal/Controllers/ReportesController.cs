/*
 * Manages report records for the portal: creating them, editing their label, menu flags and query,
 * maintaining their parameters and per-user access entries, and showing or running the list view.
 * Each action creates its own CatalogosBiz for reads and writes. Every change to an existing
 * report, its parameters or its access first goes through PuedeModificar, which lets only the
 * report's owner or an administrator through and answers 403 to anyone else. Posted list forms
 * become name/value GlobalItems in ViewBag so the view can run the report with them.
 */
using EvveDor.Framework.Cloud;
using EvveDor.Pico.Biz;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using EvveDor.Pico.Entities;
using EvveDor.Framework;
using SqlKata.Execution;
using SqlKata.Compilers;
using SqlKata;

namespace EvveDor.Pico.WebPortal.Controllers
{
    public class ReportesController : Controller
    {

        // GET: Reportes
        public ActionResult Index()
        {
            return View();
        }
        
        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Nuevo(String Nombre,String Icono,String Tipo)
        {
            Reporte model = new Reporte();
            model.Id = Guid.NewGuid();
            model.Etiqueta = Nombre;
            // Etiqueta keeps the name as typed, while Nombre stores the NormText(true) form of it.
            model.Nombre = Nombre.NormText(true);
            model.Icono = Icono;

            // The owner is the signed-in user; that user's Id is a string, so an Id that is not a
            // Guid throws here.
            model.Propietario = Guid.Parse(Extensions.GetUserInformation(User.Identity).Id);
            model.FechaCreacion = DateTime.Now;
            model.FechaModificacion = DateTime.Now;
            model.Tipo = Tipo;
            model.EsDisponible = true;
            
            // Only LISTADO reports start with a placeholder query returning one row with a Reporte
            // column; other types start with no query.
            if (Tipo.Equals("LISTADO"))
            {
                model.Consulta = "Select 'OK' Reporte";
            }

            // Redirecting after the insert means a browser refresh does not post the form again.
            new CatalogosBiz().Insertar(model);
            return RedirectToAction("Index");
        }

        [Authorize]
        public ActionResult Detalle(string ID)
        {
            try
            {
                // An ID that is not a Guid, or any failure while loading, sends the user to
                // Home/Index instead of an error page.
                Guid reporteId = Guid.Parse(ID);
                var r1 = new CatalogosBiz().Obtener<Reporte>(reporteId);
                return View(r1.Data);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", "Home");
            }

        }
        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Detalle(Reporte model)
        {
            // The permission check uses the stored report, and only the fields copied below reach
            // it, so posted Propietario, Nombre, Tipo or dates are ignored.
            if (!PuedeModificar(model.Id)) return new HttpStatusCodeResult(403);
            CatalogosBiz bl = new CatalogosBiz();
            var r1 = bl.Obtener<Reporte>(model.Id);
            Reporte info = r1.Data;

            info.Etiqueta = model.Etiqueta;
            info.Icono = model.Icono;
            info.EnMenu = model.EnMenu;
            info.DisponibleConSesion = model.DisponibleConSesion;
            info.DisponibleSinSesion = model.DisponibleSinSesion;
            info.Consulta = model.Consulta;

            bl.Actualizar(info);

            // The report is read back after the update so the view shows what was stored, not the
            // posted model.
            r1 = bl.Obtener<Reporte>(model.Id);
            return View(r1.Data);
        }
        
        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult NuevoParametro(ReporteParam model) {
            if (!PuedeModificar(model.ReporteId)) return new HttpStatusCodeResult(403);
            model.Id = Guid.NewGuid();
            model.Propietario = Guid.Parse(Extensions.GetUserInformation(User.Identity).Id);
            model.FechaCreacion = DateTime.Now;
            model.FechaModificacion = DateTime.Now;
            model.Grupo = "General";
            // The parameter's internal name is derived from its label, as Nombre is for reports.
            model.Nombre = model.Etiqueta.NormText(true);
            // Required parameters get a default by control type: "getdate()" for FECHA_HORA and
            // "0" for the other listed types; any other type keeps the posted ValorDefault.
            if(model.EsRequerido == true)
            {
                switch ((TipoDatoControl)model.Tipo)
                {
                    case TipoDatoControl.TEXT:
                        model.ValorDefault = "0";
                        break;
                    case TipoDatoControl.Enum:
                        model.ValorDefault = "0";
                        break;
                    case TipoDatoControl.FECHA_HORA:
                        model.ValorDefault = "getdate()";
                        break;
                    case TipoDatoControl.Seleccion:
                        model.ValorDefault = "0";
                        break;
                    case TipoDatoControl.Collection:
                        model.ValorDefault = "0";
                        break;
                    case TipoDatoControl.SF_Object:
                        model.ValorDefault = "0";
                        break;
                }
            }

            new CatalogosBiz().Insertar(model);

            // Returns to the owning report's detail page, where the new parameter appears.
            return RedirectToAction("Detalle", new { ID = model.ReporteId });
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ModificarParametro(ReporteParam model)
        {
            CatalogosBiz bl = new CatalogosBiz();
            var r1 = bl.Obtener<ReporteParam>(model.Id);
            ReporteParam info = r1.Data;
            // The permission check uses the ReporteId stored on the parameter, and only Etiqueta,
            // Ayuda and Secuencia are copied onto it.
            if (!PuedeModificar(info.ReporteId)) return new HttpStatusCodeResult(403);

            info.Etiqueta = model.Etiqueta;
            info.Ayuda = model.Ayuda;
            info.Secuencia = model.Secuencia;

            bl.Actualizar(info);

            return RedirectToAction("Detalle", new { ID = model.ReporteId });
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EliminarParametro(Guid parametroId, Guid reporteId)
        {
            if (!PuedeModificar(reporteId)) return new HttpStatusCodeResult(403);
            CatalogosBiz bl = new CatalogosBiz();
            // Both Id and ReporteId must match, so a parameter Id that belongs to another report
            // deletes nothing.
            bl.Eliminar<ReporteParam>(x => x.Id == parametroId && x.ReporteId == reporteId);

            return RedirectToAction("Detalle", new { ID = reporteId });
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CambiarAcceso(Guid ReporteId,Guid UsuarioId,int Acceso)
        {
            if (!PuedeModificar(ReporteId)) return new HttpStatusCodeResult(403);
            try
            {
                CatalogosBiz bl = new CatalogosBiz();
                var r1 = bl.Obtener<UsuarioReporte>(x => x.ReporteId == ReporteId && x.UsuarioId == UsuarioId);
                if (r1.IsSuccess)
                {
                    UsuarioReporte info = r1.Data;
                    // An Acceso of -1 toggles the entry: 0 becomes 1, and any other value becomes
                    // 0 (for example, 2 becomes 0).
                    if (Acceso == -1)
                        info.Acceso = info.Acceso == 0 ? 1 : 0;
                    else
                    {
                        info.Acceso = Acceso;
                    }
                    bl.Actualizar(info);
                    
                }
                else
                {
                    // If no entry exists yet, one is created; a toggle request (-1) on a missing
                    // entry grants access 1.
                    UsuarioReporte info = new UsuarioReporte();
                    info.UsuarioId = UsuarioId;
                    info.ReporteId = ReporteId;
                    info.Acceso = Acceso == -1 ? 1 : Acceso;
                    info.Id = Guid.NewGuid();

                    bl.Insertar(info);
                }
                return RedirectToAction("Detalle", new { ID = ReporteId });
            }
            catch(Exception ex)
            {
                // Any failure here redirects to Index without a message.
                return RedirectToAction("Index");
            }
        }

        // Solo el propietario del reporte o un administrador lo modifican
        private bool PuedeModificar(Guid reporteId)
        {
            // A report that cannot be loaded gives null Data, so the result is false and callers
            // answer 403.
            var reporte = new CatalogosBiz().Obtener<Reporte>(reporteId).Data;
            var usuario = Extensions.GetUserInformation(User.Identity);
            return reporte != null && (usuario.EsAdministrador || reporte.Propietario == Guid.Parse(usuario.Id));
        }

        [Authorize]
        public ActionResult Listado(string ID)
        {
            try
            {
                Guid reporteId = Guid.Parse(ID);
                var r1 = new CatalogosBiz().Obtener<Reporte>(reporteId);
                return View(r1.Data);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index", "Home");
            }

        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Listado(FormCollection parametros)
        {
            try
            {
                List<GlobalItem> plist = new List<GlobalItem>();
                string rid = "";
                // The anti-forgery token is skipped, reporteId is taken out as the report key, and
                // fields holding the literal text "null" are dropped rather than passed as
                // parameters.
                foreach (string k in parametros.AllKeys)
                {
                    if (k.Equals("__RequestVerificationToken"))
                        continue;

                    if (k.Equals("reporteId"))
                        rid = parametros[k];
                    else
                    {
                        if(parametros[k].Equals("null") == false)
                            plist.Add(new GlobalItem { Name = k, Value = parametros[k] });
                    }
                }

                // If reporteId was not posted, rid stays "", Guid.Parse throws, and the user lands
                // on Home/Index.
                Guid reporteId = Guid.Parse(rid);
                var r1 = new CatalogosBiz().Obtener<Reporte>(reporteId);
                // Ejecutar tells the view to run the report with the collected parameters instead
                // of only showing the form.
                ViewBag.Ejecutar = true;
                ViewBag.Parametros = plist;

                return View(r1.Data);
            }

            catch (Exception ex)
            {
                return RedirectToAction("Index", "Home");
            }

        }
        
    }
}
