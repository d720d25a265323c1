/*
 * Runs VHelper's static helpers against the database and the local HTTP gateways. It covers
 * SqlKata queries, raw SQL, stored procedures, and generic insert, update, read and delete on a
 * freshly created object. It also covers REST calls, temporary-data loading from XLSX and CSV,
 * event logs with mail, instance settings and notifications on three channels. Each test builds
 * its own names from fresh GUIDs, so reruns on the same database do not collide. Mail checks read
 * the message files in the mail folder, and the SMS and push checks read back what the gateway
 * received.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using EvveDor.Pico.WebPortal;
using Newtonsoft.Json.Linq;
using Xunit;
using Query = SqlKata.Query;

namespace EvveDor.Pico.Tests
{
    // The helpers the program's Razor pages call, on the database and the gateways that test.sh starts
    public class HelpersTests
    {
        [Fact]
        public void QueriesProceduresAndRecords()
        {
            // GetQueryData compiles and runs the SqlKata query. The seeded admin user is expected
            // to carry the name Administrador.
            Assert.Equal("Administrador", VHelper.GetQueryData(new Query("Usuario").Where("Uname", "admin").Select("Nombre").Limit(1)).Data.Rows[0]["Nombre"]);
            var json = JArray.Parse(VHelper.GetQueryJson(new Query("Perfil").OrderBy("Nombre").Limit(1)).Data);
            Assert.Equal("Administrador", (string)json.Single()["Nombre"]);
            // The GlobalItem supplies the @n parameter by name, and the count is read from the
            // first cell of the first row.
            Assert.Equal(1, VHelper.GetSQLData("select count(*) from Perfil where Nombre = @n", new GlobalItem("n", "Usuario")).Data.Rows[0][0]);
            // ExecProc then calls the procedure by name without the schema, binds named
            // parameters, and returns its result set as a table.
            new SistemaBiz().EjecutarSQL("CREATE PROCEDURE dbo.Saludo @Nombre nvarchar(50) AS SELECT 'Hola' AS Saludo, @Nombre AS Nombre");
            Assert.Equal("Ana", VHelper.ExecProc("Saludo", new GlobalItem("Nombre", "Ana")).Data.Rows[0]["Nombre"]);

            var objeto = "Ped" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Creates an object whose records get a folio built from the PED argument. The first
            // record is expected to be PED-1.
            using (var ctx = new Pico_DevEntities()) ctx.CrearObjeto(objeto, "Pedidos", "PED", "box", Guid.Empty, true, "Nombre");
            var id = Guid.NewGuid().ToString();
            // Takes the object name, the owner as a GUID string and the field values. The Id is
            // supplied here, so the update, read and delete below can find the record.
            Assert.True(VHelper.InsertData(objeto, Guid.Empty.ToString(), new GlobalItem("Id", id), new GlobalItem("Nombre", "primero")).IsSuccess);
            Assert.True(VHelper.UpdateData(id, Guid.Empty.ToString(), new GlobalItem("Nombre", "segundo")).IsSuccess);
            var registro = VHelper.GetRecData(id, "Nombre", "Folio").Data.Rows[0];
            Assert.Equal("segundo", registro["Nombre"]);
            Assert.Equal("PED-1", registro["Folio"]);
            // After RemoveData, reading the record reports failure rather than an empty success.
            Assert.True(VHelper.RemoveData(id, Guid.Empty.ToString()).IsSuccess);
            Assert.False(VHelper.GetRecData(id, "Nombre").IsSuccess);
            // An owner that is not a GUID ends in an exception result, not a thrown exception.
            Assert.True(VHelper.InsertData(objeto, "no-es-guid").IsException);
        }

        [Fact]
        public void RestCalls()
        {
            // POST and then GET on the push gateway. The GET returns what was posted, so it
            // carries the rest-1 token.
            var post = VHelper.RequestRESTAPI("http://127.0.0.1:8090/push", "POST", "application/json", "application/json", "{\"token\":\"rest-1\"}");
            Assert.True(post.IsSuccess);
            Assert.Contains("enviado", post.Data);
            Assert.Contains("rest-1", VHelper.RequestRESTAPI("http://127.0.0.1:8090/push", "GET", null, "application/json", null).Data);
            // A 404 from a JSON endpoint puts the body into Data and the status code into Message.
            var error = VHelper.RequestRESTAPI("http://127.0.0.1:8090/nada", "GET", null, "application/json", null);
            Assert.True(error.IsException);
            Assert.Equal("no encontrado", error.Data);
            Assert.Contains("404", error.Message);
            // An error page that is not JSON is a failed response too
            var pagina = VHelper.RequestRESTAPI("http://127.0.0.1:8080/NoHayPagina", "GET", null, "text/html", null);
            Assert.True(pagina.IsException);
            Assert.Contains("404", pagina.Message);
        }

        [Fact]
        public void TemporaryDataFromXlsxAndCsv()
        {
            // Builds a minimal XLSX in memory and returns it base64-encoded, the form LoadTempData
            // takes. Every distinct text goes once into the shared string table, and text cells
            // point to it by index.
            string Libro(params string[][] filas)
            {
                var ms = new MemoryStream();
                using (var libro = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
                {
                    var parte = libro.AddWorkbookPart();
                    parte.Workbook = new Workbook();
                    var textos = parte.AddNewPart<SharedStringTablePart>();
                    var lista = filas.SelectMany(f => f).Distinct().ToList();
                    textos.SharedStringTable = new SharedStringTable(lista.Select(t => new SharedStringItem(new Text(t))));
                    var hoja = parte.AddNewPart<WorksheetPart>();
                    // Text cells as shared strings, numbers as values
                    Cell Celda(string valor, int columna, int fila) => int.TryParse(valor, out _)
                        ? new Cell { CellReference = (char)('A' + columna) + fila.ToString(), CellValue = new CellValue(valor) }
                        : new Cell { CellReference = (char)('A' + columna) + fila.ToString(), DataType = CellValues.SharedString, CellValue = new CellValue(lista.IndexOf(valor).ToString()) };
                    // Cell references are 1-based. Column index 0 becomes A and row index 0
                    // becomes row 1, so Leche in the third row of the simple book sits at A3.
                    hoja.Worksheet = new Worksheet(new SheetData(filas.Select((f, i) => new Row(f.Select((v, c) => Celda(v, c, i + 1))) { RowIndex = (uint)(i + 1) })));
                    parte.Workbook.AppendChild(new Sheets(new Sheet { Id = parte.GetIdOfPart(hoja), SheetId = 1, Name = "Hoja1" }));
                }
                // The stream is read after the using block, so the package has already been
                // written out and closed into it.
                return Convert.ToBase64String(ms.ToArray());
            }
            string[] encabezado = { "Producto", "Cantidad" }, pan = { "Pan", "3" }, leche = { "Leche", "5" };
            var simple = Libro(encabezado, pan, leche);
            // The header in the first row (firstRow 1, or the default), then after a title row (firstRow 2)
            foreach (var (archivo, primera) in new[] { (simple, 1), (simple, 0), (Libro(new[] { "Inventario" }, encabezado, pan, leche), 2) })
            {
                var proceso = "xlsx" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Each case loads under its own process name. In every case the two data rows land
                // in D01 and D02, read back sorted by Secuencia, whether the header is in row 1,
                // in the default position, or after a title row.
                Assert.True(VHelper.LoadTempData(proceso, archivo, true, primera, FileType.XLSX).IsSuccess);
                var filas = new CatalogosBiz().ObtenerLista<DatosTemporales>(x => x.NombreProceso == proceso).Data.OrderBy(x => x.Secuencia).ToList();
                Assert.Equal(new[] { "Pan:3", "Leche:5" }, filas.Select(f => f.D01 + ":" + f.D02));
            }

            var procesoCsv = "csv" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var csv = "Nombre,Direccion\nAna,\"Calle 1, Centro\"\nLuis,Norte\n";
            // Code is expected to be the number of data rows loaded, 2 here. The quoted address
            // keeps its comma instead of splitting into a third column.
            Assert.Equal(2, VHelper.LoadTempData(procesoCsv, Convert.ToBase64String(Encoding.UTF8.GetBytes(csv)), true, 1, FileType.CSV, ',').Code);
            var filasCsv = new CatalogosBiz().ObtenerLista<DatosTemporales>(x => x.NombreProceso == procesoCsv).Data.OrderBy(x => x.Secuencia).ToList();
            Assert.Equal(new[] { "Ana|Calle 1, Centro", "Luis|Norte" }, filasCsv.Select(f => f.D01 + "|" + f.D02));
        }

        [Fact]
        public void EventsSettingsAndNotifications()
        {
            // The reference GUID ties the event row and the mail together, so only this run's
            // message matches.
            var referencia = Guid.NewGuid().ToString();
            VHelper.NewEventLog(EventLogType.INFO, referencia, "sesion", "Cierre del dia " + referencia, "cierre", "auditor@correo.test");
            Assert.True(new CatalogosBiz().Obtener<Evento>(x => x.Referencia == referencia && x.Tipo == "INFO").IsSuccess);
            // Single fails when no mail mentions the reference, and also when more than one does.
            var correo = Directory.GetFiles("/tmp/pico-mail").Select(File.ReadAllText).Single(c => c.Contains(referencia));
            Assert.Contains("To: auditor@correo.test", correo);
            Assert.Contains("Instancia: PICO_DEV", correo);

            Assert.Equal("PICO_DEV", VHelper.InstanceName().Value);
            Assert.Equal("integracion@pico.test", VHelper.GetParamValue("p_st_s_SF Username").Value);
            // Today is expected to be the local clock six hours back, within five seconds either
            // way.
            Assert.InRange((VHelper.Today() - DateTime.Now.AddHours(-6)).TotalSeconds, -5, 5);

            var id = Guid.NewGuid();
            var token = "push-" + id;
            // The user's mail, phone and token all carry the same push-GUID value, so each
            // channel's output can be traced to this user.
            new CatalogosBiz().Insertar(new Usuario { Id = id, Nombre = "Notificado", Correo = token + "@correo.test", TelMovil = "5551234567", Token = token, EsActivo = true, FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now, Perfil = Guid.Empty });
            // The test then expects the message on the SMS gateway, the token on the push gateway
            // and a mail to the user's address.
            VHelper.SendNotification(id.ToString(), "Aviso", "Mensaje " + token, "", true, true, true);
            Assert.Contains("Mensaje " + token, new WebClient().DownloadString("http://127.0.0.1:8090/sms"));
            Assert.Contains(token, new WebClient().DownloadString("http://127.0.0.1:8090/push"));
            Assert.Contains(Directory.GetFiles("/tmp/pico-mail").Select(File.ReadAllText), c => c.Contains("To: " + token + "@correo.test"));
        }
    }
}
