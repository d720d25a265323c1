/*
 * Describes an access profile with a name, description and availability flag; its collections list
 * the users assigned to it and its PerfilObjeto and PerfilVista access rows.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class Perfil
    {
        public Perfil()
        {
            // The three collections start as empty HashSets so access rows and users can be added
            // at once.
            this.Usuario = new HashSet<Usuario>();
            this.PerfilObjeto = new HashSet<PerfilObjeto>();
            this.PerfilVista = new HashSet<PerfilVista>();
        }
    
        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public string Descripcion { get; set; }
        public bool EsDisponible { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        /// <summary>
        /// Unlike most entities here, Propietario is nullable, so a profile may have no owner
        /// recorded.
        /// </summary>
        public Nullable<System.Guid> Propietario { get; set; }
    
        public virtual ICollection<Usuario> Usuario { get; set; }
        public virtual ICollection<PerfilObjeto> PerfilObjeto { get; set; }
        public virtual ICollection<PerfilVista> PerfilVista { get; set; }
    }
}
