/*
 * Loads one Objeto by the Guid given as ID and shows its configuration view; any exception, such
 * as from a missing or malformed ID, redirects to Vistas/Index.
 */
using System;
using System.Web.Mvc;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;

namespace EvveDor.Pico.WebPortal.Controllers
{
    public class ObjetosController : Controller
    {
        [Authorize]
        public ActionResult Configuracion(string ID)
        {
            try
            {
                var resp = new CatalogosBiz().Obtener<Objeto>(Guid.Parse(ID));
                return View(resp.Data);
            }
            catch (Exception)
            {
                return RedirectToAction("Index", "Vistas");
            }
        }
    }
}
