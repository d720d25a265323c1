/*
 * Links one Usuario to one Registro by Guid keys, with an int Acceso, a Denegar flag and two times
 * that nothing here sets or checks.
 */
using System;

namespace EvveDor.Pico.Entities
{
    public class UsuarioRegistro
    {
        public System.Guid Id { get; set; }
        public System.Guid UsuarioId { get; set; }
        public System.Guid RegistroId { get; set; }
        public int Acceso { get; set; }
        public bool Denegar { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }

        public virtual Registro Registro { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
