/*
 * Links one Usuario to one Vista by Guid keys, with an int Acceso and both navigation references.
 */
using System;

namespace EvveDor.Pico.Entities
{
    public class UsuarioVista
    {
        public System.Guid Id { get; set; }
        public System.Guid UsuarioId { get; set; }
        public System.Guid VistaId { get; set; }
        public int Acceso { get; set; }

        public virtual Usuario Usuario { get; set; }
        public virtual Vista Vista { get; set; }
    }
}
