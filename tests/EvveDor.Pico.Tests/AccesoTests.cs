using System;
using System.Collections.Generic;
using System.Net;
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using Xunit;

namespace EvveDor.Pico.Tests
{
    // J1-J8 over HTTP on the running site
    public class AccesoTests
    {
        private static Guid NuevoUsuario(string uname, string clave, bool activo = true)
        {
            var id = Guid.NewGuid();
            new CatalogosBiz().Insertar(new Usuario { Id = id, Nombre = "Usuario " + uname, Uname = uname, Correo = uname + "@correo.test", TelMovil = "5550001111", EsActivo = activo, Perfil = new Guid("10000000-0000-0000-0000-000000000001"), FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now });
            new SistemaBiz().ReestablecerPasswd(id, clave);
            return id;
        }

        [Fact]
        public void LocalLogin()
        {
            var sitio = new Sitio();
            Assert.Contains("name=\"Clave\"", sitio.Get("/Acceso/Login").Content.ReadAsStringAsync().Result);
            var antes = new SistemaBiz().EjecutarSQL("select count(*) from Evento where Tipo = 'LOGIN'").Data.Rows[0][0];
            var r = sitio.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "Pico2026!" });
            Assert.Equal("/", Sitio.Destino(r));
            sitio.Get("/");
            Assert.Contains("Bienvenido", sitio.Ultima);
            Assert.Equal((int)antes + 1, new SistemaBiz().EjecutarSQL("select count(*) from Evento where Tipo = 'LOGIN'").Data.Rows[0][0]);

            var otro = new Sitio();
            otro.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "mala" }, "/Acceso/Login");
            Assert.Contains("Credenciales no válidas", otro.Ultima);
            NuevoUsuario("inactivo", "clave1", false);
            otro.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "inactivo", ["Clave"] = "clave1" }, "/Acceso/Login");
            Assert.Contains("Usuario no activo", otro.Ultima);

            Assert.Equal("/Acceso/Login?ReturnUrl=%2fAcceso%2fUsuarios", Sitio.Destino(otro.Get("/Acceso/Usuarios")).Replace("%2F", "%2f"));
            r = otro.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "Pico2026!", ["ReturnUrl"] = "/Acceso/Usuarios" }, "/Acceso/Login?ReturnUrl=%2FAcceso%2FUsuarios");
            Assert.Equal("/Acceso/Usuarios", Sitio.Destino(r));
            Assert.Equal(HttpStatusCode.OK, otro.Get("/Acceso/Usuarios").StatusCode);
            Assert.Contains("inactivo", otro.Ultima);
        }
    }
}
