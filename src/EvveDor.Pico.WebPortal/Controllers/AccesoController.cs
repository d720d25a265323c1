/*
 * Signs users in and out of the portal and keeps their user rows in step. Sign-in can come from a
 * base64 token (SSO), the local user-name and password form, or an external provider callback.
 * Each of these sign-in routes ends in IdentitySignin, which turns a LoginModel into claims and
 * issues the application cookie. IdentitySignout clears that cookie along with the external one,
 * and the login form calls it before showing itself. User rows are read and written through
 * CatalogosBiz; password reset and change go through SistemaBiz. The token and external paths
 * create a missing row on first use, keyed either by the supplied GUID or by a provider-prefixed
 * Correo.
 */
using EvveDor.Framework;
using EvveDor.Pico.Biz;
using EvveDor.Pico.Entities;
using EvveDor.Pico.WebPortal.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OpenIdConnect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace EvveDor.Pico.WebPortal.Controllers
{
    /// <summary>
    /// MVC creates a controller per request, and each action here builds its own business objects,
    /// so no state carries over between actions.
    /// </summary>
    public class AccesoController : Controller
    {
        /// <summary>
        /// The first 12 characters of ID are dropped and the rest is base64-decoded and split on
        /// '|'. Fields 0, 1, 2, 4 and 6 become Id, UserName, NombreCompleto, EsAdministrador and
        /// Usuario.
        /// </summary>
        public ActionResult SSO(string ID)
        {
            // A one-row query checks that the database answers; if it fails, the user goes to
            // AuthIndex before the token is read at all.
            string sqlString = "SELECT UPPER( DB_NAME() )";
            var dbResponse = new SistemaBiz().EjecutarSQL(sqlString);
            if (dbResponse.IsSuccess)
            {
                try
                {
                    var loginModel = new LoginModel();
                    // Remove throws if ID is null or shorter than 12 characters, and the indexes
                    // below need at least 7 fields. These and any other exception in the block end
                    // in the catch and redirect to AuthIndex.
                    var tokenValue = ID.Remove(0, 12);
                    var infoValue = Helper.Base64Decode(tokenValue).Split('|');
                    loginModel.Id = infoValue[0];
                    loginModel.UserName = infoValue[1];
                    loginModel.Usuario = infoValue[6];
                    loginModel.NombreCompleto = infoValue[2];
                    // Convert.ToBoolean accepts only "True" or "False" in any case; other text
                    // throws and lands in the catch.
                    loginModel.EsAdministrador = Convert.ToBoolean(infoValue[4]);
                    // An empty TipoLogin becomes the value of the "Tipo" claim for token sign-ins.
                    loginModel.TipoLogin = "";

                    var biz = new CatalogosBiz();
                    // The lookup uses the token's GUID. Any unsuccessful result, not just a
                    // missing row, takes the create branch.
                    var respUsr = biz.Obtener<Usuario>(Guid.Parse(loginModel.Id));
                    if (respUsr.IsSuccess == false)
                    {
                        var usuario = new Usuario();
                        usuario.Id = Guid.Parse(loginModel.Id);
                        usuario.Nombre = loginModel.NombreCompleto;
                        usuario.Correo = loginModel.UserName;
                        // The admin flag picks between the two profile GUIDs; the update branch
                        // repeats the same choice, so both places must change together.
                        usuario.Perfil = Guid.Parse(loginModel.EsAdministrador ? "10000000-0000-0000-0000-000000000000" : "10000000-0000-0000-0000-000000000001");
                        usuario.Externo = "";
                        usuario.Passwd = "0000";
                        usuario.FechaCreacion = DateTime.Now;
                        usuario.FechaModificacion = DateTime.Now;
                        usuario.EsActivo = true;
                        usuario.Propietario = Guid.Empty;
                        usuario.EsMaster = loginModel.EsAdministrador;
                        usuario.Uname = loginModel.Usuario;
                        // Only a failed insert stops the sign-in; the update branch below ignores
                        // the result of Actualizar.
                        var respIns = biz.Insertar(usuario);
                        if (!respIns.IsSuccess)
                        {
                            return RedirectToAction("AuthIndex", "Home");
                        }
                    }
                    else
                    {
                        // Existing rows keep Passwd, Uname, EsActivo and their creation date. Only
                        // name, mail, profile, master flag and modification time follow the token.
                        var usuario = respUsr.Data;
                        usuario.Nombre = loginModel.NombreCompleto;
                        usuario.Correo = loginModel.UserName;
                        usuario.FechaModificacion = DateTime.Now;
                        usuario.Perfil = Guid.Parse(loginModel.EsAdministrador ? "10000000-0000-0000-0000-000000000000" : "10000000-0000-0000-0000-000000000001");
                        usuario.EsMaster = loginModel.EsAdministrador;
                        biz.Actualizar(usuario);
                    }
                    // The session is built from the token values rather than the stored row, so
                    // PerfilId is null and the claim falls back to Guid.Empty.
                    IdentitySignin(loginModel, null, false);
                }
                catch (Exception ex)
                {
                    return RedirectToAction("AuthIndex", "Home");
                }

                return RedirectToAction("Index", "Home");

            }
            else
            {
                return RedirectToAction("AuthIndex", "Home");
            }
        }

        /// <summary>
        /// Before showing the form, any current session is cleared in all three cookie types, and a
        /// non-empty ReturnUrl is passed to the view through ViewBag.
        /// </summary>
        public ActionResult Login(string ReturnUrl)
        {
            IdentitySignout();
            HttpContext.GetOwinContext().Authentication.GetExternalAuthenticationTypes();
            if (!string.IsNullOrEmpty(ReturnUrl)){ViewBag.ReturnUrl = ReturnUrl;}
            return View();
        }

        // Para permitir que los códigos de usuario estén protegidos frente a ataques de falsificación,
        //    recomendamos incluir un valor único como parte del valor de retorno.  
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Login([Bind(Exclude = "Id")] LoginModel model)
        {

            var biz = new CatalogosBiz();
            // The captcha check runs only when the reCaptcha setting exists and parses as a
            // boolean true; a value that is not a boolean makes Convert.ToBoolean throw.
            bool validaCaptcha = !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["reCaptcha"]) && Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["reCaptcha"]);
            if (validaCaptcha)
            {
                string response = Request.Params["g-recaptcha-response"];
                // The token the browser widget posts as g-recaptcha-response is assessed. A failed
                // assessment redisplays the form with its message and skips the password check.
                var responseValidate = new CreateAssessmentCaptcha().createAssessment("RECAPTCHA_PROJECT_ID", "RECAPTCHA_SITE_KEY", response, "");
                if (responseValidate.IsSuccess == false)
                {
                    ViewBag.Mensaje = responseValidate.Message;
                    if (!string.IsNullOrEmpty(model.ReturnUrl))
                    {
                        // The view gets an anonymous object carrying only ReturnUrl.
                        return View(new { ReturnUrl = model.ReturnUrl });
                    }
                    else
                    {
                        return View();
                    }
                }
            }

            string UrlDominio = ConfigurationManager.AppSettings["Dominio"];
            if (!string.IsNullOrEmpty(UrlDominio))
            {
                model.Usuario = (model.Usuario + "@" + UrlDominio).ToLower();
            }
            else
            {
                model.Usuario = model.Usuario?.ToLower();
            }
            
            // Id is excluded from binding, so model.Id is empty and ValidarUsuario takes its
            // password path.
            var respVU = ValidarUsuario(model);
            if (respVU.IsSuccess == true)
            {
                try
                {
                    // Writes a LOGIN event keyed by the user's Id. Exceptions are swallowed and
                    // Insertar's result is not read, so auditing does not block the sign-in.
                    var evento = new Evento();
                    evento.Id = Guid.NewGuid();
                    evento.Tipo = "LOGIN";
                    evento.FechaHora = DateTime.Now;
                    evento.Referencia = respVU.Data.Id;
                    // At this point Usuario holds the stored Correo, because ValidarUsuario
                    // overwrote the typed name.
                    evento.InfoSesion = respVU.Data.Usuario;
                    evento.InfoEvento = "OK";
                    biz.Insertar(evento);
                }
                catch (Exception ex)
                {
                    
                }
                // "Local" becomes the "Tipo" claim, which MS and Externo later combine with the
                // user name to build the Correo key.
                respVU.Data.TipoLogin = "Local";
                IdentitySignin(respVU.Data, null, false);
                // IsLocalUrl is false for null, empty or absolute URLs pointing elsewhere, so all
                // of those go to Home.
                if (Url.IsLocalUrl(model.ReturnUrl))
                {
                    return Redirect(model.ReturnUrl);
                }
                else
                {
                    return RedirectToAction("Index", "Home");
                }
            }
            else
            {
                // The message is either "Usuario no activo" or "Credenciales no válidas", as set
                // by ValidarUsuario.
                ViewBag.Mensaje = respVU.Message;
                if (!string.IsNullOrEmpty(model.ReturnUrl))
                {
                    return View(new { ReturnUrl = model.ReturnUrl });
                }
                else
                {
                    return View();
                }
            }
        }

        public ActionResult MS(FormCollection valores)
        {
            if (User.Identity.IsAuthenticated)
            {
                var biz = new CatalogosBiz();
                var Correo = User.Identity.GetUserInformation().TipoLogin + "_" + User.Identity.GetUserInformation().Usuario;
                // Absence is tested through a null Data, not through IsSuccess.
                var actUser = biz.Obtener<Usuario>(x => x.Correo == Correo);
                if (actUser.Data == null)                
                {
                    // Rows go in through the name/value overload under owner Guid.Empty, supplying
                    // only these six columns.
                    var respUsr = biz.Insertar("Usuario", Guid.Empty
                        , new GlobalItem("Id", User.Identity.GetUserInformation().Id)
                        , new GlobalItem("Nombre", User.Identity.GetUserInformation().NombreCompleto + " (" + User.Identity.GetUserInformation().TipoLogin + ")")
                        , new GlobalItem("Correo", Correo)
                        , new GlobalItem("Passwd", "0000")
                        , new GlobalItem("Tipodecuenta", User.Identity.GetUserInformation().TipoLogin)
                        , new GlobalItem("TelMovil", "0000000000")
                    );
                    if (respUsr.IsSuccess)
                    {
                        return RedirectToAction("Index", "Home");
                    }
                    else
                    {
                        return RedirectToAction("SignOut", "Acceso");
                    }
                }else
                {
                    // A row with this Correo but a different Id means the key is held by another
                    // account, so the session is ended.
                    if (actUser.Data.Id.Equals(Guid.Parse(User.Identity.GetUserInformation().Id)))
                    {
                        return RedirectToAction("Index", "Home");
                    }
                    else
                    {
                        return RedirectToAction("SignOut", "Acceso");
                    }
                }
            }
            else
            {
                // Callers who are not signed in simply go Home.
                return RedirectToAction("Index", "Home");
            }
        }

        /// <summary>
        /// Logs the external sign-in with the posted form serialised to JSON, then applies the same
        /// Correo check as MS. Failures go to Logout, and successes go to the posted ReturnUrl when
        /// it is local.
        /// </summary>
        public ActionResult Externo(FormCollection valores)
        {
            if (User.Identity.IsAuthenticated)
            {
                var biz = new CatalogosBiz();
                try
                {
                    // Logging failures are swallowed so the account check below still runs.
                    biz.Insertar(
                        "Logs"
                        , Guid.Parse(User.Identity.GetUserInformation().Id)
                        , new GlobalItem("Nombre", "Login externo")
                        , new GlobalItem("Detalle", "Usuario: " + User.Identity.GetUserInformation().NombreCompleto + " (" + User.Identity.GetUserInformation().TipoLogin + ")")
                        , new GlobalItem("Data", JsonConvert.SerializeObject(valores))
                        , new GlobalItem("Tipo", "LOGIN")
                    );
                }catch(Exception ex){}
                var Correo = User.Identity.GetUserInformation().TipoLogin + "_" + User.Identity.GetUserInformation().Usuario;
                var actUser = biz.Obtener<Usuario>(x => x.Correo == Correo);
                if (actUser.Data == null)
                {
                    var respUsr = biz.Insertar("Usuario", Guid.Empty
                        , new GlobalItem() {Name="Id",Value= User.Identity.GetUserInformation().Id }
                        , new GlobalItem() { Name = "Nombre", Value = User.Identity.GetUserInformation().NombreCompleto + " (" + User.Identity.GetUserInformation().TipoLogin + ")" }
                        , new GlobalItem() { Name = "Correo", Value = Correo }
                        , new GlobalItem() { Name = "Passwd", Value = "0000" }
                        , new GlobalItem() { Name = "Tipodecuenta", Value= User.Identity.GetUserInformation().TipoLogin }
                        , new GlobalItem() { Name = "TelMovil", Value = "0000000000" }
                    );
                    if (respUsr.IsSuccess)
                    {
                        // The posted ReturnUrl is followed only when IsLocalUrl accepts it;
                        // otherwise the user goes Home.
                        if (!Url.IsLocalUrl(valores["ReturnUrl"]))
                        {
                            return RedirectToAction("Index", "Home");
                        }
                        else
                        {
                            return Redirect(valores["ReturnUrl"]);
                        }
                    }
                    else
                    {
                        // This path ends the session through Logout rather than through the
                        // SignOut action that MS uses.
                        return RedirectToAction("Logout", "Acceso");
                    }
                }
                else
                {
                    if (actUser.Data.Id.Equals(Guid.Parse(User.Identity.GetUserInformation().Id)))
                    {
                        if (!Url.IsLocalUrl(valores["ReturnUrl"]))
                        {
                            return RedirectToAction("Index", "Home");
                        }
                        else
                        {
                            return Redirect(valores["ReturnUrl"]);
                        }
                    }
                    else
                    {
                        return RedirectToAction("Logout", "Acceso");
                    }
                }
            }
            else
            {
                return RedirectToAction("Index", "Home");
            }
        }

        public ActionResult Logout()
        {
            IdentitySignout();
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// Reads the OWIN authentication manager from the current request each time it is used.
        /// </summary>
        private IAuthenticationManager AuthenticationManager { get { return HttpContext.GetOwinContext().Authentication; } }

        public void IdentitySignout()
        {
            // ApplicationCookie is the type IdentitySignin issues; ExternalCookie holds the
            // provider login between the challenge and ExternalLoginCallback.
            AuthenticationManager.SignOut(DefaultAuthenticationTypes.ApplicationCookie,
                                          CookieAuthenticationDefaults.AuthenticationType,
                                          DefaultAuthenticationTypes.ExternalCookie);
        }

        /// <summary>
        /// NonAction stops MVC from routing to this method. It builds seven claims; NameIdentifier
        /// and UsuarioId both carry Id, and Email carries Usuario. The Claim constructor throws on
        /// a null value, so Id, NombreCompleto, Usuario and TipoLogin must be set, while a null
        /// PerfilId falls back to Guid.Empty.
        /// </summary>
        [NonAction]
        public void IdentitySignin(LoginModel logOnInfo, string providerKey = null, bool isPersistent = false)
        {
            var claims = new List<Claim>();
            claims.Add(new Claim(ClaimTypes.NameIdentifier, logOnInfo.Id));
            claims.Add(new Claim("UsuarioId", logOnInfo.Id));
            claims.Add(new Claim("PerfilId", logOnInfo.PerfilId ?? Guid.Empty.ToString()));
            claims.Add(new Claim(ClaimTypes.Name, logOnInfo.NombreCompleto));
            claims.Add(new Claim(ClaimTypes.Email, logOnInfo.Usuario));
            claims.Add(new Claim("EsAdministrador", logOnInfo.EsAdministrador.ToString()));
            claims.Add(new Claim("Tipo", logOnInfo.TipoLogin));
            var identity = new ClaimsIdentity(claims, DefaultAuthenticationTypes.ApplicationCookie);
            // The ticket expires one day after sign-in in either case; isPersistent only decides
            // whether the cookie outlives the browser session.
            AuthenticationManager.SignIn(new AuthenticationProperties()
            {
                IsPersistent = isPersistent,
                ExpiresUtc = DateTime.UtcNow.AddDays(1)
            }, identity);
        }

        /// <summary>
        /// With an Id, the row is fetched by GUID and no password is compared. Otherwise the row
        /// must match both the lower-cased Uname and the encoded password.
        /// </summary>
        public Response<LoginModel> ValidarUsuario(LoginModel model)
        {
            var Res = new Response<LoginModel>();
            var biz = new CatalogosBiz();
            var RespBD = new Response<Usuario>();
            if (!string.IsNullOrEmpty(model.Id)){                
                RespBD = biz.Obtener<Usuario>(Guid.Parse(model.Id));
            }
            else
            {                
                // The user name is concatenated into the encoded value, so any change to how Login
                // normalises Usuario (domain suffix, lower-casing) changes the result and stops
                // stored passwords from matching.
                string Passwd = Helper.EncodePassword(model.Clave + model.Usuario);
                // Uname is lower-cased on the stored side to match the name Login already
                // lower-cased.
                RespBD = biz.Obtener<Usuario>(x => x.Uname.ToLower() == model.Usuario && x.Passwd == Passwd);
            }
            if (RespBD.IsSuccess)
            {
                // A row that is found but inactive fails with its own message instead of the
                // credentials message.
                if (RespBD.Data.EsActivo)
                {
                    model.NombreCompleto = RespBD.Data.Nombre;
                    model.Id = RespBD.Data.Id.ToString();
                    // Usuario is replaced by the stored Correo, so the claims and the event log
                    // carry the mail address, not the typed name.
                    model.Usuario = RespBD.Data.Correo;
                    model.EsAdministrador = RespBD.Data.EsMaster;
                    model.PerfilId = RespBD.Data.Perfil.ToString();

                    Res.IsSuccess = true;
                    Res.Data = model;
                    return Res;
                }
                else
                {
                    Res.Message = "Usuario no activo";
                }                
            }
            else
            {
                Res.Message = "Credenciales no válidas";
            }
            return Res;
        }

        [Authorize]
        public ActionResult ConfigurarCuenta()
        {
            var biz = new CatalogosBiz();
            // GetUserId reads the NameIdentifier claim, which IdentitySignin fills with the user's
            // Id. Guid.Parse throws if it is not a GUID.
            var userDataResp = biz.Obtener<Usuario>(Guid.Parse(User.Identity.GetUserId()));
            return View(userDataResp.Data);
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult ActualizarAvatar(HttpPostedFileBase file, string hdnUsuarioId)
        {
            var biz = new CatalogosBiz();
            var userDataResp = biz.Obtener<Usuario>(Guid.Parse(User.Identity.GetUserId()));
            var userData = userDataResp.Data;

            var base64String = "";
            if (file.ContentLength > 0)
            {
                // Files of up to 24576 bytes are stored byte for byte; larger ones are passed to
                // Helper.ScaleImage with 96 and re-encoded as base64.
                if (file.ContentLength <= 24576)
                {
                    byte[] image = new byte[file.ContentLength];
                    file.InputStream.Read(image, 0, image.Length);
                    base64String = Convert.ToBase64String(image);
                }
                else
                {
                    var imagenOrigen = new System.Drawing.Bitmap(file.InputStream);
                    var img = Helper.ScaleImage(imagenOrigen, 96);
                    base64String = Helper.ImageToBase64(img);
                }
                userData = userDataResp.Data;
                userData.Avatar = "data:" + file.ContentType + ";base64," + base64String;
                biz.Actualizar(userData);
            }

            // Returns a script that sends the browser back to ConfigurarCuenta whether or not a
            // picture was stored.
            var html = @"<script language='javascript' type='text/javascript'>document.location='/Acceso/ConfigurarCuenta'; </script>";
            return Content(html);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult RecuperarPasswd(string Correo)
        {
            var catBiz = new CatalogosBiz();
            var respUser = catBiz.Obtener<Usuario>(x => x.Correo.ToLower() == Correo.ToLower());

            if (respUser.IsSuccess)
            {
                var biz = new SistemaBiz();
                var respuesta = biz.ReestablecerPasswd(respUser.Data.Id, "");
                if (respuesta.IsSuccess)
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(respUser.Data.TelMovil))
                        {
                            Helper.SendSMS(respUser.Data.TelMovil, "Tu clave de acceso es: " + respuesta.Data);
                        }
                    }catch(Exception e) { }
                }
                // This message appears whenever the user exists, whatever the outcome of the reset
                // or the SMS.
                TempData["Mensaje"] = "Su contraseña ha sido enviada al correo electrónico registrado";
            }
            else
            {
                TempData["Mensaje"] = "Hubo un error. Valide el correo ingresado";
            }
            // TempData survives the redirect, so the Login view can show the message.
            return RedirectToAction("Login");
        }

        [Authorize]
        public ActionResult Usuarios()
        {
            // Lists every user except the row whose Id is Guid.Empty.
            var userDataResp = new CatalogosBiz().ObtenerLista<Usuario>(x => !x.Id.Equals(Guid.Empty));
            return View(userDataResp.Data);
        }

        [Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult CambiarClaveAcceso(string passwd01, string passwd02)
        {
            // The password changes only when both entries match exactly; a null first entry
            // throws.
            if (passwd01.Equals(passwd02))
            {
                var sistemaBiz = new SistemaBiz();
                sistemaBiz.ReestablecerPasswd(Guid.Parse(User.Identity.GetUserInformation().Id), passwd01);
            }
            // Login's GET signs the user out, so after a change they must sign in again.
            return RedirectToAction("Login");
        }

        #region External Accounts
        // Solicitar una redireccion al proveedor de inicio de sesión externo
        [AllowAnonymous]
        public ActionResult ExternalLogin(string provider, string returnUrl)
        {
            // Solicitar una redireccion al proveedor de inicio de sesión externo
            AuthenticationProperties Props = new AuthenticationProperties();
            // After the provider round trip, the user returns to ExternalLoginCallback with the
            // original returnUrl as a query value.
            Props.RedirectUri = Url.Action("ExternalLoginCallback", "Acceso", new { ReturnUrl = returnUrl });
            HttpContext.GetOwinContext().Authentication.Challenge(Props, provider);
            // The 401 result lets the OWIN middleware turn the challenge into a redirect to the
            // provider.
            return new HttpUnauthorizedResult();
        }

        [AllowAnonymous]
        public async Task<ActionResult> ExternalLoginCallback(string returnUrl)
        {
            // A null result means no external login is waiting, so every cookie is cleared and the
            // login form is shown.
            var loginInfo = await AuthenticationManager.GetExternalLoginInfoAsync();
            if (loginInfo == null)
            {
                IdentitySignout();
                return RedirectToAction("Login", "Acceso");
            }

            // The claims below come from the current user principal, not from loginInfo.
            var identity = AuthenticationManager.User.Identity as ClaimsIdentity;
            var keyIdentifier = identity?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            var objectIdentifier = identity?.FindFirst("http://schemas.microsoft.com/identity/claims/objectidentifier")?.Value;
            // The provider is taken from the issuer of the NameIdentifier claim, and the branches
            // below compare it case-sensitively.
            var loginProvider = identity?.FindFirst(ClaimTypes.NameIdentifier)?.Issuer;
            var Nombre = string.IsNullOrEmpty(identity.Name) ? identity?.FindFirst("name")?.Value : identity.Name;
            var Usuario = identity?.FindFirst(ClaimTypes.Email)?.Value;

            string Key;
            if (loginProvider.Equals("Facebook"))
            {
                // Numeric provider ids are packed into a GUID by left-padding to 31 characters and
                // prefixing "6". For example, 12345 becomes 60000000-0000-0000-0000-000000012345.
                // Google ids get "7" instead, which keeps the two ranges apart. Ids longer than 31
                // characters or containing non-hex characters make Guid.Parse throw.
                Key = Guid.Parse("6" + keyIdentifier.PadLeft(31, '0')).ToString();
            }
            else if (loginProvider.Equals("Google"))
            {
                Key = Guid.Parse("7" + keyIdentifier.PadLeft(31, '0')).ToString();
                Usuario = identity?.FindFirst(ClaimTypes.Email)?.Value;
            }
            else if (!String.IsNullOrEmpty(objectIdentifier))
            {
                Key = objectIdentifier;
                loginProvider = "Outlook";
                Usuario = identity?.FindFirst("preferred_username")?.Value;
            }
            else
            {
                // The fallback reads the UsuarioId and email claims that IdentitySignin writes.
                // SingleOrDefault throws if either claim appears more than once.
                Key = identity.Claims.Where(c => c.Type == "UsuarioId").Select(c => c.Value).SingleOrDefault();
                loginProvider = "Local";
                Usuario = identity.Claims.Where(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress").Select(c => c.Value).SingleOrDefault();
            }

            var biz = new CatalogosBiz();
            var Correo = loginProvider + "_" + Usuario;
            var user = biz.Obtener<Usuario>(x => x.Correo == Correo);

            // If a row already exists, rsp stays true and the sign-in goes ahead; its Id is not
            // compared with Key here.
            var rsp = true;
            if (user.Data == null)
            {
                var respUsr = biz.Insertar("Usuario", Guid.Empty
                    , new GlobalItem() { Name = "Id", Value = Key }
                    , new GlobalItem() { Name = "Nombre", Value = Nombre + " (" + loginProvider + ")" }
                    , new GlobalItem() { Name = "Correo", Value = Correo }
                    , new GlobalItem() { Name = "Passwd", Value = "0000" }
                    , new GlobalItem() { Name = "Tipodecuenta", Value = loginProvider }
                    , new GlobalItem() { Name = "TelMovil", Value = "0000000000" }
                );
                rsp = respUsr.IsSuccess;
            }
            
            // The session uses the provider's values with EsAdministrador false; PerfilId is
            // unset, so its claim becomes Guid.Empty.
            var loginModel = new LoginModel()
            {
                TipoLogin = loginProvider,
                Id = Key,
                UserName = Usuario,
                Usuario = Usuario,
                NombreCompleto = Nombre,
                SuscripcionId = Guid.Empty.ToString(),
                NumeroSuscripcion = "00000000",
                EsAdministrador = false
            };

            if (rsp)
            {
                // Signing out first drops the external cookie before the application cookie is
                // issued.
                IdentitySignout();
                IdentitySignin(loginModel, null, false);
                if (Url.IsLocalUrl(returnUrl))
                {
                    return Redirect(returnUrl);
                }
                else
                {
                    return RedirectToAction("Index", "Home");
                }

            }
            else
            {
                IdentitySignout();
                return RedirectToAction("Login", "Acceso");
            }
        }

        /// <summary>
        /// Starts an OpenID Connect challenge only for anonymous callers; an already signed-in
        /// caller gets an empty response.
        /// </summary>
        public void SignIn(string returnUrl)
        {
            if (!Request.IsAuthenticated)
            {
                AuthenticationProperties props = new AuthenticationProperties { RedirectUri = Url.Action("ExternalLoginCallback", "Acceso", new { ReturnUrl = returnUrl }) };
                HttpContext.GetOwinContext().Authentication.Challenge(props, "OpenIdConnect");
            }
        }

        /// <summary>
        /// Names the OpenIdConnect type alongside the cookie type, so the OpenID Connect middleware
        /// also handles its own sign-out.
        /// </summary>
        public void SignOut()
        {
            HttpContext.GetOwinContext().Authentication.SignOut(
            OpenIdConnectAuthenticationDefaults.AuthenticationType, CookieAuthenticationDefaults.AuthenticationType);
        }
        #endregion
    }
}
