using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;

// The tests share one running site, and some restart it (Sitio.Ajustes): one at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EvveDor.Pico.Tests
{
    // A browser on the site that start.sh serves (127.0.0.1:8080): cookies, anti-forgery tokens, redirects shown
    public sealed class Sitio
    {
        public const string Base = "http://127.0.0.1:8080";
        // The site root in this checkout (the tests run from bin/Debug/net48)
        public static readonly string Raiz = System.IO.Path.GetFullPath("../../../../../src/EvveDor.Pico.WebPortal/");
        private readonly HttpClient _http;
        public string Ultima { get; private set; } = "";

        public Sitio()
        {
            // Redirects are not followed so tests can read Location. Each instance has its own
            // cookies, so each Sitio is a separate session.
            _http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Base), Timeout = TimeSpan.FromMinutes(3) };
        }

        public HttpResponseMessage Get(string url) => Guardar(_http.GetAsync(url).Result);

        // Posts a form with the anti-forgery token of the page given (or of the last page read)
        public HttpResponseMessage Post(string url, Dictionary<string, string> campos, string paginaDelToken = null)
        {
            if (paginaDelToken != null) Get(paginaDelToken);
            // The regex depends on the attribute order name, type, value. A page without the field
            // yields an empty token.
            var token = Regex.Match(Ultima, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // The caller's dictionary is copied, not changed.
            var datos = new Dictionary<string, string>(campos) { ["__RequestVerificationToken"] = token };
            return Guardar(_http.PostAsync(url, new FormUrlEncodedContent(datos)).Result);
        }

        public HttpResponseMessage Send(HttpRequestMessage request) => Guardar(_http.SendAsync(request).Result);

        public Sitio Login(string usuario = "admin", string clave = "Pico2026!")
        {
            var r = Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = usuario, ["Clave"] = clave }, "/Acceso/Login");
            // A successful login answers 302; anything else stops the test with the page text.
            if (r.StatusCode != HttpStatusCode.Redirect) throw new InvalidOperationException("login failed: " + Ultima);
            return this;
        }

        /// <summary>
        /// Null when the response has no Location.
        /// </summary>
        public static string Destino(HttpResponseMessage r) => r.Headers.Location?.OriginalString;

        private HttpResponseMessage Guardar(HttpResponseMessage r)
        {
            // Decoded so assertions match accented text and quotes as written.
            Ultima = WebUtility.HtmlDecode(r.Content.ReadAsStringAsync().Result);
            return r;
        }

        // Settings that override Web.config's appSettings (Pico.config beside it); the touch restarts the application
        public static void Ajustes(string xml)
        {
            var archivo = Raiz + "Pico.config";
            // Null removes the override file, leaving Web.config alone.
            if (xml == null) System.IO.File.Delete(archivo);
            else System.IO.File.WriteAllText(archivo, "<appSettings>" + xml + "</appSettings>");
            // Touching Web.config makes the host restart the application, which rereads
            // Pico.config.
            System.IO.File.SetLastWriteTimeUtc(Raiz + "Web.config", DateTime.UtcNow);
            Thread.Sleep(3000);
            // The wait and this request let the restart finish before the next step.
            new Sitio().Get("/Home/AuthIndex");
        }
    }
}
