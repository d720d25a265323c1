/*
 * Holds one join as four strings: Table, then First Op Second.
 */
namespace EvveDor.Pico.WebPortal.Models
{
    public class QJoin
    {
        public string Table { get; set; }
        public string First { get; set; }
        public string Op { get; set; }
        public string Second { get; set; }
    }
}
