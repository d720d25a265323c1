/*
 * Exercises CatalogosBiz, SistemaBiz, PicoBiz and the EF context directly against the database. It
 * covers typed and by-name inserts, reads, updates and deletes, raw SQL, stored procedures, the C#
 * triggers kept on an Objeto, and per-object access. Every row gets a new Guid and CrearObjeto
 * gives each object a random name, so the tests share one database without clashing. Results come
 * back as wrappers whose IsSuccess, IsException, Message and Data are asserted instead of catching
 * exceptions. ObjectAccess turns on access control for the Usuario object and does not turn it
 * off.
 */
using System;
using System.Linq;
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Data;
using EvveDor.Pico.Entities;
using Xunit;

namespace EvveDor.Pico.Tests
{
    // Business and data layer against the SQL Server stand-in that test.sh starts
    public class DataTests
    {
        /// <summary>
        /// The empty Guid is the owner of rows made here and also a user Id. SqlAndStoredProcedures
        /// expects it as the Id of an active user with the shown profile, and ObjectAccess expects
        /// it to have access.
        /// </summary>
        private static readonly Guid Master = Guid.Empty;
        private readonly CatalogosBiz biz = new CatalogosBiz();

        private static string CrearObjeto(string prefijo)
        {
            // Eight hex digits of a new Guid give names such as Obj3f9a0c12, so each call makes a
            // new object.
            var nombre = "Obj" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var ctx = new Pico_DevEntities())
            {
                // The prefix sets the Folio of the object's records: with PRU, the first record is
                // PRU-1.
                ctx.CrearObjeto(nombre, "Objeto de prueba", prefijo, "box", Master, true, "Nombre");
            }
            return nombre;
        }

        [Fact]
        public void EntitiesCrud()
        {
            var reporte = new Reporte { Id = Guid.NewGuid(), Nombre = "R1", Etiqueta = "Reporte", Consulta = "Select 'OK' Reporte", Tipo = "LISTADO", FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now, Propietario = Master };
            var alta = biz.Insertar(reporte);
            Assert.True(alta.IsSuccess, alta.Message + alta.InnerException);
            // 10.5 checks that a decimal keeps its fraction through a write and a read.
            var param = new ReporteParam { Id = Guid.NewGuid(), ReporteId = reporte.Id, Nombre = "p1", Etiqueta = "P1", MaxVal = 10.5m, FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now, Propietario = Master };
            var altaParam = biz.Insertar(param);
            Assert.True(altaParam.IsSuccess, altaParam.Message + altaParam.InnerException);

            var leido = biz.Obtener<Reporte>(reporte.Id);
            Assert.True(leido.IsSuccess, leido.InnerException);
            Assert.Equal("p1", leido.Data.ReporteParam.Single().Nombre);
            Assert.Equal(10.5m, leido.Data.ReporteParam.Single().MaxVal);

            leido.Data.Etiqueta = "Cambiado";
            // Emptying the child collection before Actualizar does not delete the child row,
            // because one parameter is still found afterward.
            leido.Data.ReporteParam.Clear();
            var cambio = biz.Actualizar(leido.Data);
            Assert.True(cambio.IsSuccess, cambio.InnerException);
            Assert.Equal("Cambiado", biz.Obtener<Reporte>(x => x.Nombre == "R1" && x.Id == reporte.Id).Data.Etiqueta);
            Assert.Single(biz.ObtenerLista<ReporteParam>(x => x.ReporteId == reporte.Id).Data);

            // A null condition is refused with a message rather than deleting every row; a
            // condition removes only the matching rows.
            Assert.Equal("Debe especificar una condición", biz.Eliminar<ReporteParam>(null).Message);
            Assert.True(biz.Eliminar<ReporteParam>(x => x.ReporteId == reporte.Id).IsSuccess);
            Assert.Empty(biz.ObtenerLista<ReporteParam>(x => x.ReporteId == reporte.Id).Data);
            Assert.False(biz.Obtener<Usuario>(Guid.NewGuid()).IsSuccess);
            Assert.False(biz.Obtener<Reporte>(Guid.NewGuid()).IsSuccess);

            var vista = new Vista { Id = Guid.NewGuid(), Nombre = "V1", Tipo = "TASK", HoraInicioEjecucion = new TimeSpan(8, 30, 0), FechaCreacion = DateTime.Now, FechaModificacion = DateTime.Now, Propietario = Master };
            Assert.True(biz.Insertar(vista).IsSuccess);
            // A TimeSpan column keeps its hours and minutes through a write and a read.
            Assert.Equal(new TimeSpan(8, 30, 0), biz.Obtener<Vista>(vista.Id).Data.HoraInicioEjecucion);
        }

