// Stand-in for OWIN cookie and external sign-in (Microsoft.Owin, Microsoft.Owin.Security.*,
// Microsoft.Owin.Host.SystemWeb; not served here). SignIn writes a protected cookie per authentication
// type carrying the identity's claims; OwinHttpModule restores the user from those cookies on every
// request, sends an anonymous request that got 401 to /Acceso/Login?ReturnUrl=…, and turns a Challenge
// into the stand-in provider's own small sign-in page (ExternalSignInPage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults
    {
        public const string AuthenticationType = "Cookies";
    }
}

namespace Microsoft.Owin.Security.OpenIdConnect
{
    public static class OpenIdConnectAuthenticationDefaults
    {
        public const string AuthenticationType = "OpenIdConnect";
    }
}

namespace Microsoft.Owin.Security
{
    public class AuthenticationProperties
    {
        public string RedirectUri { get; set; }
        public bool IsPersistent { get; set; }
        public DateTimeOffset? ExpiresUtc { get; set; }
    }

    public class AuthenticationDescription
    {
        public string AuthenticationType { get; set; }
        public string Caption { get; set; }
    }

    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; }
        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
        void Challenge(AuthenticationProperties properties, params string[] authenticationTypes);
        IEnumerable<AuthenticationDescription> GetExternalAuthenticationTypes();
    }

    public static class AuthenticationManagerExtensions
    {
        public static Task<ExternalLoginInfo> GetExternalLoginInfoAsync(this IAuthenticationManager manager)
        {
            var externa = manager.User.Identities.FirstOrDefault(i => i.AuthenticationType == DefaultAuthenticationTypes.ExternalCookie);
            var id = externa?.FindFirst(ClaimTypes.NameIdentifier);
            // DefaultUserName keeps any spaces in the identity's name here, while
            // Microsoft.AspNet.Identity.Owin removes them.
            return Task.FromResult(id == null ? null : new ExternalLoginInfo
            {
                Login = new UserLoginInfo(id.Issuer, id.Value),
                DefaultUserName = externa.Name,
                Email = externa.FindFirst(ClaimTypes.Email)?.Value,
                ExternalIdentity = externa,
            });
        }
    }

    public sealed class CookieAuthenticationManager : IAuthenticationManager
    {
        private const string Proposito = "EvveDor.Pico.Authentication";
        internal static readonly string[] Tipos = { DefaultAuthenticationTypes.ApplicationCookie, Cookies.CookieAuthenticationDefaults.AuthenticationType, DefaultAuthenticationTypes.ExternalCookie };
        internal static readonly string[] Proveedores = { "Google", "Facebook", OpenIdConnect.OpenIdConnectAuthenticationDefaults.AuthenticationType };
        private readonly HttpContextBase _context;

        public CookieAuthenticationManager(HttpContextBase context)
        {
            _context = context;
        }

        public ClaimsPrincipal User => _context.User as ClaimsPrincipal ?? new ClaimsPrincipal(new ClaimsIdentity());

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            foreach (var identity in identities)
            {
                var claims = identity.Claims.Select(c => new[] { c.Type, c.Value, c.Issuer }).ToList();
                var datos = MachineKey.Protect(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(claims)), Proposito);
                var cookie = new HttpCookie(".Pico." + identity.AuthenticationType, HttpServerUtility.UrlTokenEncode(datos)) { HttpOnly = true, Path = "/" };
                // A persistent sign-in without ExpiresUtc gets a session cookie here, and the
                // stored claims carry no expiry, so a cookie is honoured as long as the browser
                // sends it; OWIN's cookie middleware fills ExpiresUtc from its ExpireTimeSpan and
                // rejects an expired ticket.
                if (properties != null && properties.IsPersistent && properties.ExpiresUtc.HasValue) cookie.Expires = properties.ExpiresUtc.Value.UtcDateTime;
                _context.Response.Cookies.Set(cookie);
            }
        }

        public void SignOut(params string[] authenticationTypes)
        {
            foreach (var tipo in authenticationTypes.Length == 0 ? Tipos : authenticationTypes)
            {
                if (_context.Request.Cookies[".Pico." + tipo] != null)
                    _context.Response.Cookies.Set(new HttpCookie(".Pico." + tipo, "") { Path = "/", Expires = DateTime.UtcNow.AddYears(-1) });
            }
        }

        public void Challenge(AuthenticationProperties properties, params string[] authenticationTypes)
        {
            _context.Response.StatusCode = 401;
            _context.Items[Proposito + ".Challenge"] = Tuple.Create(authenticationTypes.FirstOrDefault() ?? Proveedores[0], properties?.RedirectUri ?? "/");
        }

        public IEnumerable<AuthenticationDescription> GetExternalAuthenticationTypes()
        {
            // This always lists the three fixed providers, whereas OWIN lists the registered
            // middleware that carry a caption.
            return Proveedores.Select(p => new AuthenticationDescription { AuthenticationType = p, Caption = p });
        }

        internal Tuple<string, string> PendingChallenge => _context.Items[Proposito + ".Challenge"] as Tuple<string, string>;

        // Las identidades de las cookies de la petición; una cookie que no se puede leer se ignora
        internal static IEnumerable<ClaimsIdentity> Restore(HttpRequest request)
        {
            foreach (var tipo in Tipos)
            {
                var valor = request.Cookies[".Pico." + tipo]?.Value;
                if (string.IsNullOrEmpty(valor)) continue;
                List<string[]> claims;
                try
                {
                    var datos = MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(valor), Proposito);
                    claims = JsonConvert.DeserializeObject<List<string[]>>(Encoding.UTF8.GetString(datos));
                }
                catch (Exception)
                {
                    continue;
                }
                // Claims come back with value type String, and the identity with the default name
                // and role claim types, because only type, value and issuer were stored; OWIN's
                // ticket also keeps those and the AuthenticationProperties.
                yield return new ClaimsIdentity(claims.Select(c => new Claim(c[0], c[1], ClaimValueTypes.String, c[2])), tipo);
            }
        }
    }
}

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
    }

    public sealed class OwinContext : IOwinContext
    {
        public OwinContext(HttpContextBase context)
        {
            Authentication = new CookieAuthenticationManager(context);
        }

        public IAuthenticationManager Authentication { get; }
    }
}

