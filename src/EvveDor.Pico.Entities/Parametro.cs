/*
 * Holds one named setting with a string Valor, its label, group, extra text and an int Tipo, plus
 * creation and modification times, and links to no other entity.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    
    public class Parametro
    {
        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Etiqueta { get; set; }
        public string Valor { get; set; }
        public string Grupo { get; set; }
        public string Extra { get; set; }
        public int Tipo { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }

        public Parametro()
        {
        }
    }
}
