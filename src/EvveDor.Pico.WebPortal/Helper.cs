/*
 * Provides the portal's standalone helpers: Unicode text normalization, quote-aware splitting of
 * delimited lines, image downscaling and PNG-to-Base64 encoding, and outbound messaging. Email
 * goes through SmtpClient with settings copied from the system.net/mailSettings/smtp section. SMS
 * and push messages are POSTed as JSON to gateway URLs held in appSettings, through
 * VHelper.RequestRESTAPI. VHelper.LoadTempData uses SmartSplit for text imports, and VHelper's
 * notification methods use SendEmail, SendSMS and SendPush; the methods keep no shared state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using Newtonsoft.Json;

namespace EvveDor.Pico.WebPortal
{
    public static class Helper
    {
        /// <summary>
        /// Extension method that decodes the Base64 text to bytes and reads them as UTF-8;
        /// malformed Base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public static string Base64Decode(this string base64EncodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }

        /// <summary>
        /// Pure pass-through, so the encoding is whatever SistemaBiz.EncodePassword produces.
        /// </summary>
        public static string EncodePassword(string texto)
        {
            return SistemaBiz.EncodePassword(texto);
        }

        // Texto sin acentos; como nombre (sinEspacios) solo letras, dígitos y '_'
        public static string NormText(this string texto, bool sinEspacios)
        {
            // FormD splits accented letters into a base letter plus combining marks, the
            // NonSpacingMark filter drops the marks, and FormC recomposes what is left, so "
            // Canción" becomes "Cancion"; null is treated as empty.
            var normal = new string((texto ?? "").Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC).Trim();
            // The name form also strips spaces, hyphens and punctuation, so "Año 10-A" becomes
            // "Ano10A"; char.IsLetterOrDigit keeps non-Latin letters.
            return sinEspacios ? new string(normal.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray()) : normal;
        }

        // Divide una línea por el separador, sin cortar los valores entre comillas
        public static List<string> SmartSplit(string linea, char separador)
        {
            var valores = new List<string>();
            var actual = new StringBuilder();
            bool comillas = false;
            for (int i = 0; i < linea.Length; i++)
            {
                char c = linea[i];
                // Inside quotes a doubled quote is an escaped quote, so one '"' is kept and the
                // second is skipped. Any other quote only toggles the state and is not copied, so
                // a,"b,c",d yields a, b,c and d.
                if (c == '"' && comillas && i + 1 < linea.Length && linea[i + 1] == '"') { actual.Append('"'); i++; }
                else if (c == '"') comillas = !comillas;
                else if (c == separador && !comillas) { valores.Add(actual.ToString()); actual.Clear(); }
                else actual.Append(c);
            }
            // The last field is always added, so n unquoted separators give n+1 values, an empty
            // line gives one empty value and a trailing separator gives a final empty value.
            valores.Add(actual.ToString());
            return valores;
        }

        public static Image ScaleImage(Image imagen, int maximo)
        {
            // The ratio fits the longer side to maximo, so 800x600 with maximo 200 gives 0.25 and
            // 200x150; images smaller than maximo are enlarged the same way.
            var razon = (double)maximo / Math.Max(imagen.Width, imagen.Height);
            // Truncation can reach zero on a thin side (1000x2 at 100 gives 100x0), so each side
            // is kept at least 1 pixel.
            var escalada = new Bitmap(Math.Max(1, (int)(imagen.Width * razon)), Math.Max(1, (int)(imagen.Height * razon)));
            using (var g = Graphics.FromImage(escalada))
            {
                g.DrawImage(imagen, 0, 0, escalada.Width, escalada.Height);
            }
            // The caller owns the new Bitmap; the source image is left as it was.
            return escalada;
        }

        public static string ImageToBase64(Image imagen)
        {
            using (var ms = new MemoryStream())
            {
                // Output is always PNG, whatever the source format.
                imagen.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        // Correo con la configuración de system.net/mailSettings; "de" es una dirección o el nombre del remitente
        public static bool SendEmail(string de, string asunto, string cuerpo, string para, string copia, List<EvveDor.Framework.FileInfo> adjuntos = null, bool enableSsl = false)
        {
            var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var mensaje = new MailMessage { Subject = asunto, Body = cuerpo, IsBodyHtml = true })
            using (var cliente = new SmtpClient())
            {
                // A value without '@' is taken as a display name shown with the From address
                // configured in the smtp section.
                mensaje.From = de.Contains("@") ? new MailAddress(de) : new MailAddress(smtp.From, de);
                // MailAddressCollection.Add takes a comma-separated list, so semicolon lists such
                // as "a@x;b@y" are converted first.
                mensaje.To.Add(para.Replace(';', ','));
                if (!string.IsNullOrEmpty(copia)) mensaje.CC.Add(copia.Replace(';', ','));
                foreach (var adjunto in adjuntos ?? new List<EvveDor.Framework.FileInfo>())
                {
                    // Each attachment's Content must be Base64, and its Name becomes the attached
                    // file name.
                    mensaje.Attachments.Add(new Attachment(new MemoryStream(Convert.FromBase64String(adjunto.Content)), adjunto.Name));
                }
                // Mono's SmtpClient reads the host but not the delivery method from the configuration
                cliente.DeliveryMethod = smtp.DeliveryMethod;
                // The pickup directory is copied as well; it only matters when the delivery method
                // is SpecifiedPickupDirectory.
                cliente.PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
                if (enableSsl) cliente.EnableSsl = true;
                cliente.Send(mensaje);
                // Send failures surface as exceptions to the caller, so this only ever returns
                // true.
                return true;
            }
        }

        public static Response<string> SendSMS(string telefono, string mensaje)
        {
            // Posts {"telefono":…, "mensaje":…}; success or error details come back unchanged from
            // RequestRESTAPI.
            return VHelper.RequestRESTAPI(ConfigurationManager.AppSettings["SmsGatewayUrl"], "POST", "application/json", "application/json",
                JsonConvert.SerializeObject(new { telefono, mensaje }));
        }

        public static Response<string> SendPush(string titulo, string mensaje, object datos, string token)
        {
            // datos is serialized as a nested JSON value, or null when none is given.
            return VHelper.RequestRESTAPI(ConfigurationManager.AppSettings["PushGatewayUrl"], "POST", "application/json", "application/json",
                JsonConvert.SerializeObject(new { token, titulo, mensaje, datos }));
        }
    }
}
