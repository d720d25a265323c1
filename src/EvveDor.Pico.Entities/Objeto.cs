/*
 * Describes a configurable object type: naming and display settings, flags for visibility, locking
 * and access control, the Sentencia texts, two record counts and six Disparador strings, plus
 * collections of its listings, properties, report parameters, views and per-user and per-profile
 * access rows. The constructor prepares every collection, while scalar fields keep their type
 * defaults until set. Related entities point back to it through their ObjetoId or ObjetoRefId
 * values and their Objeto references.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class Objeto
    {
        public Objeto()
        {
            // All seven collections start as empty HashSets, so code can enumerate or add to them
            // at once; assigning null later through a setter leaves that collection null.
            this.ObjetoListado = new HashSet<ObjetoListado>();
            this.ObjetoProp = new HashSet<ObjetoProp>();
            this.ObjetoProp1 = new HashSet<ObjetoProp>();
            this.ReporteParam = new HashSet<ReporteParam>();
            this.UsuarioObjeto = new HashSet<UsuarioObjeto>();
            this.Vista = new HashSet<Vista>();
            this.PerfilObjeto = new HashSet<PerfilObjeto>();
        }
    
        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public string Prefijo { get; set; }
        public string Etiqueta { get; set; }
        public string Icono { get; set; }
        public bool UsaNombre { get; set; }
        public string EtiquetaNombre { get; set; }
        public string AyudaNombre { get; set; }
        public bool EsBloqueado { get; set; }
        public bool EsVisible { get; set; }
        public bool EsDetalle { get; set; }
        public bool EsRelacionado { get; set; }
        public bool AccesoControlado { get; set; }
        /// <summary>
        /// SentenciaPersonalizada is a plain flag and the four Sentencia strings may be null; this
        /// class does not tie the flag to whether any of them is filled.
        /// </summary>
        public bool SentenciaPersonalizada { get; set; }
        public string SentenciaLista { get; set; }
        public string SentenciaRelacionados { get; set; }
        public string SentenciaCampos { get; set; }
        public string SentenciaFiltro { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        public System.Guid Propietario { get; set; }
        /// <summary>
        /// RegistrosListado and RegistrosRelacionados are plain ints with no range check, so zero
        /// or negative values are stored as given.
        /// </summary>
        public int RegistrosListado { get; set; }
        public int RegistrosRelacionados { get; set; }
        /// <summary>
        /// The six Disparador strings are separate nullable texts, none of them required or
        /// validated by this class.
        /// </summary>
        public string DisparadorAI { get; set; }
        public string DisparadorBI { get; set; }
        public string DisparadorAU { get; set; }
        public string DisparadorBU { get; set; }
        public string DisparadorAD { get; set; }
        public string DisparadorBD { get; set; }
    
        public virtual Usuario Usuario { get; set; }
        public virtual ICollection<ObjetoListado> ObjetoListado { get; set; }
        public virtual ICollection<ObjetoProp> ObjetoProp { get; set; }
        /// <summary>
        /// ObjetoProp and ObjetoProp1 are two independent collections of the same type; ObjetoProp
        /// in turn has Objeto and Objeto1 plus ObjetoId and ObjetoRefId, and nothing here says
        /// which pairs with which.
        /// </summary>
        public virtual ICollection<ObjetoProp> ObjetoProp1 { get; set; }
        public virtual ICollection<ReporteParam> ReporteParam { get; set; }
        public virtual ICollection<UsuarioObjeto> UsuarioObjeto { get; set; }
        public virtual ICollection<Vista> Vista { get; set; }
        public virtual ICollection<PerfilObjeto> PerfilObjeto { get; set; }
    }
}
