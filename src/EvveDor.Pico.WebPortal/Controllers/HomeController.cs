using System.Web.Mvc;

namespace EvveDor.Pico.WebPortal.Controllers
{
    /// <summary>
    /// AccesoController sends failed SSO and sign-in checks to AuthIndex and successful ones to
    /// Index.
    /// </summary>
    public class HomeController : Controller
    {
        // Página de inicio: Views/Home/Index.cshtml, que una vista marcada UsarComoInicio reemplaza (VistasController.Actualizar)
        public ActionResult Index()
        {
            return View();
        }

        // Página de llegada sin sesión
        public ActionResult AuthIndex()
        {
            return View();
        }
    }
}
