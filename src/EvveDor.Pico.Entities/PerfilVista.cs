/*
 * Links one Perfil to one Vista by both ids and references, with an int Acceso level whose values
 * this class does not define.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    
    public class PerfilVista
    {
        public System.Guid Id { get; set; }
        public System.Guid PerfilId { get; set; }
        public System.Guid VistaId { get; set; }
        public int Acceso { get; set; }
    
        public virtual Perfil Perfil { get; set; }
        public virtual Vista Vista { get; set; }

        public PerfilVista()
        {
        }
    }
}
