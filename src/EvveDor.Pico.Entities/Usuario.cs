/*
 * Holds one user record as a plain data class: a Guid key, text, flag and date values, a required
 * Guid Perfil, an optional Guid Propietario, and navigation properties to related records. The
 * constructor fills each of the sixteen collection properties with an empty HashSet, so code that
 * adds to them right after construction needs no null check. No member here reads, checks or
 * derives any value; every property is a plain auto-property.
 */
using System;
using System.Collections.Generic;

namespace EvveDor.Pico.Entities
{
    public class Usuario
    {
        /// <summary>
        /// Perfil1 and Usuario2 are single references and stay null here; any setter can still
        /// replace a collection with null later.
        /// </summary>
        public Usuario()
        {
            this.ListaGenerica = new HashSet<ListaGenerica>();
            this.ListaGenericaVal = new HashSet<ListaGenericaVal>();
            this.ListaSeleccion = new HashSet<ListaSeleccion>();
            this.Objeto = new HashSet<Objeto>();
            this.ObjetoListado = new HashSet<ObjetoListado>();
            this.ObjetoProp = new HashSet<ObjetoProp>();
            this.Reporte = new HashSet<Reporte>();
            this.ReporteParam = new HashSet<ReporteParam>();
            // Usuario1 holds instances of this same type, and Mensaje and Mensaje1 are two
            // separate sets of the same type; HashSet ignores an add of an item it already holds
            // under that type's equality.
            this.Usuario1 = new HashSet<Usuario>();
            this.UsuarioObjeto = new HashSet<UsuarioObjeto>();
            this.UsuarioReporte = new HashSet<UsuarioReporte>();
            this.UsuarioRegistro = new HashSet<UsuarioRegistro>();
            this.UsuarioVista = new HashSet<UsuarioVista>();
            this.Vista = new HashSet<Vista>();
            this.Mensaje = new HashSet<Mensaje>();
            this.Mensaje1 = new HashSet<Mensaje>();
        }

        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public string Externo { get; set; }
        public bool EsMaster { get; set; }
        public bool EsConfirmado { get; set; }
        public bool EsActivo { get; set; }
        public string Correo { get; set; }
        public string Passwd { get; set; }
        public string TelMovil { get; set; }
        public string TelFijo { get; set; }
        public string Avatar { get; set; }
        public string Token { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        /// <summary>
        /// Perfil is a plain Guid and Perfil1 a separate reference; nothing in this class keeps the
        /// two in step.
        /// </summary>
        public System.Guid Perfil { get; set; }
        /// <summary>
        /// Unlike Perfil, Propietario is nullable, so a user may carry no value here; Usuario2 is
        /// not tied to it in this class.
        /// </summary>
        public Nullable<System.Guid> Propietario { get; set; }
        public string Uname { get; set; }

        /// <summary>
        /// The navigation properties are virtual, so a derived type can override their getters and
        /// setters.
        /// </summary>
        public virtual ICollection<ListaGenerica> ListaGenerica { get; set; }
        public virtual ICollection<ListaGenericaVal> ListaGenericaVal { get; set; }
        public virtual ICollection<ListaSeleccion> ListaSeleccion { get; set; }
        public virtual ICollection<Objeto> Objeto { get; set; }
        public virtual ICollection<ObjetoListado> ObjetoListado { get; set; }
        public virtual ICollection<ObjetoProp> ObjetoProp { get; set; }
        public virtual Perfil Perfil1 { get; set; }
        public virtual ICollection<Reporte> Reporte { get; set; }
        public virtual ICollection<ReporteParam> ReporteParam { get; set; }
        public virtual ICollection<Usuario> Usuario1 { get; set; }
        public virtual Usuario Usuario2 { get; set; }
        public virtual ICollection<UsuarioObjeto> UsuarioObjeto { get; set; }
        public virtual ICollection<UsuarioReporte> UsuarioReporte { get; set; }
        public virtual ICollection<UsuarioRegistro> UsuarioRegistro { get; set; }
        public virtual ICollection<UsuarioVista> UsuarioVista { get; set; }
        public virtual ICollection<Vista> Vista { get; set; }
        public virtual ICollection<Mensaje> Mensaje { get; set; }
        public virtual ICollection<Mensaje> Mensaje1 { get; set; }
    }
}
