/*
 * Plain data holder of ten public string properties with no logic; any of them is null until set.
 */
using System.Web;

namespace EvveDor.Pico.WebPortal.Models
{
    public class APILoginModel
    {
        public string id { get; set; }
        public string url { get; set; }
        public string usuario { get; set; }
        public string clave { get; set; }
        public string deviceid { get; set; }
        public string latlng { get; set; }
        public string data { get; set; }
        public string apikey { get; set; }

        public string correo { get; set; }
        public string nombre { get; set; }

        



    }
}
