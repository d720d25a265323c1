/*
 * Holds one entry of a ListaGenerica, keyed to its list both by ListaGenericaId and by the
 * ListaGenerica reference, with Valor, Grupo, Extra, Color, Secuencia and the usual activity,
 * timestamp and owner fields.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    
    public class ListaGenericaVal
    {
        public System.Guid Id { get; set; }
        /// <summary>
        /// Nothing in this class keeps ListaGenericaId in step with the ListaGenerica reference;
        /// code that changes one has to set the other as well.
        /// </summary>
        public System.Guid ListaGenericaId { get; set; }
        public string Nombre { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public string Valor { get; set; }
        public string Grupo { get; set; }
        public string Extra { get; set; }
        public int Tipo { get; set; }
        public string Color { get; set; }
        public int Secuencia { get; set; }
        public bool Activo { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        public System.Guid Propietario { get; set; }
    
        public virtual ListaGenerica ListaGenerica { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
