/*
 * Tests the view builder end to end through the logged-in site. It creates every view type, saves
 * content into generated .cshtml files under the site root, and sets access by user and by
 * profile. It also covers a view used as the home page, views tied to an object, dynamic pages and
 * actions fed through TempData, API views called through ExecAPI, notifications and the JSON data
 * services. Nueva and Contenido are the shared steps: Nueva posts the create form and reads the
 * Vista back by label, and Contenido saves content and expects the redirect to the configuration
 * page. Files and rows shared with other tests, such as the home page, are restored in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvveDor.Pico.Tests
{
    // Views administration, dynamic pages, actions, data services, API views and notifications over HTTP on the running site
    public class VistasTests
    {
        /// <summary>
        /// The site root on disk, where the generated view files are checked.
        /// </summary>
        private static readonly string Sitio_ = Sitio.Raiz;

        /// <summary>
        /// Internal, so other test classes can create views too. The label is unique per call, so
        /// the lookup by Etiqueta finds the row just made.
        /// </summary>
        internal static Vista Nueva(Sitio sitio, string tipo, string nombre)
        {
            var r = sitio.Post("/Vistas/Nuevo", new Dictionary<string, string> { ["Nombre"] = nombre, ["Icono"] = "fa-x", ["Tipo"] = tipo }, "/Vistas");
            Assert.Equal("/Vistas", Sitio.Destino(r));
            return new CatalogosBiz().Obtener<Vista>(x => x.Etiqueta == nombre).Data;
        }

        private static void Contenido(Sitio sitio, Vista vista, string contenido)
        {
            // The saved content is written into the view's .cshtml file, which later checks read
            // straight from disk.
            var r = sitio.Post("/Vistas/Actualizar", new Dictionary<string, string> { ["Id"] = vista.Id.ToString(), ["Contenido"] = contenido }, "/Vistas/Configuracion/" + vista.Id);
            Assert.Equal("/Vistas/Configuracion/" + vista.Id, Sitio.Destino(r));
        }

        [Fact]
        public void ViewsAdministration()
        {
            var sitio = new Sitio().Login();
            var sufijo = Guid.NewGuid().ToString("N").Substring(0, 6);
            foreach (var tipo in new[] { "VISTA", "ACCION", "API", "APIEX", "TASK" })
            {
                var vista = Nueva(sitio, tipo, "Prueba " + tipo + " Ñ" + sufijo);
                // The stored Nombre drops spaces and turns Ñ into N. For example, Prueba API
                // Ñabc123 becomes PruebaAPINabc123.
                Assert.Equal("Prueba" + tipo + "N" + sufijo, vista.Nombre);
                Assert.True(File.Exists(Sitio_ + "Views/Vistas/" + vista.Nombre + ".cshtml"));
            }
            sitio.Get("/Vistas");
            Assert.Contains("PruebaTASKN" + sufijo, sitio.Ultima);

            var nombreTarea = "PruebaTASKN" + sufijo;
            var tarea = new CatalogosBiz().Obtener<Vista>(x => x.Nombre == nombreTarea).Data;
            // Lu is the only weekday flag posted, so Ma stays false. The text 08:15:00 is stored
            // as a TimeSpan and 30 as minutes.
            sitio.Post("/Vistas/Detalle", new Dictionary<string, string> { ["Id"] = tarea.Id.ToString(), ["Etiqueta"] = "Tarea", ["Activa"] = "true", ["HoraInicioEjecucion"] = "08:15:00", ["FrecuenciaMinutos"] = "30", ["Lu"] = "true" }, "/Vistas/Detalle/" + tarea.Id);
            tarea = new CatalogosBiz().Obtener<Vista>(tarea.Id).Data;
            Assert.True(tarea.Activa && tarea.Lu && !tarea.Ma);
            Assert.Equal(new TimeSpan(8, 15, 0), tarea.HoraInicioEjecucion);
            Assert.Equal(30, tarea.FrecuenciaMinutos);

            var nombrePagina = "PruebaVISTAN" + sufijo;
            var vistaPagina = new CatalogosBiz().Obtener<Vista>(x => x.Nombre == nombrePagina).Data;
            sitio.Post("/Vistas/Detalle", new Dictionary<string, string> { ["Id"] = vistaPagina.Id.ToString(), ["Etiqueta"] = "Página", ["EnMenu"] = "true", ["DisponibleConSesion"] = "true" }, "/Vistas/Detalle/" + vistaPagina.Id);
            Assert.True(new CatalogosBiz().Obtener<Vista>(vistaPagina.Id).Data.EnMenu);
            Assert.Contains("PruebaVISTAN" + sufijo, sitio.Get("/Vistas/Configuracion/" + vistaPagina.Id).Content.ReadAsStringAsync().Result);
            Assert.Contains("PruebaVISTAN" + sufijo, sitio.Get("/Vistas/Construccion/" + vistaPagina.Id).Content.ReadAsStringAsync().Result);

            // This Razor content queries the admin user's name. It is only written to the file
            // here and is compiled when the page is first requested at the end of the test.
            Contenido(sitio, vistaPagina, "@{ DataTable t = VHelper.GetQueryData(new Query(\"Usuario\").Where(\"Uname\", \"admin\").Select(\"Nombre\")).Data; }<p id=\"contenido\">Hola " + sufijo + " @t.Rows[0][\"Nombre\"]</p>");
            Assert.Contains("Hola " + sufijo, File.ReadAllText(Sitio_ + "Views/Vistas/" + vistaPagina.Nombre + ".cshtml"));

            var usuario = new CatalogosBiz().Obtener<Usuario>(Guid.Empty).Data;
            Cambiar(sitio, vistaPagina.Id, "UsuarioId", Guid.Empty, "3");
            Assert.Equal(3, new CatalogosBiz().Obtener<UsuarioVista>(x => x.VistaId == vistaPagina.Id && x.UsuarioId == usuario.Id).Data.Acceso);
            // The value -1 toggles access. For the user it turns 3 into 0, for a profile it turns
            // 0 into 1, and a profile with no row yet also gets 1.
            Cambiar(sitio, vistaPagina.Id, "UsuarioId", Guid.Empty, "-1");
            Assert.Equal(0, new CatalogosBiz().Obtener<UsuarioVista>(x => x.VistaId == vistaPagina.Id && x.UsuarioId == usuario.Id).Data.Acceso);
            var perfil = new Guid("10000000-0000-0000-0000-000000000000");
            Cambiar(sitio, vistaPagina.Id, "PerfilId", perfil, "0");
            Cambiar(sitio, vistaPagina.Id, "PerfilId", perfil, "-1");
            Assert.Equal(1, new CatalogosBiz().Obtener<PerfilVista>(x => x.VistaId == vistaPagina.Id && x.PerfilId == perfil).Data.Acceso);
            var perfilUsuario = new Guid("10000000-0000-0000-0000-000000000001");
            Cambiar(sitio, vistaPagina.Id, "PerfilId", perfilUsuario, "-1");
            Assert.Equal(1, new CatalogosBiz().Obtener<PerfilVista>(x => x.VistaId == vistaPagina.Id && x.PerfilId == perfilUsuario).Data.Acceso);

            File.Delete(Sitio_ + "Views/Vistas/" + vistaPagina.Nombre + ".cshtml");
            // After the file is deleted, Regenerar must rewrite it from the content stored in the
            // database.
            Assert.Equal("/Vistas", Sitio.Destino(sitio.Post("/Vistas/Regenerar", new Dictionary<string, string>(), "/Vistas")));
            Assert.Contains("Hola " + sufijo, File.ReadAllText(Sitio_ + "Views/Vistas/" + vistaPagina.Nombre + ".cshtml"));
            // First request of the page: the regenerated file compiles
            Assert.Contains("Hola " + sufijo + " Administrador", sitio.Get("/Vistas/" + vistaPagina.Nombre).Content.ReadAsStringAsync().Result);
            // CacheUpdate answers with success even without a session.
            Assert.Contains("IsSuccess\":true", new Sitio().Get("/Vistas/CacheUpdate").Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// campo chooses whether id is a user or a profile. Each change must redirect back to the
        /// view's detail page.
        /// </summary>
        private static void Cambiar(Sitio sitio, Guid vista, string campo, Guid id, string acceso)
        {
            var r = sitio.Post("/Vistas/CambiarAcceso", new Dictionary<string, string> { ["VistaId"] = vista.ToString(), [campo] = id.ToString(), ["Acceso"] = acceso }, "/Vistas/Detalle/" + vista);
            Assert.Equal("/Vistas/Detalle/" + vista, Sitio.Destino(r));
        }

        [Fact]
        public void HomePageAndObjectViews()
        {
            var sitio = new Sitio().Login();
            var inicio = Sitio_ + "Views/Home/Index.cshtml";
            // The home view file is read first and written back in finally, and every
            // UsarComoInicio flag is cleared, so later tests see the default home page.
            var original = File.ReadAllText(inicio);
            try
            {
                var vista = Nueva(sitio, "VISTA", "Inicio " + Guid.NewGuid().ToString("N").Substring(0, 6));
                sitio.Post("/Vistas/Detalle", new Dictionary<string, string> { ["Id"] = vista.Id.ToString(), ["Etiqueta"] = "Inicio", ["UsarComoInicio"] = "true" }, "/Vistas/Detalle/" + vista.Id);
                Contenido(sitio, vista, "<p>Portada propia</p>");
                // The host hears of the rewritten Index.cshtml asynchronously: ask again for a few seconds.
                sitio.Get("/");
                var espera = System.Diagnostics.Stopwatch.StartNew();
                // Polls every 250 ms for at most 5 seconds, about 20 requests, before the final
                // assertion.
                while (!sitio.Ultima.Contains("Portada propia") && espera.Elapsed.TotalSeconds < 5)
                {
                    System.Threading.Thread.Sleep(250);
                    sitio.Get("/");
                }
                Assert.Contains("Portada propia", sitio.Ultima);
            }
            finally
            {
                File.WriteAllText(inicio, original);
                new SistemaBiz().EjecutarSQL("update Vista set UsarComoInicio = 0");
            }

            // For a view tied to the Logs object, saving content redirects to the object's
            // configuration page and writes the file under Views/Objetos instead of Views/Vistas.
            var objeto = new CatalogosBiz().Obtener<Objeto>(x => x.Nombre == "Logs").Data;
            var deObjeto = Nueva(sitio, "VISTA", "De objeto " + Guid.NewGuid().ToString("N").Substring(0, 6));
            deObjeto.ObjetoId = objeto.Id;
            new CatalogosBiz().Actualizar(deObjeto);
            var r = sitio.Post("/Vistas/Actualizar", new Dictionary<string, string> { ["Id"] = deObjeto.Id.ToString(), ["Contenido"] = "<p>lista</p>" }, "/Vistas/Configuracion/" + deObjeto.Id);
            Assert.Equal("/Objetos/Configuracion/" + objeto.Id, Sitio.Destino(r));
            Assert.True(File.Exists(Sitio_ + "Views/Objetos/" + deObjeto.Nombre + ".cshtml"));
            Assert.Contains(deObjeto.Nombre, sitio.Get("/Objetos/Configuracion/" + objeto.Id).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void DynamicPagesAndActions()
        {
            var sitio = new Sitio().Login();
            var vista = Nueva(sitio, "VISTA", "Dinamica " + Guid.NewGuid().ToString("N").Substring(0, 6));
            // The page prints the AccessLevel from TempData and each DataQuery item, so the query
            // string color=rojo shows up as one item.
            Contenido(sitio, vista, "@{ var datos = (List<GlobalItem>)TempData[\"DataQuery\"]; }<p>nivel=@TempData[\"AccessLevel\"]</p>@foreach (var d in datos) { <p>@d.Name=@d.Value</p> }");
            // Profile access 2 gives level 2. The user access 4 set next then shows as level 4.
            sitio.Post("/Vistas/CambiarAcceso", new Dictionary<string, string> { ["VistaId"] = vista.Id.ToString(), ["PerfilId"] = "10000000-0000-0000-0000-000000000000", ["Acceso"] = "2" }, "/Vistas/Detalle/" + vista.Id);
            sitio.Get("/Vistas/" + vista.Nombre + "?color=rojo");
            Assert.Contains("nivel=2", sitio.Ultima);
            Assert.Contains("color=rojo", sitio.Ultima);
            sitio.Post("/Vistas/CambiarAcceso", new Dictionary<string, string> { ["VistaId"] = vista.Id.ToString(), ["UsuarioId"] = Guid.Empty.ToString(), ["Acceso"] = "4" }, "/Vistas/Detalle/" + vista.Id);
            Assert.Contains("nivel=4", sitio.Get("/Vistas/" + vista.Nombre).Content.ReadAsStringAsync().Result);

            // Neither available with nor without session: an anonymous visitor goes to the login too
            Assert.Equal("/Acceso/Login?ReturnUrl=%2FVistas%2F" + vista.Nombre, Sitio.Destino(new Sitio().Get("/Vistas/" + vista.Nombre)));
            // The flag is set straight in the database, and an anonymous visitor is still sent to
            // login.
            vista.DisponibleConSesion = true;
            new CatalogosBiz().Actualizar(vista);
            Assert.Equal("/Acceso/Login?ReturnUrl=%2FVistas%2F" + vista.Nombre, Sitio.Destino(new Sitio().Get("/Vistas/" + vista.Nombre)));

            var desconocida = "NoExiste" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // An unknown view name sends the signed-in user to the home page and writes exactly
            // one Logs row with that name.
            Assert.Equal("/Home/Index", Sitio.Destino(sitio.Get("/Vistas/" + desconocida)));
            Assert.Equal(1, new SistemaBiz().EjecutarSQL("select count(*) from Logs where Nombre = @n", new EvveDor.Framework.GlobalItem("n", desconocida)).Data.Rows[0][0]);

            var accion = Nueva(sitio, "ACCION", "Accion " + Guid.NewGuid().ToString("N").Substring(0, 6));
            // The action view prints each item of TempData Data, which the service posts below
            // fill.
            Contenido(sitio, accion, "@{ var lista = (List<GlobalItem>)TempData[\"Data\"]; }@foreach (var d in lista) { <p>@d.Name=@d.Value</p> }");
            foreach (var servicio in new[] { "/Servicios/Accion", "/Servicios/AccionEx" })
            {
                // Both services redirect to the action's page, and the posted Cliente field shows
                // on the next request, so the data survives the redirect.
                var r = sitio.Post(servicio, new Dictionary<string, string> { ["Vista"] = accion.Nombre, ["Cliente"] = "ACME " + servicio }, "/Vistas");
                Assert.Equal("/Vistas/" + accion.Nombre, Sitio.Destino(r));
                sitio.Get(Sitio.Destino(r));
                Assert.Contains("Cliente=ACME " + servicio, sitio.Ultima);
            }
        }

        [Fact]
        public void ApiViewsAndNotification()
        {
            var sitio = new Sitio().Login();
            var api = Nueva(sitio, "API", "Api " + Guid.NewGuid().ToString("N").Substring(0, 6));
            // Enables the generated parameter line and makes the response return the parameter
            // upper-cased. IsSuccess depends on new DataTable() compiling, which needs
            // System.Data.
            Contenido(sitio, api, api.Contenido.Replace("//string parametro01", "string parametro01").Replace("new Response() { IsSuccess = true }", "new Response() { IsSuccess = new DataTable().Rows.Count == 0, Value = parametro01.ToUpper() }"));
            var llamada = new Sitio();
            // The file as saved, then as Vistas/Regenerar rewrites it: both bring the namespaces (System.Data) the content uses
            foreach (var vez in new[] { "guardada", "regenerada" })
            {
                if (vez == "regenerada") sitio.Post("/Vistas/Regenerar", new Dictionary<string, string>(), "/Vistas");
                // The parameter is sent as PARAMETRO01 and read as parametro01, and the call
                // succeeds on a Sitio with no session.
                llamada.Send(new HttpRequestMessage(HttpMethod.Post, "/Servicios/ExecAPI") { Content = Json("{\"View\":\"" + api.Nombre + "\",\"Parameters\":[{\"Name\":\"PARAMETRO01\",\"Value\":\"hola api\"}]}") });
                var respuesta = JObject.Parse(llamada.Ultima);
                Assert.True((bool)respuesta["IsSuccess"], vez + ": " + llamada.Ultima);
                Assert.Equal("HOLA API", (string)respuesta["Value"]);
            }

            var asunto = "Aviso " + Guid.NewGuid().ToString("N");
            var notificacion = new Dictionary<string, string> { ["Destino"] = "cliente@correo.test", ["Asunto"] = asunto, ["Texto"] = "Pedido listo", ["Token"] = "" };
            // Without a session the post redirects to login and no mail with this subject exists.
            // The unique subject keeps older mails out of the check.
            Assert.StartsWith("/Acceso/Login", Sitio.Destino(new Sitio().Post("/Servicios/EnviarNotificacion", notificacion)));
            Assert.DoesNotContain(Directory.GetFiles("/tmp/pico-mail").Select(File.ReadAllText), c => c.Contains(asunto));
            var r = sitio.Post("/Servicios/EnviarNotificacion", notificacion);
            Assert.Contains("\"IsSuccess\":true", new StreamReader(r.Content.ReadAsStreamAsync().Result).ReadToEnd());
            // Single also proves that the signed-in post wrote exactly one such mail.
            var correo = Directory.GetFiles("/tmp/pico-mail").Select(File.ReadAllText).Single(c => c.Contains(asunto));
            Assert.Contains("To: cliente@correo.test", correo);
            Assert.Contains("Notificaciones PICo", correo);
            Assert.Contains("Pedido listo", correo);
        }

        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        [Fact]
        public void DataServices()
        {
            var biz = new CatalogosBiz();
            var nombre = "Cli" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Creates a fresh object with three records owned by the empty GUID and Delta owned by
            // uid. With this property, the search for Del is expected to return only Delta and the
            // search for Alf nothing, since Alfa has another owner.
            using (var ctx = new Pico_DevEntities()) ctx.CrearObjeto(nombre, "Clientes", "CLI", "user", Guid.Empty, true, "Nombre");
            var objeto = biz.Obtener<Objeto>(x => x.Nombre == nombre).Data;
            var uid = Guid.NewGuid();
            foreach (var n in new[] { "Alfa", "Beta", "Gamma" }) biz.Insertar(nombre, Guid.Empty, new EvveDor.Framework.GlobalItem("Nombre", n));
            biz.Insertar(nombre, uid, new EvveDor.Framework.GlobalItem("Nombre", "Delta"));
            var prop = new ObjetoProp { Id = Guid.NewGuid(), ObjetoId = objeto.Id, Nombre = "Cliente", SentenciaCampos = "RECNAME(THIS.Id)", SentenciaRelacionados = "THIS.Propietario = 'UID' AND THIS.FechaCreacion >= 'TODAY' AND THIS.Nombre like 'WORD%'", FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now, Propietario = Guid.Empty };
            biz.Insertar(prop);

            var sitio = new Sitio();
            JArray Listado(string texto, int items, Guid propiedad)
            {
                sitio.Get("/Servicios/ObtenerListado?objeto=" + objeto.Id + "&texto=" + texto + "&items=" + items + "&objetoProp=" + propiedad + "&recid=&uid=" + uid);
                var json = JObject.Parse(sitio.Ultima);
                Assert.True((bool)json["IsSuccess"], sitio.Ultima);
                return (JArray)json["Data"];
            }
            // The search text * matches every record and items 2 keeps the first two, Alfa and
            // Beta. The text amm matches inside Gamma.
            Assert.Equal(new[] { "Alfa", "Beta" }, Listado("*", 2, Guid.Empty).Select(f => (string)f["label"]));
            Assert.Equal(new[] { "Gamma" }, Listado("amm", 0, Guid.Empty).Select(f => (string)f["label"]));
            var filtrado = Listado("Del", 0, prop.Id).Single();
            Assert.Equal("Delta", (string)filtrado["label"]);
            Assert.Empty(Listado("Alf", 0, prop.Id));

            new SistemaBiz().EjecutarSQL("CREATE PROCEDURE dbo.Mayusculas @Texto nvarchar(50) AS SELECT UPPER(@Texto) AS Resultado");
            var procedimiento = "{\"Accion\":\"Mayusculas\",\"Parametros\":[{\"Name\":\"Texto\",\"Value\":\"abc\"}]}";
            // The sessionless Sitio gets a login redirect. A fresh signed-in session runs the
            // procedure and receives its result set as JSON rows.
            Assert.StartsWith("/Acceso/Login", Sitio.Destino(sitio.Send(new HttpRequestMessage(HttpMethod.Post, "/Servicios/ObtenerDatos") { Content = Json(procedimiento) })));
            var sesion = new Sitio().Login();
            sesion.Send(new HttpRequestMessage(HttpMethod.Post, "/Servicios/ObtenerDatos") { Content = Json(procedimiento) });
            Assert.Equal("ABC", (string)JObject.Parse(sesion.Ultima)["Data"][0]["Resultado"]);

            // Raw SQL with named parameters taken from the JSON body, under the same login rule as
            // ObtenerDatos.
            var consulta = Json("{\"Consulta\":\"select Uname from Usuario where Id = @id\",\"Parametros\":[{\"Name\":\"id\",\"Value\":\"" + Guid.Empty + "\"}]}");
            Assert.StartsWith("/Acceso/Login", Sitio.Destino(sitio.Send(new HttpRequestMessage(HttpMethod.Post, "/Servicios/ObtenerConsulta") { Content = consulta })));
            sesion.Send(new HttpRequestMessage(HttpMethod.Post, "/Servicios/ObtenerConsulta") { Content = consulta });
            Assert.Equal("admin", (string)JObject.Parse(sesion.Ultima)["Data"][0]["Uname"]);

            // The selection item comes back with Name and Value, and its Secuencia 2 comes back as
            // Tag.
            biz.Insertar(new ListaSeleccion { Id = Guid.NewGuid(), ObjetoPropId = prop.Id, Nombre = "Rojo", Valor = "R", Secuencia = 2, Activo = true, FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now, Propietario = Guid.Empty });
            sesion.Post("/Servicios/ObtenerListaSeleccion", new Dictionary<string, string> { ["Propiedad"] = prop.Id.ToString() });
            var opcion = JObject.Parse(sesion.Ultima)["Data"].Single();
            Assert.Equal("Rojo", (string)opcion["Name"]);
            Assert.Equal("R", (string)opcion["Value"]);
            Assert.Equal(2, (int)opcion["Tag"]);
        }
    }
}
