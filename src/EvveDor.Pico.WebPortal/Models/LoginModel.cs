/*
 * Mutable user record that implements ASP.NET Identity's IUser. Id and UserName are the members
 * that interface uses, and the remaining strings and two flags ride along without any logic.
 */
using System.Web;

namespace EvveDor.Pico.WebPortal.Models
{
    public class LoginModel : Microsoft.AspNet.Identity.IUser
    {
        public string Id { get; set; }
        public string Usuario { get; set; }
        public string Clave { get; set; }
        public string NombreCompleto { get; set; }

        public string SuscripcionId { get; set; }
        public string PerfilId { get; set; }
        public string NumeroSuscripcion { get; set; }
        public string RegId { get; set; }
        public string ReturnUrl { get; set; }

        public bool EsComprador { get; set; }
        public bool EsAdministrador { get; set; }

        public string TipoLogin { get; set; }



        /// <summary>
        /// Kept separately from Usuario; nothing here keeps the two values in step.
        /// </summary>
        public string UserName { get; set; }
    }
}
