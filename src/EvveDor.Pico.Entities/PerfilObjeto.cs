/*
 * Links one Perfil to one Objeto by both ids and references, with an int Acceso level and an
 * EnPrincipal flag; nothing here keeps ids and references matching.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    
    public class PerfilObjeto
    {
        public System.Guid Id { get; set; }
        public System.Guid PerfilId { get; set; }
        public System.Guid ObjetoId { get; set; }
        public int Acceso { get; set; }
        public bool EnPrincipal { get; set; }
    
        public virtual Objeto Objeto { get; set; }
        public virtual Perfil Perfil { get; set; }

        public PerfilObjeto()
        {
        }
    }
}
