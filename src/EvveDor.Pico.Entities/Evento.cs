/*
 * Holds one event record as plain settable properties; it links to no other entity, and the empty
 * constructor leaves every field at its type default until callers set it.
 */
namespace EvveDor.Pico.Entities
{
    public class Evento
    {
        public Evento()
        {
        }

        public System.Guid Id { get; set; }
        public int Numero { get; set; }
        public string Folio { get; set; }
        public string Tipo { get; set; }
        public string Procedimiento { get; set; }
        public string Tag { get; set; }
        public string InfoSesion { get; set; }
        public string InfoEvento { get; set; }
        public System.DateTime FechaHora { get; set; }
        public string Referencia { get; set; }
    }
}