        [Fact]
        public void SqlAndStoredProcedures()
        {
            var sistema = new SistemaBiz();
            // A GlobalItem holding null is sent as NULL, so @n is null holds and the admin row
            // comes back; EsMaster is read as a bool.
            var r = sistema.EjecutarSQL("select Nombre, EsMaster from Usuario where Uname = @u and (@n is null or 1 = 0)", new GlobalItem("u", "admin"), new GlobalItem("n", null));
            Assert.True(r.IsSuccess, r.InnerException);
            Assert.Equal("Administrador", r.Data.Rows[0]["Nombre"]);
            Assert.Equal(true, r.Data.Rows[0]["EsMaster"]);

            sistema.EjecutarSQL("CREATE PROCEDURE dbo.UsuariosPorPerfil @Perfil uniqueidentifier, @Activo bit AS SELECT Id, Uname FROM dbo.Usuario WHERE Perfil = @Perfil AND EsActivo = @Activo");
            // Both arguments are passed as strings, and the procedure still matches them against
            // the uniqueidentifier and bit columns.
            var sp = sistema.EjecutarSP("UsuariosPorPerfil", new GlobalItem("Perfil", "10000000-0000-0000-0000-000000000000"), new GlobalItem("Activo", "1"));
            Assert.True(sp.IsSuccess, sp.InnerException);
            Assert.Equal(Master, sp.Data.Rows[0]["Id"]);
            // A null value is sent as NULL, as EjecutarSQL does
            sistema.EjecutarSQL("CREATE PROCEDURE dbo.EsNulo @Valor nvarchar(10) AS SELECT CASE WHEN @Valor IS NULL THEN 'si' ELSE 'no' END AS Nulo");
            var nulo = sistema.EjecutarSP("EsNulo", new GlobalItem("Valor", null));
            Assert.True(nulo.IsSuccess, nulo.InnerException);
            Assert.Equal("si", nulo.Data.Rows[0]["Nulo"]);

            // A result whose first column is 'ERROR' counts as a failure with the second column as
            // Message, for procedures and for EjecutarSQL.
            sistema.EjecutarSQL("CREATE PROCEDURE dbo.Falla @Motivo nvarchar(100) AS SELECT 'ERROR', @Motivo");
            var error = sistema.EjecutarSP("Falla", new GlobalItem("Motivo", "sin saldo"));
            Assert.False(error.IsSuccess);
            Assert.Equal("sin saldo", error.Message);
            Assert.False(sistema.EjecutarSQL("select 'ERROR', 'malo'").IsSuccess);

            var mala = sistema.EjecutarSQL("select * from NoExiste");
            // A SQL error is reported through IsException, with an InnerException that names the
            // missing table.
            Assert.True(mala.IsException);
            Assert.Contains("NoExiste", mala.InnerException);
        }

