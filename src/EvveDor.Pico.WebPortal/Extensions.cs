/*
 * Maps the claims of the signed-in identity onto a LoginModel.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using EvveDor.Pico.WebPortal.Models;

namespace EvveDor.Pico.WebPortal
{
    public static class Extensions
    {
        // El usuario de la sesión, leído de los claims con que AccesoController.IdentitySignin lo firmó
        public static LoginModel GetUserInformation(this IIdentity identity)
        {
            // An identity without claims gets an empty claim set, so every field is null and
            // EsAdministrador is false.
            var claims = identity as ClaimsIdentity ?? new ClaimsIdentity();
            string Valor(string tipo) => claims.FindFirst(tipo)?.Value;
            return new LoginModel
            {
                Id = Valor("UsuarioId") ?? Valor(ClaimTypes.NameIdentifier),
                PerfilId = Valor("PerfilId"),
                NombreCompleto = Valor(ClaimTypes.Name),
                Usuario = Valor(ClaimTypes.Email),
                UserName = Valor(ClaimTypes.Email),
                EsAdministrador = bool.TryParse(Valor("EsAdministrador"), out var admin) && admin,
                TipoLogin = Valor("Tipo"),
            };
        }
    }
}