namespace System.Web
{
    public static class HttpContextBaseExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContextBase context)
        {
            return new OwinContext(context);
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            app.AuthenticateRequest += (s, e) =>
            {
                var identities = CookieAuthenticationManager.Restore(app.Request).ToList();
                if (identities.Count > 0) app.Context.User = new ClaimsPrincipal(identities);
            };
            app.PostAuthenticateRequest += (s, e) =>
            {
                if (app.Request.Path.Equals(ExternalSignInPage.Path, StringComparison.OrdinalIgnoreCase))
                {
                    ExternalSignInPage.Process(new HttpContextWrapper(app.Context));
                    app.CompleteRequest();
                }
            };
            app.EndRequest += (s, e) =>
            {
                if (app.Response.StatusCode != 401) return;
                var challenge = new CookieAuthenticationManager(new HttpContextWrapper(app.Context)).PendingChallenge;
                // An authenticated request that got 401 with no pending challenge stays a 401
                // here, while OWIN's cookie middleware sends it to the login path as well.
                if (challenge != null)
                    app.Response.Redirect(ExternalSignInPage.Path + "?provider=" + HttpUtility.UrlEncode(challenge.Item1) + "&redirectUri=" + HttpUtility.UrlEncode(challenge.Item2), false);
                else if (!app.Request.IsAuthenticated)
                    app.Response.Redirect("/Acceso/Login?ReturnUrl=" + HttpUtility.UrlEncode(app.Request.RawUrl), false);
            };
        }

        public void Dispose()
        {
        }
    }

    // The stand-in external provider: a form where the name and e-mail are typed in; it signs in an
    // external identity with the claims that provider sends, then returns to the RedirectUri
    internal static class ExternalSignInPage
    {
        public const string Path = "/signin-external";

        public static void Process(HttpContextBase context)
        {
            var proveedor = context.Request["provider"] ?? "";
            var retorno = context.Request["redirectUri"] ?? "/";
            if (!CookieAuthenticationManager.Proveedores.Contains(proveedor) || !retorno.StartsWith("/"))
            {
                context.Response.StatusCode = 400;
                return;
            }
            var nombre = context.Request.Form["name"];
            var correo = context.Request.Form["email"];
            if (context.Request.HttpMethod != "POST" || string.IsNullOrEmpty(nombre) || string.IsNullOrEmpty(correo))
            {
                context.Response.ContentType = "text/html";
                context.Response.Write("<!DOCTYPE html><html><body><h1>" + HttpUtility.HtmlEncode(proveedor) + "</h1><form method=\"post\">" +
                    "<label>Nombre <input name=\"name\"></label> <label>Correo <input name=\"email\" type=\"email\"></label>" +
                    "<input type=\"hidden\" name=\"provider\" value=\"" + HttpUtility.HtmlAttributeEncode(proveedor) + "\"><input type=\"hidden\" name=\"redirectUri\" value=\"" +
                    HttpUtility.HtmlAttributeEncode(retorno) + "\"><button type=\"submit\">Continuar</button></form></body></html>");
                return;
            }
            // The provider's user key: numeric for Google and Facebook, an object id for Microsoft's OpenID Connect
            var hash = System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(proveedor + correo.ToLowerInvariant()));
            // The key follows from the provider and the lower-cased e-mail alone, so typing
            // another e-mail gives another user, whereas a real provider keeps one key per
            // account.
            var numero = string.Concat(hash.Take(21).Select(b => (b % 10).ToString()));
            var claims = new List<Claim> { new Claim(ClaimTypes.Name, nombre, ClaimValueTypes.String, proveedor), new Claim(ClaimTypes.Email, correo, ClaimValueTypes.String, proveedor) };
            if (proveedor == Microsoft.Owin.Security.OpenIdConnect.OpenIdConnectAuthenticationDefaults.AuthenticationType)
            {
                var objeto = new Guid(hash.Take(16).ToArray()).ToString();
                claims.Add(new Claim(ClaimTypes.NameIdentifier, objeto, ClaimValueTypes.String, "https://login.microsoftonline.com/v2.0"));
                claims.Add(new Claim("http://schemas.microsoft.com/identity/claims/objectidentifier", objeto));
                claims.Add(new Claim("preferred_username", correo));
                claims.Add(new Claim("name", nombre));
            }
            else
            {
                claims.Add(new Claim(ClaimTypes.NameIdentifier, numero, ClaimValueTypes.String, proveedor));
            }
            new CookieAuthenticationManager(context).SignIn(null, new ClaimsIdentity(claims, DefaultAuthenticationTypes.ExternalCookie));
            context.Response.Redirect(retorno, false);
        }
    }
}
