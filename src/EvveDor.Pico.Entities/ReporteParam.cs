/*
 * Describes one input parameter of a Reporte, mirroring the ObjetoProp fields for label, help
 * text, type, default value, validation limits, an optional referenced Objeto and layout position,
 * without the visibility, editing or listing flags.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    
    public class ReporteParam
    {
        public System.Guid Id { get; set; }
        public System.Guid ReporteId { get; set; }
        public string Nombre { get; set; }
        public string Etiqueta { get; set; }
        public string Ayuda { get; set; }
        public int Tipo { get; set; }
        public string ValorDefault { get; set; }
        public string RegExp { get; set; }
        public int MaxLng { get; set; }
        /// <summary>
        /// MaxVal, MinVal and MaxLng default to zero and are not checked against one another here.
        /// </summary>
        public decimal MaxVal { get; set; }
        public decimal MinVal { get; set; }
        public bool EsRequerido { get; set; }
        /// <summary>
        /// ObjetoRefId is nullable, so a parameter that refers to no Objeto keeps it null; the
        /// Objeto reference beside it is set on its own.
        /// </summary>
        public Nullable<System.Guid> ObjetoRefId { get; set; }
        public string Formula { get; set; }
        public string Grupo { get; set; }
        public int Secuencia { get; set; }
        public int Columna { get; set; }
        public int Fila { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        public System.Guid Propietario { get; set; }

        public virtual Objeto Objeto { get; set; }
        public virtual Reporte Reporte { get; set; }
        public virtual Usuario Usuario { get; set; }

        public ReporteParam()
        {
        }
    }
}
