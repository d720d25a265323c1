/*
 * Entity Framework database-first context for the Pico database: it exposes one DbSet per table
 * and maps the CrearObjeto stored procedure as a function import. Both the model metadata and the
 * database connection come from the configuration entry named Pico_DevEntities, and CatalogosData
 * and SistemaData each create a fresh instance per call.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace EvveDor.Pico.Entities
{
    public class Pico_DevEntities : DbContext
    {
        /// <summary>
        /// The "name=" form makes EF require that entry in the configuration file and throw if it
        /// is missing, instead of treating the text as a database name or a connection string.
        /// </summary>
        public Pico_DevEntities()
            : base("name=Pico_DevEntities")
        {
        }

        /// <summary>
        /// Code-first model building is refused, so the model has to come from the EDMX metadata
        /// referenced in the connection string; starting the context with a plain connection string
        /// ends up throwing here.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<ListaGenerica> ListaGenerica { get; set; }
        public virtual DbSet<ListaGenericaVal> ListaGenericaVal { get; set; }
        public virtual DbSet<ListaSeleccion> ListaSeleccion { get; set; }
        public virtual DbSet<Objeto> Objeto { get; set; }
        public virtual DbSet<ObjetoListado> ObjetoListado { get; set; }
        public virtual DbSet<ObjetoProp> ObjetoProp { get; set; }
        public virtual DbSet<Parametro> Parametro { get; set; }
        public virtual DbSet<Perfil> Perfil { get; set; }
        public virtual DbSet<Registro> Registro { get; set; }
        public virtual DbSet<Reporte> Reporte { get; set; }
        public virtual DbSet<ReporteParam> ReporteParam { get; set; }
        public virtual DbSet<Usuario> Usuario { get; set; }
        public virtual DbSet<UsuarioObjeto> UsuarioObjeto { get; set; }
        public virtual DbSet<UsuarioRegistro> UsuarioRegistro { get; set; }
        public virtual DbSet<UsuarioReporte> UsuarioReporte { get; set; }
        public virtual DbSet<UsuarioVista> UsuarioVista { get; set; }
        public virtual DbSet<Vista> Vista { get; set; }
        public virtual DbSet<DatosTemporales> DatosTemporales { get; set; }
        public virtual DbSet<Mensaje> Mensaje { get; set; }
        public virtual DbSet<Evento> Evento { get; set; }
        public virtual DbSet<PerfilObjeto> PerfilObjeto { get; set; }
        public virtual DbSet<PerfilVista> PerfilVista { get; set; }

        /// <summary>
        /// Calls the CrearObjeto function import with seven parameters whose names must match those
        /// declared for the import. A null argument becomes an ObjectParameter built from its CLR
        /// type alone, which sends a database NULL: icono = null, for example, yields an Icono
        /// parameter of type string with no value. The int returned is the affected-row count that
        /// ExecuteFunction reports.
        /// </summary>
        public virtual int CrearObjeto(string nombre, string etiqueta, string prefijo, string icono, Guid? propietario, bool? usaNombre, string etiquetaNombre)
        {
            var nombreParameter = nombre != null ?
                new ObjectParameter("Nombre", nombre) :
                new ObjectParameter("Nombre", typeof(string));

            var etiquetaParameter = etiqueta != null ?
                new ObjectParameter("Etiqueta", etiqueta) :
                new ObjectParameter("Etiqueta", typeof(string));

            var prefijoParameter = prefijo != null ?
                new ObjectParameter("Prefijo", prefijo) :
                new ObjectParameter("Prefijo", typeof(string));

            var iconoParameter = icono != null ?
                new ObjectParameter("Icono", icono) :
                new ObjectParameter("Icono", typeof(string));

            var propietarioParameter = propietario.HasValue ?
                new ObjectParameter("Propietario", propietario) :
                new ObjectParameter("Propietario", typeof(System.Guid));

            var usaNombreParameter = usaNombre.HasValue ?
                new ObjectParameter("UsaNombre", usaNombre) :
                new ObjectParameter("UsaNombre", typeof(bool));

            var etiquetaNombreParameter = etiquetaNombre != null ?
                new ObjectParameter("EtiquetaNombre", etiquetaNombre) :
                new ObjectParameter("EtiquetaNombre", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("CrearObjeto", nombreParameter, etiquetaParameter, prefijoParameter, iconoParameter, propietarioParameter, usaNombreParameter, etiquetaNombreParameter);
        }
    }
}
