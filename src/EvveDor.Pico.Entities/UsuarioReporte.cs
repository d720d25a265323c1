/*
 * Links one Usuario to one Reporte by Guid keys, with an int Acceso and both navigation
 * references.
 */
using System;

namespace EvveDor.Pico.Entities
{
    public class UsuarioReporte
    {
        public System.Guid Id { get; set; }
        public System.Guid UsuarioId { get; set; }
        public System.Guid ReporteId { get; set; }
        public int Acceso { get; set; }

        public virtual Reporte Reporte { get; set; }
        public virtual Usuario Usuario { get; set; }
    }
}
