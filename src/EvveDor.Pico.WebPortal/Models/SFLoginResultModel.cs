/*
 * Holds the three values needed to build a ForceClient after login.
 */
using System.Web;

namespace EvveDor.Pico.WebPortal.Models
{
    public class SFLoginResultModel
    {
        public string InstanceUrl { get; set; }
        public string AccessToken { get; set; }
        public string ApiVersion { get; set; }
    }
}
