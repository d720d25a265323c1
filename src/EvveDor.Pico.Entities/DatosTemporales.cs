/*
 * Untyped row for process scratch data. Besides its Id and creation time, it records a process
 * name, process date, stage and sequence number. It holds up to twenty values as strings, D01 to
 * D20.
 */
namespace EvveDor.Pico.Entities
{
    public class DatosTemporales
    {
        public System.Guid Id { get; set; }
        public string NombreProceso { get; set; }
        public System.DateTime FechaProceso { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public int EtapaProceso { get; set; }
        public int Secuencia { get; set; }
        /// <summary>
        /// Because these slots are strings, numbers and dates in them must be formatted and parsed
        /// by the code that writes and reads them.
        /// </summary>
        public string D01 { get; set; }
        public string D02 { get; set; }
        public string D03 { get; set; }
        public string D04 { get; set; }
        public string D05 { get; set; }
        public string D06 { get; set; }
        public string D07 { get; set; }
        public string D08 { get; set; }
        public string D09 { get; set; }
        public string D10 { get; set; }
        public string D11 { get; set; }
        public string D12 { get; set; }
        public string D13 { get; set; }
        public string D14 { get; set; }
        public string D15 { get; set; }
        public string D16 { get; set; }
        public string D17 { get; set; }
        public string D18 { get; set; }
        public string D19 { get; set; }
        public string D20 { get; set; }
    }
}
