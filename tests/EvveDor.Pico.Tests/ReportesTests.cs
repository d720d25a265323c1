/*
 * Drives report management through the logged-in site. It creates a report, edits its details, and
 * adds, changes and removes parameters. It also checks that a user who is neither owner nor
 * administrator is refused, and runs a report that takes a parameter. Crear posts the new-report
 * form and reads the stored row back by label, and Parametros reads a report's parameters straight
 * from the database, so each step is checked in storage and not only in the returned page. Posts
 * first fetch the page that carries the anti-forgery token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using Xunit;

namespace EvveDor.Pico.Tests
{
    // Reports administration and report runs over HTTP on the running site
    public class ReportesTests
    {
        private static Reporte Crear(Sitio sitio, string etiqueta)
        {
            // A successful create redirects to the report list. The row is then found by its
            // label, which is unique per call.
            Assert.Equal("/Reportes", Sitio.Destino(sitio.Post("/Reportes/Nuevo", new Dictionary<string, string> { ["Nombre"] = etiqueta, ["Icono"] = "fa-list", ["Tipo"] = "LISTADO" }, "/Reportes")));
            return new CatalogosBiz().Obtener<Reporte>(x => x.Etiqueta == etiqueta).Data;
        }

        private static List<ReporteParam> Parametros(Guid reporte) => new CatalogosBiz().ObtenerLista<ReporteParam>(x => x.ReporteId == reporte).Data;

        [Fact]
        public void ReportsAdministration()
        {
            var sitio = new Sitio().Login();
            var etiqueta = "Ventas " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var reporte = Crear(sitio, etiqueta);
            // A new report starts with a default query.
            Assert.Equal("Select 'OK' Reporte", reporte.Consulta);
            Assert.Contains(reporte.Nombre, sitio.Get("/Reportes").Content.ReadAsStringAsync().Result);

            var detalle = "/Reportes/Detalle/" + reporte.Id;
            // DisponibleSinSesion is not posted, and the reload shows it stored as false.
            sitio.Post("/Reportes/Detalle", new Dictionary<string, string> { ["Id"] = reporte.Id.ToString(), ["Etiqueta"] = "Ventas del mes", ["Icono"] = "fa-money", ["EnMenu"] = "true", ["DisponibleConSesion"] = "true", ["Consulta"] = "select 1 Uno" }, detalle);
            reporte = new CatalogosBiz().Obtener<Reporte>(reporte.Id).Data;
            Assert.Equal(new object[] { "Ventas del mes", "fa-money", true, true, false, "select 1 Uno" }, new object[] { reporte.Etiqueta, reporte.Icono, reporte.EnMenu, reporte.DisponibleConSesion, reporte.DisponibleSinSesion, reporte.Consulta });
            // A fresh Sitio has no session cookie, so the detail page redirects to login.
            Assert.StartsWith("/Acceso/Login", Sitio.Destino(new Sitio().Get(detalle)));

            // Tipo 2 gets getdate() as its default and Tipo 0 gets none. The stored Nombre drops
            // spaces and accents, so Fecha de alta becomes Fechadealta and Región becomes Region.
            Assert.Equal(detalle, Sitio.Destino(sitio.Post("/Reportes/NuevoParametro", new Dictionary<string, string> { ["ReporteId"] = reporte.Id.ToString(), ["Etiqueta"] = "Fecha de alta", ["Tipo"] = "2", ["EsRequerido"] = "true" }, detalle)));
            sitio.Post("/Reportes/NuevoParametro", new Dictionary<string, string> { ["ReporteId"] = reporte.Id.ToString(), ["Etiqueta"] = "Región", ["Tipo"] = "0" }, detalle);
            var fecha = Parametros(reporte.Id).Single(p => p.Nombre == "Fechadealta");
            Assert.Equal("getdate()", fecha.ValorDefault);
            Assert.Null(Parametros(reporte.Id).Single(p => p.Nombre == "Region").ValorDefault);
            sitio.Get(detalle);
            Assert.Contains("Fechadealta", sitio.Ultima);

            // Secuencia arrives as the text 5 and is stored as the integer 5.
            sitio.Post("/Reportes/ModificarParametro", new Dictionary<string, string> { ["Id"] = fecha.Id.ToString(), ["ReporteId"] = reporte.Id.ToString(), ["Etiqueta"] = "Alta", ["Ayuda"] = "Desde", ["Secuencia"] = "5" }, detalle);
            fecha = new CatalogosBiz().Obtener<ReporteParam>(fecha.Id).Data;
            Assert.Equal(new object[] { "Alta", "Desde", 5 }, new object[] { fecha.Etiqueta, fecha.Ayuda, fecha.Secuencia });
            sitio.Post("/Reportes/EliminarParametro", new Dictionary<string, string> { ["parametroId"] = fecha.Id.ToString(), ["reporteId"] = reporte.Id.ToString() }, detalle);
            Assert.Equal(new[] { "Region" }, Parametros(reporte.Id).Select(p => p.Nombre));

            // Another user, neither owner nor administrator, changes nothing of the report
            var uname = "ajeno" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // NuevoUsuario returns the new user's id, which is used below to prove that no access
            // row was written for them.
            var ajenoId = AccesoTests.NuevoUsuario(uname, "clave4");
            var ajeno = new Sitio().Login(uname, "clave4");
            var region = Parametros(reporte.Id).Single();
            // All three posts must come back 403. The unchanged query, the one remaining parameter
            // and the absent access row show that nothing was written.
            Assert.Equal(HttpStatusCode.Forbidden, ajeno.Post("/Reportes/Detalle", new Dictionary<string, string> { ["Id"] = reporte.Id.ToString(), ["Etiqueta"] = "Otra", ["Consulta"] = "select 2 Dos" }, detalle).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, ajeno.Post("/Reportes/EliminarParametro", new Dictionary<string, string> { ["parametroId"] = region.Id.ToString(), ["reporteId"] = reporte.Id.ToString() }, detalle).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, ajeno.Post("/Reportes/CambiarAcceso", new Dictionary<string, string> { ["ReporteId"] = reporte.Id.ToString(), ["UsuarioId"] = ajenoId.ToString(), ["Acceso"] = "3" }, detalle).StatusCode);
            Assert.Equal("select 1 Uno", new CatalogosBiz().Obtener<Reporte>(reporte.Id).Data.Consulta);
            Assert.Single(Parametros(reporte.Id));
            Assert.False(new CatalogosBiz().Obtener<UsuarioReporte>(x => x.ReporteId == reporte.Id && x.UsuarioId == ajenoId).IsSuccess);

            // Sets the admin user's access on this report and returns the stored level.
            int Acceso(string valor)
            {
                sitio.Post("/Reportes/CambiarAcceso", new Dictionary<string, string> { ["ReporteId"] = reporte.Id.ToString(), ["UsuarioId"] = Guid.Empty.ToString(), ["Acceso"] = valor }, detalle);
                return new CatalogosBiz().Obtener<UsuarioReporte>(x => x.ReporteId == reporte.Id && x.UsuarioId == Guid.Empty).Data.Acceso;
            }
            Assert.Equal(0, Acceso("0"));
            // The value -1 toggles the level, turning the 0 just stored into 1. A plain 3 is
            // stored as given.
            Assert.Equal(1, Acceso("-1"));
            Assert.Equal(3, Acceso("3"));
            // A toggle for a user without an access row gives access 1
            sitio.Post("/Reportes/CambiarAcceso", new Dictionary<string, string> { ["ReporteId"] = reporte.Id.ToString(), ["UsuarioId"] = ajenoId.ToString(), ["Acceso"] = "-1" }, detalle);
            Assert.Equal(1, new CatalogosBiz().Obtener<UsuarioReporte>(x => x.ReporteId == reporte.Id && x.UsuarioId == ajenoId).Data.Acceso);
        }

        [Fact]
        public void ReportRun()
        {
            var sistema = new SistemaBiz();
            var tabla = "Productos" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Uses a fresh table per run, filled with parameterised inserts. The report query
            // filters it through @Categoria, which matches the stored name of the Categoría
            // parameter.
            sistema.EjecutarSQL("CREATE TABLE dbo." + tabla + " (Nombre nvarchar(50) NULL, Categoria nvarchar(20) NULL)");
            foreach (var (nombre, categoria) in new[] { ("Manzana", "fruta"), ("Pera", "fruta"), ("Lechuga", "verdura") })
                sistema.EjecutarSQL("insert into " + tabla + " (Nombre, Categoria) values (@n, @c)", new GlobalItem("n", nombre), new GlobalItem("c", categoria));

            var sitio = new Sitio().Login();
            var reporte = Crear(sitio, "Productos " + Guid.NewGuid().ToString("N").Substring(0, 6));
            sitio.Post("/Reportes/Detalle", new Dictionary<string, string> { ["Id"] = reporte.Id.ToString(), ["Etiqueta"] = "Productos", ["Consulta"] = "select Nombre from " + tabla + " where Categoria = @Categoria order by Nombre" }, "/Reportes/Detalle/" + reporte.Id);
            sitio.Post("/Reportes/NuevoParametro", new Dictionary<string, string> { ["ReporteId"] = reporte.Id.ToString(), ["Etiqueta"] = "Categoría", ["Tipo"] = "0" }, "/Reportes/Detalle/" + reporte.Id);

            // Loading the run page leaves its anti-forgery token in Ultima, and the next post
            // reuses it because it names no token page.
            sitio.Get("/Reportes/Listado/" + reporte.Id);
            Assert.Contains("name=\"Categoria\"", sitio.Ultima);
            sitio.Post("/Reportes/Listado", new Dictionary<string, string> { ["reporteId"] = reporte.Id.ToString(), ["Categoria"] = "fruta" });
            // Only the two fruit rows come back, in the query's order.
            Assert.Contains("<td>Manzana</td>", sitio.Ultima);
            Assert.Contains("<td>Pera</td>", sitio.Ultima);
            Assert.DoesNotContain("Lechuga", sitio.Ultima);

            reporte = new CatalogosBiz().Obtener<Reporte>(reporte.Id).Data;
            // The query is changed straight in the database to one that fails. The database's
            // error text is expected on the result page.
            reporte.Consulta = "select Nombre from NoHayTabla";
            new CatalogosBiz().Actualizar(reporte);
            sitio.Get("/Reportes/Listado/" + reporte.Id);
            sitio.Post("/Reportes/Listado", new Dictionary<string, string> { ["reporteId"] = reporte.Id.ToString(), ["Categoria"] = "fruta" });
            Assert.Contains("no such table: NoHayTabla", sitio.Ultima);
        }
    }
}
