/*
 * Object name and label, plus fields kept as raw JSON objects read by key, and supported scopes.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EvveDor.Pico.WebPortal
{
    // Descripción de un objeto de Salesforce (describe)
    public class ObjectDescription
    {
        public string name { get; set; }
        public string label { get; set; }
        public List<JObject> fields { get; set; }
        public List<SupportedScope> supportedScopes { get; set; }
    }
}
