using System;
using System.Text;

namespace EvveDor.Pico.WebPortal
{
    public static class HtmlHelpers
    {
        // El resultado de una vista API va en Base64 para que la salida de la plantilla no lo altere (ServiciosController.ExecAPI lo decodifica)
        public static string CreateApiResponse(string resultado)
        {
            // Null is encoded as empty text, so the decoder always gets valid Base64.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(resultado ?? ""));
        }
    }
}
