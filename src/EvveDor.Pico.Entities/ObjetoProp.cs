/*
 * Describes one property of an Objeto: its label and help text, an int Tipo, a default value,
 * validation limits (RegExp, MaxLng, MinVal, MaxVal, EsRequerido, EsUnico), an optional reference
 * to another Objeto, layout position and flags for visibility, editing, listing and filtering. Its
 * ListaSeleccion collection holds the options attached to it.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class ObjetoProp
    {
        public ObjetoProp()
        {
            // The options collection starts empty so callers can add to it without a null check.
            this.ListaSeleccion = new HashSet<ListaSeleccion>();
        }
    
        public System.Guid Id { get; set; }
        public System.Guid ObjetoId { get; set; }
        public string Nombre { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public string Etiqueta { get; set; }
        public string Ayuda { get; set; }
        public int Tipo { get; set; }
        public string ValorDefault { get; set; }
        public string RegExp { get; set; }
        /// <summary>
        /// MaxLng, MaxVal and MinVal default to zero, and nothing here checks that MinVal does not
        /// exceed MaxVal or that MaxLng is positive.
        /// </summary>
        public int MaxLng { get; set; }
        public decimal MaxVal { get; set; }
        public decimal MinVal { get; set; }
        public bool EsRequerido { get; set; }
        /// <summary>
        /// ObjetoRefId is nullable, so a property with no referenced Objeto keeps it null; it is
        /// separate from the non-null ObjetoId.
        /// </summary>
        public Nullable<System.Guid> ObjetoRefId { get; set; }
        public string SentenciaRelacionados { get; set; }
        public string SentenciaCampos { get; set; }
        public string Formula { get; set; }
        public string Grupo { get; set; }
        public int Secuencia { get; set; }
        /// <summary>
        /// Columna, Fila and Secuencia are unchecked ints, so two properties can share the same
        /// position.
        /// </summary>
        public int Columna { get; set; }
        public int Fila { get; set; }
        public int Opcion { get; set; }
        public bool EsVisible { get; set; }
        public bool EsEditable { get; set; }
        public bool EnLista { get; set; }
        public bool EnRelacionados { get; set; }
        public bool AplicaFiltro { get; set; }
        public bool GeneraAcceso { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        public System.Guid Propietario { get; set; }
        public bool EsUnico { get; set; }
    
        public virtual ICollection<ListaSeleccion> ListaSeleccion { get; set; }
        public virtual Objeto Objeto { get; set; }
        public virtual Objeto Objeto1 { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
