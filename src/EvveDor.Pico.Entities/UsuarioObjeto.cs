/*
 * Links one Usuario to one Objeto by Guid keys, with an int Acceso, an EnPrincipal flag and both
 * navigation references.
 */
using System;

namespace EvveDor.Pico.Entities
{
    public class UsuarioObjeto
    {
        public System.Guid Id { get; set; }
        public System.Guid UsuarioId { get; set; }
        public System.Guid ObjetoId { get; set; }
        public int Acceso { get; set; }
        public bool EnPrincipal { get; set; }

        public virtual Objeto Objeto { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