        [Fact]
        public void ObjectRecordsWithTriggers()
        {
            var nombre = CrearObjeto("PRU");
            var objeto = biz.Obtener<Objeto>(x => x.Nombre == nombre).Data;
            // The trigger fields hold C# statements over campos and objeto. Here the before-insert
            // one upper-cases Nombre, and the after ones write a Logs row named AI or AU plus the
            // object name, with the record Id as Data.
            objeto.DisparadorBI = "campos.First(c => c.Name == \"Nombre\").Value = campos.First(c => c.Name == \"Nombre\").Value.ToUpper();";
            objeto.DisparadorAU = "new CatalogosBiz().Insertar(\"Logs\", Guid.Empty, new GlobalItem(\"Nombre\", \"AU \" + objeto), new GlobalItem(\"Data\", campos.First(c => c.Name == \"Id\").Value));";
            objeto.DisparadorAI = objeto.DisparadorAU.Replace("AU ", "AI ");
            Assert.True(biz.Actualizar(objeto).IsSuccess);

            var id = Guid.NewGuid();
            var alta = biz.Insertar(nombre, Master, new GlobalItem("Id", id.ToString()), new GlobalItem("Nombre", "primero"));
            Assert.True(alta.IsSuccess, alta.InnerException);
            var registro = biz.Obtener<Registro>(id).Data;
            Assert.Equal("PRU-1", registro.Folio);
            int Disparos(string tipo) => new SistemaBiz().EjecutarSQL("select * from Logs where Nombre = @n", new GlobalItem("n", tipo + " " + nombre)).Data.Rows.Count;
            // An insert or update whose SQL fails runs no after trigger
            Assert.False(biz.Insertar(nombre, Master, new GlobalItem("Nombre", "otro"), new GlobalItem("NoHayColumna", "x")).IsSuccess);
            // There is still only the AI row from the first insert; the failed insert wrote none.
            Assert.Equal(1, Disparos("AI"));
            Assert.False(biz.Actualizar(id, new GlobalItem("NoHayColumna", "x")).IsSuccess);
            Assert.Equal(0, Disparos("AU"));

            var pico = new PicoBiz();
            // The before-insert trigger stored primero as PRIMERO, and the lookup by field value
            // still finds it using the lower-case text.
            Assert.Equal("PRIMERO", pico.ObtenerRegistro(id).Data["Nombre"]);
            Assert.Equal(id, pico.ObtenerRegistro("PRU-1").Data["Id"]);
            Assert.Equal("PRU-1", pico.ObtenerRegistro(nombre, "Nombre", "primero").Data["Folio"]);

            // An update does not run the before-insert trigger, so segundo stays lower case; the
            // AU trigger writes exactly one Logs row with the record Id.
            Assert.True(biz.Actualizar(id, new GlobalItem("Nombre", "segundo")).IsSuccess);
            Assert.Equal("segundo", biz.Obtener(id, "Nombre", "Folio").Data.Rows[0]["Nombre"]);
            Assert.Equal(1, new SistemaBiz().EjecutarSQL("select * from Logs where Nombre = @n and Data = @d", new GlobalItem("n", "AU " + nombre), new GlobalItem("d", id.ToString())).Data.Rows.Count);

            Assert.True(biz.Eliminar(id).IsSuccess);
            Assert.False(biz.Obtener<Registro>(id).IsSuccess);

            // The object is saved again with a trigger that throws; the insert's Message is BIE -
            // followed by the exception text.
            objeto.DisparadorBI = "throw new Exception(\"no se permite\");";
            biz.Actualizar(objeto);
            Assert.Equal("BIE - no se permite", biz.Insertar(nombre, Master, new GlobalItem("Nombre", "x")).Message);
            // Trigger code that does not compile also fails the insert with the same BIE - prefix.
            objeto.DisparadorBI = "esto no compila";
            biz.Actualizar(objeto);
            Assert.StartsWith("BIE - ", biz.Insertar(nombre, Master, new GlobalItem("Nombre", "x")).Message);
        }

        [Fact]
        public void ObjectAccess()
        {
            var objeto = biz.Obtener<Objeto>(x => x.Nombre == "Usuario").Data;
            objeto.AccesoControlado = true;
            biz.Actualizar(objeto);
            var conAcceso = Guid.NewGuid();
            var sinAcceso = Guid.NewGuid();
            foreach (var u in new[] { conAcceso, sinAcceso })
            {
                // Both users are inserted by object name through the generic Insertar, with only
                // the listed fields.
                Assert.True(biz.Insertar("Usuario", Master, new GlobalItem("Id", u.ToString()), new GlobalItem("Nombre", "U"), new GlobalItem("Correo", u + "@x"), new GlobalItem("Passwd", "0000"), new GlobalItem("Tipodecuenta", "Google"), new GlobalItem("TelMovil", "0000000000")).IsSuccess);
            }
            // Only conAcceso gets an access row, with level 2.
            biz.Insertar(new UsuarioObjeto { Id = Guid.NewGuid(), UsuarioId = conAcceso, ObjetoId = objeto.Id, Acceso = 2 });

            var pico = new PicoBiz();
            // The master user has access without a row, a user with a row gets its level as Data,
            // and a user without one is refused.
            Assert.True(pico.TieneAccesoObjeto(Master, objeto.Id).IsSuccess);
            var acceso = pico.TieneAccesoObjeto(conAcceso, objeto.Id);
            Assert.True(acceso.IsSuccess);
            Assert.Equal(2, acceso.Data);
            Assert.False(pico.TieneAccesoObjeto(sinAcceso, objeto.Id).IsSuccess);
            // The refused user is still active, so a denied access check does not deactivate it.
            Assert.True(biz.Obtener<Usuario>(sinAcceso).Data.EsActivo);
        }

        [Fact]
        public void LogsInsert()
        {
            var r = biz.Insertar("Logs", Master, new GlobalItem("Nombre", "Login externo"), new GlobalItem("Detalle", "Usuario"), new GlobalItem("Data", "{}"), new GlobalItem("Tipo", "LOGIN"));
            Assert.True(r.IsSuccess, r.InnerException);
        }
    }
}
