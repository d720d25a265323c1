/*
 * Describes a named list and the ListaGenericaVal entries under it, together with an activity
 * flag, two timestamps, an owner Guid and a separate Usuario reference.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class ListaGenerica
    {
        public ListaGenerica()
        {
            // Starting with an empty HashSet lets callers add entries without a null check; since
            // ListaGenericaVal does not override Equals, the set rejects only the same instance
            // added twice.
            this.ListaGenericaVal = new HashSet<ListaGenericaVal>();
        }
    
        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public int Tipo { get; set; }
        public bool Activo { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        public System.Guid Propietario { get; set; }
    
        public virtual ICollection<ListaGenericaVal> ListaGenericaVal { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
