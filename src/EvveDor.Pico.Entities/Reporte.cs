/*
 * Describes a report: its label, icon, query text, a string Tipo, flags for availability, menu
 * placement, session requirements and access control, and collections of its parameters and
 * per-user access rows.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    using System.Collections.Generic;
    
    public class Reporte
    {
        public Reporte()
        {
            // Both collections start empty so parameters and access rows can be added without a
            // null check.
            this.ReporteParam = new HashSet<ReporteParam>();
            this.UsuarioReporte = new HashSet<UsuarioReporte>();
        }
    
        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Etiqueta { get; set; }
        public string Icono { get; set; }
        public string Consulta { get; set; }
        public bool EsDisponible { get; set; }
        /// <summary>
        /// RequiereSesion, DisponibleConSesion and DisponibleSinSesion are three independent flags;
        /// this class does not stop them from contradicting one another.
        /// </summary>
        public bool RequiereSesion { get; set; }
        public bool DisponibleConSesion { get; set; }
        public bool DisponibleSinSesion { get; set; }
        public bool EnMenu { get; set; }
        public string Tipo { get; set; }
        public bool AccesoControlado { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        public System.Guid Propietario { get; set; }

        public virtual Usuario Usuario { get; set; }
        public virtual ICollection<ReporteParam> ReporteParam { get; set; }
        public virtual ICollection<UsuarioReporte> UsuarioReporte { get; set; }
    }
}
