/*
 * Holds a generic record with name, folio, extra text and timestamps, and collects the
 * UsuarioRegistro rows and Mensaje items tied to it.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class Registro
    {
        public Registro()
        {
            this.UsuarioRegistro = new HashSet<UsuarioRegistro>();
            this.Mensaje = new HashSet<Mensaje>();
        }
    
        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Folio { get; set; }
        /// <summary>
        /// Objeto here is a string, not a reference to the Objeto entity, so no navigation follows
        /// from it.
        /// </summary>
        public string Objeto { get; set; }
        public string Extra { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
    
        public virtual ICollection<UsuarioRegistro> UsuarioRegistro { get; set; }
        public virtual ICollection<Mensaje> Mensaje { get; set; }
    }
}
