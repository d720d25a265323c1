/*
 * Drives sign-in, sign-out, single sign-on, external-provider, account and password pages through
 * Sitio clients. It checks the path Sitio.Destino gives for each response, the page text in
 * Sitio.Ultima, and the rows the Biz classes read back. NuevoUsuario is the shared setup: it
 * inserts an active or inactive Usuario and then sets its password, so a test can sign in as that
 * user. Each new Sitio starts without a session, which the second clients in LocalLogin and
 * ExternalProviders rely on. DomainIsAppended sets a Dominio value through Sitio.Ajustes and
 * passes null in finally, so later tests run without it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using Xunit;

namespace EvveDor.Pico.Tests
{
    // Sign-in, sign-out, account, passwords, users and home pages over HTTP on the running site
    public class AccesoTests
    {
        internal static Guid NuevoUsuario(string uname, string clave, bool activo = true)
        {
            var id = Guid.NewGuid();
            new CatalogosBiz().Insertar(new Usuario { Id = id, Nombre = "Usuario " + uname, Uname = uname, Correo = uname + "@correo.test", TelMovil = "5550001111", EsActivo = activo, Perfil = new Guid("10000000-0000-0000-0000-000000000001"), FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now });
            // The password is set by Id through SistemaBiz after the row is inserted, not as a
            // field of the new Usuario.
            new SistemaBiz().ReestablecerPasswd(id, clave);
            return id;
        }

        [Fact]
        public void LocalLogin()
        {
            var sitio = new Sitio();
            Assert.Contains("name=\"Clave\"", sitio.Get("/Acceso/Login").Content.ReadAsStringAsync().Result);
            // Counting LOGIN events before and after checks that one successful sign-in adds
            // exactly one event; the count comes back as an int, hence the cast.
            var antes = new SistemaBiz().EjecutarSQL("select count(*) from Evento where Tipo = 'LOGIN'").Data.Rows[0][0];
            var r = sitio.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "Pico2026!" });
            Assert.Equal("/", Sitio.Destino(r));
            sitio.Get("/");
            Assert.Contains("Bienvenido", sitio.Ultima);
            Assert.Equal((int)antes + 1, new SistemaBiz().EjecutarSQL("select count(*) from Evento where Tipo = 'LOGIN'").Data.Rows[0][0]);

            var otro = new Sitio();
            // A separate client keeps these failed attempts out of the session that sitio now
            // holds.
            otro.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "mala" }, "/Acceso/Login");
            Assert.Contains("Credenciales no válidas", otro.Ultima);
            // An inactive user with the right password gets its own message, not the
            // wrong-credentials one.
            NuevoUsuario("inactivo", "clave1", false);
            otro.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "inactivo", ["Clave"] = "clave1" }, "/Acceso/Login");
            Assert.Contains("Usuario no activo", otro.Ultima);

            // A signed-out request to a protected page is sent to the login with its path as
            // ReturnUrl. The Replace accepts either case of the escape, so %2FAcceso%2FUsuarios
            // and %2fAcceso%2fUsuarios both compare equal.
            Assert.Equal("/Acceso/Login?ReturnUrl=%2fAcceso%2fUsuarios", Sitio.Destino(otro.Get("/Acceso/Usuarios")).Replace("%2F", "%2f"));
            r = otro.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "Pico2026!", ["ReturnUrl"] = "/Acceso/Usuarios" }, "/Acceso/Login?ReturnUrl=%2FAcceso%2FUsuarios");
            Assert.Equal("/Acceso/Usuarios", Sitio.Destino(r));
            Assert.Equal(HttpStatusCode.OK, otro.Get("/Acceso/Usuarios").StatusCode);
            Assert.Contains("inactivo", otro.Ultima);
        }
    
        [Fact]
        public void DomainIsAppended()
        {
            NuevoUsuario("dom@pico.test", "clave2");
            try
            {
                Sitio.Ajustes("<add key=\"Dominio\" value=\"Pico.Test\" />");
                var sitio = new Sitio();
                var r = sitio.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "Dom", ["Clave"] = "clave2" }, "/Acceso/Login");
                Assert.Equal("/", Sitio.Destino(r));
            }
            finally
            {
                Sitio.Ajustes(null);
            }
        }

        [Fact]
        public void LogoutAndHomePages()
        {
            var sitio = new Sitio().Login();
            // After logout the same client is sent to the login for the account page, so the
            // session is gone.
            Assert.Equal("/", Sitio.Destino(sitio.Get("/Acceso/Logout")));
            Assert.StartsWith("/Acceso/Login?ReturnUrl=", Sitio.Destino(sitio.Get("/Acceso/ConfigurarCuenta")));
            Assert.Equal(HttpStatusCode.OK, sitio.Get("/Home/Index").StatusCode);
            Assert.DoesNotContain("Bienvenido", sitio.Ultima);
            // The signed-in home page still answers 200 when signed out, showing a sign-in prompt
            // instead of redirecting.
            Assert.Equal(HttpStatusCode.OK, sitio.Get("/Home/AuthIndex").StatusCode);
            Assert.Contains("Inicie sesión", sitio.Ultima);
        }

        [Fact]
        public void SingleSignOn()
        {
            var id = Guid.NewGuid();
            // The token is twelve fixed characters followed by base64 of pipe-separated fields.
            // The test expects the first field to become the user Id and the third to become
            // Nombre.
            string Token(string nombre) => "ABCDEFGHIJKL" + Convert.ToBase64String(Encoding.UTF8.GetBytes(id + "|sso@correo.test|" + nombre + "|x|false|y|sso"));
            var sitio = new Sitio();
            Assert.Equal("/", Sitio.Destino(sitio.Get("/Acceso/SSO/" + Token("Nuevo SSO"))));
            sitio.Get("/");
            Assert.Contains("Nuevo SSO", sitio.Ultima);
            Assert.Equal("sso", new CatalogosBiz().Obtener<Usuario>(id).Data.Uname);

            // A second sign-on with the same Id updates the existing user's Nombre.
            Assert.Equal("/", Sitio.Destino(new Sitio().Get("/Acceso/SSO/" + Token("Nombre Cambiado"))));
            Assert.Equal("Nombre Cambiado", new CatalogosBiz().Obtener<Usuario>(id).Data.Nombre);
            // A payload that is not valid base64 sends the client to AuthIndex instead of signing
            // in.
            Assert.Equal("/Home/AuthIndex", Sitio.Destino(new Sitio().Get("/Acceso/SSO/ABCDEFGHIJKLnobase64")));
        }

        [Fact]
        public void ExternalProviders()
        {
            var sitio = new Sitio();
            // The provider step is served by the site under /signin-external, so the test posts a
            // name and mail there to complete it.
            var pagina = Sitio.Destino(sitio.Get("/Acceso/ExternalLogin?provider=Google"));
            Assert.StartsWith("/signin-external?provider=Google", pagina);
            var r = sitio.Post(pagina, new Dictionary<string, string> { ["name"] = "Ana Google", ["email"] = "ana@gmail.test" }, pagina);
            Assert.Equal("/Acceso/ExternalLoginCallback", Sitio.Destino(r));
            // The callback creates the user and signs in; the stored mail gets a provider-named
            // prefix and an underscore.
            Assert.Equal("/", Sitio.Destino(sitio.Get("/Acceso/ExternalLoginCallback")));
            var usuario = new CatalogosBiz().Obtener<Usuario>(x => x.Correo == "Google_ana@gmail.test").Data;
            Assert.StartsWith("7", usuario.Id.ToString());
            sitio.Get("/");
            Assert.Contains(">Ana Google<", sitio.Ultima);
            Assert.Equal("/", Sitio.Destino(sitio.Get("/Acceso/Externo")));
            Assert.Equal("/", Sitio.Destino(sitio.Get("/Acceso/MS")));

            var microsoft = new Sitio();
            // SignIn goes through the OpenIdConnect provider, which uses a different mail prefix.
            pagina = Sitio.Destino(microsoft.Get("/Acceso/SignIn"));
            Assert.StartsWith("/signin-external?provider=OpenIdConnect", pagina);
            microsoft.Post(pagina, new Dictionary<string, string> { ["name"] = "Luis", ["email"] = "luis@outlook.test" }, pagina);
            Assert.Equal("/", Sitio.Destino(microsoft.Get("/Acceso/ExternalLoginCallback")));
            Assert.True(new CatalogosBiz().Obtener<Usuario>(x => x.Correo == "Outlook_luis@outlook.test").IsSuccess);

            // Without an external sign-in the callback goes back to the login; a local session gets SignOut from MS
            Assert.Equal("/Acceso/Login", Sitio.Destino(new Sitio().Get("/Acceso/ExternalLoginCallback")));
            Assert.Equal("/Acceso/SignOut", Sitio.Destino(new Sitio().Login().Get("/Acceso/MS")));
        }

        [Fact]
        public void AccountAvatar()
        {
            var id = NuevoUsuario("avatar", "clave3");
            var sitio = new Sitio().Login("avatar", "clave3");
            sitio.Get("/Acceso/ConfigurarCuenta");
            Assert.Contains("Usuario avatar", sitio.Ultima);
            // Subir reads a fresh antiforgery token from the account page and posts the PNG with
            // the user Id as a multipart form. It returns the stored avatar without its
            // 22-character data:image/png;base64, prefix.
            string Subir(Bitmap imagen)
            {
                var ms = new MemoryStream();
                imagen.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                var token = System.Text.RegularExpressions.Regex.Match(sitio.Get("/Acceso/ConfigurarCuenta").Content.ReadAsStringAsync().Result, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
                var archivo = new ByteArrayContent(ms.ToArray());
                archivo.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
                var form = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" }, { new StringContent(id.ToString()), "hdnUsuarioId" }, { archivo, "file", "a.png" } };
                sitio.Send(new HttpRequestMessage(HttpMethod.Post, "/Acceso/ActualizarAvatar") { Content = form });
                Assert.Contains("/Acceso/ConfigurarCuenta", sitio.Ultima);
                var avatar = new CatalogosBiz().Obtener<Usuario>(id).Data.Avatar;
                Assert.StartsWith("data:image/png;base64,", avatar);
                return avatar.Substring(22);
            }
            var chica = new Bitmap(10, 10);
            var ms0 = new MemoryStream();
            chica.Save(ms0, System.Drawing.Imaging.ImageFormat.Png);
            // A 10x10 image is stored as the same PNG bytes the test encodes, so small images are
            // kept unchanged.
            Assert.Equal(Convert.ToBase64String(ms0.ToArray()), Subir(chica));

            // Random pixels from a fixed seed give the same 400x200 image on each run. It comes
            // back scaled to 96x48, which keeps its 2:1 ratio of width to height.
            var grande = new Bitmap(400, 200);
            var azar = new Random(1);
            for (int x = 0; x < 400; x++) for (int y = 0; y < 200; y++) grande.SetPixel(x, y, Color.FromArgb(azar.Next(256), azar.Next(256), azar.Next(256)));
            var escalada = new Bitmap(new MemoryStream(Convert.FromBase64String(Subir(grande))));
            Assert.Equal(96, escalada.Width);
            Assert.Equal(48, escalada.Height);
        }

        [Fact]
        public void PasswordRecoveryAndChange()
        {
            NuevoUsuario("olvido", "vieja");
            var sitio = new Sitio();
            // Recovery is requested with the mail in upper case, so the lookup is expected to
            // ignore case. The new password is taken from the last SMS entry the test downloads,
            // after the message's fixed prefix.
            sitio.Post("/Acceso/RecuperarPasswd", new Dictionary<string, string> { ["Correo"] = "OLVIDO@correo.test" }, "/Acceso/Login");
            var sms = JArray.Parse(new WebClient().DownloadString("http://127.0.0.1:8090/sms")).Last;
            Assert.Equal("5550001111", (string)sms["telefono"]);
            var nueva = ((string)sms["mensaje"]).Replace("Tu clave de acceso es: ", "");
            new Sitio().Login("olvido", nueva);

            sitio.Get("/Acceso/Login");
            // The test reads the unknown-mail error on the login page loaded after the POST.
            sitio.Post("/Acceso/RecuperarPasswd", new Dictionary<string, string> { ["Correo"] = "nadie@correo.test" });
            sitio.Get("/Acceso/Login");
            Assert.Contains("Hubo un error. Valide el correo ingresado", sitio.Ultima);

            var sesion = new Sitio().Login("olvido", nueva);
            sesion.Get("/Acceso/ConfigurarCuenta");
            // Two different values must not change the password, so signing in with the recovered
            // one is expected to still work.
            sesion.Post("/Acceso/CambiarClaveAcceso", new Dictionary<string, string> { ["passwd01"] = "otra1", ["passwd02"] = "otra2" });
            new Sitio().Login("olvido", nueva);
            sesion.Get("/Acceso/ConfigurarCuenta");
            sesion.Post("/Acceso/CambiarClaveAcceso", new Dictionary<string, string> { ["passwd01"] = "nueva1", ["passwd02"] = "nueva1" });
            new Sitio().Login("olvido", "nueva1");
        }
    }
}
