/*
 * Exercises the external integrations through the program's helper classes and the running site.
 * It covers Salesforce sign-in, bulk writes and paged SOQL reads, a chat reply, and repeated WCF
 * connector calls mixed with ordinary site writes. It also tries the login form with the reCaptcha
 * setting switched on. The captcha test changes the site's settings through Sitio.Ajustes and
 * restores them in a finally block, so a failed assertion does not leave the captcha on for later
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using EvveDor.Framework;
using EvveDor.Pico.WebPortal;
using EvveDor.Pico.WebPortal.WCF;
using Salesforce.StandIn;
using Xunit;

namespace EvveDor.Pico.Tests
{
    // Salesforce, ChatGPT, the WCF connector and the captcha branch of the login, against the stand-ins
    public class ExternosTests
    {
        [Fact]
        public void Salesforce()
        {
            // Registers the credential set with Org, so the parameterless call and the explicit
            // call both authenticate. The third call changes only the password and must return an
            // exception result carrying the message below.
            Org.AddUser("pico-app", "pico-secret", "integracion@pico.test", "sf-clave");
            Assert.True(SFHelper.Autenticar().IsSuccess);
            Assert.True(SFHelper.Autenticar("pico-app", "pico-secret", "integracion@pico.test", "sf-clave", "https://login.salesforce.com/services/oauth2/token").IsSuccess);
            var mala = SFHelper.Autenticar("pico-app", "pico-secret", "integracion@pico.test", "otra", "https://login.salesforce.com/services/oauth2/token");
            Assert.True(mala.IsException);
            Assert.Equal("authentication failure", mala.Message);

            // A fresh batch key tags every contact, so the SOQL filter sees only this run's rows
            // even when earlier runs left data in the org.
            var lote = Guid.NewGuid().ToString("N");
            var cuenta = SFHelper.InsertarRegistro("Account", new { Name = "ACME " + lote });
            Assert.True(cuenta.IsSuccess);
            // The 2001 contacts are one more than the 2000 rows the first page returns, so exactly
            // one row, C2000, is left for the second page.
            Assert.True(SFHelper.InsertarRegistros("Contact", Enumerable.Range(0, 2001).Select(i => (object)new { LastName = "C" + i, AccountId = cuenta.Data, Lote = lote }).ToList()).IsSuccess);
            Assert.Equal(0, SFHelper.ActualizarRegistro("Account", cuenta.Data, new List<object> { new { Industry = "Retail" } }).Code);

            // On the first page, Flag false means more rows remain. The relationship field
            // Account.Name comes back flattened into the column Account_Name.
            var pagina = SFHelper.ObtenerSOQL("SELECT LastName, Account.Name FROM Contact WHERE Lote = '" + lote + "'");
            Assert.True(pagina.IsSuccess, pagina.Message);
            Assert.False(pagina.Flag);
            Assert.Equal(2000, pagina.Data.Rows.Count);
            Assert.Equal("ACME " + lote, pagina.Data.Rows[0]["Account_Name"]);
            // Passing true with the first page's ExRef asks for the next page. Flag true marks it
            // as the last, and it holds only C2000, which also shows in the raw Value.
            var resto = SFHelper.ObtenerSOQL("SELECT LastName, Account.Name FROM Contact WHERE Lote = '" + lote + "'", true, pagina.ExRef);
            Assert.True(resto.Flag);
            Assert.Equal("C2000", resto.Data.Rows.Cast<System.Data.DataRow>().Single()["LastName"]);
            Assert.Contains("C2000", resto.Value);
            // Reads the account back to confirm that the earlier update, whose Code 0 counts as
            // success, really changed Industry.
            Assert.Equal("Retail", SFHelper.ObtenerSOQL("SELECT Industry FROM Account WHERE Name = 'ACME " + lote + "'").Data.Rows[0]["Industry"]);

            Assert.Contains("\"Industry\"", SFHelper.ObtenerCamposObjeto("Account").Value);
            // Describes both objects in one call. The results keep the request order, and the
            // Contact entry's fields include the AccountId lookup.
            var descripciones = SFHelper.ObtenerCamposObjetos(new List<GlobalItem> { new GlobalItem("Account", ""), new GlobalItem("Contact", "") });
            Assert.Equal(new[] { "Account", "Contact" }, descripciones.Data.Select(d => d.name));
            Assert.Contains(descripciones.Data[1].fields, f => (string)f["name"] == "AccountId");
        }

        [Fact]
        public void ChatGpt()
        {
            Assert.Equal("Recibí: ¿Qué hora es?", EvveDor.Utilities.ChatGPT.Chat("¿Qué hora es?", "sk-prueba").Value);
        }

        [Fact]
        public void WcfConnector()
        {
            var fabrica = new ChannelFactory<IConectorWcf>(new BasicHttpBinding(), Sitio.Base + "/WCF/ConectorWcf.svc");
            var canal = fabrica.CreateChannel();
            // Calls to the service must leave no transaction behind on the site's threads: later writes are saved
            for (var i = 0; i < 15; i++)
            {
                // Each round makes two service calls, then creates a view through a fresh
                // logged-in session, so every write follows service traffic on the site.
                canal.DoWork();
                canal.DoWork();
                var sitio = new Sitio().Login();
                Assert.NotNull(VistasTests.Nueva(sitio, "VISTA", "Tras WCF " + Guid.NewGuid().ToString("N").Substring(0, 8)));
            }
            ((ICommunicationObject)canal).Close();
        }

        [Fact]
        public void LoginWithCaptcha()
        {
            try
            {
                // Writing Pico.config restarts the application with reCaptcha on, so the captcha
                // check applies to the next login.
                Sitio.Ajustes("<add key=\"reCaptcha\" value=\"true\" />");
                var sitio = new Sitio();
                // With an unregistered token, the login page comes back with the captcha error
                // instead of a redirect.
                sitio.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "Pico2026!", ["g-recaptcha-response"] = "sin-registrar" }, "/Acceso/Login");
                Assert.Contains("Captcha no válido: Malformed", sitio.Ultima);
                // Registers the token as valid with the local verification endpoint, so the same
                // login now redirects to the site root.
                new WebClient().UploadString("http://127.0.0.1:8090/recaptcha/valid", "{\"token\":\"token-bueno\",\"action\":\"\"}");
                var r = sitio.Post("/Acceso/Login", new Dictionary<string, string> { ["Usuario"] = "admin", ["Clave"] = "Pico2026!", ["g-recaptcha-response"] = "token-bueno" }, "/Acceso/Login");
                Assert.Equal("/", Sitio.Destino(r));
            }
            finally
            {
                // Null deletes Pico.config and restarts the site again, returning it to
                // Web.config's settings.
                Sitio.Ajustes(null);
            }
        }
    }
}
